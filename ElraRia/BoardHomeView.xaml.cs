/*
 * Drives one board's home page: it mirrors the board's status into panel enablement and a warning
 * strip, opens setup pages when the view model reports a command, and offers a toast when a newer
 * firmware is published. The constructor subscribes to the board's PropertyChanged and sets the
 * initial state. ContentAppeared and ContentDisappeared pair up to attach and detach the command
 * handler, the compass stream and the remote firmware listener. Status changes are marshalled to
 * the UI thread and rerun both the panel update and the firmware check. The view model records
 * which firmware version was already announced, so the toast is not repeated.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElraRia.VM;
using SolvoMex.Base;

namespace ElraRia
{
    public partial class BoardHomeView : Page, IDisplayedContent
    {
        /// <summary>
        /// View model that supplies the board, the upload object for the menu, the command events
        /// and the record of announced firmware; it is also the page's DataContext.
        /// </summary>
        readonly VM.BoardItemModel model;
        readonly BoardItem board;
        /// <summary>
        /// Menu page built from the model's upload object; its SetupButton is enabled and disabled
        /// together with the panels.
        /// </summary>
        ElraRia.Pages.BoardMenuPage menuItem;

        public BoardItem Board
        {
            get
            {
                return board;
            }
        }

        public string NavigationTitle
        {
            get
            {
                return board.Title;
            }
        }

        public string NavigationDetail
        {
            get
            {
                return null;
            }
        }

        public object MenuItem
        {
            get
            {
                return menuItem;
            }
        }

        /// <summary>
        /// The command handler is attached before the await, so setup commands work even if the
        /// stream request fails. The catch turns a failed request into a warning, and the
        /// RemoteProducts subscription then runs in either case.
        /// </summary>
        public async void ContentAppeared()
        {
            model.CommandExecuted += Model_CommandExecuted;

            try
            {
                await board.RequestStreamAsync(BoardStreamType.Compass);
            }
            catch
            {
                UpdateWarningUI(true, "Unable to subscribe on compass updates");
            }

            BoardSuite.Suite.RemoteProducts.PropertyChanged += RemoteProducts_PropertyChanged;
        }

        /// <summary>
        /// Mirrors ContentAppeared. A failed release is ignored, so the RemoteProducts listener is
        /// still removed afterwards.
        /// </summary>
        public async void ContentDisappeared()
        {
            model.CommandExecuted -= Model_CommandExecuted;

            try
            {
                await board.ReleaseStreamAsync(BoardStreamType.Compass);
            }
            catch
            {
                //Doesn't matter actually
            }

            BoardSuite.Suite.RemoteProducts.PropertyChanged -= RemoteProducts_PropertyChanged;
        }

        /// <summary>
        /// Order matters here: menuItem must exist before UpdateBoardConnectionProperties touches
        /// its SetupButton, and InitializeComponent must run before the named panels are used.
        /// </summary>
        public BoardHomeView(VM.BoardItemModel model)
        {
            this.model = model;
            board = model.Board;
            board.PropertyChanged += BoardPropertyChanged;
            menuItem = new ElraRia.Pages.BoardMenuPage(model.Upload);

            InitializeComponent();

            this.DataContext = model;
            UpdateBoardConnectionProperties();
            NotifyAboutFirmwareIfNeeded();
        }

        #region Commands

        /// <summary>
        /// Only BoardItemStatus.Working enables the three panels. ClearValue drops the local
        /// Background so the styled value shows again. Any other status disables the panels and
        /// paints them with DisabledPanelBrush. A warning is shown only for Disconnected, with its
        /// Reason; other non-working statuses hide it.
        /// </summary>
        void UpdateBoardConnectionProperties()
        {
            bool working = board.Status is BoardItemStatus.Working;

            if (working)
            {
                ConnectedBoardPanel.IsEnabled = true;
                ConnectedBoardPanel.ClearValue(BackgroundProperty);

                OperationModesPanel.IsEnabled = true;
                OperationModesPanel.ClearValue(BackgroundProperty);

                SetupPanel.IsEnabled = true;
                SetupPanel.ClearValue(BackgroundProperty);

                menuItem.SetupButton.IsEnabled = true;

                UpdateWarningUI(false, null);
            }
            else
            {
                // FindResource throws if the key cannot be found in the resource lookup chain.
                var disabledBrush = (Brush)FindResource("DisabledPanelBrush");

                ConnectedBoardPanel.IsEnabled = false;
                ConnectedBoardPanel.Background = disabledBrush;

                OperationModesPanel.IsEnabled = false;
                OperationModesPanel.Background = disabledBrush;

                SetupPanel.IsEnabled = false;
                SetupPanel.Background = disabledBrush;

                menuItem.SetupButton.IsEnabled = false;

                if (board.Status is BoardItemStatus.Disconnected status)
                {
                    UpdateWarningUI(true, status.Reason);
                }
                else
                {
                    UpdateWarningUI(false, null);
                }
            }
        }

        /// <summary>
        /// The handler can be called on a thread other than the UI thread. Dispatcher.Invoke blocks
        /// the caller until the controls are updated, and only "Status" changes trigger an update.
        /// </summary>
        void BoardPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string arg = e.PropertyName;
            Dispatcher.Invoke(() =>
            {
                if (arg == "Status")
                {
                    UpdateBoardConnectionProperties();
                    NotifyAboutFirmwareIfNeeded();
                }
            });
        }

        /// <summary>
        /// Each setup command opens its own setup page bound to the same board, and the result is
        /// pushed onto the main window's navigation.
        /// </summary>
        void Model_CommandExecuted(object sender, BoardItemCommandEventArgs e)
        {
            IDisplayedContent page = null;

            switch (e.Command)
            {
                case BoardItemCommand.SetupMouse:
                    page = new MouseSetupView(board);
                    break;
                case BoardItemCommand.SetupJoystick:
                    page = new JoystickSetupView(board);
                    break;
                case BoardItemCommand.SetupFinger:
                    page = new FingerSetupView(board);
                    break;
                case BoardItemCommand.SetupAxis:
                    page = new InputAxisSetupView(board);
                    break;
                case BoardItemCommand.SetupAcceleration:
                    page = new AccelerationSetupView(board);
                    break;
                case BoardItemCommand.SetupBarometer:
                    page = new BarometerSetupView(board);
                    break;
            }

            MainWindow.Current.Push(page);
        }

        private void AdvancedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Current.Push(new ExtraSettingsPage(board));
        }

        private void FirmwareMaintainceButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Current.Push(new BoardUSBPage());
        }

        #endregion

        /// <summary>
        /// Toggles the magnetometer by writing the opposite of the state the peripheral currently
        /// reports.
        /// </summary>
        private async void DistressModeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The write is awaited, so a failed write shows the warning and a done one clears
                // it.
                await board.Peripheral.MagnetometerStateWriteAsync(!board.Peripheral.MagnetometerState);
                UpdateWarningUI(false, null);
            }
            catch
            {
                UpdateWarningUI(true, "Unable to set distress mode to board");
            }
        }

        /// <summary>
        /// Only a change of the Firmware product reruns the check. Other RemoteProducts properties
        /// are ignored.
        /// </summary>
        void RemoteProducts_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BoardSuite.Suite.RemoteProducts.Firmware))
            {
                NotifyAboutFirmwareIfNeeded();
            }
        }

        /// <summary>
        /// The message is used only when warning is true. Hiding the panel leaves the previous text
        /// in place.
        /// </summary>
        void UpdateWarningUI(bool warning, string message)
        {
            if (warning)
            {
                WarningTextBlock.Text = message;
                WarningPanel.Visibility = Visibility.Visible;
            }
            else
            {
                WarningPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs only while the board is Working and a firmware product is known. It parses the
        /// published version and offers a download when that version compares greater than the
        /// board's current one. A version string that fails to parse, or a failing comparison, is
        /// swallowed by the empty catch, so nothing is shown.
        /// </summary>
        void NotifyAboutFirmwareIfNeeded()
        {
            var product = BoardSuite.Suite.RemoteProducts.Firmware;
            if (board.Status is BoardItemStatus.Working && product != null)
            {
                var current = board.Peripheral.FirmwareVersion;
                var suiteVersionString = product.Version;
                try
                {
                    var suiteVersion = new FirmwareDescriptor(suiteVersionString);
                    var firmwareUpdateAvailable = suiteVersion.CompareTo(current) > 0;
                    // IsFirmwareNotified keeps repeated status changes from announcing the same
                    // version again.
                    if (firmwareUpdateAvailable && !model.IsFirmwareNotified(suiteVersion))
                    {
                        var toast = new Toast()
                        {
                            Title = "New firmware available",
                            Details = "You can download it by following the below link.",
                            Buttons = ToastButton.MakeQuestion("Download", () =>
                            {
                                Uri link;
                                // Only an absolute http or https link is opened through the shell.
                                // A malformed link or any other scheme does nothing.
                                if (Uri.TryCreate(product.Link, UriKind.Absolute, out link) &&
                                    (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                                {
                                    Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true });
                                }
                            })
                        };
                        // The toast stays for 16 seconds, and the version is marked as announced
                        // as soon as the toast is shown, whether or not the user downloads.
                        var delay = TimeSpan.FromSeconds(16);
                        MainWindow.Current.ShowMessage(toast, delay);
                        model.SetFirmwareNotified(true, suiteVersion);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
