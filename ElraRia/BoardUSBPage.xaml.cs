/*
 * Shows the USB connection state of a board, and uploads a chosen .bin firmware file to it through
 * the dongle bootloader. A 500 ms timer, started in SetupHidStack and restarted by
 * ContentAppeared, runs discovery on thread-pool threads. The first peripheral and the first
 * bootloader found are stored once each and then reused, and the labels are refreshed through the
 * Dispatcher. The upload button reads the file, reboots a running board into its bootloader when
 * no bootloader is known yet, waits up to about five seconds for one, and then sends the bytes.
 * UpdateUI derives every label, and the button's enabled state, from the two device fields and the
 * chosen file name.
 */
using SolvoMex.Net.Dongle;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Markup;
using NLog;
using System.Timers;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Threading;
using SolvoMex.Net.Errors;

namespace ElraRia
{
    /// <summary>
    /// Interaction logic for BoardUSBPage
    /// </summary>
    public partial class BoardUSBPage : Page, IDisplayedContent
    {
        /// <summary>
        /// Shared instance taken from DongleFlasher.Flasher; it performs the discovery calls.
        /// </summary>
        DongleFlasher flasher;

        /// <summary>
        /// Assigned only by whichever discovery wins the CompareExchange; cleared only when the
        /// board is rebooted into its bootloader for an upload.
        /// </summary>
        IDonglePeripheral peripheral;
        /// <summary>
        /// Never cleared once set, so later bootloader discoveries return straight away.
        /// </summary>
        IDongleBootloader bootloader;

        /// <summary>
        /// Path chosen in the file dialog; null until one is picked.
        /// </summary>
        string fileName;

        System.Timers.Timer lookupTimer;

        const double bootloaderTimeout = 5; // 5 seconds

        public BoardUSBPage()
        {
            InitializeComponent();

            SetupHidStack();

            UpdateUI();

            // Sets the progress bar to 0, since no bootloader is known yet.
            UpdateBootProgressUI();

            // Starts a first peripheral lookup without waiting for the first timer tick; the
            // constructor does not await it.
            SetupAsync();
        }

        async void SetupAsync()
        {
            await DiscoverPeripheralAsync();
        }

        void SetupHidStack()
        {
            this.flasher = DongleFlasher.Flasher;

            // Polls every 500 ms on a thread-pool thread while the page is shown; ContentDisappeared
            // stops it and ContentAppeared starts it again.
            this.lookupTimer = new System.Timers.Timer(500) { AutoReset = true };
            this.lookupTimer.Elapsed += async delegate (object sender, ElapsedEventArgs e)
            {
                // Ticks can overlap when a discovery runs past 500 ms; the CompareExchange calls
                // in the discovery methods keep each field from being assigned twice.
                await DiscoverDevicesAsync();
            };
            this.lookupTimer.Start();
        }

        void StopHidStack()
        {
            this.lookupTimer.Stop();
        }

        async Task DiscoverBootloaderAsync()
        {
            if (this.bootloader != null)
            {
                return;
            }

            await this.flasher.DiscoverDongleBootloadersAsync();
            var bootloader = flasher.DiscoveredBootloaders.FirstOrDefault();
            // Taken only while no concurrent discovery has taken one, so it is subscribed and
            // connected once.
            if (bootloader != null && Interlocked.CompareExchange(ref this.bootloader, bootloader, null) == null)
            {
                bootloader.PropertyChanged += Bootloader_PropertyChanged;

                bootloader.Connect();
            }

            // The labels belong to the UI thread, and this runs on timer or Task.Run threads, so
            // the update is marshalled with Dispatcher.Invoke.
            this.Dispatcher.Invoke(delegate
            {
                UpdateUI();
                UpdateBootProgressUI();
            });
        }

        async Task DiscoverPeripheralAsync()
        {
            // Discovery runs only while no peripheral is held, for example after the upload button
            // drops it.
            if (this.peripheral == null)
            {
                await this.flasher.DiscoverDonglePeripheralsAsync();

                var peripheral = this.flasher.DiscoveredPeripherals.FirstOrDefault();
                if (peripheral != null && Interlocked.CompareExchange(ref this.peripheral, peripheral, null) == null)
                {
                    peripheral.Connect();
                    // Asks the board for its firmware version, which UpdateUI later reads from
                    // FirmwareVersion.
                    peripheral.ReadFirmwareVersion();
                }
            }
        }

        async Task DiscoverDevicesAsync()
        {
            // The peripheral lookup comes first, then the bootloader lookup, each awaited, so one
            // tick does not run them in parallel.
            await DiscoverPeripheralAsync();
            await DiscoverBootloaderAsync();

            this.Dispatcher.Invoke(delegate
            {
                UpdateUI();
            });
        }

