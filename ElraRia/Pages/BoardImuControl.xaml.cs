using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ElraRia.VM;

namespace ElraRia.Pages
{
    /// <summary>
    /// The board's IMU filter commands, each followed by a commit.
    /// </summary>
    public partial class BoardImuControl : UserControl
    {
        public BoardItem Board;

        public BoardImuControl()
        {
            InitializeComponent();
        }

        private async Task RunAsync(Func<Task> command, string done)
        {
            try
            {
                await command();
                await Board.Peripheral.CommitBoardAsync();
                MainWindow.Current.ShowMessage(done, ToastType.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine("IMU command exception: " + ex.Message);
                MainWindow.Current.ShowMessage("Failed to send the command. Please check your board.", ToastType.Error);
            }
        }

        private async void ResetFilterButton_Click(object sender, RoutedEventArgs e)
        {
            await RunAsync(() => Board.Peripheral.ResetFilterAsync(), "The filter was reset.");
        }

        private async void CalibrateGyroButton_Click(object sender, RoutedEventArgs e)
        {
            await RunAsync(() => Board.Peripheral.CalibrateGyroAsync(), "The gyroscope was calibrated.");
        }

        private async void CalibrateBaroButton_Click(object sender, RoutedEventArgs e)
        {
            await RunAsync(() => Board.Peripheral.CalibrateBaroAsync(), "The barometer was calibrated.");
        }
    }
}
