using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using SolvoMex.Base;
using SolvoMex.Net.Board;

namespace ElraRia.VM
{
    /// <summary>
    /// Live state of one sensor slot: the raw value, and where it lies within the sensor's
    /// calibrated range (0..1).
    /// </summary>
    public struct FingerSensorState
    {
        public float Force { get; set; }
        public float Value { get; set; }
    }

    /// <summary>
    /// A copy of the board's finger setup under edit, and the sensors' live states from the
    /// board's sensors stream. Changes are raised on the context the model was made on.
    /// </summary>
    public class FingerSetupModel : INotifyPropertyChanged
    {
        private readonly SynchronizationContext runContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public BoardItem Board { get; }

        public FingerSetup Setup { get; }

        public FingerSensorState[] States { get; private set; } = new FingerSensorState[BoardDescriptor.SensorsCount];

        public FingerSetupModel(BoardItem board)
        {
            Board = board;
            Setup = new FingerSetup(board.FingerSetup);
            runContext = SynchronizationContext.Current;
            board.Stream += Board_Stream;
        }

        /// <summary>
        /// Takes a detector pass's minimum and maximum into every slot whose range they make
        /// usable, from a reset configuration; returns how many slots were calibrated.
        /// </summary>
        public int ApplyCalibration(SensorValueDetector detector)
        {
            int calibrated = 0;
            if (detector.Status != SensorValueDetectorStatus.Detected)
            {
                return calibrated;
            }
            var sensors = Setup.Sensors.ToArray();
            for (int i = 0; i < sensors.Length && i < detector.DetectedMinValue.Length; i++)
            {
                var info = sensors[i].Info;
                info.Reset(SensorConfiguration.Reset);
                info.MinValue = detector.DetectedMinValue[i];
                info.MaxValue = detector.DetectedMaxValue[i];
                if (info.IsCalibrated)
                {
                    sensors[i].Info = info;
                    calibrated++;
                }
            }
            Setup.Sensors = sensors;
            return calibrated;
        }

        private void Board_Stream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.Sensors && e is BoardFloatSequenceEventArgs sequence)
            {
                var states = sequence.Value.Take(Setup.Sensors.Count).Select((force, i) =>
                {
                    var info = Setup.Sensors[i].Info;
                    float value = info.IsCalibrated ? Math.Clamp((force - info.MinValue) / (info.MaxValue - info.MinValue), 0f, 1f) : 0f;
                    return new FingerSensorState { Force = force, Value = value };
                }).ToArray();
                Post(() =>
                {
                    States = states;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(States)));
                });
            }
        }

        private void Post(Action action)
        {
            if (runContext != null)
            {
                runContext.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>
    /// The input axes of a board: a copy of its input axis setup under edit, the trigger of the
    /// selected axis (link n belongs to axis n) and the live tilt about that axis.
    /// </summary>
    public class InputAxisSetupModel : INotifyPropertyChanged
    {
        private readonly BoardItem board;
        private readonly SynchronizationContext runContext;
        private int selectedAxisIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public InputAxisDescriptor[] Axes { get; }

        public InputAxisSetup Setup { get; }

        /// <summary>
        /// Tilt about the selected axis in degrees.
        /// </summary>
        public double LiveValue { get; private set; }

        public InputAxisSetupModel(BoardItem board)
        {
            this.board = board;
            Axes = new InputAxisDescriptorProvider(board).Descriptors();
            Setup = new InputAxisSetup(board.InputAxisSetup);
            runContext = SynchronizationContext.Current;
            board.Stream += Board_Stream;
        }

        public int SelectedAxisIndex
        {
            get => selectedAxisIndex;
            set
            {
                selectedAxisIndex = value;
                NotifyPropertyChanged(nameof(SelectedAxisIndex));
                NotifyPropertyChanged(nameof(SelectedAxis));
                NotifyPropertyChanged(nameof(KeyTrigger));
            }
        }

        public InputAxisDescriptor SelectedAxis => Axes[selectedAxisIndex];

        public KeyTrigger KeyTrigger
        {
            get => Setup.TriggerLinks[selectedAxisIndex].PrimaryTrigger;
            set
            {
                var links = Setup.TriggerLinks.ToArray();
                links[selectedAxisIndex].PrimaryTrigger = value;
                links[selectedAxisIndex].IsEnabled = value.IsEnabled;
                links[selectedAxisIndex].RealAxis = SelectedAxis.RealAxis;
                Setup.TriggerLinks = links;
            }
        }

        /// <summary>
        /// Writes the edited setup back to the board.
        /// </summary>
        public void Commit()
        {
            board.InputAxisSetup = Setup;
        }

        private void Board_Stream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.Motion && e is BoardQuaternionEventArgs quaternion)
            {
                double degrees = MotionLinkDescriptor.RotationAbout(SelectedAxis.RealAxis, quaternion.Value) * 180.0 / Math.PI;
                void Update()
                {
                    LiveValue = degrees;
                    NotifyPropertyChanged(nameof(LiveValue));
                }
                if (runContext != null)
                {
                    runContext.Post(_ => Update(), null);
                }
                else
                {
                    Update();
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// What the calibration page shows while the detector measures one sensor.
    /// </summary>
    public class FingerCalibrationModel
    {
        public SensorValueDetector Detector { get; }

        public FingerCalibrationType CalibrationType { get; }

        public FingerSensor Sensor { get; }

        public string Instructions =>
            CalibrationType == FingerCalibrationType.Pressure
                ? $"Press and release the {Sensor.Name} sensor several times, from no pressure to full pressure."
                : $"Bend and straighten the finger of the {Sensor.Name} sensor several times, as far as it goes.";

        public FingerCalibrationModel(BoardItem board, FingerCalibrationType calibrationType, FingerSensor sensor)
        {
            Detector = new SensorValueDetector(board);
            CalibrationType = calibrationType;
            Sensor = sensor;
        }
    }
}