        void UpdateUI()
        {
            // A peripheral takes precedence: with both devices known, the status reads "Board is
            // connected". In the bootloader branch, the firmware label keeps its last text.
            if (this.peripheral != null)
            {
                this.ConnectionStatusTextBlock.Text = "Board is connected";
                this.FirmwareVersionTextBlock.Text = this.peripheral.FirmwareVersion;
                this.SerialNumberTextBlock.Text = this.peripheral.SerialNumber;

            } else if (this.bootloader != null)
            {
                this.ConnectionStatusTextBlock.Text = "Bootloader detected";
                this.SerialNumberTextBlock.Text = this.bootloader.SerialNumber;

            }
            else
            {
                this.ConnectionStatusTextBlock.Text = "No USB connection";
                this.FirmwareVersionTextBlock.Text = "Firmware not received";
                this.SerialNumberTextBlock.Text = "Serial not received";
            }

            this.OpenFileTextBox.Text = fileName;

            // A null or empty name keeps the boot button disabled.
            var fileNonempty = false;
            if (fileName != null && fileName.Length > 0)
            {
                fileNonempty = true;
            }

            var isBusy = false;
            if (this.bootloader != null)
            {
                // Only Uploading counts as busy; every state other than Waiting and Uploading is
                // shown as done.
                switch (this.bootloader.BootStatus)
                {
                    case DongleBootStatus.Waiting:
                        this.BootProgressTextBlock.Text = "Waiting for DFU mode";
                        isBusy = false;
                        break;

                    case DongleBootStatus.Uploading:
                        this.BootProgressTextBlock.Text = "Uploading in progress...";
                        isBusy = true;
                        break;

                    default:
                        this.BootProgressTextBlock.Text = "Uploading is done.";
                        isBusy = false;
                        break;
                }
            } else
            {
                this.BootProgressTextBlock.Text = "Waiting for DFU mode";
                isBusy = false;
            }

            // Enabled only when a file is chosen and no upload is in progress.
            this.BootFirmwareButton.IsEnabled = !isBusy && fileNonempty;
        }

        void UpdateBootProgressUI()
        {
            if (this.bootloader != null)
            {
                // The cast truncates: a BootProgress of 0.425 gives 42.
                var percentage = (int)(this.bootloader.BootProgress * 100);
                this.BootloaderProgressBar.Value = percentage;
            }
            else
            {
                this.BootloaderProgressBar.Value = 0;
            }
        }

        /// <summary>
        /// fileName is set only when the dialog returns true; the text box and the button pick it
        /// up at the next UpdateUI call, such as the next poll tick.
        /// </summary>
        void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog()
            {
                Filter = "Firmware files (*.bin)|*.bin",
                FilterIndex = 0,
                RestoreDirectory = true,
            };

            var result = openFileDialog1.ShowDialog();
            if (result == true)
            {
                fileName = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Each bootloader property change refreshes the progress bar on the UI thread; the status
        /// text follows at the next tick.
        /// </summary>
        void Bootloader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Dispatcher.Invoke(delegate
            {
                UpdateBootProgressUI();
            });
        }

        async Task WaitForBootloader()
        {
            // Integer division of ticks gives whole seconds. Starting at 100.9 s, startTime is
            // 100, and the loop ends once time reaches 105, about 4.1 s later, so the wait lasts
            // between 4 and 5 seconds.
            double startTime = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

            await Task.Run(async() =>
            {
                double time = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
                // Stops as soon as a bootloader is held or the time runs out, checking about every
                // 100 ms.
                while (this.bootloader == null && time < startTime + bootloaderTimeout)
                {
                    await DiscoverBootloaderAsync();
                    Thread.Sleep(100);
                    time = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
                }
            });
        }

        async void BootFirmwareButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (sender as Button);
            // Disabled for the whole upload so it cannot start twice; it is re-enabled at the end
            // whether or not a bootloader was found.
            button.IsEnabled = false;

            byte[] bytes;
            // Reads the whole file into memory before anything is sent.
            using (FileStream streamReader = new FileStream(this.fileName, FileMode.Open))
            {
                bytes = new byte[streamReader.Length];
                streamReader.Read(bytes, 0, bytes.Length);
            }

            // A board running normal firmware is switched to bootloader mode first; the peripheral
            // is dropped, so it is discovered again once it runs its new firmware.
            if (this.bootloader == null && this.peripheral != null)
            {
                this.peripheral.RebootToBootloader();
                this.peripheral.Disconnect();
                this.peripheral = null;
            }
            // Also runs when a bootloader is already held; in that case it returns at once.
            await WaitForBootloader();

            // If no bootloader appeared within the wait, nothing is uploaded.
            if (this.bootloader != null)
            {
                await this.bootloader.BootFirmwareAsync(bytes);
            }

            button.IsEnabled = true;
        }

        public void ContentAppeared()
        {
            // Restarts polling; SetupHidStack already started it for the first display.
            this.lookupTimer.Start();
        }

        public void ContentDisappeared()
        {
            // Stops further ticks; a discovery that is already running still completes.
            StopHidStack();
        }

        public object MenuItem => null;

        public string NavigationTitle => "Firmware update";

        public string NavigationDetail => null;
    }
}
