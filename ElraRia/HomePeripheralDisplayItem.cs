/*
 * Row model for a connected device on the home screen: a Bluetooth board fiber peripheral, a USB
 * dongle peripheral or a dongle bootloader. Title and Icon are rebuilt on each read from whichever
 * device field is set, checked in that order. Setting a device therefore raises change
 * notifications, and bindings read both values again. For a board peripheral, the board it is
 * paired with in the shared BoardSuite is cached and appended to the title, and suite changes look
 * up that pairing again.
 */
using SolvoMex.Net.Dongle;
using SolvoMex.Net.Board;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolvoMex.Base;

namespace ElraRia
{
    public class HomePeripheralDisplayItem : INotifyPropertyChanged
    {
        BoardSuite suite;

        /// <summary>
        /// Repeats the pairing lookup on each suite change, and raises Title only when the paired
        /// board differs by reference from the cached one.
        /// </summary>
        void OnSuitePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pairedBoard = this.suite.PairedBoardOfPeripheral(this.boardPeripheral);
            if (this.board != pairedBoard)
            {
                this.board = pairedBoard;
                NotifyPropertyChanged("Title");
            }
        }

        IBoardFiberPeripheral boardPeripheral;
        public IBoardFiberPeripheral BoardPeripheral
        {
            get { return this.boardPeripheral; }
            set
            {
                // Resolves the paired board when the peripheral is assigned; clearing the
                // peripheral clears the board.
                this.boardPeripheral = value;
                if (this.boardPeripheral != null)
                {
                    this.board = this.suite.PairedBoardOfPeripheral(this.boardPeripheral);
                }
                else
                {
                    this.board = null;
                }
                NotifyPropertyChanged("Title");
                NotifyPropertyChanged("Icon");
            }
        }

        IDonglePeripheral donglePeripheral;
        public IDonglePeripheral DonglePeripheral
        {
            get { return this.donglePeripheral;}
            set
            {
                // Leaves the cached board alone; only board-peripheral assignments and suite
                // changes update it.
                this.donglePeripheral = value;
                NotifyPropertyChanged("Title");
                NotifyPropertyChanged("Icon");
            }
        }

        IDongleBootloader dongleBootloader;
        public IDongleBootloader DongleBootloader
        {
            get { return this.dongleBootloader; }
            set
            {
                this.dongleBootloader = value;
                NotifyPropertyChanged("Title");
                NotifyPropertyChanged("Icon");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public HomePeripheralDisplayItem(BoardSuite suite)
        {
            this.suite = suite;
            // A weak subscription, so the shared suite does not keep discarded rows alive.
            PropertyChangedEventManager.AddHandler(this.suite, OnSuitePropertyChanged, "");
        }

        /// <summary>
        /// Binds the row to the shared BoardSuite.Suite.
        /// </summary>
        public HomePeripheralDisplayItem() : this(BoardSuite.Suite)
        {
        }

        /// <summary>
        /// Board paired with boardPeripheral, or null; its title is appended to the row title when
        /// it is set.
        /// </summary>
        BoardItem board;
        string PrepareTitle()
        {
            string title = null;
            // Order of precedence: board peripheral, then dongle peripheral, then bootloader. With
            // none set, the title is null.
            if (this.boardPeripheral != null)
            {
                title = this.boardPeripheral.Name;
            }
            else if (this.donglePeripheral != null)
            {
                title = this.donglePeripheral.ToString();
            }
            else if (this.dongleBootloader != null)
            {
                title = this.dongleBootloader.ToString();
            }
            if (this.board != null && title != null)
            {
                // For example, a peripheral named "Sensor" paired with a board titled "Left" gives
                // "Sensor (Left)".
                return $"{title} ({this.board.Title})";
            }
            else
            {
                return title;
            }
        }
        ImageSource PrepareIcon()
        {
            string name = null;
            if (this.boardPeripheral != null)
            {
                name = "icon-bluetooth.png";
            }
            else if (this.donglePeripheral != null)
            {
                name = "icon-usb.png";
            }
            else if (this.dongleBootloader != null)
            {
                name = "icon-upload-firmware.png";
            }

            // With no device set, the icon is null.
            if (name != null)
            {
                var baseIcon = new System.Windows.Media.Imaging.BitmapImage(Asset.FileUri(name));
                var baseIconBitmap = BitmapConverter.ToBitmap(baseIcon);
                // The asset is converted to a bitmap and back with no recoloring, unlike the
                // upload tile.
                return BitmapConverter.ToBitmapSource((baseIconBitmap));
            }
            return null;
        }
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public string Title
        {
            // Computed on each read, so a Title notification leads to a fresh PrepareTitle call.
            get
            {
                return PrepareTitle();
            }
        }

        public ImageSource Icon
        {
            get
            {
                return PrepareIcon();
            }
        }
    }
}
