using System.Windows.Controls;

namespace ElraRia
{
    /// <summary>
    /// Shown over the window while the boards are tared: the countdown, then the running tare.
    /// </summary>
    public partial class TareProcessView : UserControl
    {
        public TareProcessView()
        {
            InitializeComponent();
        }

        public void NotifyUpcomingCalibration(int seconds)
        {
            StatusTextBlock.Text = $"Taring starts in {seconds} s";
        }

        public void NotifyRunningCalibration()
        {
            StatusTextBlock.Text = "Taring...";
        }
    }
}
