/*
 * Hosts the main window: it lists boards in a side menu, shows pages through a navigation stack,
 * and drives profile save and load, taring and emulation on the shared BoardSuite.Suite. The
 * constructor subscribes to suite and remote-product property changes and to a global key
 * listener, and those handlers hop onto the dispatcher before touching controls. Window_Loaded
 * fills the menu, which selects the first board and replaces the stack with its home view. It then
 * either starts scanning or offers a registry fix, and finally fetches remote product info, which
 * may raise an update toast. Board operations report their outcome through toasts.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Win32;
using NLog;

using SolvoMex.Base;

namespace ElraRia {
    public partial class MainWindow : Window {
        /// <summary>
        /// Set to the most recently constructed window so that other code can reach it statically.
        /// </summary>
        public static MainWindow Current;

        public VM.SuiteModel SuiteModel { get; } = new VM.SuiteModel();

        public VM.ToastModel ToastModel { get; } = new VM.ToastModel();
        /// <summary>
        /// Navigation stack; the last element is the page shown in ContentFrame, and two or more
        /// entries enable the back button.
        /// </summary>
        List<IDisplayedContent> Pages = new List<IDisplayedContent>();

        private Model.KeyboardListener keyboardWatcher = new Model.KeyboardListener();


        public MainWindow() {
            
            InitializeComponent();
            Current = this;

            // Lets a released key toggle emulation when it matches the configured emulation key.
            keyboardWatcher.KeyUp += new Model.RawKeyEventHandler(KeyboardWatcher_KeyUp);

            BoardSuite.Suite.RemoteProducts.PropertyChanged += RemoteProducts_PropertyChanged;
            BoardSuite.Suite.PropertyChanged += Suite_PropertyChanged;
        }

        void RemoteProducts_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Dispatcher.Invoke runs the body synchronously on the window's thread, so the toast
            // is built there whatever thread raised the event.
            Dispatcher.Invoke(() => {
                switch(e.PropertyName) {
                case nameof(BoardSuite.Suite.RemoteProducts.Suite):
                    var appInfo = AssemblyMetadata.GetExecutingAttributes();
                    var suiteProduct = BoardSuite.Suite.RemoteProducts.Suite;
                    var version = new Version(suiteProduct.Version);

                    // Shows the toast only when the remote suite version is strictly newer than
                    // the running assembly's version; for example, remote 2.1.0 against local
                    // 2.0.5 compares greater than zero.
                    if(version.CompareTo(appInfo.Version) > 0) {
                        var toast = new VM.Toast {
                            Type = VM.ToastType.Question0,
                            Title = "New version available",
                            Details = "You can download it by following the below link.",
                            Buttons = VM.ToastButton.MakeQuestion("Download", () => {
                                // Opens the link only if it parses as an absolute http or https
                                // URI; with any other link the button does nothing.
                                if(Uri.TryCreate(suiteProduct.Link, UriKind.Absolute, out var downloadUri)
                                    && (downloadUri.Scheme == Uri.UriSchemeHttps || downloadUri.Scheme == Uri.UriSchemeHttp)) {
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(downloadUri.AbsoluteUri) { UseShellExecute = true });
                                }
                            })
                        };

                        ToastModel.Show(toast, TimeSpan.FromSeconds(0));
                    }

                    break;
                }
            });
        }

        void Suite_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            Dispatcher.Invoke(() => {
                switch(e.PropertyName) {
                // Only EmulationState changes are handled here; every other property name is
                // ignored.
                case nameof(BoardSuite.Suite.EmulationState):
                    UpdateEmulationUI();

                    break;
                }
            });
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e) {
            // Wraps each board in a menu item model. Setting SelectedIndex to 0 then raises
            // SelectionChanged, which replaces the navigation stack with the first board's home
            // view.
            MenuListBox.ItemsSource = BoardSuite.Suite.Boards
                .Select(x => new VM.BoardItemModel(x));
            MenuListBox.SelectedIndex = 0;

            // Runs synchronously, so scanning has started, or the fix prompt has been answered,
            // before the remote product request is made.
            TryScanOrNotifyAboutSecurityFix();

            try {
                await BoardSuite.Suite.UpdateRemoteProductsAsync();
            }
            catch {
                Console.WriteLine("Unable to update products");
            }
        }

        private void MenuListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Any other selection, including none, leaves the current page in place.
            if(( sender as ListBox ).SelectedItem is VM.BoardItemModel board) {
                var view = new BoardHomeView(board) { Title = board.Title };

                Replace(view);
            }
        }

        private void UserManual_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.gloves.example/download/UserManual.pdf") { UseShellExecute = true });
        }

        private void Website_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SuiteModel.WebsiteLink) { UseShellExecute = true });
        }

        private void SaveProfileButton_Click(object sender, RoutedEventArgs e) {
            var saveFileDialog = new SaveFileDialog {
                Filter = "XML files (*.xml)|*.xml",
                FilterIndex = 0,
                RestoreDirectory = true
            };
            var result = saveFileDialog.ShowDialog();

            if(result == true) {
                // File.Create truncates an existing file, so the chosen file is overwritten with
                // the profile of every board in the suite.
                using(var stream = System.IO.File.Create(saveFileDialog.FileName)) {
                    new BoardXmlDocument(BoardSuite.Suite)
                        .Save(stream);
                }

                ShowMessage("Saved profile for all boards.", VM.ToastType.Success);
            }
        }

        private async void OpenProfileButton_Click(object sender, RoutedEventArgs e) {
            var openFileDialog = new OpenFileDialog {
                Filter = "XML files (*.xml)|*.xml",
                FilterIndex = 0,
                RestoreDirectory = true
            };
            var result = openFileDialog.ShowDialog();

            if(result == true) {
                using(var stream = System.IO.File.OpenRead(openFileDialog.FileName)) {
                    // A load that fails is logged and reported, and nothing is sent to the boards.
                    try {
                        new BoardXmlDocument(BoardSuite.Suite)
                            .Load(stream);
                    }
                    catch(AggregateException ex) {
                        // Each inner exception's message is logged separately, and then a single
                        // error toast is shown.
                        ex.InnerExceptions.ForEach(x => { logger.Error(x.Message); });
                        ShowMessage("Failed to load profile. Please check the file.", VM.ToastType.Error);
                        return;
                    }
                    catch(Exception ex) {
                        logger.Error(ex.Message);
                        ShowMessage("Failed to load profile. Please check the file.", VM.ToastType.Error);
                        return;
                    }
                }

                // Sending starts only after the file has been read and closed, and only when at
                // least one board is working.
                if(BoardSuite.Suite.HasWorkingBoards) {
                    ShowMessage("Starting uploading profile to boards.", VM.ToastType.Question0);

                    try {
                        await BoardSuite.Suite.SendPropertiesAsync();
                        ShowMessage("Loaded profile for all boards.", VM.ToastType.Success);
                    }
                    catch(Exception ex) {
                        Console.WriteLine("Load exception: " + ex.Message);
                        ShowMessage("Failed to load profile. Please check your gloves.", VM.ToastType.Error);
                    }
                }
                else {
                    ShowMessage("No one board for loading profile found. Please connect at least one board.", VM.ToastType.Error);
                }
            }
        }

        private async void TareButton_Click(object sender, RoutedEventArgs e) {
            if(!BoardSuite.Suite.HasWorkingBoards) {
                ShowMessage("Nothing to tare. Please connect at least one board.", VM.ToastType.Error);
            }
            else {    
                var view = new TareProcessView();
                // Seconds of countdown shown before calibration starts.
                var delay = 5;

                // Replaces the whole window content with the tare view, so the menu and buttons
                // are unreachable until DismissModalContent.
                PresentModalContent(view);

                // Counts down 5, 4, 3, 2, 1 with one second between updates, about five seconds in
                // all.
                for(int i = delay; i > 0; i--) {
                    view.NotifyUpcomingCalibration(i);

                    await Task.Delay(1000);
                }

                view.NotifyRunningCalibration();

                // The steps run in order: tare, wait 3 * 1024 = 3072 ms, reset the IMU filter,
                // wait another 3072 ms, calibrate the gyro, then commit. An exception at any step
                // skips the rest.
                try {
                    await BoardSuite.Suite.TareAsync();
                    await Task.Delay(3 * 1024);

                    await BoardSuite.Suite.ResetImuFilterAsync();
                    await Task.Delay(3 * 1024);

                    await BoardSuite.Suite.CalibrateGyroAsync();
                    await BoardSuite.Suite.CommitChangesAsync();

                    ShowMessage("All gloves were tared.", VM.ToastType.Success);
                }
                catch(Exception ex) {
                    Console.WriteLine("Taring exeption: " + ex.Message);
                    ShowMessage("Failed to tare. Please check your gloves.", VM.ToastType.Error);
                }

                // Reached after both success and a caught failure, so the main layout returns
                // either way.
                DismissModalContent();
            }
        }

        /// <summary>
        /// x and y are fractions of the virtual desktop, scaled to the simulator's 0 to 65535
        /// absolute range. For example 0.5, 0.5 becomes 32767.5, 32767.5, the centre.
        /// </summary>
        void MoveMouseToPosition(double x, double y) {
            var simulator = new WindowsInput.InputSimulator();

            simulator.Mouse.MoveMouseToPositionOnVirtualDesktop(x * 65535, y * 65535);
        }

        /// <summary>
        /// Any state other than Running, including Partially, writes true to start; Running writes
        /// false. The button is relabelled by UpdateEmulationUI when the suite reports an
        /// EmulationState change.
        /// </summary>
        private async void SwitchEmulation() {
            if(!BoardSuite.Suite.HasWorkingBoards) {
                ShowMessage("Unable to start emulation. Please connect at least one board.", VM.ToastType.Error);
                return;
            }

            try {
                if(BoardSuite.Suite.EmulationState != BoardEmulationState.Running) {
                    await BoardSuite.Suite.EmulationStateWriteAsync(true);

                    // Centres the pointer right after emulation is switched on.
                    MoveMouseToPosition(0.5, 0.5);

                    ShowMessage("Started emulation mode", VM.ToastType.Success);
                }
                else {
                    await BoardSuite.Suite.EmulationStateWriteAsync(false);

                    ShowMessage("Stopped emulation mode", VM.ToastType.Success);
                }
            }
            catch(Exception ex) {
                ShowMessage("Failed to start emulation. Please check your gloves.", VM.ToastType.Error);
                Console.WriteLine("Set state exeption: " + ex.Message);
            }
        }

        private void UpdateEmulationUI() {
            var keyName = BoardSuite.Suite.EmulationEnablingKeyname;

            // Partially is shown like Stopped, so the button offers to start. This matches
            // SwitchEmulation, which starts from any state other than Running.
            switch(BoardSuite.Suite.EmulationState) {
            case BoardEmulationState.Stopped:
            case BoardEmulationState.Partially:
                EmulationStateTitle.Text = "Start Emulation";
                EmulationStateDetail.Text = string.Format("Press '{0}' for starting", keyName);

                // ClearValue drops the local brush set while running, so the background from the
                // style or default applies again.
                EmulationStateButton.ClearValue(Control.BackgroundProperty);
                break;
            case BoardEmulationState.Running:
                EmulationStateTitle.Text = "Stop Emulation";
                EmulationStateDetail.Text = string.Format("Press '{0}' for stopping", keyName);

                EmulationStateButton.Background = (Brush)FindResource("BrandSkyThemeBrush");
                break;
            }
        }

        private void EmulationStateButton_Click(object sender, RoutedEventArgs e) {
            SwitchEmulation();
        }

        private void KeyboardWatcher_KeyUp(object sender, Model.RawKeyEventArgs args) {
            // The configured key name must be a System.Windows.Input.Key member name, or
            // Enum.Parse throws. It is re-read on each key-up, so a changed setting applies at
            // once.
            var emulationKey = (System.Windows.Input.Key)Enum.Parse(typeof(System.Windows.Input.Key), BoardSuite.Suite.EmulationEnablingKeyname);

            if(args.Key == emulationKey) {
                Dispatcher.Invoke(() => {
                    SwitchEmulation();
                });
            }
        }


        private static readonly Logger logger = LogManager.GetCurrentClassLogger();


        #region Toasts

        public void ShowMessage(VM.Toast toast, TimeSpan delay) {
            ToastModel.Show(toast, delay);
        }

        /// <summary>
        /// Wraps plain text in a toast with a fixed "Operation Status" title.
        /// </summary>
        public void ShowMessage(string message, VM.ToastType type, TimeSpan delay) {
            var toast = new VM.Toast {
                Type = type,
                Title = "Operation Status",
                Details = message
            };

            ToastModel.Show(toast, delay);
        }

        /// <summary>
        /// Uses a default delay of five seconds.
        /// </summary>
        public void ShowMessage(string message, VM.ToastType type) {
            ShowMessage(message, type, TimeSpan.FromSeconds(5));
        }

        #endregion

        #region Window Controlling

        private void PART_TITLEBAR_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.DragMove();
        }

        private void PART_CLOSE_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void PART_MAXIMIZE_RESTORE_Click(object sender, RoutedEventArgs e) {
            // From Normal the window maximizes only when its ResizeMode allows resizing. From
            // Maximized or Minimized it returns to Normal.
            if(this.WindowState == WindowState.Normal) {
                switch(this.ResizeMode) {
                case ResizeMode.CanResizeWithGrip:
                case ResizeMode.CanResize:
                    this.WindowState = WindowState.Maximized;

                    break;
                }
            }
            else {
                this.WindowState = WindowState.Normal;
            }
        }

        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        #endregion

        #region Navigational Actions

        /// <summary>
        /// Tells the current top page it is leaving, shows the new page, and then stacks it so that
        /// Back can return.
        /// </summary>
        public void Push(IDisplayedContent page) {
            if(Pages.Count > 0) {
                Pages[Pages.Count - 1].ContentDisappeared();
            }

            page.ContentAppeared();

            this.ContentFrame.Content = page;
            this.MenuItemFrame.Content = page.MenuItem;

            Pages.Add(page);

            UpdateStack();
        }

        /// <summary>
        /// Clears the whole stack, notifying only the old top page, so the new page becomes the
        /// single entry and Back is disabled. Unlike Push, ContentAppeared is called after the
        /// frames and the stack are updated.
        /// </summary>
        public void Replace(IDisplayedContent page) {
            if(Pages.Count > 0) {
                Pages[Pages.Count - 1].ContentDisappeared();
                Pages.RemoveRange(0, Pages.Count);
            }

            ContentFrame.Content = page;
            MenuItemFrame.Content = page.MenuItem;

            Pages.Add(page);
            page.ContentAppeared();

            UpdateStack();
        }

        /// <summary>
        /// Removes the top page and re-shows the one beneath it. Popping the last page leaves both
        /// frames empty, and an empty stack stays empty.
        /// </summary>
        public void Pop() {
            if(Pages.Count != 0) {
                Pages[Pages.Count - 1].ContentDisappeared();
                Pages.RemoveAt(Pages.Count - 1);
            }

            if(Pages.Count != 0) {
                var page = Pages.Last();

                page.ContentAppeared();

                ContentFrame.Content = page;
                MenuItemFrame.Content = page.MenuItem;
            }
            else {
                ContentFrame.Content = null;
                MenuItemFrame.Content = null;
            }

            UpdateStack();
        }

        /// <summary>
        /// Syncs the header, detail text, frames and back button with the top page; a null or empty
        /// title or detail hides its text block. With no pages the header and detail are left as
        /// they were.
        /// </summary>
        void UpdateStack() {
            if(Pages.Count >= 1) {
                var page = Pages.Last();

                if(page.NavigationTitle != null && page.NavigationTitle.Length > 0) {
                    HeaderTextBlock.Text = page.NavigationTitle;
                    HeaderTextBlock.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    HeaderTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                }

                if(page.NavigationDetail != null && page.NavigationDetail.Length > 0) {
                    DetailTextBlock.Text = page.NavigationDetail;
                    DetailTextBlock.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    DetailTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                }

                ContentFrame.Content = page;
                MenuItemFrame.Content = page.MenuItem;
            }

            BackButton.IsEnabled = Pages.Count >= 2;

            // Two or more pages means there is somewhere to go back to, shown with the brighter
            // icon.
            if(Pages.Count >= 2) {
                var uriWhite = FileManager.GetAssetUri("menu-back-shiny.png");

                BackButton.IsEnabled = true;
                BackButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(uriWhite);
            }
            else {
                var uriGray = FileManager.GetAssetUri("menu-back-light.png");

                BackButton.IsEnabled = false;
                BackButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(uriGray);
            }
        }

        /// <summary>
        /// Swaps out the window's entire content. DismissModalContent restores the normal layout by
        /// putting RootGrid back as the content.
        /// </summary>
        public void PresentModalContent(object content) {
            this.Content = content;
        }

        public void DismissModalContent() {
            this.Content = RootGrid;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) {
            Pop();
        }

        #endregion

        /// <summary>
        /// When the registry fix is required, the user may save a generated .reg file, but scanning
        /// is not started; only the else branch starts a scan.
        /// </summary>
        private void TryScanOrNotifyAboutSecurityFix() {
            const string CAPTOSUITE_UUID = "{EB63EC2E-CB5F-4897-8FA9-5E1607859AB9}";

            if(BoardSecurityFix.IsExecutableRegistryFixRequired(CAPTOSUITE_UUID)) {
                var caption = "System fix required";
                var result = MessageBox.Show(
                string.Format("Your are using Creators Update or above version of Windows(tm). In order to access your board, please save generated file, run and accept proposed changes, unpair and pair again connected gloves, restart suite. Your version of Windows is {0}.", BoardSecurityFix.SystemVersion), caption, MessageBoxButton.OKCancel);

                if(result == MessageBoxResult.OK) {
                    var saveFileDialog = new SaveFileDialog {
                        Filter = "Registry files (*.reg)|*.reg",
                        FilterIndex = 0,
                        RestoreDirectory = true
                    };
                    var dialogResult = saveFileDialog.ShowDialog();

                    if(dialogResult == true) {
                        // Writes the generated text as UTF-8 bytes into the file the dialog
                        // opened.
                        using(var stream = saveFileDialog.OpenFile()) {
                            var content = BoardSecurityFix.GenerateExecutableRegistryFix(CAPTOSUITE_UUID);
                            var bytes = System.Text.Encoding.UTF8.GetBytes(content);

                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            else {
                BoardSuite.Suite.StartScan();
            }
        }
    }
}
