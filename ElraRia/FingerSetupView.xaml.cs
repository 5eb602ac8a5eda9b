/*
 * Edits the key triggers of one finger sensor at a time. The user picks a sensor and one of two
 * triggers, and the page shows a live reading and the calibration state. Sensor combo positions
 * map to assembly indices through the descriptors captured at construction, and that index selects
 * entries in setup.Sensors, model.States and the calibration detector's arrays. Trigger edits flow
 * from TriggerPanel into the shared FingerSetup. That setup is handed to the board whenever it
 * raises DataRequested and again when the page disappears. Calibration shows an overlay page and,
 * on success, stores the detected range in the sensor's link.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElraRia.VM;
using SolvoMex.Base;
using SolvoMex.Net.Board;

namespace ElraRia
{
    public partial class FingerSetupView : Page, IDisplayedContent
    {
        /// <summary>
        /// Selects which message UpdateWarningUI shows. Success hides the panel.
        /// </summary>
        enum Warning
        {
            Success,
            StreamFailure,
            FingerNotCalibrated,
        }

        readonly BoardItem board;
        readonly FingerSetupModel model;
        readonly FingerSetup setup;
        
        /// <summary>
        /// Sensor assembly index, not the combo position. It indexes setup.Sensors, model.States,
        /// TryFindSensor and the detector's value arrays.
        /// </summary>
        int sensorIndex;
        /// <summary>
        /// 0 for the Primary trigger, 1 for the Secondary one, matching the trigger combo's items.
        /// </summary>
        int triggerIndex;

        object menuItem;

        /// <summary>
        /// Snapshot of the assembly's sensors taken at construction. Combo positions index into
        /// this array.
        /// </summary>
        ExternalSensor[] sensorDescriptors;

        public object MenuItem
        {
            get
            {
                return menuItem;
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
                return "Finger Setup";
            }
        }

        /// <summary>
        /// The model handler is attached before InitializeComponent, which is why the UI update
        /// methods check IsInitialized. TriggerPanel is switched to the percent range before its
        /// PropertyChanged handler is attached.
        /// </summary>
        public FingerSetupView(BoardItem board)
        {
            this.board = board;

            sensorDescriptors = board.UserInfo.SensorAssembly.Sensors.ToArray();
            model = new FingerSetupModel(board);
            model.PropertyChanged += Model_PropertyChanged;
            setup = model.Setup;

            InitializeComponent();

            menuItem = new Pages.OverallFingerStateButton(model);

            TriggerPanel.ConfigureForFingerTrigger();
            TriggerPanel.PropertyChanged += TriggerPanel_PropertyChanged;
        }

        /// <summary>
        /// Hands the page's current setup to the board whenever the board asks for data while the
        /// page is shown.
        /// </summary>
        void Board_DataRequested(BoardItem sender)
        {
            board.FingerSetup = setup;
        }

        void TriggerPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TriggerPanel.Trigger))
            {
                UpdateTriggerModel();
            }
        }

        /// <summary>
        /// Setting ItemsSource and SelectedIndex raises the SelectionChanged handlers, which set
        /// sensorIndex and triggerIndex and refresh the UI. The sensor combo is filled first, so a
        /// sensor is chosen before the trigger UI reads it.
        /// </summary>
        public async void ContentAppeared()
        {
            board.DataRequested += Board_DataRequested;
            SensorComboBox.ItemsSource = sensorDescriptors;
            SensorComboBox.SelectedIndex = 0;

            TriggerComboBox.ItemsSource = new[] { "Primary", "Secondary" };
            TriggerComboBox.SelectedIndex = 0;
            try
            {
                await board.RequestStreamAsync(BoardStreamType.Sensors);
            }
            catch
            {
                UpdateWarningUI(Warning.StreamFailure);
            }
        }

        /// <summary>
        /// The setup is written to the board after the release attempt, even when the release
        /// failed.
        /// </summary>
        public async void ContentDisappeared()
        {
            board.DataRequested -= Board_DataRequested;
            try
            {
                await board.ReleaseStreamAsync(BoardStreamType.Sensors);
            }
            catch
            {
                UpdateWarningUI(Warning.StreamFailure);
            }
            board.FingerSetup = setup;
        }

        /// <summary>
        /// Returns early until InitializeComponent has finished, because it touches named elements.
        /// An uncalibrated sensor disables the live bar and shows the calibration warning.
        /// </summary>
        void UpdateCalibrationNoticeUI()
        {
            if (!IsInitialized)
            {
                return;
            }

            var sensor = setup.Sensors[sensorIndex];

            if (sensor.Info.IsCalibrated)
            {
                LiveValueProgressBar.IsEnabled = true;
                UpdateWarningUI(Warning.Success);
            }
            else
            {
                LiveValueProgressBar.IsEnabled = false;
                UpdateWarningUI(Warning.FingerNotCalibrated);
            }
        }

        /// <summary>
        /// The state is treated as a fraction and scaled by 100 for the bar; for example, 0.42
        /// becomes 42. The force is shown as formatted text.
        /// </summary>
        void UpdateLiveValueUI(float force, float state)
        {
            if (!IsInitialized)
            {
                return;
            }

            var formatter = new BoardValueFormatter();

            LiveValueProgressBar.Value = state * 100.0;
            LiveValueValueTextBlock.Text = formatter.Format(force);
        }

        /// <summary>
        /// Copies the sensor links, changes the selected link's trigger, stores the link back into
        /// the copy and reassigns the whole array. The change therefore reaches the setup through
        /// the Sensors setter rather than through the element that was read.
        /// </summary>
        void UpdateTriggerModel()
        {
            var sensors = setup.Sensors.ToArray();
            var sensorLink = sensors[sensorIndex];
            var sensor = board.UserInfo.SensorAssembly.TryFindSensor(sensorIndex);
            // Converts the panel's percent range to the sensor's fractional range, mirrored when
            // the sensor reports inverted values.
            var trigger = TriggerPanel.FingerTrigger(sensor.IsValueInverted);

            sensorLink.SetKeyTrigger(trigger, triggerIndex);
            sensors[sensorIndex] = sensorLink;

            setup.Sensors = sensors;
        }

        /// <summary>
        /// The reverse of UpdateTriggerModel: it loads the stored trigger into the panel in
        /// percent. If the panel raises a Trigger change for this, the handler writes the converted
        /// trigger back through UpdateTriggerModel.
        /// </summary>
        void UpdateTriggerUI()
        {
            if (!IsInitialized)
            {
                return;
            }

            var sensorLink = setup.Sensors[sensorIndex];
            var sensor = board.UserInfo.SensorAssembly.TryFindSensor(sensorIndex);
            var trigger = sensorLink.GetKeyTrigger(triggerIndex);
            
            TriggerPanel.SetFingerTrigger(trigger, sensor.IsValueInverted);
        }

        /// <summary>
        /// Resets the live readout to zero until the next States update arrives for the newly
        /// chosen sensor.
        /// </summary>
        void UpdateSensorUI()
        {
            UpdateTriggerUI();
            UpdateLiveValueUI(0, 0);
            UpdateCalibrationNoticeUI();
        }

        /// <summary>
        /// Looks up the descriptor shown at this combo position and returns its index within the
        /// sensor assembly.
        /// </summary>
        int GetSensorIndex(int selectedIndex)
        {
            var sensorDescriptor = sensorDescriptors[selectedIndex];

            return board.UserInfo.SensorAssembly.FindIndex(sensorDescriptor);
        }

        /// <summary>
        /// Only the two trigger choices exist, so a position of 2 or more throws. Other values are
        /// returned unchanged.
        /// </summary>
        int GetTriggerIndex(int selectedIndex)
        {
            if (selectedIndex >= 2)
            {
                throw new IndexOutOfRangeException();
            }
            else
            {
                return selectedIndex;
            }
        }

        #region Event Handlers

        /// <summary>
        /// A negative SelectedIndex, meaning the selection was cleared, leaves the current sensor
        /// in place.
        /// </summary>
        void SensorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;
            if (box.SelectedIndex >= 0)
            {
                sensorIndex = GetSensorIndex(box.SelectedIndex);

                UpdateSensorUI();
            }
        }

        void TriggerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;

            triggerIndex = GetTriggerIndex(box.SelectedIndex);
            
            UpdateTriggerUI();
        }

        /// <summary>
        /// Only a States change refreshes the readout, and only for the sensor currently shown.
        /// </summary>
        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(model.States) && sensorIndex >= 0)
            {
                var state = model.States[sensorIndex];
                UpdateLiveValueUI(state.Force, state.Value);
            }
        }

        /// <summary>
        /// Builds a calibration view model for the selected finger sensor and shows its page in
        /// OverlayFrame on top of the setup controls.
        /// </summary>
        void CalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            var sensor = board.UserInfo.SensorAssembly.TryFindSensor(sensorIndex) as FingerSensor;
            var calibrationType = sensor.ToCalibrationType();
            var calibrationSensor = sensor.ToCalibrationSensor();
            var viewModel = new VM.FingerCalibrationModel(board, calibrationType, calibrationSensor);
            var content = new Pages.FingerCalibrationPage(viewModel);
            var detector = viewModel.Detector;

            OverlayFrame.Content = content;
            OverlayFrame.Visibility = Visibility.Visible;

            // The overlay stays up until the detector's pass ends; the outcome is reported by
            // toast either way.
            detector.PropertyChanged += (o, propertyArgs) =>
            {
                var property = propertyArgs.PropertyName;
                // Any status other than Detection means the pass has ended, with either a result
                // or a failure.
                if (property == nameof(detector.Status) && detector.Status != SensorValueDetectorStatus.Detection)
                {
                    var success = false;
                    if (detector.Status == SensorValueDetectorStatus.Detected)
                    {
                        var sensors = setup.Sensors.ToArray();
                        var link = sensors[sensorIndex];
                        var info = link.Info;

                        // The sensor info is reset before the detected range is applied, so no
                        // values from an earlier calibration remain.
                        info.Reset(SensorConfiguration.Reset);
                        info.MinValue = detector.DetectedMinValue[sensorIndex];
                        info.MaxValue = detector.DetectedMaxValue[sensorIndex];

                        link.Info = info;

                        // The new range is kept only if the info counts as calibrated with it;
                        // otherwise the setup is left unchanged and the error toast follows.
                        if (link.Info.IsCalibrated)
                        {
                            sensors[sensorIndex] = link;
                            setup.Sensors = sensors;

                            var message = $"Sensor was successfully calibrated";
                            MainWindow.Current.ShowMessage(message, ToastType.Information);
                            success = true;
                        }
                    }

                    if (!success)
                    {
                        var message = $"Unable to calibrate the sensor";
                        MainWindow.Current.ShowMessage(message, ToastType.Error);
                    }

                    // The overlay is removed after either outcome. The trigger panel and notice
                    // are then refreshed, because the calibration state may have changed.
                    OverlayFrame.Content = null;
                    OverlayFrame.Visibility = Visibility.Hidden;

                    UpdateTriggerUI();
                    UpdateCalibrationNoticeUI();
                }
            };

            detector.Start();
        }
        #endregion

        #region UI Update Methods

        /// <summary>
        /// Both failure warnings set their text and show the panel. Success hides it with Hidden,
        /// so it keeps its layout space.
        /// </summary>
        void UpdateWarningUI(Warning warning)
        {
            switch (warning)
            {
                case Warning.StreamFailure:
                    WarningTextBlock.Text = $"Engine was not able to start listening stream." +
                        $" Please try to reconnect your board.";
                    WarningPanel.Visibility = Visibility.Visible;
                    break;
                case Warning.FingerNotCalibrated:
                    WarningTextBlock.Text = $"Your sensor is not calibrated." +
                        $" To continue work please calibrate it.";
                    WarningPanel.Visibility = Visibility.Visible;
                    break;
                case Warning.Success:
                    WarningPanel.Visibility = Visibility.Hidden;
                    break;
            }
        }
        #endregion
    }
}
