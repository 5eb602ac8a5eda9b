/*
 * Declares the scan event signature, which passes the page that raised the event.
 */
using System;

namespace ElraRia.Pages
{
    public delegate void BoardScanEventHandler(BoardScanPage boardScanPage, EventArgs e);
}
