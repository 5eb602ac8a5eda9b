/*
 * Represents one board position and the peripheral paired to it. It keeps local copies of that
 * board's setup records, emulation modes and user info, and a status that moves through Empty,
 * Disconnected, Reading and Working. PairBoardPeripheral swaps the peripheral and wires its
 * events. When the peripheral reports a connection, HandlePeripheralConnectionAsync reads every
 * property in a fixed order before declaring Working. Peripheral property changes are copied into
 * the local setters, each of which reruns DetectIsSetupChanged against the board's values.
 * SendPropertiesAsync writes back only the differing records and then commits. Stream requests are
 * counted per type and turned into timeslot allocations written to the board.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using SolvoMex.Net.Board;
using SolvoMex.Base;
using NLog;

namespace ElraRia
{
    /// <summary>
    /// Descriptor of a board during the connection to a specific container.
    /// </summary>
    public class BoardItem : INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Local editable copies; the peripheral holds the values last read from the board, and the
        /// two are compared to find unsaved changes.
        /// </summary>
        private EmulationModes emulationModes;
        private IBoardUserInfo userInfo;
        private IBoardFiberPeripheral boardPeripheral;

        /// <summary>
        /// Status of the board.
        /// </summary>
        public BoardItemStatus Status { get; private set; }  = new BoardItemStatus.Empty();

        /// <summary>
        /// Position associated to the board.
        /// </summary>
        public BoardPosition Position;
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string ContainerId = "";

        // Local properties

        public IBoardUserInfo UserInfo
        {
            get => userInfo;
            set
            {
                // Stores a fresh BoardUserInfo built from the value rather than the caller's
                // object, then recomputes IsSetupChanged. The setup setters below follow the same
                // pattern.
                userInfo = new BoardUserInfo(value);
                DetectIsSetupChanged();
            }
        }

        public EmulationModes EmulationModes
        {
            get => emulationModes;
            set
            {
                // Emulation modes are assigned as given, with no copy, and still trigger the
                // change check.
                emulationModes = value;
                DetectIsSetupChanged();
            }
        }

        public IMouseSetup MouseSetup
        {
            get => mouseSetup;
            set
            {
                mouseSetup = new MouseSetup(value);
                DetectIsSetupChanged();
            }
        }

        public IJoystickSetup JoystickSetup
        {
            get => joystickSetup;
            set
            {
                joystickSetup = new JoystickSetup(value);
                DetectIsSetupChanged();
            }
        }

        public IFingerSetup FingerSetup
        {
            get => fingerSetup;
            set
            {
                fingerSetup = new FingerSetup(value);
                DetectIsSetupChanged();
            }
        }

        public IInputAxisSetup InputAxisSetup
        {
            get => inputAxisSetup;
            set
            {
                inputAxisSetup = new InputAxisSetup(value);
                DetectIsSetupChanged();
            }
        }

        public IAccelerationSetup AccelerationSetup
        {
            get => accelerationSetup;
            set
            {
                accelerationSetup = new AccelerationSetup(value);
                DetectIsSetupChanged();
            }
        }

        public IBarometerSetup BarometerSetup
        {
            get => barometerSetup;
            set
            {
                barometerSetup = new BarometerSetup(value);
                DetectIsSetupChanged();
            }
        }

        /// <summary>
        /// Outside Working the flag is always false, so values arriving while Reading never count
        /// as edits. In Working it relies on a paired peripheral, because Working is set only by
        /// HandlePeripheralConnectionAsync.
        /// </summary>
        private void DetectIsSetupChanged()
        {
            bool isSetupChanged = false;
            if (Status is BoardItemStatus.Working)
            {
                bool mouseUnchanged = mouseSetup.Equals(boardPeripheral.MouseSetup);
                bool joystickUnchanged = joystickSetup.Equals(boardPeripheral.JoystickSetup);
                bool fingerUnchanged = fingerSetup.Equals(boardPeripheral.FingerSetup);
                bool inputAxisUnchanged = inputAxisSetup.Equals(boardPeripheral.InputAxisSetup);
                bool accelerationUnchanged = accelerationSetup.Equals(boardPeripheral.AccelerationSetup);
                bool barometerUnchanged = barometerSetup.Equals(boardPeripheral.BarometerSetup);
                bool modesUnchanged = emulationModes.Equals(boardPeripheral.EmulationModes);
                // User info is compared in its encoded byte form, matching what is written back to
                // the board; absent board bytes count as a change, as in SendPropertiesAsync.
                bool userInfoUnchanged = boardPeripheral.UserInfo != null && userInfoCoder.Encode(userInfo).SequenceEqual(boardPeripheral.UserInfo);

                isSetupChanged = !mouseUnchanged || !joystickUnchanged || !fingerUnchanged || !modesUnchanged || !inputAxisUnchanged || !accelerationUnchanged ||
                                 !barometerUnchanged || !userInfoUnchanged;
            }

            // The event is raised only when the flag flips, not on every setter call.
            if (IsSetupChanged != isSetupChanged)
            {
                IsSetupChanged = isSetupChanged;
                NotifyPropertyChanged("IsSetupChanged");
            }
        }

        /// <summary>
        /// True when any local copy differs from the board's value; SendPropertiesAsync writes back
        /// exactly those records.
        /// </summary>
        public bool IsSetupChanged { get; private set; }



        /// <summary>
        /// Null until PairBoardPeripheral assigns a peripheral, and null again after pairing with
        /// null; the passthrough properties near the end of the class dereference it.
        /// </summary>
        public IBoardFiberPeripheral Peripheral => boardPeripheral;


        /// <summary>
        /// Raised when any properties changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// MouseSetup local copy.
        /// </summary>
        private IMouseSetup mouseSetup = new MouseSetup();

        /// <summary>
        /// JoystickSetup local copy.
        /// </summary>
        private IJoystickSetup joystickSetup = new JoystickSetup();

        /// <summary>
        /// FingerSetup local copy.
        /// </summary>
        private IFingerSetup fingerSetup = new FingerSetup();

        /// <summary>
        /// InputAxisSetup local copy.
        /// </summary>
        private IInputAxisSetup inputAxisSetup = new InputAxisSetup();

        /// <summary>
        /// AccelerationSetup local copy.
        /// </summary>
        private IAccelerationSetup accelerationSetup = new AccelerationSetup();

        /// <summary>
        /// BarometerSetup local copy.
        /// </summary>
        private IBarometerSetup barometerSetup = new BarometerSetup();

        private BoardUserInfoCoder userInfoCoder = new BoardUserInfoCoder();

        /// <summary>
        /// Holds request counts per stream type, not slot sizes: RequestStreamAsync and
        /// ReleaseStreamAsync change these counts, and UpdateStreamTimeslotsAsync turns every count
        /// above zero into a fixed allocation.
        /// </summary>
        private StreamTimeslots streamTimeslots = StreamTimeslots.Zero;

        // Board info field

        public BoardItem(BoardPosition position)
        {
            Position = position;
            // Initial user info comes from the position until the board's own bytes are decoded in
            // BoardPeripheralPropertyChanged.
            userInfo = position.PreferredUserInfo();
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Forwards the peripheral's stream events with this BoardItem as sender, so listeners
        /// survive a peripheral swap.
        /// </summary>
        public event BoardStreamEventHandler Stream;

        /// <summary>
        /// Raised before the properties are sent, so open setup pages hand in their edits.
        /// </summary>
        public event Action<BoardItem> DataRequested;

        /// <summary>
        /// Builds the allocation from scratch. Each stream with at least one request gets a fixed
        /// share, three slots each and one for calibrated magnetism, taken from the maximum.
        /// Whatever is left is split equally among mouse, keyboard and joystick.
        /// </summary>
        async Task UpdateStreamTimeslotsAsync(IBoardFiberPeripheral boardPeripheral)
        {
            int timeslots = StreamTimeslots.MaxTimeslots;
            StreamTimeslots newTimeslots = StreamTimeslots.Zero;

            if (streamTimeslots.TaredQuaternion > 0)    { newTimeslots.TaredQuaternion = 3;     timeslots -= 3; }
            if (streamTimeslots.AbsoluteAltitude > 0)   { newTimeslots.AbsoluteAltitude = 3;    timeslots -= 3; }
            if (streamTimeslots.LinearAcceleration > 0) { newTimeslots.LinearAcceleration = 3;  timeslots -= 3; }
            if (streamTimeslots.SensorsState > 0)       { newTimeslots.SensorsState = 3;        timeslots -= 3; }
            if (streamTimeslots.RawAcceleration > 0)    { newTimeslots.RawAcceleration = 3;     timeslots -= 3; }
            if (streamTimeslots.CalibratedMagnetism > 0){ newTimeslots.CalibratedMagnetism = 1; timeslots -= 1; }
            if (streamTimeslots.GyroRate > 0)           { newTimeslots.GyroRate = 3;            timeslots -= 3; }
            if (streamTimeslots.TaredAltitude > 0)      { newTimeslots.TaredAltitude = 3;       timeslots -= 3; }
            if (streamTimeslots.Pressure > 0)           { newTimeslots.Pressure = 3;            timeslots -= 3; }

            // Distribute the remaining timeslots equally between mouse, keyboard & joystick
            byte remainingTimeslotsDiv3 =  (byte)Math.Floor(timeslots / 3.0);
            newTimeslots.Mouse          = remainingTimeslotsDiv3;
            newTimeslots.Keyboard       = remainingTimeslotsDiv3;
            newTimeslots.Joystick       = remainingTimeslotsDiv3;

            await boardPeripheral.StreamTimeslotsWriteAsync(newTimeslots);
        }

        /// <summary>
        /// Increments the count for the type. With no peripheral paired, only the count changes,
        /// and it takes effect when HandlePeripheralConnectionAsync rewrites the timeslots on
        /// connection.
        /// </summary>
        public async Task RequestStreamAsync(BoardStreamType streamType)
        {
            int count = streamTimeslots.Get(streamType);
            streamTimeslots.Set(count + 1, streamType);

            if (boardPeripheral != null)
            {
                await UpdateStreamTimeslotsAsync(boardPeripheral);
            }
        }
        /// <summary>
        /// Each release must match an earlier request. With a count of two, one release still
        /// leaves the stream allocated.
        /// </summary>
        public async Task ReleaseStreamAsync(BoardStreamType streamType)
        {
            int count = streamTimeslots.Get(streamType);
            streamTimeslots.Set(count - 1, streamType);

            if (boardPeripheral != null)
            {
               await UpdateStreamTimeslotsAsync(boardPeripheral);
            }
        }


        /// <summary>
        /// Runs when a peripheral is, or becomes, connected. Reads firmware first and rejects
        /// too-old versions, then reads each property in turn and rewrites the timeslots. Any
        /// failure ends in Disconnected with a reason; success ends in Working.
        /// </summary>
        async Task HandlePeripheralConnectionAsync()
        {
            if (boardPeripheral.Status == BoardStatus.Connected)
            {
                double progress = 0;
                // There are fifteen Do steps, and each reports progress before adding the step, so
                // Reading goes 0, 1/15, up to 14/15, then switches to Working.
                double deltaProgress = 1.0 / 15;

                Status = new BoardItemStatus.Reading(0);
                NotifyPropertyChanged("Status");


                // Runs one read and then publishes progress, so the status reflects steps already
                // finished.
                async Task Do(Func<Task> operation)
                {
                    await operation();
                    Status = new BoardItemStatus.Reading(progress);
                    NotifyPropertyChanged("Status");
                    progress += deltaProgress;
                }

                try
                {
                    // The firmware version is read first so an incompatible board is rejected
                    // before any other property is read.
                    await Do(boardPeripheral.FirmwareVersionReadAsync);

                    var descriptor = new FirmwareDescriptor(boardPeripheral.FirmwareVersion);
                    // Only the major number is compared against the minimum.
                    bool compatible = descriptor.Major >= BoardDescriptor.MinimumFirmwareVersion;

                    if (!compatible)
                    {
                        throw new FirmwareException("Minimum supported version of firmware is " + BoardDescriptor.MinimumFirmwareVersion);
                    }

                    await Do(boardPeripheral.BatteryLevelReadAsync);
                    await Do(boardPeripheral.TemperatureReadAsync);
                    await Do(boardPeripheral.SerialNumberReadAsync);
                    await Do(boardPeripheral.StreamTimeslotsReadAsync);
                    await Do(boardPeripheral.EmulationModesReadAsync);
                    await Do(boardPeripheral.MouseSetupReadAsync);
                    await Do(boardPeripheral.JoystickSetupReadAsync);
                    await Do(boardPeripheral.FingerSetupReadAsync);
                    await Do(boardPeripheral.InputAxisSetupReadAsync);
                    await Do(boardPeripheral.AccelerationSetupReadAsync);
                    await Do(boardPeripheral.BarometerSetupReadAsync);
                    await Do(boardPeripheral.EmulationStateReadAsync);
                    await Do(boardPeripheral.UserInfoReadAsync);

                    // Writes the allocation for the streams requested so far, including any
                    // requested before the board connected.
                    await Do(() => UpdateStreamTimeslotsAsync(boardPeripheral));

                    Status = new BoardItemStatus.Working();
                    NotifyPropertyChanged("Status");
                }
                catch (FirmwareException firmwareException)
                {
                    logger.Error(firmwareException.Message);

                    Status = new BoardItemStatus.Disconnected(firmwareException.Message);
                    NotifyPropertyChanged("Status");
                }
                catch (AggregateException aex)
                {
                    string message = "Unable to read board properties";
                    logger.Error(message);
                    foreach (var ex in aex.InnerExceptions)
                    {
                        logger.Error(" * Exception: " + ex.TraceMessage());
                    }


                    Status = new BoardItemStatus.Disconnected(message);
                    NotifyPropertyChanged("Status");
                }
                catch (Exception ex)
                {
                    string message = "Unable to read board properties";
                    logger.Error(message);
                    logger.Error(" * Exception: " + ex.TraceMessage());

                    Status = new BoardItemStatus.Disconnected(message);
                    NotifyPropertyChanged("Status");
                }
            }
            else
            {
                // Reached when this is called while the peripheral is not connected, for example
                // after a status change to a disconnected state.
                Status = new BoardItemStatus.Disconnected("Board not connected");
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Does nothing when the same peripheral is passed again. The old peripheral is unhooked
        /// and stopped, with stop failures only logged, and the status goes back to Empty. A new
        /// peripheral is hooked up and, depending on its status, started, left Disconnected, or
        /// connected at once.
        /// </summary>
        public async Task PairBoardPeripheral(IBoardFiberPeripheral aPeripheral)
        {
            if (boardPeripheral != aPeripheral)
            {
                if (boardPeripheral != null)
                {
                    boardPeripheral.PropertyChanged -= BoardPeripheralPropertyChanged;
                    boardPeripheral.StreamReceived -= Peripheral_BoardStream;

                    if (boardPeripheral.Status != BoardStatus.Unavailable)
                    {
                        try
                        {
                            await boardPeripheral.StopAsync();
                        }
                        catch
                        {
                            logger.Error("Unable to stop boardPeripheral");
                        }
                    }

                    boardPeripheral = null;
                    Status = new BoardItemStatus.Empty();
                    NotifyPropertyChanged("Status");
                }

                if (aPeripheral != null)
                {
                    boardPeripheral = aPeripheral;
                    boardPeripheral.PropertyChanged += BoardPeripheralPropertyChanged;
                    boardPeripheral.StreamReceived += Peripheral_BoardStream;

                    // An unavailable peripheral is started. Its later connection arrives as a
                    // Status property change, which BoardPeripheralPropertyChanged turns into
                    // HandlePeripheralConnectionAsync.
                    if (boardPeripheral.Status == BoardStatus.Unavailable)
                    {
                        Status = new BoardItemStatus.Disconnected("Board not connected");
                        NotifyPropertyChanged("Status");

                        try
                        {
                            await boardPeripheral.StartAsync();
                        } catch(Exception ex)
                        {
                            logger.Error("Unable to start boardPeripheral");
                            logger.Error(" * Exception: " + ex.TraceMessage());
                        }
                    }
                    else if (boardPeripheral.Status == BoardStatus.Paused)
                    {
                        Status = new BoardItemStatus.Disconnected("Board not connected");
                        NotifyPropertyChanged("Status");
                    }
                    else
                    {
                        // If it's already started, then handle the connection.
                        await HandlePeripheralConnectionAsync();
                    }
                }
            }
        }

        private void Peripheral_BoardStream(object sender, BoardStreamEventArgs e)
        {
            Stream?.Invoke(this, e);
        }

        /// <summary>
        /// Matches the peripheral's property names against this class's names, so both must use the
        /// same spelling. Setup values go through the local setters, which also rerun the change
        /// check. Afterwards the original event is forwarded, so listeners see a setup name twice:
        /// once from the explicit notify and once forwarded.
        /// </summary>
        private async void BoardPeripheralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            logger.Info("Board peripheral property changed " + e.PropertyName);

            switch (e.PropertyName)
            {
                case nameof(BoardItem.EmulationModes):
                    EmulationModes = boardPeripheral.EmulationModes;
                    NotifyPropertyChanged(nameof(BoardItem.EmulationModes));
                    break;
                case nameof(BoardItem.UserInfo):
                    // The board's raw bytes are decoded with the position, then wrapped again by
                    // the UserInfo setter.
                    UserInfo = userInfoCoder.DecodeOrDefault(boardPeripheral.UserInfo, Position);
                    NotifyPropertyChanged(nameof(BoardItem.UserInfo));
                    break;
                case nameof(BoardItem.MouseSetup):
                    MouseSetup = boardPeripheral.MouseSetup;
                    NotifyPropertyChanged(nameof(BoardItem.MouseSetup));
                    break;
                case nameof(BoardItem.JoystickSetup):
                    JoystickSetup = boardPeripheral.JoystickSetup;
                    NotifyPropertyChanged(nameof(BoardItem.JoystickSetup));
                    break;
                case nameof(BoardItem.FingerSetup):
                    FingerSetup = boardPeripheral.FingerSetup;
                    NotifyPropertyChanged(nameof(BoardItem.FingerSetup));
                    break;
                case nameof(BoardItem.InputAxisSetup):
                    InputAxisSetup = boardPeripheral.InputAxisSetup;
                    NotifyPropertyChanged(nameof(BoardItem.InputAxisSetup));
                    break;
                case nameof(BoardItem.AccelerationSetup):
                    AccelerationSetup = boardPeripheral.AccelerationSetup;
                    NotifyPropertyChanged(nameof(BoardItem.AccelerationSetup));
                    break;
                case nameof(BoardItem.BarometerSetup):
                    BarometerSetup = boardPeripheral.BarometerSetup;
                    NotifyPropertyChanged(nameof(BoardItem.BarometerSetup));
                    break;
                case nameof(BoardItem.Status):
                    // Handle connection.
                    await HandlePeripheralConnectionAsync();
                    break;
            }

            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Needs a paired peripheral. DataRequested runs first so pending edits reach the local
        /// copies before they are compared. Changed records are then written one at a time in a
        /// fixed order, and the board is always committed, even when nothing changed.
        /// </summary>
        public async Task SendPropertiesAsync()
        {
            DataRequested?.Invoke(this);

            bool mouseSetupChanged = !mouseSetup.Equals(boardPeripheral.MouseSetup);
            bool joystickSetupChanged = !joystickSetup.Equals(boardPeripheral.JoystickSetup);
            bool fingerSetupChanged = !fingerSetup.Equals(boardPeripheral.FingerSetup);
            bool inputAxisSetupChanged = !inputAxisSetup.Equals(boardPeripheral.InputAxisSetup);
            bool accelerationSetupChanged = !accelerationSetup.Equals(boardPeripheral.AccelerationSetup);
            bool barometerSetupChanged = !barometerSetup.Equals(boardPeripheral.BarometerSetup);

            bool emulationModesChanged = !EmulationModes.Equals(boardPeripheral.EmulationModes);

            byte[] newUserInfo = userInfoCoder.Encode(userInfo);
            byte[] currentUserInfo = boardPeripheral.UserInfo;
            // A missing encoding on either side counts as a change, so the user info is written in
            // that case too.
            bool userInfoChanged = newUserInfo == null || currentUserInfo == null || !newUserInfo.SequenceEqual(currentUserInfo);

            if (mouseSetupChanged)      { await boardPeripheral.MouseSetupWriteAsync(mouseSetup); }
            if (joystickSetupChanged)   { await boardPeripheral.JoystickSetupWriteAsync(joystickSetup); }
            if (fingerSetupChanged)     { await boardPeripheral.FingerSetupWriteAsync(fingerSetup); }
            if (inputAxisSetupChanged)  { await boardPeripheral.InputAxisSetupWriteAsync(inputAxisSetup); }
            if (accelerationSetupChanged) { await boardPeripheral.AccelerationSetupWriteAsync(accelerationSetup); }
            if (barometerSetupChanged)  { await boardPeripheral.BarometerSetupWriteAsync(barometerSetup); }
            if (emulationModesChanged)  { await boardPeripheral.EmulationModesWriteAsync(EmulationModes); }

            if (userInfoChanged) { await boardPeripheral.UserInfoWriteAsync(newUserInfo); }

            await boardPeripheral.CommitBoardAsync();
        }

        /// <summary>
        /// Tare is followed by a commit, as after writing properties.
        /// </summary>
        public async Task TareAsync()
        {
            await boardPeripheral.TareAsync();
            await boardPeripheral.CommitBoardAsync();
        }

        /// <summary>
        /// These read straight from Peripheral, so they need a paired peripheral.
        /// </summary>
        public int BatteryLevel => Peripheral.BatteryLevel;
        public string FirmwareVersion => Peripheral.FirmwareVersion;
        public string SerialNumber => Peripheral.SerialNumber;
        public float Temperature => Peripheral.Temperature;


        /// <summary>
        /// Title of this board descriptor.
        /// </summary>
        public string Title
        {
            get
            {
                string ret = "";
 
                // Any position not listed here gives an empty title.
                switch (Position)
                {
                    case BoardPosition.LeftSensor:
                        ret = "Left RalberelSensor";
                        break;
                    case BoardPosition.LeftGlove:
                        ret = "Left RalberelGlove";
                        break;
                    case BoardPosition.RightSensor:
                        ret = "Right RalberelSensor";
                        break;
                    case BoardPosition.RightGlove:
                        ret = "Right RalberelGlove";
                        break;
                }

                return ret;
            }
        }
    }
}
