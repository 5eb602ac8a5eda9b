using System.Windows;
using System.Windows.Controls;
using SolvoMex.Base;
using ElraRia.VM;

namespace ElraRia.Pages
{
    /// <summary>
    /// One-step calibration of all fingers: one detector pass, then every calibrated slot's range
    /// into the model's setup; the sensors' states are shown live.
    /// </summary>
    public partial class FingersSetupPage : Page, IDisplayedContent
    {
        public FingerSetupModel Model { get; }

        public FingersSetupPage(FingerSetupModel model)
        {
            Model = model;
            InitializeComponent();
        }

        public string NavigationTitle => Model.Board.Title;
        public string NavigationDetail => "Calibrate All Fingers";
        public object MenuItem => null;

        public async void ContentAppeared()
        {
            try
            {
                await Model.Board.RequestStreamAsync(BoardStreamType.Sensors);
            }
            catch
            {
                MainWindow.Current.ShowMessage("Engine was not able to start listening stream.", ToastType.Error);
            }
        }

        public async void ContentDisappeared()
        {
            try
            {
                await Model.Board.ReleaseStreamAsync(BoardStreamType.Sensors);
            }
            catch
            {
            }
        }

        private void CalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            var detector = new SensorValueDetector(Model.Board);
            CalibrationButton.IsEnabled = false;

            detector.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(detector.Progress))
                {
                    CalibrationProgressBar.Value = detector.Progress;
                }
                else if (args.PropertyName == nameof(detector.Status) && detector.Status != SensorValueDetectorStatus.Detection)
                {
                    CalibrationButton.IsEnabled = true;
                    int calibrated = Model.ApplyCalibration(detector);
                    if (calibrated > 0)
                    {
                        MainWindow.Current.ShowMessage($"{calibrated} sensors were calibrated", ToastType.Information);
                    }
                    else
                    {
                        MainWindow.Current.ShowMessage("Unable to calibrate the sensors", ToastType.Error);
                    }
                }
            };

            detector.Start();
        }
    }
}
