/*
 * Exercises the board library against fakes. It uses the stub central and its boards, and a
 * FakeBoardService whose Answer function turns each written part into reply parts and records what
 * was written in Written, so request and reply framing can be checked byte by byte.
 * BoardStreamImpl.FromServiceAsync builds the stream on the fake, and BoardRegisterImpl and
 * BoardPeripheralImpl are layered on that stream. BoardBinaryCoderImpl is checked on its own for
 * field sizes, byte order and round trips.
 */
using SolvoMex.Base;
using SolvoMex.Net.Board;
using SolvoMex.Net.Core;
using SolvoMex.Net.Gatt;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace ElraRia.Tests
{
    public class BoardLibraryTests
    {
        [Fact]
        public async Task StubCentralDiscoversTwoDistinctBoardsThatConnectOnStart()
        {
            IBoardCentral central = new BoardFactory { IsStubMode = true }.MakeBoardCentral();
            await central.DiscoverPeripherals();

            Assert.Equal(2, central.Peripherals.Count);
            Assert.NotEqual(central.Peripherals[0].Id, central.Peripherals[1].Id);

            var board = central.Peripherals[0];
            // A stub board stays Unavailable until it is started.
            Assert.Equal(BoardStatus.Unavailable, board.Status);
            var changed = new List<string>();
            board.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            await board.StartAsync();

            // Starting must raise exactly one change, for Status, and nothing else.
            Assert.Equal(new[] { "Status" }, changed);
            Assert.Equal(BoardStatus.Connected, board.Status);
        }

        [Fact]
        public async Task RegisterReadAndWriteFraming()
        {
            var service = new FakeBoardService();
            // Only a request whose third byte is 0x06 gets reply data. That holds for the read of
            // register 0x0106, whose low byte is 0x06, but not for the write of 0x0203, which gets
            // an empty answer. The two bytes before AB CD in the reply are expected to be dropped
            // by ReadRegisterAsync.
            service.Answer = part => new[] { FakeBoardService.Part(part, 0, 0, part[2] == 0x06 ? new byte[] { 0x06, 0x00, 0xAB, 0xCD } : new byte[0]) };
            var registers = new BoardRegisterImpl(await BoardStreamImpl.FromServiceAsync(service));

            Assert.Equal(new byte[] { 0xAB, 0xCD }, await registers.ReadRegisterAsync(0x0106));
            // Name 6, id 2, two bytes of payload: the register, little-endian.
            Assert.Equal(new byte[] { 0x06 | (2 << 6), 0x02, 0x06, 0x01 }, service.Written[0]);

            await registers.WriteRegisterAsync(0x0203, new byte[] { 0x11 });
            // The first byte is 0x07 | 0xC0 = 0xC7. Register 0x0203 follows as 03 02, and the
            // written value 0x11 comes last.
            Assert.Equal(new byte[] { 0x07 | (3 << 6), 0x03, 0x03, 0x02, 0x11 }, service.Written[1]);
        }

        [Fact]
        public async Task RegisterRepliesOfTheWrongSizeAreHardwareErrors()
        {
            var service = new FakeBoardService();
            // A one-byte reply fits neither the size a read expects nor the size a write expects,
            // so both must fail.
            service.Answer = part => new[] { FakeBoardService.Part(part, 0, 0, new byte[] { 0x01 }) };
            var registers = new BoardRegisterImpl(await BoardStreamImpl.FromServiceAsync(service));

            await Assert.ThrowsAsync<BoardHardwareException>(() => registers.ReadRegisterAsync(1));
            await Assert.ThrowsAsync<BoardHardwareException>(() => registers.WriteRegisterAsync(1, new byte[] { 0 }));
        }

        [Fact]
        public async Task CommandsSendTheirRequestCodeAndPayload()
        {
            var service = new FakeBoardService();
            service.Answer = part => new[] { FakeBoardService.Part(part, 0, 0, new byte[0]) };
            var board = new BoardPeripheralImpl(new SilentPeripheral());
            // The private stream field is set through reflection, so commands reach the fake
            // without SilentPeripheral ever connecting.
            typeof(BoardPeripheralImpl).GetField("ReadWriteStream", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(board, await BoardStreamImpl.FromServiceAsync(service));

            await board.TareAsync();
            await board.ResetFilterAsync();
            await board.CalibrateGyroAsync();
            await board.CalibrateBaroAsync();
            await board.CommitBoardAsync();
            await board.RebootBoardAsync();
            await board.BootBoardToDFUAsync();
            await board.ResetBoardAsync();

            // Each request is printed as its code, taken from the low six bits of the first byte,
            // followed by its payload, which is every byte after the second, in hex.
            var requests = service.Written.Select(x => (x[0] & 0x3F) + ":" + ByteArray.Print(x.Skip(2).ToArray()));
            Assert.Equal(new[] { "2:", "3:", "4:", "5:", "8:EA", "1:DA", "9:DA", "16:D0 B6 D0 BE D0 BF D0 B0" }, requests);
        }

        /// <summary>
        /// Answers a request with a sequenced reply of the payload in parts of four bytes, with
        /// the given checksum.
        /// </summary>
        private static IEnumerable<byte[]> SequencedReply(byte[] part, byte[] payload, ushort crc)
        {
            // The reply buffer is the payload length and then the checksum, each as two
            // little-endian bytes, followed by the payload. For ten payload bytes that gives 14
            // bytes, served as four chunks of 4, 4, 4 and 2.
            var buffer = BitConverter.GetBytes((ushort)payload.Length).Concat(BitConverter.GetBytes(crc)).Concat(payload).ToArray();
            int sequenceType = part[1] >> 6;
            // Only a follow-up request of sequence type 3 carries the chunk index, in bytes 2 and
            // 3; the opening request asks for chunk 0.
            int index = sequenceType == 3 ? BitConverter.ToUInt16(part, 2) : 0;
            var chunk = buffer.Skip(index * 4).Take(4).ToArray();
            // With 14 bytes, (index + 1) * 4 >= 14 first holds at index 3, so only that chunk is
            // marked as the last, with type 2.
            bool last = (index + 1) * 4 >= buffer.Length;
            return new[] { FakeBoardService.Part(part, last ? 2 : 1, 0, chunk, (ushort)index) };
        }

        [Fact]
        public async Task SequencedReadIsJoinedAndChecked()
        {
            var payload = Enumerable.Range(1, 10).Select(x => (byte)x).ToArray();
            var service = new FakeBoardService();
            var stream = await BoardStreamImpl.FromServiceAsync(service);

            service.Answer = part => SequencedReply(part, payload, Crc16.ComputeChecksum(payload, 0, payload.Length));
            Assert.Equal(payload, await stream.SendRequestAsync(6, new byte[] { 1, 0 }));
            // The opening request is sent, then three follow-ups of type 3 fetch chunks 1 to 3,
            // making four parts in all.
            Assert.Equal(new[] { 0, 3, 3, 3 }, service.Written.Select(x => x[1] >> 6));

            service.Answer = part => SequencedReply(part, payload, 0x1234);
            // The same chunks arrive with a checksum that does not match the payload, so the
            // joined read must be rejected.
            await Assert.ThrowsAsync<BoardHardwareException>(() => stream.SendRequestAsync(6, new byte[] { 1, 0 }));
        }

        [Fact]
        public async Task LongRequestIsWrittenInSequencedPartsWithLengthAndChecksum()
        {
            var data = Enumerable.Range(0, 30).Select(x => (byte)x).ToArray();
            var service = new FakeBoardService();
            // The fake echoes each part's sequence type and index back, and answers the final part
            // of type 2 with status 8. The test passing shows that this status is accepted on that
            // part.
            service.Answer = part => new[] { FakeBoardService.Part(part, part[1] >> 6, (byte)((part[1] >> 6) == 2 ? 8 : 0), new byte[0], BitConverter.ToUInt16(part, 2)) };
            var stream = await BoardStreamImpl.FromServiceAsync(service);

            await stream.SendRequestAsync(7, data);

            // Thirty data bytes plus the four-byte length and checksum header are sent as two
            // continuing parts and one final part.
            Assert.Equal(new[] { 1, 1, 2 }, service.Written.Select(x => x[1] >> 6));
            // Joining every part after its first four bytes rebuilds the length, the checksum and
            // the data in that order.
            var sent = service.Written.SelectMany(x => x.Skip(4)).ToArray();
            Assert.Equal(30, BitConverter.ToUInt16(sent, 0));
            Assert.Equal(Crc16.ComputeChecksum(data, 0, data.Length), BitConverter.ToUInt16(sent, 2));
            Assert.Equal(data, sent.Skip(4));
        }

        [Fact]
        public async Task ErrorStatusIsAHardwareError()
        {
            var service = new FakeBoardService();
            // Status 6 on the reply must turn into a hardware error whose message names
            // UnknownCommand.
            service.Answer = part => new[] { FakeBoardService.Part(part, 0, 6, new byte[0]) };
            var stream = await BoardStreamImpl.FromServiceAsync(service);

            var error = await Assert.ThrowsAsync<BoardHardwareException>(() => stream.SendRequestAsync(2, new byte[0]));
            Assert.Contains("UnknownCommand", error.Message);
        }

        [Fact]
        public void SensorsAreTenTwelveBitFields()
        {
            // Field i holds 1 + 256 * i, which decodes to e^i.
            var bits = new BitArray(16 * 8);
            // Five fields step by 12 bits from 0 to 48, then bits 60 to 63 are skipped. The next
            // five start at 64, and the last ends at bit 123, inside the 128 bits.
            int[] offsets = { 0, 12, 24, 36, 48, 64, 76, 88, 100, 112 };
            for (int i = 0; i < 10; i++)
            {
                int raw = 1 + 256 * i;
                for (int b = 0; b < 12; b++)
                {
                    // The bits are written least significant first. For i = 2, raw is 513 = 0x201,
                    // so bits 0 and 9 of that field are set.
                    bits[offsets[i] + b] = ((raw >> b) & 1) != 0;
                }
            }
            var bytes = new byte[16];
            // CopyTo puts BitArray index 0 into the lowest bit of byte 0, which gives the byte
            // layout the decoder reads.
            bits.CopyTo(bytes, 0);

            var sensors = new BoardBinaryCoderImpl().UnpackSensors(bytes);

            // The floats are compared exactly, so the decoded values must equal (float)Math.Exp(i)
            // bit for bit.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => (float)Math.Exp(i)), sensors);
        }

        [Fact]
        public void KeyTriggerIsTwentyThreeBytesAndDecodesBack()
        {
            var coder = new BoardBinaryCoderImpl();
            var trigger = new KeyTrigger
            {
                IsEnabled = true, Target = KeyTarget.Joystick, Limit = 3, MinValue = 0.25f, MaxValue = 0.75f,
                Keys = new short[] { 4, 0x1E0, 0, 0, 0, 7 }
            };

            var bytes = coder.Encode(trigger);

            Assert.Equal(23, bytes.Length);
            // Keys are written as little-endian shorts, so Keys[1] = 0x1E0 lands at bytes 13 and
            // 14 as E0 01.
            Assert.Equal(new byte[] { 0xE0, 0x01 }, bytes.Skip(13).Take(2));
            Assert.Equal(trigger, coder.DecodeKeyTrigger(bytes));
            // One byte short of 23 must be refused rather than read past the end.
            Assert.Throws<BoardHardwareException>(() => coder.DecodeKeyTrigger(bytes.Take(22).ToArray()));
            // A default trigger must encode and decode back to six zero keys.
            Assert.Equal(new short[6], coder.DecodeKeyTrigger(coder.Encode(default(KeyTrigger))).Keys);
        }

        [Fact]
        public void MotionLinkAndTimeslotsEncodeInWireOrder()
        {
            var coder = new BoardBinaryCoderImpl();
            var link = new BoardMotionLink { IsEnabled = true, RealAxis = new Vector3f(0f, -1f, 0f), VirtualAxis = 4, Factor = 2f, AxisMode = AxisMode.Twist };

            var bytes = coder.Encode(link);

            // An encoded motion link must be exactly 19 bytes and decode back to an equal value.
            Assert.Equal(19, bytes.Length);
            Assert.Equal(link, coder.DecodeActionMotionLink(bytes));

            var slots = StreamTimeslots.Zero;
            slots.Set(3, BoardStreamType.Compass);
            slots.Set(2, BoardStreamType.Motion);
            // StreamTimeslots.Zero starts with no slots set, so only the two Set calls leave
            // non-zero bytes among the 13 expected.
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 0, 3, 0, 0, 0, 0 }, coder.Encode(slots));
        }

        /// <summary>
        /// A peripheral that never connects, has no services and never raises PropertyChanged. It
        /// exists only so that BoardPeripheralImpl can be constructed.
        /// </summary>
        private sealed class SilentPeripheral : IPeripheral
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string Id => "silent";
            public string Name => "silent";
            public IReadOnlyList<IService> Services => new IService[0];
            public PeripheralStatus Status => PeripheralStatus.Disconnected;
            public Task DiscoverServicesAsync() => Task.CompletedTask;
            public IService GetService(Guid serviceUuid) => null;
            public Task StartAsync() => Task.CompletedTask;
            public Task StopAsync() => Task.CompletedTask;
        }
    }
}
