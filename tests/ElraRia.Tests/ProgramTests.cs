/*
 * Tests for the board suite and single boards: pairing and firmware checks, stream timeslot
 * sharing, sending and committing properties, suite-wide commands and emulation state. Other tests
 * cover the registry fix text, the remote product feed, firmware version comparison, toast timing,
 * and saving and loading profiles as XML. Boards come from RecordingBoard and StubBoards, whose
 * Calls and Written lists record which board methods ran, so tests can check both state and call
 * order. Some tests set the static Package.BoardProvider or the thread's SynchronizationContext,
 * and these stay set for code that runs later in the process or on the same thread.
 */
using ElraRia.VM;
using SolvoMex.Base;
using SolvoMex.Net.Board;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace ElraRia.Tests
{
    public class SuiteTests
    {
        [Fact]
        public void SuiteHasOneBoardPerPositionInOrder()
        {
            var suite = new BoardSuite();

            // Boards hold one entry per BoardPosition value, in the enum's declared order.
            Assert.Equal(Enum.GetValues<BoardPosition>(), suite.Boards.Select(x => x.Position));
            Assert.Equal(new[] { "Left RalberelSensor", "Left RalberelGlove", "Right RalberelSensor", "Right RalberelGlove" }, suite.Boards.Select(x => x.Title));
        }

        [Fact]
        public async Task DiscoveredBoardsArePairedInOrderAndRead()
        {
            // The static provider is replaced before pairing so the discovered peripherals come
            // from the stub.
            Package.BoardProvider = new StubBoardProvider();
            var suite = new BoardSuite();

            await suite.PairDiscoveredBoardPeripherals();

            // Discovered peripherals fill the first boards in discovery order; only two are
            // discovered, so the third board stays Empty.
            Assert.Equal(suite.DiscoveredBoardPeripherals, suite.Boards.Take(2).Select(x => x.Peripheral));
            Assert.All(suite.Boards.Take(2), x => Assert.IsType<BoardItemStatus.Working>(x.Status));
            Assert.IsType<BoardItemStatus.Empty>(suite.Boards[2].Status);
            Assert.True(suite.HasWorkingBoards);
            // The second board's finger setup was read during pairing and holds 10 sensors.
            Assert.Equal(10, suite.Boards[1].FingerSetup.Sensors.Count);
        }

        [Fact]
        public async Task BoardWithTooOldFirmwareIsDisconnected()
        {
            // 1.9.0 is below the minimum, so pairing stops before any setup read; the missing
            // MouseSetupReadAsync call shows this.
            var board = await StubBoards.PairedAsync(firmwareVersion: "1.9.0");

            var status = Assert.IsType<BoardItemStatus.Disconnected>(board.Status);
            Assert.Equal("Minimum supported version of firmware is " + BoardDescriptor.MinimumFirmwareVersion, status.Reason);
            Assert.DoesNotContain("MouseSetupReadAsync", RecordingBoard.Of(board.Peripheral).Calls);
        }

        [Fact]
        public async Task UnreadableFirmwareVersionDisconnectsTheBoard()
        {
            // A version that cannot be parsed as numbers gives a different reason from one that is
            // too old.
            var board = await StubBoards.PairedAsync(firmwareVersion: "beta");

            Assert.Equal("Unable to read board properties", Assert.IsType<BoardItemStatus.Disconnected>(board.Status).Reason);
        }

        [Fact]
        public void SecurityFixRegistersTheExecutableUnderTheAppId()
        {
            var text = BoardSecurityFix.GenerateExecutableRegistryFix("{EB63EC2E-CB5F-4897-8FA9-5E1607859AB9}");
            // The expected key is built from the running process's file name, so the assertions
            // hold whichever host runs the tests.
            var executable = Path.GetFileName(Environment.ProcessPath);

            // The text is a registry import file with CRLF line endings.
            Assert.StartsWith("Windows Registry Editor Version 5.00\r\n", text);
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\" + executable + "]\r\n\"AppID\"=\"{EB63EC2E-CB5F-4897-8FA9-5E1607859AB9}\"", text);
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\{EB63EC2E-CB5F-4897-8FA9-5E1607859AB9}]", text);
        }

        [Fact]
        public async Task RemoteProductsAreReadFromTheFeed()
        {
            // Gives a port in 20000..39999 that depends on the process id, so test processes
            // running side by side rarely collide; for example, pid 45123 gives 20000 + 5123 =
            // 25123.
            int port = 20000 + Environment.ProcessId % 20000;
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The listener answers exactly one request with a fixed two-product feed and then
            // closes the response.
            var serving = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes("<Products><Product Name=\"Suite\" Version=\"1.4.0\" Link=\"https://a.example/s\"/>" +
                    "<Product Name=\"Firmware\" Version=\"2.10\" Link=\"https://a.example/f\"/></Products>");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            var products = new RemoteProducts();
            var changed = new System.Collections.Generic.List<string>();
            products.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            await products.UpdateAsync(new Uri($"http://127.0.0.1:{port}/products.xml"));
            // Awaiting the server after the update makes any exception it threw fail the test.
            await serving;

            // One PropertyChanged per product, with Suite raised before Firmware.
            Assert.Equal(new[] { "Suite", "Firmware" }, changed);
            Assert.Equal("1.4.0", products.Suite.Version);
            Assert.Equal("https://a.example/f", products.Firmware.Link);
            // 2.10 ranks above 2.9.5 because each part is compared as a number: 10 > 9. A text
            // comparison would rank it lower.
            Assert.True(new FirmwareDescriptor(products.Firmware.Version).CompareTo("2.9.5") > 0);
        }

        [Fact]
        public void FirmwareVersionsCompareByNumbers()
        {
            // Missing parts count as zero, so "2" equals "2.0.0".
            Assert.Equal(0, new FirmwareDescriptor("2").CompareTo("2.0.0"));
            Assert.True(new FirmwareDescriptor("1.10").CompareTo("1.9") > 0);
            Assert.Equal(new FirmwareDescriptor("3.1"), new FirmwareDescriptor("3.1.0"));
            // More than three parts is rejected with FormatException.
            Assert.Throws<FormatException>(() => new FirmwareDescriptor("1.2.3.4"));
        }

        [Fact]
        public async Task StreamRequestsShareOutTheTimeslots()
        {
            var board = await StubBoards.PairedAsync();

            await board.RequestStreamAsync(BoardStreamType.Compass);
            await board.RequestStreamAsync(BoardStreamType.Motion);
            await board.RequestStreamAsync(BoardStreamType.Motion);
            var slots = board.Peripheral.StreamTimeslots;
            // One Compass and two Motion requests give CalibratedMagnetism 1 and TaredQuaternion
            // 3, and each of the three input streams keeps 8 slots.
            Assert.Equal((1, 3, 0), (slots.CalibratedMagnetism, slots.TaredQuaternion, slots.SensorsState));
            Assert.Equal((8, 8, 8), (slots.Mouse, slots.Keyboard, slots.Joystick));

            // With two Motion requests and one released, the slots stay at 3: requests are
            // counted, and the slots go only when the last one is released.
            await board.ReleaseStreamAsync(BoardStreamType.Motion);
            Assert.Equal(3, board.Peripheral.StreamTimeslots.TaredQuaternion);
            await board.ReleaseStreamAsync(BoardStreamType.Motion);
            await board.ReleaseStreamAsync(BoardStreamType.Compass);
            // Once every stream is released, the three input streams split the whole budget evenly
            // by integer division.
            Assert.Equal(StreamTimeslots.MaxTimeslots / 3, board.Peripheral.StreamTimeslots.Mouse);
            Assert.Equal(0, board.Peripheral.StreamTimeslots.TaredQuaternion);
        }

        [Fact]
        public async Task SendingPropertiesAsksForEditsThenWritesOnlyChangedPartsAndCommits()
        {
            var board = await StubBoards.PairedAsync();
            var recording = RecordingBoard.Of(board.Peripheral);
            // Clearing Calls after pairing leaves only the calls made by SendPropertiesAsync.
            recording.Calls.Clear();
            // The handler edits a copy of the links and assigns a new MouseSetup; because
            // DataRequested is raised before anything is written, this edit is part of what gets
            // sent.
            board.DataRequested += sender =>
            {
                recording.Calls.Add("DataRequested");
                var links = sender.MouseSetup.AxisMotionLinks.ToArray();
                links[2].IsEnabled = true;
                sender.MouseSetup = new MouseSetup { AxisMotionLinks = links };
            };

            await board.SendPropertiesAsync();

            Assert.Equal("DataRequested", recording.Calls[0]);
            // Only the mouse setup, which was edited, and the user info are written; the other
            // sections are skipped.
            Assert.Equal(new[] { "MouseSetupWriteAsync", "UserInfoWriteAsync" }, recording.Written);
            Assert.Equal("CommitBoardAsync", recording.Calls.Last());
            Assert.Equal(64, board.Peripheral.UserInfo.Length);
            Assert.True(board.Peripheral.MouseSetup.AxisMotionLinks[2].IsEnabled);
            // After the commit, the local setup and the peripheral's setup match, so no change is
            // pending.
            Assert.False(board.IsSetupChanged);
        }

        [Fact]
        public async Task WorkingBoardsAreTaredFilteredCalibratedAndCommitted()
        {
            Package.BoardProvider = new StubBoardProvider();
            var suite = new BoardSuite();
            await suite.Boards[0].PairBoardPeripheral(RecordingBoard.Make());
            // Firmware "1.0" is below the minimum, so this board is paired as disconnected.
            await suite.Boards[1].PairBoardPeripheral(RecordingBoard.Make("1.0"));
            var working = RecordingBoard.Of(suite.Boards[0].Peripheral);
            var disconnected = RecordingBoard.Of(suite.Boards[1].Peripheral);
            working.Calls.Clear();
            disconnected.Calls.Clear();

            await suite.TareAsync();
            await suite.ResetImuFilterAsync();
            await suite.CalibrateGyroAsync();
            await suite.CommitChangesAsync();

            // TareAsync is followed by its own commit, while the filter reset and gyro calibration
            // are committed only by the final CommitChangesAsync.
            Assert.Equal(new[] { "TareAsync", "CommitBoardAsync", "ResetFilterAsync", "CalibrateGyroAsync", "CommitBoardAsync" },
                working.Calls.Where(x => x.EndsWith("Async")));
            // No suite command reaches a board that is not working.
            Assert.Empty(disconnected.Calls);
        }

        [Fact]
        public async Task EmulationStateIsRunningPartiallyOrStopped()
        {
            var suite = new BoardSuite();
            await suite.Boards[0].PairBoardPeripheral(RecordingBoard.Make());
            await suite.Boards[3].PairBoardPeripheral(RecordingBoard.Make());
            var changes = 0;
            // Counts only EmulationState notifications.
            suite.PropertyChanged += (s, e) => changes += e.PropertyName == nameof(BoardSuite.EmulationState) ? 1 : 0;

            await suite.EmulationStateWriteAsync(true);
            Assert.Equal(BoardEmulationState.Running, suite.EmulationState);
            Assert.True(changes >= 2);

            // The write goes to one peripheral directly, bypassing the suite, and the suite's
            // state still follows it.
            await suite.Boards[3].Peripheral.EmulationStateWriteAsync(false);
            Assert.Equal(BoardEmulationState.Partially, suite.EmulationState);

            await suite.EmulationStateWriteAsync(false);
            Assert.Equal(BoardEmulationState.Stopped, suite.EmulationState);
        }

        /// <summary>
        /// Tells when the async void calls made on it (ToastModel.Show) have run to their end.
        /// </summary>
        private class EndedCallsContext : SynchronizationContext
        {
            /// <summary>
            /// Released once per finished operation, so each finished call can be awaited
            /// separately.
            /// </summary>
            private readonly SemaphoreSlim ended = new SemaphoreSlim(0);

            /// <summary>
            /// Every async void method reports its end to the context it captured; this is the
            /// signal WaitEnded waits for.
            /// </summary>
            public override void OperationCompleted() => ended.Release();

            /// <summary>
            /// Blocks the test thread for the given number of ended calls and fails if any of them
            /// takes over 30 seconds. The base context posts continuations to the thread pool, so
            /// Show's awaits resume off this thread and blocking here cannot deadlock.
            /// </summary>
            public void WaitEnded(int calls)
            {
                for (int i = 0; i < calls; i++)
                {
                    Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
                }
            }
        }

        [Fact]
        public void ToastWithADelayIsHiddenAfterItAndANewerOneKeepsItsOwnTime()
        {
            var calls = new EndedCallsContext();
            // Installed before Show is called so that its async void calls capture this context.
            SynchronizationContext.SetSynchronizationContext(calls);
            var toasts = new ToastModel();
            var first = new Toast { Title = "first" };

            toasts.Show(first, TimeSpan.FromMilliseconds(50));
            Assert.Same(first, toasts.Toast);
            calls.WaitEnded(1);
            // After the 50 ms delay, the first toast is hidden.
            Assert.False(toasts.IsShown);

            // The older toast's delay ends while the newer one, shown without a delay, stays.
            var kept = new Toast { Title = "kept", Buttons = ToastButton.MakeQuestion("Download", () => { }) };
            toasts.Show(new Toast { Title = "older" }, TimeSpan.FromMilliseconds(50));
            toasts.Show(kept, TimeSpan.Zero);
            // Both Show calls must finish before the check, so the older toast's delay has already
            // run out.
            calls.WaitEnded(2);
            Assert.Same(kept, toasts.Toast);

            // Pressing the second button of the question toast hides it.
            toasts.PressCommand.Execute(kept.Buttons[1]);
            Assert.False(toasts.IsShown);
        }
    }

    public class ProfileTests
    {
        /// <summary>
        /// Pairs a recording board into the second position only; the other boards stay unpaired.
        /// </summary>
        private static async Task<BoardSuite> WorkingSuiteAsync()
        {
            var suite = new BoardSuite();
            await suite.Boards[1].PairBoardPeripheral(RecordingBoard.Make());
            return suite;
        }

        [Fact]
        public async Task SavedProfileLoadsBackIntoAnotherSuite()
        {
            var source = await WorkingSuiteAsync();
            var board = source.Boards[1];
            var mouse = board.MouseSetup.AxisMotionLinks.ToArray();
            // Replaces the whole link at index 3 rather than editing it in place.
            mouse[3] = new BoardMotionLink { IsEnabled = true, RealAxis = new Vector3f(0f, 0f, -1f), VirtualAxis = 3, Factor = 0.5f };
            board.MouseSetup = new MouseSetup { AxisMotionLinks = mouse };
            var joystick = board.JoystickSetup.AxisMotionLinks.ToArray();
            joystick[9].Factor = 0.25f;
            board.JoystickSetup = new JoystickSetup { AxisMotionLinks = joystick };
            var sensors = board.FingerSetup.Sensors.ToArray();
            sensors[4].Info.MinValue = 10f;
            sensors[4].Info.MaxValue = 900f;
            sensors[4].PrimaryTrigger = new KeyTrigger { IsEnabled = true, Target = KeyTarget.Keyboard, MinValue = 0.2f, MaxValue = 0.6f, Keys = new short[] { 4, 5, 0, 0, 0, 0 } };
            board.FingerSetup = new FingerSetup { Sensors = sensors };
            board.EmulationModes = new EmulationModes { Joystick = true, Barometer = true };
            // The user info is copied from the board's current value before being changed, and
            // then assigned back as a new value.
            var info = new BoardUserInfo(board.UserInfo) { Orientation = BoardOrientation.Vertical };
            info.SensorAssembly.RemoveIndex(0);
            board.UserInfo = info;

            var stream = new MemoryStream();
            // Saving leaves the stream positioned at its end, so the bytes are reloaded through a
            // new stream that starts at zero.
            new BoardXmlDocument(source).Save(stream);
            var target = new BoardSuite();
            // Loads into a fresh suite with no boards paired, so every value compared below must
            // have come from the XML.
            new BoardXmlDocument(target).Load(new MemoryStream(stream.ToArray()));

            var loaded = target.Boards[1];
            // The setups are compared with their own Equals, while EmulationModes are compared by
            // Assert.Equal.
            Assert.True(loaded.MouseSetup.Equals(board.MouseSetup));
            Assert.True(loaded.JoystickSetup.Equals(board.JoystickSetup));
            Assert.True(loaded.FingerSetup.Equals(board.FingerSetup));
            Assert.Equal(board.EmulationModes, loaded.EmulationModes);
            Assert.True(loaded.UserInfo.Equals(board.UserInfo));
        }

        [Fact]
        public async Task ABrokenSectionKeepsTheBoardsValueAndTheOthersLoad()
        {
            var source = await WorkingSuiteAsync();
            source.Boards[1].EmulationModes = new EmulationModes { Fingers = true, InputAxis = true };
            var stream = new MemoryStream();
            new BoardXmlDocument(source).Save(stream);
            var doc = new XmlDocument();
            doc.Load(new MemoryStream(stream.ToArray()));
            // Removes the MouseSetup element from the second Board element only.
            var mouse = (XmlElement)doc.SelectNodes("/Boards/Board")[1].SelectSingleNode("MouseSetup");
            mouse.ParentNode.RemoveChild(mouse);
            var broken = new MemoryStream();
            doc.Save(broken);

            var target = new BoardSuite();
            // The default setup is kept so the test can check that the same instance is still
            // there after loading.
            var before = target.Boards[1].MouseSetup;
            new BoardXmlDocument(target).Load(new MemoryStream(broken.ToArray()));

            // The missing section leaves the board's value untouched rather than replacing it, and
            // the next check shows that the sections after it still load.
            Assert.Same(before, target.Boards[1].MouseSetup);
            Assert.Equal(source.Boards[1].EmulationModes, target.Boards[1].EmulationModes);
        }
    }
}
