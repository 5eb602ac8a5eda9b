/*
 * Keeps a board's GATT service in memory with two characteristics that both live on the service. A
 * write to the request characteristic runs a callback that first appends the bytes to Written and
 * then raises ValueChanged on the response characteristic once for each notification Answer
 * returns. All of this happens synchronously inside WriteValueAsync, so subscribers have seen
 * every answer before the returned completed task is awaited. Tests swap Answer before writing,
 * and Part builds answer bytes from the request they reply to.
 */
using SolvoMex.Net.Gatt;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace ElraRia.Tests
{
    /// <summary>
    /// A board's GATT service in memory: every part written to the request characteristic is
    /// recorded and answered on the response characteristic by Answer.
    /// </summary>
    internal sealed class FakeBoardService : IService
    {
        /// <summary>
        /// Holds the written arrays themselves, in write order, not copies; each is added before
        /// Answer runs for it.
        /// </summary>
        public readonly List<byte[]> Written = new List<byte[]>();

        /// <summary>
        /// Gives the notifications to send back for a written part (none: the board stays silent).
        /// </summary>
        public Func<byte[], IEnumerable<byte[]>> Answer = part => new byte[0][];

        /// <summary>
        /// Only raises notifications; it is built with no write action.
        /// </summary>
        private readonly FakeCharacteristic response;
        private readonly FakeCharacteristic request;

        public FakeBoardService()
        {
            response = new FakeCharacteristic(new Guid(new byte[] { 0x02, 0xF0, 0x00, 0x00, 0x33, 0x33, 0xDA, 0xAC, 0x00, 0x00, 0xFF, 0x52, 0x2E, 0xE7, 0x39, 0x21 }), null);
            // The write action records the part before answering it, so an Answer that inspects
            // Written already sees the current part.
            request = new FakeCharacteristic(new Guid(new byte[] { 0x01, 0xF0, 0x00, 0x00, 0x33, 0x33, 0xDA, 0xAC, 0x00, 0x00, 0xFF, 0x52, 0x2E, 0xE7, 0x39, 0x21 }), part =>
            {
                Written.Add(part);
                foreach (var notification in Answer(part))
                {
                    response.Notify(notification);
                }
            });
        }

        /// <summary>
        /// The service's own id is Guid.Empty; callers find characteristics by their ids alone.
        /// </summary>
        public Guid Uuid => Guid.Empty;

        public ICharacteristic GetCharacteristic(Guid characteristicUuid)
        {
            // Any id other than the response's gets the request characteristic, so an unknown id
            // is not rejected.
            return characteristicUuid == response.Uuid ? response : request;
        }

        /// <summary>
        /// A response part: name and id, data length and sequence type, status, optional sequence
        /// index, data.
        /// </summary>
        public static byte[] Part(byte[] request, int sequenceType, byte status, byte[] data, ushort? sequenceIndex = null)
        {
            // The second byte packs the data length into the low six bits and sequenceType into
            // the top two; for example 4 data bytes with sequenceType 1 give 4 | 64 = 68. A length
            // above 63 or a type above 3 spills into the other field or is cut by the byte cast.
            // The request must have at least one byte.
            var bytes = new List<byte> { (byte)(request[0]), (byte)(data.Length | (sequenceType << 6)), status };
            if (sequenceIndex.HasValue)
            {
                // BitConverter writes the index in the host's byte order, so index 1 becomes 01 00
                // on a little-endian machine.
                bytes.AddRange(BitConverter.GetBytes(sequenceIndex.Value));
            }
            bytes.AddRange(data);
            return bytes.ToArray();
        }

        private sealed class FakeCharacteristic : ICharacteristic
        {
            private readonly Action<byte[]> onWrite;

            public FakeCharacteristic(Guid uuid, Action<byte[]> onWrite)
            {
                Uuid = uuid;
                this.onWrite = onWrite;
            }

            public Guid Uuid { get; }

            public event TypedEventHandler<ICharacteristic, ICharacteristicValueChangedEventArgs> ValueChanged;

            public void Notify(byte[] value)
            {
                // With no subscriber nothing happens; otherwise each handler runs on the caller's
                // thread before Notify returns.
                ValueChanged?.Invoke(this, new CharacteristicValueChangedEventArgs { CharacteristicValue = value, Timestamp = DateTimeOffset.Now });
            }

            /// <summary>
            /// These throw NotSupportedException when called rather than returning a faulted task.
            /// </summary>
            public Task<byte[]> ReadValueAsync() => throw new NotSupportedException();
            public Task<byte[]> ReadValueAsync(CacheMode cacheMode) => throw new NotSupportedException();
            public Task WriteValueAsync(byte[] value, WriteOption writeOption) => WriteValueAsync(value);
            /// <summary>
            /// Always reports notifications as enabled, and writes to the descriptor are no-ops, so
            /// subscribing always succeeds.
            /// </summary>
            public Task<ConfigurationDescriptorValue> ReadClientCharacteristicConfigurationDescriptorAsync() => Task.FromResult(ConfigurationDescriptorValue.Notify);
            public Task WriteClientCharacteristicConfigurationDescriptorAsync(ConfigurationDescriptorValue value) => Task.CompletedTask;

            public Task WriteValueAsync(byte[] value)
            {
                // An exception from onWrite reaches the caller directly rather than through the
                // returned task.
                onWrite(value);
                return Task.CompletedTask;
            }
        }
    }
}
