/*
 * Groups eight string constants of property names with a delegate type whose handlers receive only
 * a sender and plain EventArgs.
 */
using System;

namespace ElraRia.VM
{
    public static class BoardFirmwareModelProperty
    {
        /// <summary>
        /// nameof keeps each value equal to its identifier, e.g. "FirmwareVersion".
        /// </summary>
        public const string FirmwareVersion = nameof(FirmwareVersion);
        public const string IsUploadingEnabled = nameof(IsUploadingEnabled);
        public const string SerialNumber = nameof(SerialNumber);
        public const string DeviceName = nameof(DeviceName);
        public const string FirmwareFile = nameof(FirmwareFile);
        public const string Progress = nameof(Progress);
        public const string IsUploading = nameof(IsUploading);
        public const string Status = nameof(Status);
    }

    /// <summary>
    /// Handlers get plain EventArgs, so no failure details come with the call.
    /// </summary>
    public delegate void BoardFirmwareModelUploadingFailedEventHandler(object sender, EventArgs e);
}
