using System;
using System.Windows;
using System.Windows.Controls;

namespace ElraRia
{
    /// <summary>
    /// A range from RangeStart to RangeStop with a selected part; Mode tells which edges of the
    /// selection the user may move.
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        private bool isUpdating;

        public event RangeSelectionChangedEventHandler RangeSelectionChanged;

        public RangeSlider()
        {
            InitializeComponent();
            UpdateUI();
        }

        private long rangeStart;
        private long rangeStop = 100;
        private long rangeStartSelected;
        private long rangeStopSelected = 100;
        private RangeMode mode;

        public long RangeStart { get => rangeStart; set { rangeStart = value; UpdateUI(); } }
        public long RangeStop { get => rangeStop; set { rangeStop = value; UpdateUI(); } }
        public long RangeStartSelected { get => rangeStartSelected; set { rangeStartSelected = value; UpdateUI(); } }
        public long RangeStopSelected { get => rangeStopSelected; set { rangeStopSelected = value; UpdateUI(); } }
        public RangeMode Mode { get => mode; set { mode = value; UpdateUI(); } }

        public bool IsDividerHidden
        {
            get => Divider.Visibility != Visibility.Visible;
            set => Divider.Visibility = value ? Visibility.Hidden : Visibility.Visible;
        }

        private void UpdateUI()
        {
            isUpdating = true;
            foreach (var slider in new[] { StartSlider, StopSlider })
            {
                slider.Minimum = rangeStart;
                slider.Maximum = rangeStop;
            }
            StartSlider.Value = rangeStartSelected;
            StopSlider.Value = rangeStopSelected;
            StartSlider.IsEnabled = mode != RangeMode.Right;
            StopSlider.IsEnabled = mode != RangeMode.Left;
            StopSlider.Visibility = mode == RangeMode.Left ? Visibility.Hidden : Visibility.Visible;
            isUpdating = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUpdating || !IsInitialized)
            {
                return;
            }
            // The edge that the mode does not let the user move keeps its value.
            long start = mode == RangeMode.Right ? rangeStartSelected : (long)StartSlider.Value;
            long stop = mode == RangeMode.Left ? rangeStopSelected : (long)StopSlider.Value;
            rangeStartSelected = Math.Min(start, stop);
            rangeStopSelected = Math.Max(start, stop);
            RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs(rangeStartSelected, rangeStopSelected));
        }
    }
}
