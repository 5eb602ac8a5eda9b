using System;

namespace ElraRia.Pages
{
    /// <summary>
    /// Board scan notification; plain EventArgs, so no scan data is passed.
    /// </summary>
    public delegate void BoardScanEventHandler(object sender, EventArgs e);
}
