/*
 * Wraps a board for the menu. BoardItemModel pairs it with an upload model and with a command
 * whose parameter becomes the BoardItemCommand handed to CommandExecuted listeners, and it keeps
 * the firmware versions already notified for the board. BoardUploadModel sends the board's
 * properties and reports the outcome, success or failure, through Uploaded. ExternalSensorModel
 * gives a sensor-slot choice a display title.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using SolvoMex.Base;

namespace ElraRia.VM
{
    public class SuiteModel
    {
        public string WebsiteLink => "https://www.gloves.example";
    }

    /// <summary>
    /// A board as the menu and its home page show it.
    /// </summary>
    public class BoardItemModel
    {
        /// <summary>
        /// Keyed by FirmwareDescriptor equality, which compares all three version numbers, so "2.1"
        /// and "2.1.0" count as one entry.
        /// </summary>
        private readonly HashSet<FirmwareDescriptor> notifiedFirmwares = new HashSet<FirmwareDescriptor>();

        public BoardItem Board { get; }

        public string Title => Board.Title;

        public BoardUploadModel<ImageSource> Upload { get; }

        /// <summary>
        /// Raises CommandExecuted with the BoardItemCommand given as parameter.
        /// </summary>
        public ICommand SetupCommand { get; }

        public event EventHandler<BoardItemCommandEventArgs> CommandExecuted;

        public BoardItemModel(BoardItem board)
        {
            Board = board;
            Upload = new BoardUploadModel<ImageSource>(board);
            // With no listener the null-conditional call skips building the arguments, so the
            // parameter is never cast.
            SetupCommand = new DelegateCommand(parameter =>
                CommandExecuted?.Invoke(this, new BoardItemCommandEventArgs((BoardItemCommand)parameter)));
        }

        public bool IsFirmwareNotified(FirmwareDescriptor firmware)
        {
            return notifiedFirmwares.Contains(firmware);
        }

        /// <summary>
        /// Both directions are idempotent: adding a version already present, or removing one that
        /// is absent, leaves the set unchanged.
        /// </summary>
        public void SetFirmwareNotified(bool notified, FirmwareDescriptor firmware)
        {
            if (notified)
            {
                notifiedFirmwares.Add(firmware);
            }
            else
            {
                notifiedFirmwares.Remove(firmware);
            }
        }
    }

    public class BoardUploadedEventArgs : EventArgs
    {
        public bool IsSucceded { get; set; }
    }

    /// <summary>
    /// Uploads a board's setup; T is the type of its icon.
    /// </summary>
    public class BoardUploadModel<T>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly BoardItem board;

        public ICommand UploadCommand { get; }

        public event EventHandler<BoardUploadedEventArgs> Uploaded;

        public BoardUploadModel(BoardItem board)
        {
            this.board = board;
            // The parameter is ignored, and Execute returns at UploadAsync's first await, so
            // callers learn the result only from Uploaded.
            UploadCommand = new DelegateCommand(async parameter => await UploadAsync());
        }

        public async Task UploadAsync()
        {
            bool succeded = false;
            // Any exception from sending is logged with its whole inner-exception chain and
            // becomes IsSucceded = false instead of escaping.
            try
            {
                await board.SendPropertiesAsync();
                succeded = true;
            }
            catch (Exception ex)
            {
                logger.Error("Unable to upload the setup: " + ex.TraceMessage());
            }
            // Raised once per upload whatever the outcome, after the send has finished or failed.
            Uploaded?.Invoke(this, new BoardUploadedEventArgs { IsSucceded = succeded });
        }
    }

    /// <summary>
    /// A sensor choice for a slot; no sensor is shown as "None".
    /// </summary>
    public class ExternalSensorModel
    {
        public ExternalSensor Sensor { get; }

        public string Title => Sensor?.Name ?? "None";

        public ExternalSensorModel(ExternalSensor sensor)
        {
            Sensor = sensor;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
