/*
 * View model for the home screen's upload-setup tile, bound through INotifyPropertyChanged. The
 * Board setter moves the PropertyChanged subscription to the new board and recomputes the text,
 * enabled state and colors. Later changes to the board's Status or IsSetupChanged are posted to
 * the SynchronizationContext captured in the constructor. The matching update therefore runs
 * there, and not on the thread that raised the event.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SolvoMex.Net.Dongle;
using System.Threading;

namespace ElraRia
{
    public class HomeBoardUploadItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The setter removes the handler from the previous board first, so each assigned board has
        /// at most one subscription from this item.
        /// </summary>
        BoardItem board;
        public BoardItem Board
        {
            get { return this.board; }
            set
            {
                if (this.board != null)
                {
                    this.board.PropertyChanged -= Board_PropertyChanged;
                }
                this.board = value;
                if (this.board != null)
                {
                    board.PropertyChanged += Board_PropertyChanged;
                }
                UpdateText();
                UpdateState();
                UpdateColor();
            }
        }
        
        public HomeBoardUploadItem()
        {
            // Captured on the constructing thread; when there is none, board changes after
            // construction are not reflected.
            this.syncContext = SynchronizationContext.Current;
            UpdateText();
            UpdateState();
            UpdateColor();
        }

        Brush GetSolidBrush(string color)
        {
            // Parses a color string such as "#FFFFFF" into a new brush on each call.
            var sb = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            return sb;
        }
        
        public bool IsEnabled { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }
        public Brush Background { get; private set; }
        public Brush Foreground { get; private set; }
        public ImageSource Icon { get; private set; }

        void UpdateText()
        {
            this.Title = "Upload setup";
            // Shows the board title, or "No board" when none is set.
            this.Detail = this.board?.Title ?? "No board";
            NotifyPropertyChanged("Detail");
        }

        void UpdateState()
        {
            // Enabled only while the board reports Working; a null board is not Working and
            // disables the tile.
            this.IsEnabled = this.board?.Status is BoardItemStatus.Working;
            NotifyPropertyChanged("IsEnabled");
        }

        void UpdateColor()
        {
            var baseIcon = new System.Windows.Media.Imaging.BitmapImage(Asset.FileUri("icon-save.png"));
            var baseIconBitmap = BitmapConverter.ToBitmap(baseIcon);
            System.Drawing.Color color;
            // The comparison with true also covers a null board, which falls to the second branch.
            if (this.board?.IsSetupChanged == true)
            {
                this.Background = GetSolidBrush("#BD2031");
                this.Foreground = GetSolidBrush("#FFFFFF");
                // The icon is colorized white on this branch and black on the other, matching the
                // color of the foreground brush.
                color = System.Drawing.Color.FromArgb(255, 255, 255);
            }
            else
            {
                this.Background = GetSolidBrush("#BBD80A");
                this.Foreground = GetSolidBrush("#000000");
                color = System.Drawing.Color.FromArgb(0, 0, 0);
            }

            // The icon asset is loaded and recolored on every call, so each update yields a new
            // Icon object.
            this.Icon = BitmapConverter.ToBitmapSource(BitmapProcessor.Colorize(baseIconBitmap, color));
            NotifyPropertyChanged("Background");
            NotifyPropertyChanged("Foreground");
            NotifyPropertyChanged("Icon");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        readonly SynchronizationContext syncContext;
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        void Board_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other board properties are ignored.
            if (e.PropertyName == nameof(BoardItem.Status))
            {
                // Post runs the update asynchronously on the captured context; with no context,
                // nothing runs.
                syncContext?.Post((state) => { UpdateState(); }, null);
            } else if (e.PropertyName == nameof(BoardItem.IsSetupChanged))
            {
                syncContext?.Post((state) => { UpdateColor(); }, null);
            }
        }
    }
}
