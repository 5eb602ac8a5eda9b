/*
 * Tests that BoardUserInfo copies are independent of their source, that the 64-byte user-info
 * coding round-trips and falls back to a position's preferred info on bad input, that discovery
 * with no devices finds nothing, and how the bootloader splits a firmware image into commands. A
 * bootloader subclass records each command and payload instead of sending them, so the test can
 * check the exact sequence.
 */
using SolvoMex.Base;
using SolvoMex.Net.Dongle;
using SolvoMex.Net.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ElraRia.Tests
{
    public class UserInfoTests
    {
        [Fact]
        public void EditedCopyOfUserInfoLeavesTheOriginalAlone()
        {
            var original = BoardPosition.RightGlove.PreferredUserInfo();
            // The copy constructor must give the copy its own sensor assembly, because the edits
            // below must not reach the original.
            var copy = new BoardUserInfo(original) { Orientation = BoardOrientation.Vertical };

            // After index 2 is removed and index 9 is paired with tag 3, the copy finds the sensor
            // that index 2 had at index 9, while the original still maps index 2 to tag 3.
            copy.SensorAssembly.RemoveIndex(2);
            copy.SensorAssembly.Pair(9, 3);

            Assert.Equal(BoardOrientation.Horizontal, original.Orientation);
            Assert.Equal(3, original.SensorAssembly.FindTag(2));
            Assert.Null(copy.SensorAssembly.TryFindSensor(2));
            Assert.Equal(Arithmetic.NotFoundIndex, copy.SensorAssembly.FindTag(2));
            Assert.Equal(9, copy.SensorAssembly.FindIndex(ExternalSensorAssembly.PossibleSensors[2]));
            Assert.Same(ExternalSensorAssembly.PossibleSensors[2], copy.SensorAssembly.TryFindSensor(9));
            Assert.False(copy.Equals(original));
            // The preferred assembly for LeftSensor holds every possible sensor.
            Assert.Equal(ExternalSensorAssembly.PossibleSensors, BoardPosition.LeftSensor.PreferredUserInfo().SensorAssembly.Sensors);
        }

        [Fact]
        public void UserInfoIsSixtyFourBytesAndDecodesBackOrFallsBack()
        {
            var coder = new BoardUserInfoCoder();
            var info = new BoardUserInfo(BoardPosition.LeftGlove, BoardOrientation.Vertical,
                new ExternalSensorAssembly(new Dictionary<int, int> { [0] = 6, [4] = 1 }));

            var bytes = coder.Encode(info);

            Assert.Equal(64, bytes.Length);
            // Valid bytes decode to the encoded info, and the fallback position given is ignored.
            Assert.True(coder.DecodeOrDefault(bytes, BoardPosition.RightSensor).Equals(info));

            var preferred = BoardPosition.RightGlove.PreferredUserInfo();
            // A zeroed block, a block one byte short, and a block with byte 2 changed all yield
            // the preferred info for the fallback position.
            Assert.True(coder.DecodeOrDefault(new byte[64], BoardPosition.RightGlove).Equals(preferred));
            Assert.True(coder.DecodeOrDefault(bytes.Take(63).ToArray(), BoardPosition.RightGlove).Equals(preferred));
            bytes[2] = 7;
            Assert.True(coder.DecodeOrDefault(bytes, BoardPosition.RightGlove).Equals(preferred));
        }
    }

    public class DongleTests
    {
        [Fact]
        public async Task DiscoveryWithoutDevicesFindsNothing()
        {
            var manager = DongleFactory.MakeDongleManager();

            await manager.DiscoverPeripheralsAsync();
            await manager.DiscoverBootloadersAsync();

            // With no hardware present, both lists stay empty after discovery.
            Assert.Empty(manager.Peripherals);
            Assert.Empty(manager.Bootloaders);
        }

        private sealed class RecordingBootloader : HidDongleBootloader
        {
            public readonly List<(byte, byte[])> Sent = new List<(byte, byte[])>();

            /// <summary>
            /// With no device, Transfer is overridden so nothing is sent; each call is recorded and
            /// gets an empty reply.
            /// </summary>
            public RecordingBootloader() : base(null) { }

            internal override byte[] Transfer(byte command, byte[] payload)
            {
                Sent.Add((command, payload));
                return new byte[0];
            }
        }

        [Fact]
        public async Task FirmwareIsWrittenInBlocksWithProgress()
        {
            var image = Enumerable.Range(0, 100).Select(x => (byte)x).ToArray();
            var bootloader = new RecordingBootloader();
            var progress = new List<double>();
            bootloader.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(bootloader.BootProgress)) progress.Add(bootloader.BootProgress); };

            await bootloader.BootFirmwareAsync(image);

            // The image is sent as one length command, three block commands and one checksum
            // command.
            Assert.Equal(new byte[] { 0x10, 0x11, 0x11, 0x11, 0x12 }, bootloader.Sent.Select(x => x.Item1));
            Assert.Equal(100, BitConverter.ToInt32(bootloader.Sent[0].Item2));
            // Each block payload starts with its 4-byte offset: 48-byte blocks give offsets 0, 48
            // and 96, and the last block holds the remaining 4 bytes.
            Assert.Equal(new[] { 0, 48, 96 }, bootloader.Sent.Skip(1).Take(3).Select(x => BitConverter.ToInt32(x.Item2)));
            // The block bytes after each offset rejoin to form the whole image.
            Assert.Equal(image, bootloader.Sent.Skip(1).Take(3).SelectMany(x => x.Item2.Skip(4)));
            // The final payload is the CRC16 over all 100 bytes.
            Assert.Equal(Crc16.ComputeChecksum(image, 0, 100), BitConverter.ToUInt16(bootloader.Sent[4].Item2));
            // Progress is reported as each block's offset over the image length (0/100, 48/100,
            // 96/100), then as 1.0 at completion.
            Assert.Equal(new[] { 0, 0.48, 0.96, 1.0 }, progress);
            Assert.Equal(DongleBootStatus.Done, bootloader.BootStatus);
        }
    }
}
