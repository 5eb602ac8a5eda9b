/*
 * Wraps a connected BLE peripheral as a motion board with sensors, commands and settings. When the
 * peripheral reports a Status change, the connection handler finds the board and battery services,
 * builds the request/response stream, subscribes to notification frames and starts a one-minute
 * poll of battery level and temperature. Incoming frames are decoded by stream type and raised
 * through StreamReceived. Commands are numbered requests, and settings are numbered registers,
 * both sent over the shared ReadWriteStream. Each read or write method caches its value in a
 * property and raises PropertyChanged, so StartAsync and a successful connection must come before
 * any request or register call.
 */
using NLog;
using SolvoMex.Base;
using SolvoMex.Net.Core;
using SolvoMex.Net.Gatt;
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// One instance owns one peripheral for its whole life. Its setup and teardown are driven by
    /// that peripheral's Status changes and not by StartAsync directly.
    /// </summary>
    public sealed class BoardPeripheralImpl: IBoardFiberPeripheral
    {
        /// <summary>
        /// Static, so all instances share one logger.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Captured once in the constructor and used by every timer tick to Post the status reads.
        /// Post is called with no null check, so the constructing thread needs a current
        /// SynchronizationContext.
        /// </summary>
        private readonly SynchronizationContext runContext;
        /// <summary>
        /// Null whenever no poll is running. StopStatusPropertiesTimer uses that null to know there
        /// is nothing to stop.
        /// </summary>
        private Timer statusPropertiesTimer;

        private IPeripheral Peripheral;
        /// <summary>
        /// Assigned only when a connection is handled and cleared by StopAsync. Every request and
        /// register method passes it to the stream or to a fresh BoardRegisterImpl, so those calls
        /// need a completed connection.
        /// </summary>
        private BoardStreamImpl ReadWriteStream;

        /// <summary>
        /// Both services are looked up on each connection. BoardService is also what StopAsync and
        /// the disconnect branch use to reach the subscribed-data characteristic.
        /// </summary>
        public IService BoardService = null;
        public IService BatteryService = null;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used for the finger-sensor frame payload and for encoding and decoding every setup
        /// record below.
        /// </summary>
        private BoardBinaryCoderImpl Coder = new BoardBinaryCoderImpl();

        public string Id { get { return Peripheral.Id; } }
        public string Name { get { return Peripheral.Name; } }
        /// <summary>
        /// Set to Disconnected by StartAsync, to Connected or Disconnected by the connection
        /// handler, and to NotInit by StopAsync. Only the connection handler and its error path
        /// raise PropertyChanged for it.
        /// </summary>
        public BoardStatus Status { get; private set; }
        /// <summary>
        /// Empty until FirmwareVersionReadAsync and SerialNumberReadAsync fill them.
        /// </summary>
        public string FirmwareVersion { get; private set; } = "";
        public string SerialNumber { get; private set; } = "";

        public BoardPeripheralImpl(IPeripheral peripheral)
        {
            Peripheral = peripheral;
            // The handler is attached before any connection can happen, so the first Status change
            // from the peripheral already reaches PeripheralPropertyChanged.
            Peripheral.PropertyChanged += PeripheralPropertyChanged;
            runContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// dataSize is the size declared in the frame header, not the array length. The caller has
        /// already dropped frames whose payload is shorter than that, so 16 declared bytes
        /// guarantee four readable floats. The float at offset 0 goes to the fourth constructor
        /// argument and offsets 4, 8 and 12 go to the first three. A declared size below 16 raises
        /// no event.
        /// </summary>
        private void DecodeQuaternion(BoardStreamType streamType, byte dataSize, byte[] data)
        {
            if (dataSize >= 16)
            {
                Quaternionf quaternion = new Quaternionf(
                    BitConverter.ToSingle(data, 4),
                    BitConverter.ToSingle(data, 8),
                    BitConverter.ToSingle(data, 12),
                    BitConverter.ToSingle(data, 0));
                logger.Trace("Decoded tared quaternion " + quaternion);
                BoardQuaternionEventArgs eventArgs = new BoardQuaternionEventArgs(streamType, quaternion);
                StreamReceived?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Reads one float from the start of the payload. The same trace text is logged for all
        /// three float stream types that reach here.
        /// </summary>
        private void DecodeFloat(BoardStreamType streamType, byte dataSize, byte[] data)
        {
            if (dataSize >= sizeof(float))
            {
                float value = BitConverter.ToSingle(data, 0);
                logger.Trace("Decoded absolute altitude " + value);
                BoardFloatValueEventArgs eventArgs = new BoardFloatValueEventArgs(streamType, value);
                StreamReceived?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Needs 12 declared bytes, read as three floats at offsets 0, 4 and 8. For example, a
        /// frame of 14 bytes declaring 12 yields one vector.
        /// </summary>
        private void DecodeVector(BoardStreamType streamType, byte dataSize, byte[] data)
        {
            if (dataSize >= 3 * sizeof(float))
            {
                Vector3f value = new Vector3f(
                    BitConverter.ToSingle(data, 0),
                    BitConverter.ToSingle(data, 4),
                    BitConverter.ToSingle(data, 8));
                logger.Trace("Decoded linear acceleration " + value);
                BoardFloatVectorEventArgs eventArgs = new BoardFloatVectorEventArgs(streamType, value);
                StreamReceived?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// A frame is laid out as byte 0 holding the stream type in the bits BitSet.Extract takes,
        /// byte 1 holding the declared payload size, and the payload from byte 2 on. Runs on
        /// whatever thread the characteristic raises ValueChanged on, and StreamReceived fires on
        /// that same thread.
        /// </summary>
        private void SubscriptionCharacteristic_ValueChanged(ICharacteristic sender, ICharacteristicValueChangedEventArgs args)
        {
            byte[] frame = args.CharacteristicValue;

            // Frames of fewer than 3 bytes are ignored, including a bare two-byte header that
            // declares a size of 0.
            if (frame.Length < 3)
                return;

            byte streamTypeMask = BitSet.Extract(frame[0], 0, 5);
            byte declaredSize = frame[1];

            int dataSize = frame.Length - 2;
            // Drops frames shorter than their header claims. For example, a 14-byte frame has 12
            // payload bytes, so it passes with a declared size of 12 and is dropped with a
            // declared size of 16.
            if (dataSize < declaredSize)
                return;

            // Copies the whole remainder, so payload bytes beyond the declared size stay in data
            // and the decoders simply do not read them.
            byte[] data = MutableArray.SubArray(frame, 2, frame.Length - 2);

            // Any value not matched by a case below is silently ignored, and no event is raised
            // for it.
            BoardStreamType streamType = (BoardStreamType)streamTypeMask;

            switch (streamType)
            {
                case BoardStreamType.TaredQuaternion:
                    DecodeQuaternion(streamType, declaredSize, data);
                    break;

                case BoardStreamType.AbsoluteAltitude:
                case BoardStreamType.TaredAltitude:
                case BoardStreamType.Pressure:
                    DecodeFloat(streamType, declaredSize, data);
                    break;

                case BoardStreamType.LinearAcceleration:
                case BoardStreamType.RawAccelerationStream:
                case BoardStreamType.RawMagneticFieldStream:
                case BoardStreamType.GyroRateShortStream:
                case BoardStreamType.GyroRateStream:
                    DecodeVector(streamType, declaredSize, data);
                    break;

                case BoardStreamType.FingerSensorsState:
                    // Compares the declared size with SensorsCount itself. How the payload maps to
                    // per-sensor floats is up to Coder.UnpackSensors.
                    if (declaredSize >= BoardDescriptor.SensorsCount)
                    {
                        float[] sensors = Coder.UnpackSensors(data);
                        logger.Trace("Decoded sensors state ");
                        BoardFloatSequenceEventArgs eventArgs = new BoardFloatSequenceEventArgs(streamType, sensors);
                        StreamReceived?.Invoke(this, eventArgs);
                    }
                    break;
            }
        }

        /// <summary>
        /// This is async void, so any exception escaping it would surface on the synchronization
        /// context. Connection failures are therefore caught and logged here, the status timer is
        /// stopped, and Disconnected is reported.
        /// </summary>
        private async void PeripheralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The peripheral raises PropertyChanged for other properties too, and only Status
            // changes trigger connection handling.
            if (e.PropertyName == PeripheralProperty.Status)
            {
                try
                {
                    // This can throw the BoardException for missing services, or any failure from
                    // building the stream or writing the notification descriptor.
                    await HandlePeripheralConnectionAsync();
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to connect boardPeripheral " + ex.TraceMessage());
                    // A failure can happen before the new timer starts, so this also stops any
                    // timer left running from an earlier connection.
                    StopStatusPropertiesTimer();
                    Status = BoardStatus.Disconnected;
                    NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// name is the request code byte. The returned bytes are whatever response the stream
        /// delivers for that request.
        /// </summary>
        public async Task<byte[]> SendRequestAsync(byte name, byte[] data)
        {
            return await ReadWriteStream.SendRequestAsync(name, data);
        }

        public async Task<byte[]> SendRequestAsync(byte name)
        {
            // Sends the code with an empty payload rather than null.
            return await ReadWriteStream.SendRequestAsync(name, new byte[0]);
        }

        public async Task<byte[]> ReadRegisterAsync(ushort register)
        {
            // A new register wrapper is made for every call. It only needs the current stream, so
            // no register state carries over between calls.
            var registerIO = new BoardRegisterImpl(ReadWriteStream);
            return await registerIO.ReadRegisterAsync(register);
        }

        /// <summary>
        /// expectedSize is a minimum, and longer responses pass unchanged. For example,
        /// ReadAndCheckRegisterAsync(5, 12) throws on a 10-byte response and returns a 16-byte one
        /// whole.
        /// </summary>
        public async Task<byte[]> ReadAndCheckRegisterAsync(ushort register, int expectedSize)
        {
            var registerIO = new BoardRegisterImpl(ReadWriteStream);

            byte[] data = await registerIO.ReadRegisterAsync(register);

            if (data.Length < expectedSize)
                throw new BoardHardwareException($"Expected at least {expectedSize} bytes for register '{register}'");

            return data;
        }

        public async Task WriteRegisterAsync(ushort register, byte[] data)
        {
            var registerIO = new BoardRegisterImpl(ReadWriteStream);
            await registerIO.WriteRegisterAsync(register, data);
        }

        /// <summary>
        /// The notify descriptor is written first, and the frame handler is attached only after
        /// that write completes.
        /// </summary>
        private async Task SubscribeToStreamNotifications()
        {
            ICharacteristic charact = BoardService.GetCharacteristic(BoardCharacteristicUuids.SubscribedData);

            await charact.WriteClientCharacteristicConfigurationDescriptorAsync(ConfigurationDescriptorValue.Notify);
            charact.ValueChanged += SubscriptionCharacteristic_ValueChanged;

            logger.Info($"Subscribed to stream notifications {charact.Uuid}");
        }

        /// <summary>
        /// Needs the connection still up, because it writes the descriptor back to None before
        /// detaching the handler.
        /// </summary>
        private async Task UnsubscribeFromStreamNotifications()
        {
            ICharacteristic charact = BoardService.GetCharacteristic(BoardCharacteristicUuids.SubscribedData);

            await charact.WriteClientCharacteristicConfigurationDescriptorAsync(ConfigurationDescriptorValue.None);
            charact.ValueChanged -= SubscriptionCharacteristic_ValueChanged;

            logger.Info($"Unsubscribed from stream notifications {charact.Uuid}");
        }

        /// <summary>
        /// A running timer is stopped first. The first tick comes after one full interval, not
        /// immediately. Each tick posts to the context captured in the constructor, so the battery
        /// and temperature reads and their PropertyChanged events run there.
        /// </summary>
        private void RestartStatusPropertiesTimer()
        {
            // Stopping first ensures a reconnect never leaves two timers posting reads.
            StopStatusPropertiesTimer();
            // In milliseconds, so the log below prints "60.00" seconds.
            var interval = 60000; //1 minutes
            // The Timer callback runs on a thread-pool thread, and Post moves the work onto
            // runContext. Both due time and period are the interval.
            statusPropertiesTimer = new Timer((item) =>
            {
                runContext.Post(async (contextItem) =>
                {
                    try
                    {
                        // Battery is read before temperature. If the battery read throws, the
                        // temperature is not read on that tick, and only the exception message is
                        // logged.
                        await BatteryLevelReadAsync();
                        await TemperatureReadAsync();
                    }
                    catch(Exception e)
                    {
                        logger.Error("Unable to autoupdate timer " + e.Message);
                    }
                }, null);
            }, null, interval, interval);
            logger.Info($"Restarted status properties timer with interval {(interval / 1000.0).ToString("F")} seconds");
        }

        private void StopStatusPropertiesTimer()
        {
            if (statusPropertiesTimer != null)
            {
                // Setting both times to Infinite before Dispose stops the timer from scheduling
                // further ticks. A tick already posted to runContext is not recalled.
                statusPropertiesTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                statusPropertiesTimer.Dispose();
                statusPropertiesTimer = null;
                logger.Info("Stopped status properties timer");
            }
        }

        /// <summary>
        /// Does its work in a fixed order: services, stream, notification subscription, poll timer,
        /// and only then Status = Connected. Any throw leaves Status unchanged here, and the
        /// caller's catch sets Disconnected.
        /// </summary>
        private async Task HandlePeripheralConnectionAsync()
        {
            if (Peripheral.Status == PeripheralStatus.Connected)
            {
                BoardService = Peripheral.GetService(BoardServiceUuids.Board);
                BatteryService = Peripheral.GetService(BoardServiceUuids.Battery);

                // Both services are required even though the message names only the board service.
                if (BoardService == null || BatteryService == null)
                {
                    var informationMessage = "Expecting non null instance of board service";
                    logger.Error(informationMessage);
                    throw new BoardException(informationMessage);
                }

                // The request/response stream is built from the board service. It must exist
                // before the timer starts, because the temperature poll reads a register through
                // it.
                ReadWriteStream = await BoardStreamImpl.FromServiceAsync(BoardService);
                await SubscribeToStreamNotifications();
                RestartStatusPropertiesTimer();

                logger.Info("Started board");
                logger.Debug($"Write request address {BoardCharacteristicUuids.WriteRequest}");
                logger.Debug($"Read response address {BoardCharacteristicUuids.ReadResponse}");
                logger.Debug($"Subscribed data address {BoardCharacteristicUuids.SubscribedData}");

                Status = BoardStatus.Connected;
                NotifyPropertyChanged(nameof(Status));
            }
            else
            {
                // Polling and stream notifications stop while the board is away; the next
                // connection starts both again.
                StopStatusPropertiesTimer();
                // Only the local handler is detached, and no descriptor is written. BoardService
                // keeps the previous connection's value, so the ?. skips this only if no
                // connection was ever handled or StopAsync already cleared it.
                BoardService?.GetCharacteristic(BoardCharacteristicUuids.SubscribedData).ValueChanged -= SubscriptionCharacteristic_ValueChanged;
                Status = BoardStatus.Disconnected;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        public async Task StartAsync()
        {
            // Set without raising PropertyChanged. The Connected status arrives later through the
            // peripheral's Status change.
            Status = BoardStatus.Disconnected;
            await Peripheral.StartAsync();
        }

        /// <summary>
        /// Runs in this order: unsubscribe while still connected, drop the service and stream
        /// references, stop the peripheral, stop the poll, then set NotInit without raising
        /// PropertyChanged. When BoardService is already null, the unsubscribe write is skipped.
        /// </summary>
        public async Task StopAsync()
        {
            if (BoardService != null)
            {
                await UnsubscribeFromStreamNotifications();
                BoardService = null;
            }

            BatteryService = null;

            ReadWriteStream = null;

            await Peripheral.StopAsync();

            StopStatusPropertiesTimer();

            Status = BoardStatus.NotInit;
        }

        /// <summary>
        /// Raised on the calling thread. For timer-driven reads that is the runContext thread, and
        /// for direct calls it is the caller's own thread.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised at most once per received frame, and only for frames that decode.
        /// </summary>
        public event BoardStreamEventHandler StreamReceived;

        public async Task RebootBoardAsync()
        {
            logger.Info("Rebooting board");
            byte[] data = new byte[] { 0xDA };
            // Request code 1 with the one-byte payload shown. Returns once the stream completes
            // the request.
            await SendRequestAsync(1, data);
        }

        public async Task TareAsync()
        {
            logger.Info("Taring board");
            // Request code 2 with an empty payload.
            await SendRequestAsync(2);
        }

        public async Task ResetFilterAsync()
        {
            logger.Info("Resetting filter");
            // Request code 3 with an empty payload.
            await SendRequestAsync(3);
        }

        /// <summary>
        /// Do not touch the board after calling calibrateGyro for 10 seconds.
        /// After this period of time, board redefines nominal position as current.
        /// During this procedure, we are not able to read true angular velocity.
        /// </summary>
        public async Task CalibrateGyroAsync()
        {
            logger.Info("Calibrating gyro");
            // Request code 4. The method returns when the request completes and does not wait out
            // the calibration period, so the caller must.
            await SendRequestAsync(4);
        }

        /// <summary>
        /// Do not exposure the board to direct sun beams and altitude changes after calibrateBarometer.
        /// Resets baseline pressure.
        /// Note, that calibrateBarometer redefines internal barometer offset, so
        /// altimeter reading will be change after this method applied.
        /// </summary>
        public async Task CalibrateBaroAsync()
        {
            logger.Info("Calibrating baro");
            // Request code 5 with an empty payload.
            await SendRequestAsync(5);
        }

        ///<remarks>
        ///    Commit unsaved changes to EEPROM.
        /// 
        ///    This method should be called ALWAYS after changing any settings in board.
        ///    Otherwise, unsaved settings will be lost after rebooting, and all requires
        ///    will deal with offered settings instead of board settings.
        ///
        ///    This method checks CRC16 of settings in EEPROM, and if settings were changed
        ///    one of settings contexts will be overwritten by unsaved changes.
        ///    </remarks>
        public async Task CommitBoardAsync()
        {
            logger.Info("Commiting changes to board");
            byte[] data = new byte[] { 0xEA };
            // Request code 8 with its one-byte payload. None of the register write methods here
            // call this, so callers must commit after writing settings.
            await SendRequestAsync(8, data);
        }

        /// <remarks>
        /// Switch board to DFU mode
        /// 
        /// this action only for Dual boot device 
        /// (it has unremovable internal flash usually called "bootloader").
        /// Prepare device to work with Nordic DFU bootloader.
        /// </remarks>
        public async Task BootBoardToDFUAsync()
        {
            logger.Info("Booting to DFU");
            byte[] data = new byte[] { 0xDA };
            // Request code 9, carrying the same one-byte payload as the reboot request.
            await SendRequestAsync(9, data);
        }

        /// <remarks>
        /// Reset all settings to factory defaults.
        /// 
        /// Settings will be reset to factory defaults.
        /// After reset BLE connection will be broken and device will reboot.
        /// </remarks>
        public async Task ResetBoardAsync()
        {
            logger.Info("Resetting board settings to factory defaults");
            byte[] data = new byte[] { 0xD0, 0xB6, 0xD0, 0xBE, 0xD0, 0xBF, 0xD0, 0xB0 };
            // Request code 16 with the eight-byte payload shown, sent as is.
            await SendRequestAsync(16, data);
        }

        /// <summary>
        /// Cached value, changed only by the two methods below. The periodic poll does not refresh
        /// it.
        /// </summary>
        public bool MagnetometerState { get; private set; }

        public async Task MagnetometerStateReadAsync()
        {
            byte[] data = await ReadRegisterAsync(1);
            // Register 1, where any nonzero first byte means on. An empty response throws
            // IndexOutOfRangeException, and the old value and event are skipped.
            MagnetometerState = data[0] != 0;
            logger.Info("Read magnetometer state, it is " + MagnetometerState);
            NotifyPropertyChanged(nameof(MagnetometerState));
        }

        public async Task MagnetometerStateWriteAsync(bool value)
        {
            // One byte, 1 or 0. The cache and event are updated only after the write completes, so
            // a failed write leaves the previous value.
            byte[] data = new byte[] { value ? (byte)1 : (byte)0 };
            await WriteRegisterAsync(1, data);
            MagnetometerState = value;
            NotifyPropertyChanged(nameof(MagnetometerState));
        }

        /// <summary>
        /// Turn on emulation mode: board will send events via BLE only. 
        /// </summary>
        public bool EmulationState { get; private set; }

        public async Task EmulationStateReadAsync()
        {
            // Register 256 uses the same one-byte on/off layout as register 1.
            byte[] data = await ReadRegisterAsync(256);
            EmulationState = data[0] != 0;
            logger.Info("Read emulation state, it is " + EmulationState);
            NotifyPropertyChanged(nameof(EmulationState));
        }

        public async Task EmulationStateWriteAsync(bool value)
        {
            byte[] data = new byte[] { value ? (byte)1 : (byte)0 };
            // The cache changes only after the awaited write succeeds.
            await WriteRegisterAsync(256, data);
            EmulationState = value;
            logger.Info("Wrote emulation state, it is " + EmulationState);
            NotifyPropertyChanged(nameof(EmulationState));
        }

        public EmulationModes EmulationModes { get; private set; }

        public async Task EmulationModesReadAsync()
        {
            // Register 2 holds one byte per mode in the order Mouse, Joystick, Fingers, InputAxis,
            // Acceleration, Barometer. A response shorter than six bytes throws
            // IndexOutOfRangeException.
            byte[] data = await ReadRegisterAsync(2);
            EmulationModes = new EmulationModes()
            {
                Mouse = data[0] != 0,
                Joystick = data[1] != 0,
                Fingers = data[2] != 0,
                InputAxis = data[3] != 0,
                Acceleration = data[4] != 0,
                Barometer = data[5] != 0
            };
            logger.Info("Read emulation modes, they are " + EmulationModes);
            NotifyPropertyChanged(nameof(EmulationModes));
        }

        public async Task EmulationModesWriteAsync(EmulationModes value)
        {
            // Uses the same six-byte order as the read, with 1 for on and 0 for off.
            byte[] data = new byte[] {
                value.Mouse ? (byte)1 : (byte)0,
                value.Joystick ? (byte)1 : (byte)0,
                value.Fingers ? (byte)1 : (byte)0,
                value.InputAxis ? (byte)1 : (byte)0,
                value.Acceleration ? (byte)1 : (byte)0,
                value.Barometer ? (byte)1 : (byte)0
            };
            await WriteRegisterAsync(2, data);
            EmulationModes = value;
            logger.Info("Wrote emulation modes, they are " + EmulationModes);
            NotifyPropertyChanged(nameof(EmulationModes));
        }

        public StreamTimeslots StreamTimeslots { get; private set; }

        public async Task StreamTimeslotsReadAsync()
        {
            byte[] data = await ReadRegisterAsync(3);

            // At least 12 bytes, one per timeslot. Extra bytes are ignored.
            if (data.Length < 12)
            {
                string message = "Received wrong stream timeslots size " + data.Length;
                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            // The byte position fixes the meaning. For example, byte 3 is the tared quaternion
            // slot and byte 11 is pressure.
            StreamTimeslots = new StreamTimeslots()
            {
                Mouse = data[0],
                Keyboard = data[1],
                Joystick = data[2],
                TaredQuaternion = data[3],
                AbsoluteAltitude = data[4],
                LinearAcceleration = data[5],
                SensorsState = data[6],
                RawAcceleration = data[7],
                CalibratedMagnetism = data[8],
                GyroRate = data[9],
                TaredAltitude = data[10],
                Pressure = data[11]
            };
            logger.Info("Read stream timeslots, they are " + StreamTimeslots);
            NotifyPropertyChanged(nameof(StreamTimeslots));
        }

        public async Task StreamTimeslotsWriteAsync(StreamTimeslots value)
        {
            // The byte layout here comes from Coder.Encode, and register 3 is the same register
            // the read method parses.
            var data = Coder.Encode(value);
            await WriteRegisterAsync(3, data);
            StreamTimeslots = value;
            logger.Info("Wrote stream timeslots, they are " + value);
            NotifyPropertyChanged(nameof(StreamTimeslots));
        }

        public short[] SensorsState { get; private set; }

        public async Task SensorsStateReadAsync()
        {
            byte[] data = await ReadRegisterAsync(4);

            // Register 4 holds one signed 16-bit value per sensor, two bytes each in platform byte
            // order. For example, sensor 2 is read from bytes 4 and 5. A response shorter than 2 ×
            // SensorsCount makes BitConverter throw.
            short[] sensorsState = new short[BoardDescriptor.SensorsCount];
            for (int i = 0; i < BoardDescriptor.SensorsCount; i++)
            {
                sensorsState[i] = BitConverter.ToInt16(data, i * 2);
            }
            SensorsState = sensorsState;

            logger.Info("Read sensors state");
            NotifyPropertyChanged(nameof(SensorsState));
        }

        public Vector3f LinearAcceleration { get; private set; }

        public async Task LinearAccelerationReadAsync()
        {
            // Register 5 must return at least 12 bytes, read as x, y and z at offsets 0, 4 and 8.
            byte[] data = await ReadAndCheckRegisterAsync(5, 12);

            LinearAcceleration = new Vector3f(BitConverter.ToSingle(data, 0), BitConverter.ToSingle(data, 4), BitConverter.ToSingle(data, 8));
            logger.Info("Read linear acceleration");
            NotifyPropertyChanged(nameof(LinearAcceleration));
        }

        public float AbsoluteAltitude { get; private set; }

        public async Task AbsoluteAltitudeReadAsync()
        {
            // Register 6 is read with no length check, so fewer than four bytes makes BitConverter
            // throw.
            byte[] data = await ReadRegisterAsync(6);
            AbsoluteAltitude = BitConverter.ToSingle(data, 0);
            logger.Info("Read altitude");
            NotifyPropertyChanged(nameof(AbsoluteAltitude));
        }

        public Quaternionf TaredQuaternion { get; private set; }

        public async Task TaredQuaternionReadAsync()
        {
            // Register 7 must return at least 16 bytes. Here the float at offset 12 is the first
            // constructor argument, followed by offsets 0, 4 and 8. The stream decoder instead
            // passes offset 0 last.
            byte[] data = await ReadAndCheckRegisterAsync(7, 16);

            TaredQuaternion = new Quaternionf(
                BitConverter.ToSingle(data, 12),
                BitConverter.ToSingle(data, 0),
                BitConverter.ToSingle(data, 4),
                BitConverter.ToSingle(data, 8));
            logger.Info("Read quaternion");
            NotifyPropertyChanged(nameof(TaredQuaternion));
        }

        public int BatteryLevel { get; private set; }

        /// <summary>
        /// Read from the battery service characteristic rather than a register, and the timer calls
        /// it every minute. CacheMode.Uncached asks the device for a fresh value each time.
        /// </summary>
        public async Task BatteryLevelReadAsync()
        {
            ICharacteristic characteristic = BatteryService.GetCharacteristic(BoardCharacteristicUuids.BatteryLevel);

            var data = await characteristic.ReadValueAsync(CacheMode.Uncached);

            // Only the first byte is used, so the level is in the range 0 to 255.
            BatteryLevel = data[0];
            logger.Info("Read battery level, it is " + BatteryLevel);
            NotifyPropertyChanged(nameof(BatteryLevel));
        }

        public async Task FirmwareVersionReadAsync()
        {
            byte[] data = await ReadRegisterAsync(14);

            // Register 14 is trimmed by ByteArray.Trim, then decoded as ASCII.
            FirmwareVersion = Encoding.ASCII.GetString(ByteArray.Trim(data));
            logger.Info("Read firmware version, it is " + FirmwareVersion);
            NotifyPropertyChanged(nameof(FirmwareVersion));
        }

        public async Task SerialNumberReadAsync()
        {
            // Register 15 uses the same trim-and-ASCII decoding as the firmware version.
            byte[] data = await ReadRegisterAsync(15);

            SerialNumber = Encoding.ASCII.GetString(ByteArray.Trim(data));
            logger.Info("Read serial number, it is '" + SerialNumber + "'");
            NotifyPropertyChanged(nameof(SerialNumber));
        }

        public async Task SerialNumberWriteAsync(string value)
        {
            // Encoding.ASCII turns characters outside ASCII into '?', and no length is checked
            // before the write.
            byte[] data = Encoding.ASCII.GetBytes(value);
            await WriteRegisterAsync(15, data);
            SerialNumber = value;
            logger.Info("Wrote serial number, it is '" + SerialNumber + "'");
            NotifyPropertyChanged(nameof(SerialNumber));
        }

        public float Temperature { get; private set; }

        public async Task TemperatureReadAsync()
        {
            // Register 17 is also read by the one-minute poll. It needs at least four bytes for
            // the float.
            byte[] data = await ReadRegisterAsync(17);

            if (data.Length < 4)
            {
                string message = "Received wrong board temperature size " + data.Length;
                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            Temperature = BitConverter.ToSingle(data, 0);
            logger.Info("Read board temperature, it is " + Temperature);
            NotifyPropertyChanged(nameof(Temperature));
        }

        public BoardColor IndicatorColor { get; private set; }

        public async Task IndicatorColorReadAsync()
        {
            // Register 13 holds red, green and blue as the first three bytes. Extra bytes are
            // ignored.
            byte[] data = await ReadRegisterAsync(13);

            if (data.Length < 3)
            {
                string message = "Received wrong indicator color size " + data.Length;
                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            IndicatorColor = new BoardColor()
            {
                Red = data[0],
                Green = data[1],
                Blue = data[2]
            };
            logger.Info("Read indicator color, it is " + IndicatorColor);
            NotifyPropertyChanged(nameof(IndicatorColor));
        }

        public async Task IndicatorColorWriteAsync(BoardColor value)
        {
            // Written in the same red, green, blue order the read expects.
            byte[] data = new byte[] { value.Red, value.Green, value.Blue };
            await WriteRegisterAsync(13, data);
            IndicatorColor = value;
            logger.Info("Wrote indicator color, it is " + IndicatorColor);
            NotifyPropertyChanged(nameof(IndicatorColor));
        }

        public float BatteryVoltage { get; private set; }

        public async Task BatteryVoltageReadAsync()
        {
            // Register 12 needs at least four bytes, read as one float.
            byte[] data = await ReadRegisterAsync(12);

            if (data.Length < 4)
            {
                string message = "Received wrong battery voltage size " + data.Length;
                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            BatteryVoltage = BitConverter.ToSingle(data, 0);
            logger.Info("Read battery voltage, it is " + BatteryVoltage);
            NotifyPropertyChanged(nameof(BatteryVoltage));
        }

        public byte[] UserInfo { get; private set; }

        public async Task UserInfoReadAsync()
        {
            byte[] data = await ReadRegisterAsync(20);

            // Register 20 must be exactly BoardUserInfoCoder.Size bytes, so longer responses are
            // rejected too. The array is stored without decoding.
            if (data.Length != BoardUserInfoCoder.Size)
            {
                string message = "Received wrong user info size " + data.Length;
                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            UserInfo = data;
            logger.Info("Read user info, it is " + UserInfo.Length + " bytes");
            NotifyPropertyChanged(nameof(UserInfo));
        }

        public async Task UserInfoWriteAsync(byte[] value)
        {
            // The size is checked before anything is sent. After the write, the property holds the
            // caller's own array.
            if (value.Length != BoardUserInfoCoder.Size)
            {
                string message = "Attempting to write wrong user info size " + value.Length;
                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            await WriteRegisterAsync(20, value);
            UserInfo = value;
            logger.Info("Wrote user info, it is " + UserInfo.Length + " bytes");
            NotifyPropertyChanged(nameof(UserInfo));
        }

        /// <summary>
        /// Mouse setup
        /// </summary>   
        public IMouseSetup MouseSetup { get; private set; }

        public async Task MouseSetupReadAsync()
        {
            MouseSetup result = new MouseSetup();
            // The mode is the first byte of register 16, cast straight to MouseMode.
            byte[] modeData = await ReadRegisterAsync(16);
            result.Mode = (MouseMode)modeData[0];

            BoardMotionLink[] links = new BoardMotionLink[MouseLimits.MaximumAxisMotionLinks];
            for (int i = 0; i < MouseLimits.MaximumAxisMotionLinks; i++)
            {
                // The links are read one register at a time from 4097 upward, so link 0 is at 4097
                // and link 2 at 4099. That means MaximumAxisMotionLinks + 1 round trips in all.
                byte[] linkData = await ReadRegisterAsync((ushort)(4097 + i));
                links[i] = Coder.DecodeActionMotionLink(linkData);
            }
            result.AxisMotionLinks = links;
            MouseSetup = result;
            logger.Info("Read board mouse setup, it is " + MouseSetup);
            // The literal string matches nameof(MouseSetup).
            NotifyPropertyChanged("MouseSetup");
        }

        public async Task MouseSetupWriteAsync(IMouseSetup value)
        {
            byte[] modeData = new byte[] { (byte)value.Mode };
            // The mode is written before the links. A failure partway leaves some registers
            // written and MouseSetup unchanged. value.AxisMotionLinks needs at least
            // MaximumAxisMotionLinks entries.
            await WriteRegisterAsync(16, modeData);
            for (int i = 0; i < MouseLimits.MaximumAxisMotionLinks; i++)
            {
                byte[] linkData = Coder.Encode(value.AxisMotionLinks[i]);
                await WriteRegisterAsync((ushort)(4097 + i), linkData);
            }
            MouseSetup = value;
            logger.Info("Wrote board mouse setup it is " + MouseSetup);
            NotifyPropertyChanged("MouseSetup");
        }

        /// <summary>
        /// Joystick setup
        /// </summary>   
        public IJoystickSetup JoystickSetup { get; private set; }

        public async Task JoystickSetupReadAsync()
        {
            JoystickSetup result = new JoystickSetup();
            BoardMotionLink[] links = new BoardMotionLink[JoystickLimits.MaximumAxisMotionLinks];
            for (int i = 0; i < JoystickLimits.MaximumAxisMotionLinks; i++)
            {
                // Joystick links sit in consecutive registers from 4129, so link 1 is at 4130.
                byte[] data = await ReadRegisterAsync((ushort)(4129 + i));
                links[i] = Coder.DecodeActionMotionLink(data);
            }
            result.AxisMotionLinks = links;
            JoystickSetup = result;
            logger.Info("Read board joystick setup, it is " + JoystickSetup);
            NotifyPropertyChanged(nameof(JoystickSetup));
        }

        public async Task JoystickSetupWriteAsync(IJoystickSetup value)
        {
            // Written link by link in the same register order as the read. The cache is updated
            // only after every write finishes.
            for (int i = 0; i < JoystickLimits.MaximumAxisMotionLinks; i++)
            {
                byte[] data = Coder.Encode(value.AxisMotionLinks[i]);
                await WriteRegisterAsync((ushort)(4129 + i), data);
            }
            JoystickSetup = value;
            logger.Info("Wrote board joystick setup, it is " + JoystickSetup);
            NotifyPropertyChanged(nameof(JoystickSetup));
        }

        /// <summary>
        /// Finger setup
        /// </summary>   
        public IFingerSetup FingerSetup { get; private set; }

        public async Task FingerSetupReadAsync()
        {
            FingerSetup result = new FingerSetup();
            SensorTriggerLink[] sensors = new SensorTriggerLink[BoardDescriptor.SensorsCount];

            for (int i = 0; i < BoardDescriptor.SensorsCount; i++)
            {
                SensorTriggerLink triggerLink = new SensorTriggerLink();
                // Each sensor owns a block of 16 registers starting at 4161 + i × 16, using
                // offsets 0, 1 and 2 for descriptor, primary and secondary trigger. For example,
                // sensor 1 uses 4177, 4178 and 4179.
                ushort register = (ushort)(4161 + i * 16);
                byte[] data = await ReadRegisterAsync(register);
                triggerLink.Info = Coder.DecodeSensorDescriptor(data);

                register = (ushort)(4161 + i * 16 + 1);
                data = await ReadRegisterAsync(register);
                triggerLink.PrimaryTrigger = Coder.DecodeKeyTrigger(data);

                register = (ushort)(4161 + i * 16 + 2);
                data = await ReadRegisterAsync(register);
                triggerLink.SecondaryTrigger = Coder.DecodeKeyTrigger(data);
                sensors[i] = triggerLink;
            }

            result.Sensors = sensors;
            FingerSetup = result;
            logger.Info("Read board finger setup, it is " + FingerSetup);
            NotifyPropertyChanged(nameof(FingerSetup));
        }

        public async Task FingerSetupWriteAsync(IFingerSetup value)
        {
            // Makes three writes per sensor in the read's block order. value.Sensors must hold at
            // least SensorsCount entries.
            for (int i = 0; i < BoardDescriptor.SensorsCount; i++)
            {
                SensorTriggerLink triggerLink = value.Sensors[i];

                ushort register = (ushort)(4161 + i * 16);
                byte[] data = Coder.Encode(triggerLink.Info);
                await WriteRegisterAsync(register, data);

                register = (ushort)(4161 + i * 16 + 1);
                data = Coder.Encode(triggerLink.PrimaryTrigger);
                await WriteRegisterAsync(register, data);

                register = (ushort)(4161 + i * 16 + 2);
                data = Coder.Encode(triggerLink.SecondaryTrigger);
                await WriteRegisterAsync(register, data);
            }
            FingerSetup = value;
            logger.Info("Wrote board finger setup, it is " + FingerSetup);
            NotifyPropertyChanged(nameof(FingerSetup));
        }

        /// <summary>
        /// InputAxis setup
        /// </summary>   
        public IInputAxisSetup InputAxisSetup { get; private set; }

        public async Task InputAxisSetupReadAsync()
        {
            InputAxisSetup result = new InputAxisSetup();
            InputAxisLink[] triggerLinks = new InputAxisLink[BoardDescriptor.InputAxisLinksCount];

            for (int i = 0; i < BoardDescriptor.InputAxisLinksCount; i++)
            {
                InputAxisLink triggerLink = new InputAxisLink();
                // Input axis links use 16-register blocks from 4353 with the same 0, 1, 2 offsets.
                // For example, link 2 uses 4385, 4386 and 4387.
                ushort register = (ushort)(4353 + i * 16);
                byte[] data = await ReadRegisterAsync(register);
                triggerLink.Info = Coder.DecodeInputAxisInfo(data);

                register = (ushort)(4353 + i * 16 + 1);
                data = await ReadRegisterAsync(register);
                triggerLink.PrimaryTrigger = Coder.DecodeKeyTrigger(data);

                register = (ushort)(4353 + i * 16 + 2);
                data = await ReadRegisterAsync(register);
                triggerLink.SecondaryTrigger = Coder.DecodeKeyTrigger(data);
                triggerLinks[i] = triggerLink;
            }

            result.TriggerLinks = triggerLinks;
            InputAxisSetup = result;
            logger.Info("Read board input axis setup, it is " + InputAxisSetup);
            NotifyPropertyChanged(nameof(InputAxisSetup));
        }

        public async Task InputAxisSetupWriteAsync(IInputAxisSetup value)
        {
            // Makes three writes per link in read order. A failure partway leaves earlier links
            // written and InputAxisSetup unchanged.
            for (int i = 0; i < BoardDescriptor.InputAxisLinksCount; i++)
            {
                InputAxisLink triggerLink = value.TriggerLinks[i];

                ushort register = (ushort)(4353 + i * 16);
                byte[] data = Coder.Encode(triggerLink.Info);
                await WriteRegisterAsync(register, data);

                register = (ushort)(4353 + i * 16 + 1);
                data = Coder.Encode(triggerLink.PrimaryTrigger);
                await WriteRegisterAsync(register, data);

                register = (ushort)(4353 + i * 16 + 2);
                data = Coder.Encode(triggerLink.SecondaryTrigger);
                await WriteRegisterAsync(register, data);
            }
            InputAxisSetup = value;
            logger.Info("Wrote board input axis setup, it is " + InputAxisSetup);
            NotifyPropertyChanged(nameof(InputAxisSetup));
        }

       /// <summary>
       /// Acceleration setup
       /// </summary>   
       public IAccelerationSetup AccelerationSetup { get; private set; }

        public async Task AccelerationSetupReadAsync()
        {
            AccelerationSetup result = new AccelerationSetup();
            BoostAxisLink[] triggerLinks = new BoostAxisLink[AccelerationLimits.TriggerLinksCount];

            for (int i = 0; i < AccelerationLimits.TriggerLinksCount; i++)
            {
                BoostAxisLink triggerLink = new BoostAxisLink();
                // Acceleration links use 16-register blocks from 4609. For example, link 1 uses
                // 4625 for its info and 4626 and 4627 for its triggers.
                ushort register = (ushort)(4609 + i * 16);
                byte[] data = await ReadRegisterAsync(register);
                triggerLink.Info = Coder.DecodeBoostAxisInfo(data);

                register = (ushort)(4609 + i * 16 + 1);
                data = await ReadRegisterAsync(register);
                triggerLink.PrimaryTrigger = Coder.DecodeKeyTrigger(data);

                register = (ushort)(4609 + i * 16 + 2);
                data = await ReadRegisterAsync(register);
                triggerLink.SecondaryTrigger = Coder.DecodeKeyTrigger(data);
                triggerLinks[i] = triggerLink;

            }
            result.TriggerLinks = triggerLinks;
            AccelerationSetup = result;
            logger.Info("Read board acceleration setup, it is " + AccelerationSetup);
            NotifyPropertyChanged(nameof(AccelerationSetup));
        }

        public async Task AccelerationSetupWriteAsync(IAccelerationSetup value)
        {
            // Makes three writes per link, mirroring the read. value.TriggerLinks needs at least
            // TriggerLinksCount entries.
            for (int i = 0; i < AccelerationLimits.TriggerLinksCount; i++)
            {
                BoostAxisLink triggerLink = value.TriggerLinks[i];

                ushort register = (ushort)(4609 + i * 16);
                byte[] data = Coder.Encode(triggerLink.Info);
                await WriteRegisterAsync(register, data);

                register = (ushort)(4609 + i * 16 + 1);
                data = Coder.Encode(triggerLink.PrimaryTrigger);
                await WriteRegisterAsync(register, data);

                register = (ushort)(4609 + i * 16 + 2);
                data = Coder.Encode(triggerLink.SecondaryTrigger);
                await WriteRegisterAsync(register, data);
            }
            AccelerationSetup = value;
            logger.Info("Wrote board acceleration setup, it is " + AccelerationSetup);
            NotifyPropertyChanged(nameof(AccelerationSetup));
        }

        /// <summary>
        /// Barometer setup
        /// </summary>   
        public IBarometerSetup BarometerSetup { get; private set; }

        public async Task BarometerSetupReadAsync()
        {
            BarometerSetup result = new BarometerSetup();
            KeyTrigger[] triggers = new KeyTrigger[BoardDescriptor.BarometerTriggersCount];

            for (int i = 0; i < BoardDescriptor.BarometerTriggersCount; i++)
            {
                // Barometer triggers take one register each, consecutive from 4865, so trigger 3
                // is at 4868.
                ushort register = (ushort)(4865 + i);
                byte[] data = await ReadRegisterAsync(register);

                triggers[i] = Coder.DecodeKeyTrigger(data);
            }
            result.Triggers = triggers;
            BarometerSetup = result;
            logger.Info("Read board barometer setup, it is " + BarometerSetup);
            NotifyPropertyChanged(nameof(BarometerSetup));
        }

        public async Task BarometerSetupWriteAsync(IBarometerSetup value)
        {
            // Writes each trigger to its own register in read order. The cache is updated only
            // once all writes complete.
            for (int i = 0; i < BoardDescriptor.BarometerTriggersCount; i++)
            {
                KeyTrigger trigger = value.Triggers[i];
                ushort register = (ushort)(4865 + i);
                byte[] data = Coder.Encode(trigger);
                await WriteRegisterAsync(register, data);
            }
            BarometerSetup = value;
            logger.Info("Wrote board barometer setup, it is " + BarometerSetup);
            NotifyPropertyChanged(nameof(BarometerSetup));
        }
    }
}
