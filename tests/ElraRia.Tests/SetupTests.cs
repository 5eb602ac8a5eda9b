/*
 * Tests for the models and detectors that edit a paired board: mouse, joystick and input-axis
 * links, converting triggers between panel and board form, finger sensor states and calibration,
 * and motion and acceleration detection. The detector tests stop the stub board's own streaming
 * and push samples through RecordingBoard.Emit. They then wait on PropertyChanged through a
 * TaskCompletionSource with a timeout rather than polling. RunContinuationsAsynchronously stops
 * the awaiting test code from running inside the detector's event handler. Tests that start
 * detectors first install a plain SynchronizationContext on the test thread.
 */
using ElraRia.Pages;
using ElraRia.VM;
using SolvoMex.Base;
using SolvoMex.Net.Board;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ElraRia.Tests
{
    public class SetupTests
    {
        [Fact]
        public async Task MouseLinkEditsReachTheBoardAsChanges()
        {
            var board = await StubBoards.PairedAsync();
            // Sending first leaves the board with no pending changes, so later edits are the only
            // differences.
            await board.SendPropertiesAsync();
            var descriptors = new MouseAxisDescriptorProvider(board).Descriptors();

            Assert.Equal(new[] { AxisMode.Euler, AxisMode.Twist, AxisMode.Quaternion }, descriptors.Select(x => x.Mode));
            // The first two descriptors point their real axes in opposite directions.
            Assert.True(descriptors[0].RealAxis.IsOpposite(descriptors[1].RealAxis));
            Assert.Equal(6, EnclosureFactory.MouseAxes.Enclosures.Count());

            var links = board.MouseSetup.AxisMotionLinks.ToArray();
            // Link 0 takes the axis and mode of the quaternion descriptor.
            links[0].RealAxis = descriptors[2].RealAxis;
            links[0].AxisMode = descriptors[2].Mode;
            // The copy constructor keeps the setup's other fields; only the links change.
            board.MouseSetup = new MouseSetup(board.MouseSetup) { AxisMotionLinks = links };
            Assert.True(board.IsSetupChanged);

            // Assigning back the peripheral's own setup clears the change, so IsSetupChanged
            // compares values against the board's setup.
            board.MouseSetup = board.Peripheral.MouseSetup;
            Assert.False(board.IsSetupChanged);
        }

        [Fact]
        public async Task JoystickLinkEditsReachTheBoardAsChanges()
        {
            var board = await StubBoards.PairedAsync();
            var descriptors = new JoystickAxisDescriptorProvider(board).Descriptors();

            Assert.Equal(new[] { "Pitch", "Yaw", "Roll" }, descriptors.Select(x => x.Title));
            Assert.Equal(Enumerable.Range(0, 10).Select(x => (byte)x), EnclosureFactory.JoystickAxes.Enclosures.Select(x => x.Value));
            Assert.Equal(10, EnclosureFactory.GamepadAxes.Enclosures.Count());

            var links = board.JoystickSetup.AxisMotionLinks.ToArray();
            // Link 7 is pointed at the seventh-indexed gamepad axis and enabled.
            links[7].VirtualAxis = EnclosureFactory.GamepadAxes.Enclosures.ElementAt(7).Value;
            links[7].IsEnabled = true;
            board.JoystickSetup = new JoystickSetup { AxisMotionLinks = links };

            Assert.True(board.IsSetupChanged);
            Assert.True(board.JoystickSetup.AxisMotionLinks[7].IsEnabled);
        }

        [Fact]
        public void PanelTriggersConvertWithoutScalingAndKeysAreKept()
        {
            // Keys is null, so the conversion must supply its own key array.
            var panel = new Trigger { IsEnabled = true, Target = KeyTarget.Mouse, Limit = 2, MinValue = -150, MaxValue = 40, RepeatDelay = 250, Keys = null };

            var trigger = GenericTriggerControlExtensions.ToKeyTrigger(panel);

            // Min and Max pass through as numbers without scaling, and RepeatDelay is divided by
            // 1000: 250 becomes 0.25.
            Assert.Equal((-150f, 40f, 0.25), (trigger.MinValue, trigger.MaxValue, trigger.RepeatDelay));
            // Null keys become six zero keys.
            Assert.Equal(new short[6], trigger.Keys);
            trigger.Keys = new short[] { 44, 0, 0, 0, 0, 0 };
            var back = GenericTriggerControlExtensions.ToTrigger(trigger);
            // Converting back restores the integer range, a RepeatDelay of 250 and the Limit of 2.
            Assert.Equal((-150L, 40L, 250.0, (byte)2), (back.MinValue, back.MaxValue, back.RepeatDelay, back.Limit));
            Assert.Equal(trigger.Keys, back.Keys);
            // Keys are copied, not shared, so editing one trigger's keys leaves the other's alone.
            Assert.NotSame(trigger.Keys, back.Keys);
        }

        [Fact]
        public async Task FingerStatesFollowTheSensorsStreamWithinTheCalibratedRange()
        {
            var board = await StubBoards.PairedAsync();
            // Stopped, the stub streams nothing of its own, so the only samples are those emitted
            // below.
            await board.Peripheral.StopAsync();
            var sensors = board.FingerSetup.Sensors.ToArray();
            sensors[0].Info.MinValue = 100f;
            sensors[0].Info.MaxValue = 1900f;
            board.FingerSetup = new FingerSetup { Sensors = sensors };
            var model = new FingerSetupModel(board);
            var received = new TaskCompletionSource<FingerSensorState[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The first PropertyChanged completes the task with the states at that moment.
            model.PropertyChanged += (s, e) => received.TrySetResult(model.States);

            RecordingBoard.Of(board.Peripheral).Emit(new BoardFloatSequenceEventArgs(BoardStreamType.Sensors,
                Enumerable.Range(0, 10).Select(i => 550f + i).ToArray()));
            var states = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(10, states.Length);
            // Sensor 0's range is 100..1900, so its value is (550 - 100) / (1900 - 100) = 450 /
            // 1800 = 0.25.
            Assert.Equal(0.25f, states[0].Value, 3);
            // Sensor 1 has no range set: its raw force is kept but its value stays 0.
            Assert.Equal(551f, states[1].Force);
            Assert.Equal(0f, states[1].Value);
        }

        /// <summary>
        /// Completes with the detector the first time a Status change satisfies the condition, and
        /// fails after 20 seconds.
        /// </summary>
        private static Task<T> Ended<T>(T detector, Func<T, bool> ended) where T : INotifyPropertyChanged
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            detector.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Status" && ended(detector))
                {
                    done.TrySetResult(detector);
                }
            };
            return done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        [Fact]
        public async Task SensorPassDetectsEachSlotsRangeAndCalibratesAllFingers()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var board = await StubBoards.PairedAsync();
            await board.Peripheral.StopAsync();
            var detector = new SensorValueDetector(board, 300);
            // The waiter is attached before Start so the status change that ends the pass cannot
            // be missed.
            var ended = Ended(detector, x => x.Status != SensorValueDetectorStatus.Detection);

            detector.Start();
            // Three samples per sensor: the lowest gives the minimum, the highest the maximum, and
            // 900 changes neither.
            foreach (var force in new[] { 500f, 1500f, 900f })
            {
                RecordingBoard.Of(board.Peripheral).Emit(new BoardFloatSequenceEventArgs(BoardStreamType.Sensors,
                    Enumerable.Range(0, 10).Select(i => force + i).ToArray()));
            }
            await ended;

            Assert.Equal(SensorValueDetectorStatus.Detected, detector.Status);
            Assert.Equal(Enumerable.Range(0, 10).Select(i => 500f + i), detector.DetectedMinValue);
            Assert.Equal(Enumerable.Range(0, 10).Select(i => 1500f + i), detector.DetectedMaxValue);

            var model = new FingerSetupModel(board);
            // Returns 10, one for each sensor that was calibrated.
            Assert.Equal(10, model.ApplyCalibration(detector));
            Assert.All(model.Setup.Sensors, x => Assert.True(x.Info.IsCalibrated));
            Assert.Equal(detector.DetectedMaxValue[9], model.Setup.Sensors[9].Info.MaxValue);
            // Calibration goes into the model's Setup only, and the board's own finger setup is
            // unchanged.
            Assert.False(board.FingerSetup.Sensors[9].Info.IsCalibrated);
        }

        [Fact]
        public async Task SensorPassWithoutSamplesEndsIdle()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var board = await StubBoards.PairedAsync();
            await board.Peripheral.StopAsync();
            var detector = new SensorValueDetector(board, 200);
            var ended = Ended(detector, x => x.Status != SensorValueDetectorStatus.Detection);

            detector.Start();
            await ended;

            // With no samples the pass ends in Iddle, and nothing is calibrated.
            Assert.Equal(SensorValueDetectorStatus.Iddle, detector.Status);
            Assert.Equal(0, new FingerSetupModel(board).ApplyCalibration(detector));
        }

        [Fact]
        public async Task InputAxisTriggerOfTheSelectedAxisIsCommittedToTheBoard()
        {
            var board = await StubBoards.PairedAsync();
            var model = new InputAxisSetupModel(board);
            var trigger = new KeyTrigger { IsEnabled = true, Target = KeyTarget.Keyboard, MinValue = 20f, MaxValue = 90f, Keys = new short[] { 26, 0, 0, 0, 0, 0 } };
            var triggerChanges = 0;
            model.PropertyChanged += (s, e) => triggerChanges += e.PropertyName == nameof(InputAxisSetupModel.KeyTrigger) ? 1 : 0;

            // Changing the selected axis raises KeyTrigger once; the trigger assignment below
            // raises nothing.
            model.SelectedAxisIndex = 1;
            model.KeyTrigger = trigger;
            // Only the axis change raises it: the page sets the trigger from the very panel that
            // listens for it.
            Assert.Equal(1, triggerChanges);
            // Setting the trigger changes only the model; Commit is what puts it on the board.
            Assert.False(board.IsSetupChanged);
            model.Commit();

            var link = board.InputAxisSetup.TriggerLinks[1];
            Assert.Equal(trigger, link.PrimaryTrigger);
            Assert.True(link.IsEnabled);
            Assert.Equal(model.Axes[1].RealAxis, link.RealAxis);
            // Only the selected axis's link is enabled.
            Assert.False(board.InputAxisSetup.TriggerLinks[0].IsEnabled);
            Assert.True(board.IsSetupChanged);

            // Once sent, a link whose mode alone differs from the board's is a change again.
            await board.SendPropertiesAsync();
            Assert.False(board.IsSetupChanged);
            var links = board.Peripheral.InputAxisSetup.TriggerLinks.ToArray();
            links[2].Mode = AxisMode.Twist;
            board.InputAxisSetup = new InputAxisSetup { TriggerLinks = links };
            Assert.True(board.IsSetupChanged);
        }
    }

    public class MotionDetectionTests
    {
        /// <summary>
        /// Runs listening once, on the first notification with progress above zero;
        /// Interlocked.Exchange keeps repeated or concurrent notifications from emitting the
        /// samples twice. The task completes when Status reaches Ended and fails after 20 seconds.
        /// </summary>
        private static Task Ended(MotionLinkDetector detector, Action listening)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var started = 0;
            detector.PropertyChanged += (s, e) =>
            {
                if (detector.Progress > 0 && Interlocked.Exchange(ref started, 1) == 0)
                {
                    listening();
                }
                if (detector.Status == ValueTrackerStatus.Ended) done.TrySetResult(true);
            };
            return done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        [Fact]
        public async Task TheAxisMovedMostIsDetectedNoMotionDetectsNoneAndReadsDoNotOverlap()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var moved = await StubBoards.PairedAsync();
            var still = await StubBoards.PairedAsync();
            // The slow board keeps streaming; only its read delay is changed below.
            var slow = await StubBoards.PairedAsync();
            // Stopped stub boards stream nothing of their own: the samples are the test's.
            await moved.Peripheral.StopAsync();
            await still.Peripheral.StopAsync();
            var detector = new MotionLinkDetector(moved, new JoystickAxisDescriptorProvider(moved).Descriptors());
            var idle = new MotionLinkDetector(still, new JoystickAxisDescriptorProvider(still).Descriptors());

            // Once the detector listens, the board turns to and fro mostly about its roll axis, a
            // little about its pitch axis.
            var turned = Ended(detector, () =>
            {
                foreach (var angle in new[] { 0f, 0.4f, 0.8f, 0.4f, 0f })
                {
                    // Builds a rotation by angle about the normalized axis (0.287, 0, 0.958) as a
                    // quaternion: xyz = axis·sin(angle/2), w = cos(angle/2). For angle 0.8 this
                    // gives x ≈ 0.112, z ≈ 0.373, w ≈ 0.921.
                    var axis = new Vector3f(0.3f, 0f, 1f).Normalized() * (float)Math.Sin(angle / 2);
                    RecordingBoard.Of(moved.Peripheral).Emit(new BoardQuaternionEventArgs(BoardStreamType.Quaternion,
                        new Quaternionf(axis.X, axis.Y, axis.Z, (float)Math.Cos(angle / 2))));
                }
            });
            // The still board gets no samples, so its pass ends with nothing detected.
            var stayed = Ended(idle, () => { });
            // A board whose reads take longer than a tick is read one quaternion at a time.
            RecordingBoard.Of(slow.Peripheral).ReadDelay = TimeSpan.FromMilliseconds(150);
            var reading = new MotionLinkDetector(slow, new JoystickAxisDescriptorProvider(slow).Descriptors(), QuaternionTrackerMethod.Reading);
            var read = Ended(reading, () => { });
            detector.Start();
            idle.Start();
            reading.Start();
            await Task.WhenAll(turned, stayed, read);

            // 2 is Roll's position in the joystick descriptor list, whose titles are Pitch, Yaw,
            // Roll.
            Assert.Equal(2, detector.DetectedValue);
            Assert.Null(idle.DetectedValue);
            // At most one read was in flight at any time, and none was still pending at the end.
            Assert.Equal((1, 0), (RecordingBoard.Of(slow.Peripheral).MostReading, RecordingBoard.Of(slow.Peripheral).Reading));
        }
    }

    public class AccelerationDetectionTests
    {
        [Fact]
        public async Task StrongestAccelerationTowardsTheExpectedDirectionIsDetected()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var board = await StubBoards.PairedAsync();
            await board.Peripheral.StopAsync();
            var descriptor = new AccelerationDescriptorProvider(board).Descriptors()[1];
            var detector = new AxisAccelerationDetector(board) { ExpectedDirection = descriptor.RealAxis };
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var emitted = 0;
            detector.PropertyChanged += (s, e) =>
            {
                // Once the detector listens, the test streams its own samples (the stopped stub streams none).
                if (detector.Progress > 0 && Interlocked.Exchange(ref emitted, 1) == 0)
                {
                    var recording = RecordingBoard.Of(board.Peripheral);
                    // The -0.9 sample is the longest, yet the result below is the 0.6 sample, so
                    // samples are chosen by their projection on the expected axis, not by their
                    // length.
                    recording.Emit(new BoardFloatVectorEventArgs(BoardStreamType.LinearAcceleration, new Vector3f(-0.9f, 0f, 0f)));
                    recording.Emit(new BoardFloatVectorEventArgs(BoardStreamType.LinearAcceleration, new Vector3f(0.6f, 0f, 0f)));
                    recording.Emit(new BoardFloatVectorEventArgs(BoardStreamType.LinearAcceleration, new Vector3f(0.5f, 0.5f, 0f)));
                }
                if (detector.Status == AxisAccelerationDetectorStatus.Ended) done.TrySetResult(true);
            };

            detector.Start();
            await done.Task.WaitAsync(TimeSpan.FromSeconds(20));

            // A sample pointing away counts as zero, and an oblique one only by its share along the axis.
            var detected = detector.DetectedAcceleration.Value;
            Assert.Equal(0.6f, descriptor.ProjectValue(detected), 3);
            Assert.Equal(0f, detected.Y);

            // Built where there is no context to post to, the pass fails, ends and gives the
            // stream back.
            SynchronizationContext.SetSynchronizationContext(null);
            var failing = new AxisAccelerationDetector(board);
            var failed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            failing.PropertyChanged += (s, e) => { if (failing.Status == AxisAccelerationDetectorStatus.Ended) failed.TrySetResult(true); };
            failing.Start();
            await failed.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // The failed pass released its linear acceleration stream, leaving it no timeslots.
            Assert.Equal(0, board.Peripheral.StreamTimeslots.LinearAcceleration);
        }
    }
}
