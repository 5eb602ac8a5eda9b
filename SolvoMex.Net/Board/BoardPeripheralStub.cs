/*
 * In-memory board that needs no hardware. Each private field plays a board register: a read copies
 * the field into its public property, and a write sets the field and the property together. Both
 * go through Changed, which raises PropertyChanged synchronously and returns a completed task.
 * Public properties keep their defaults until the matching read or write runs, so callers must
 * read before relying on them. StartAsync starts a 40 ms timer that advances a simulated clock and
 * raises StreamReceived for each stream whose timeslot count is above zero. The battery,
 * temperature, acceleration and orientation reads sample the same clock, so before StartAsync they
 * return their time-zero values.
 */
using NLog;
using SolvoMex.Base;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// Stub board for BoardFactory's stub mode: no hardware. It keeps its registers in memory,
    /// answers reads with what was last written, and while a stream has timeslots it streams
    /// samples of that stream.
    /// </summary>
    public sealed class BoardPeripheralStub : IBoardFiberPeripheral
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances; Interlocked.Increment gives each stub a distinct number,
        /// starting at 1, even when stubs are built on several threads.
        /// </summary>
        private static int count;

        /// <summary>
        /// Milliseconds between streamed samples.
        /// </summary>
        private const int SampleInterval = 40;

        private readonly int number;
        private Timer streamTimer;
        /// <summary>
        /// Simulated seconds, advanced only by StreamSamples; the read methods sample it too.
        /// </summary>
        private double time;

        /// <summary>
        /// The version reported once FirmwareVersionReadAsync runs: the descriptor's minimum with
        /// two zero parts appended.
        /// </summary>
        private string firmwareVersion = BoardDescriptor.MinimumFirmwareVersion + ".0.0";
        private string serialNumber;
        private bool emulationState;
        private bool magnetometerState;
        /// <summary>
        /// Zero-filled, so BoardUserInfoCoder.DecodeOrDefault finds no marker byte and falls back
        /// to the position's preferred user info until a block is written.
        /// </summary>
        private byte[] userInfo = new byte[BoardUserInfoCoder.Size];
        /// <summary>
        /// StreamSamples raises a stream only when its count in this value is above zero.
        /// </summary>
        private StreamTimeslots streamTimeslots = StreamTimeslots.Zero;
        private EmulationModes emulationModes = new EmulationModes { Mouse = true, Fingers = true };
        private IMouseSetup mouseSetup = new MouseSetup();
        private IJoystickSetup joystickSetup = new JoystickSetup();
        private IFingerSetup fingerSetup = new FingerSetup();
        private IInputAxisSetup inputAxisSetup = new InputAxisSetup();
        private IAccelerationSetup accelerationSetup = new AccelerationSetup();
        private IBarometerSetup barometerSetup = new BarometerSetup();

        public BoardPeripheralStub()
        {
            number = Interlocked.Increment(ref count);
            // The D4 format pads to four digits, so number 7 gives STUB0007.
            serialNumber = "STUB" + number.ToString("D4");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event BoardStreamEventHandler StreamReceived;

        public string Id => "stub-board-" + number;
        public string Name => "Stub board " + number;
        /// <summary>
        /// Unavailable until StartAsync sets Connected; StopAsync sets Disconnected.
        /// </summary>
        public BoardStatus Status { get; private set; } = BoardStatus.Unavailable;

        public string FirmwareVersion { get; private set; } = "";
        public string SerialNumber { get; private set; } = "";
        public int BatteryLevel { get; private set; }
        public float Temperature { get; private set; }
        public bool EmulationState { get; private set; }
        public bool MagnetometerState { get; private set; }
        public Vector3f LinearAcceleration { get; private set; }
        public Quaternionf TaredQuaternion { get; private set; }
        /// <summary>
        /// Null until UserInfoReadAsync or UserInfoWriteAsync runs, since the property has no
        /// initializer.
        /// </summary>
        public byte[] UserInfo { get; private set; }
        public StreamTimeslots StreamTimeslots { get; private set; }
        public EmulationModes EmulationModes { get; private set; }
        public IMouseSetup MouseSetup { get; private set; }
        public IJoystickSetup JoystickSetup { get; private set; }
        public IFingerSetup FingerSetup { get; private set; }
        public IInputAxisSetup InputAxisSetup { get; private set; }
        public IAccelerationSetup AccelerationSetup { get; private set; }
        public IBarometerSetup BarometerSetup { get; private set; }

        public Task StartAsync()
        {
            // The first tick comes after 40 ms and then one every 40 ms on a thread-pool thread,
            // so StreamReceived handlers run off the caller's thread.
            streamTimer = new Timer(_ => StreamSamples(), null, SampleInterval, SampleInterval);
            return Changed(nameof(Status), () => Status = BoardStatus.Connected);
        }

        public Task StopAsync()
        {
            // Disposing stops later ticks; a tick already running can still finish and raise its
            // events.
            streamTimer?.Dispose();
            streamTimer = null;
            return Changed(nameof(Status), () => Status = BoardStatus.Disconnected);
        }

        public Task FirmwareVersionReadAsync() => Changed(nameof(FirmwareVersion), () => FirmwareVersion = firmwareVersion);
        public Task SerialNumberReadAsync() => Changed(nameof(SerialNumber), () => SerialNumber = serialNumber);
        /// <summary>
        /// The cast binds before %, so 150 s gives 100 - (2 % 100) = 98. The level drops one point
        /// per simulated minute, returns to 100 after 100 minutes, and stays within 1..100.
        /// </summary>
        public Task BatteryLevelReadAsync() => Changed(nameof(BatteryLevel), () => BatteryLevel = 100 - (int)(time / 60) % 100);
        /// <summary>
        /// Swings between 29 and 31 with the simulated clock.
        /// </summary>
        public Task TemperatureReadAsync() => Changed(nameof(Temperature), () => Temperature = 30f + (float)Math.Sin(time / 10));
        public Task EmulationStateReadAsync() => Changed(nameof(EmulationState), () => EmulationState = emulationState);
        public Task MagnetometerStateReadAsync() => Changed(nameof(MagnetometerState), () => MagnetometerState = magnetometerState);
        public Task LinearAccelerationReadAsync() => Changed(nameof(LinearAcceleration), () => LinearAcceleration = AccelerationAt(time));
        public Task TaredQuaternionReadAsync() => Changed(nameof(TaredQuaternion), () => TaredQuaternion = QuaternionAt(time));
        /// <summary>
        /// No copy is made: the property and the field hold the same array, so edits to it show in
        /// later reads.
        /// </summary>
        public Task UserInfoReadAsync() => Changed(nameof(UserInfo), () => UserInfo = userInfo);
        public Task StreamTimeslotsReadAsync() => Changed(nameof(StreamTimeslots), () => StreamTimeslots = streamTimeslots);
        public Task EmulationModesReadAsync() => Changed(nameof(EmulationModes), () => EmulationModes = emulationModes);
        public Task MouseSetupReadAsync() => Changed(nameof(MouseSetup), () => MouseSetup = mouseSetup);
        public Task JoystickSetupReadAsync() => Changed(nameof(JoystickSetup), () => JoystickSetup = joystickSetup);
        public Task FingerSetupReadAsync() => Changed(nameof(FingerSetup), () => FingerSetup = fingerSetup);
        public Task InputAxisSetupReadAsync() => Changed(nameof(InputAxisSetup), () => InputAxisSetup = inputAxisSetup);
        public Task AccelerationSetupReadAsync() => Changed(nameof(AccelerationSetup), () => AccelerationSetup = accelerationSetup);
        public Task BarometerSetupReadAsync() => Changed(nameof(BarometerSetup), () => BarometerSetup = barometerSetup);

        /// <summary>
        /// Setting the field and the property together makes the property change at once, and the
        /// next read returns the written value.
        /// </summary>
        public Task StreamTimeslotsWriteAsync(StreamTimeslots value) => Changed(nameof(StreamTimeslots), () => StreamTimeslots = streamTimeslots = value);
        public Task EmulationModesWriteAsync(EmulationModes value) => Changed(nameof(EmulationModes), () => EmulationModes = emulationModes = value);
        public Task EmulationStateWriteAsync(bool value) => Changed(nameof(EmulationState), () => EmulationState = emulationState = value);
        public Task MagnetometerStateWriteAsync(bool value) => Changed(nameof(MagnetometerState), () => MagnetometerState = magnetometerState = value);
        public Task MouseSetupWriteAsync(IMouseSetup value) => Changed(nameof(MouseSetup), () => MouseSetup = mouseSetup = value);
        public Task JoystickSetupWriteAsync(IJoystickSetup value) => Changed(nameof(JoystickSetup), () => JoystickSetup = joystickSetup = value);
        public Task FingerSetupWriteAsync(IFingerSetup value) => Changed(nameof(FingerSetup), () => FingerSetup = fingerSetup = value);
        public Task InputAxisSetupWriteAsync(IInputAxisSetup value) => Changed(nameof(InputAxisSetup), () => InputAxisSetup = inputAxisSetup = value);
        public Task AccelerationSetupWriteAsync(IAccelerationSetup value) => Changed(nameof(AccelerationSetup), () => AccelerationSetup = accelerationSetup = value);
        public Task BarometerSetupWriteAsync(IBarometerSetup value) => Changed(nameof(BarometerSetup), () => BarometerSetup = barometerSetup = value);

        public Task UserInfoWriteAsync(byte[] value)
        {
            // Only blocks of BoardUserInfoCoder.Size bytes are accepted, and nothing changes
            // otherwise. The method isn't async, so the exception reaches the caller directly
            // rather than inside a task.
            if (value.Length != BoardUserInfoCoder.Size)
            {
                throw new BoardHardwareException("Attempting to write wrong user info size " + value.Length);
            }
            return Changed(nameof(UserInfo), () => UserInfo = userInfo = value);
        }

        /// <summary>
        /// Commands only log a line; taring, for example, leaves TaredQuaternion and the streamed
        /// quaternion following the same clock.
        /// </summary>
        public Task TareAsync() => Command("Taring board");
        public Task ResetFilterAsync() => Command("Resetting filter");
        public Task CalibrateGyroAsync() => Command("Calibrating gyro");
        public Task CalibrateBaroAsync() => Command("Calibrating baro");
        public Task CommitBoardAsync() => Command("Commiting changes to board");

        private Task Command(string message)
        {
            logger.Info(Name + ": " + message);
            return Task.CompletedTask;
        }

        private Task Changed(string propertyName, Action change)
        {
            // The change runs before the event so that handlers see the new value. Handlers run
            // synchronously on the calling thread before the completed task is returned.
            change();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return Task.CompletedTask;
        }

        private static Quaternionf QuaternionAt(double t)
        {
            // A slow swing about the vertical axis.
            double half = 0.5 * Math.Sin(t / 2);
            // half is half of the rotation angle sin(t/2), so the board swings about Y between -1
            // and 1 radian with a period of about 12.6 s. Taking sin and cos of the same half
            // yields a unit quaternion.
            return new Quaternionf(0f, (float)Math.Sin(half), 0f, (float)Math.Cos(half));
        }

        private static Vector3f AccelerationAt(double t)
        {
            // X swings ±0.3 and Z swings ±0.1, a quarter period apart, with a period of 2π
            // seconds.
            return new Vector3f((float)(0.3 * Math.Sin(t)), 0f, (float)(0.1 * Math.Cos(t)));
        }

        private void StreamSamples()
        {
            // Advanced before sampling, so the first tick samples at 0.04 s; dividing by 1000.0
            // keeps the result in floating point.
            time += SampleInterval / 1000.0;
            // Every check below reads this local, so a StreamTimeslotsWriteAsync during the tick
            // can't mix two settings.
            var slots = streamTimeslots;
            // Any positive count turns a stream on; each tick sends one sample per enabled stream,
            // whatever the count.
            if (slots.TaredQuaternion > 0)
            {
                Raise(new BoardQuaternionEventArgs(BoardStreamType.TaredQuaternion, QuaternionAt(time)));
            }
            if (slots.LinearAcceleration > 0)
            {
                Raise(new BoardFloatVectorEventArgs(BoardStreamType.LinearAcceleration, AccelerationAt(time)));
            }
            if (slots.RawAcceleration > 0)
            {
                var acceleration = AccelerationAt(time);
                // The raw stream is the linear one with 1 added to Z.
                Raise(new BoardFloatVectorEventArgs(BoardStreamType.RawAccelerationStream, new Vector3f(acceleration.X, acceleration.Y, acceleration.Z + 1f)));
            }
            if (slots.CalibratedMagnetism > 0)
            {
                // The CalibratedMagnetism slot drives this stream: a unit vector that turns in the
                // XY plane once every 10π seconds, about 31 s.
                Raise(new BoardFloatVectorEventArgs(BoardStreamType.RawMagneticFieldStream, new Vector3f((float)Math.Cos(time / 5), (float)Math.Sin(time / 5), 0f)));
            }
            if (slots.GyroRate > 0)
            {
                // A rate about Y only, between -0.25 and 0.25.
                Raise(new BoardFloatVectorEventArgs(BoardStreamType.GyroRateStream, new Vector3f(0f, (float)(0.25 * Math.Cos(time / 2)), 0f)));
            }
            if (slots.SensorsState > 0)
            {
                // One value per sensor, 1000 + 900 sin(time + i), so each stays within 100..1900
                // and neighbouring sensors are one radian apart in phase.
                var sensors = Enumerable.Range(0, BoardDescriptor.SensorsCount)
                    .Select(i => (float)(1000 + 900 * Math.Sin(time + i))).ToArray();
                Raise(new BoardFloatSequenceEventArgs(BoardStreamType.FingerSensorsState, sensors));
            }
            if (slots.AbsoluteAltitude > 0)
            {
                // Absolute altitude, tared altitude and pressure share the phase time/3, giving
                // 100 ± 1, 0 ± 1 and 101325 ± 10.
                Raise(new BoardFloatValueEventArgs(BoardStreamType.AbsoluteAltitude, 100f + (float)Math.Sin(time / 3)));
            }
            if (slots.TaredAltitude > 0)
            {
                Raise(new BoardFloatValueEventArgs(BoardStreamType.TaredAltitude, (float)Math.Sin(time / 3)));
            }
            if (slots.Pressure > 0)
            {
                Raise(new BoardFloatValueEventArgs(BoardStreamType.Pressure, 101325f + 10f * (float)Math.Sin(time / 3)));
            }
        }

        private void Raise(BoardStreamEventArgs args)
        {
            // Runs on the timer thread; with no subscribers the sample is dropped.
            StreamReceived?.Invoke(this, args);
        }
    }
}
