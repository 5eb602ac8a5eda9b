using SolvoMex.Net.Core;
using SolvoMex.Net.Gatt;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// a single request-response cycle is carried out in parts.
    /// this is the pattern for carring out a request-response, where the response is obtained by
    /// writing read-fragment. 
    /// when the entire response data has been read from the slave, this function returns.
    /// the response indicates whether the data fit entirely in a response-timeframe
    /// or if the caller should read fragments until that point.
    /// 
    /// write:
    /// 
    ///  response notifications appear additionally:
    /// 
    /// 
    ///  55 AA 01 12 01 00 00
    ///  56 AA 01 13 02 2D 00 10 98 3E 00 40 19 00 00 19 46 E9 7C 3E 00 00 00 00 09 00 54 9E 5E 2B 87 39 82 A8 A6 48 00 12 00 AA 55 55 AA 2B 00 22 EE F0 3E 40 F4 02 00 43 5F 59 5F 33 6C 69 74 74 6C 65 65 6E 64 69 61 6E 5F 68 61 6C 66 64 75 70 6C 65 78 00 00 28
    ///  51 AA 01 13 03
    /// 
    /// </summary>
    internal sealed class BoardStreamImpl
    {
        /// <summary>
        /// Shared by every instance of this class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Two-bit values packed into the top bits of the second header byte, so only 0 to 3 fit.
        /// </summary>
        private static class SequenceType
        {
            public static byte SampleRequest = 0;
            public static byte SequentialRequest = 1;
            public static byte LastPartRequest = 2;
            public static byte ReadPart = 3; // representing 11
        }

        /// <summary>
        /// Board status byte carried in the third byte of each response part; values outside this
        /// list are cast through unchanged.
        /// </summary>
        private enum StatusCode : int
        {
            NoError = 0,
            RunError = 1,
            InvalidState = 2,
            InvalidArgument = 3,
            HardwareError = 4,
            OverSize = 5,
            UnknownCommand = 6,
            OutOfData = 7,
            AllDataReceivedOK = 8,
            AllDataReceivedError = 9,
            RegisterIsReadOnly = 10,
            RegisterIsInvalid = 11,
        }

        /// <summary>
        /// One outgoing part; its Event is set by the notification handler once a matching response
        /// part has arrived.
        /// </summary>
        private class WriteRequestPart
        {
            public byte Name;
            public byte Id;
            public byte[] Data = new byte[] { };
            public ushort SequenceIndex;
            public byte SequenceType;

            // send one at a time
            // wait for event to signify timeout
            // if received within timeout, write just events
            // if not received, overwrite events, propagate exception.

            // whatever was received will be sent in this event.
            public ReadResponsePart Response;

            /// <summary>
            /// Request and response parts are matched by this key, so only one part per name and id
            /// can be pending at a time.
            /// </summary>
            public int Key { get { return RequestKey(Name, Id); } }

            public override string ToString()
            {
                return $"name: {Name.ToString("X2")}, id: {Id.ToString("X2")}, data size: {Data.Length.ToString("X2")}, " +
                    $"sequence type: {SequenceType.ToString("X2")}, sequence index: {SequenceIndex.ToString("X4")}, buffer: '{BitConverter.ToString(Data).Replace("-", " ")}'";
            }

            public AutoResetEvent Event = new AutoResetEvent(false);
        }

        /// <summary>
        /// One decoded notification; Data holds only the payload bytes after the header and
        /// optional sequence index.
        /// </summary>
        private class ReadResponsePart
        {
            public byte Name;
            public byte Id;
            public ushort SequenceIndex;
            public byte SequenceType;
            public byte ErrorCode;
            public byte[] Data = new byte[] { };

            public int Key { get { return RequestKey(Name, Id); } }

            public override string ToString()
            {
                return $"name: {Name.ToString("X2")}, id: {Id.ToString("X2")}, data size: {Data.Length.ToString("X2")}, " +
                    $"error code: {ErrorCode.ToString("X2")}, sequence type: {SequenceType.ToString("X2")}, sequence index: " +
                    $"{SequenceIndex.ToString("X4")}, buffer: '{BitConverter.ToString(Data).Replace("-", " ")}'";
            }
        }


        private class ReadResponse
        {
            public byte Name;
            public byte Id;
            public int Key { get { return RequestKey(Name, Id); } }

            public byte Status;
            public int Error;
            public byte[] Data = new byte[] { };
        }

        /// <summary>
        /// Name in the low byte, id in the next; for example name 0x12 with id 1 gives 0x0112.
        /// </summary>
        private static int RequestKey(byte name, byte id)
        {
            return name | (id << 8);
        }


        private IService Service;
        private ICharacteristic ResponseCharacteristic;
        private ICharacteristic RequestCharacteristic;

        /// <summary>
        /// Milliseconds each part waits for its response before the board counts as unreachable.
        /// </summary>
        private const int RequestTimeout = 16000;
        /// <summary>
        /// Requests with up to this many payload bytes go out as a single part; longer ones are
        /// split.
        /// </summary>
        private const int SendSoleRequestMaximum = 18;
        /// <summary>
        /// Allows one request at a time, so parts of different requests never interleave on the
        /// characteristic.
        /// </summary>
        private SemaphoreSlim semaphore;
        private object LockThis = new object();
        private Dictionary<int, WriteRequestPart> RequestParts = new Dictionary<int, WriteRequestPart>();

        private byte nextIdentifier = 1;

        private BoardStreamImpl(IService service)
        {
            Service = service;
            semaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Subscribes to notifications only once; later calls do nothing while the characteristic
        /// is already held.
        /// </summary>
        private async Task AquireResponseCharacteristic()
        {
            if (ResponseCharacteristic == null)
            {
                var charact = Service.GetCharacteristic(BoardCharacteristicUuids.ReadResponse);

                // add callback for responses.
                await charact.WriteClientCharacteristicConfigurationDescriptorAsync(ConfigurationDescriptorValue.Notify);
                // The handler is attached after the descriptor write, so notifications arriving
                // before this point are not seen.
                charact.ValueChanged += Charact_ValueChanged;

                ResponseCharacteristic = charact;

                logger.Debug($"Wrote .Notify descriptor for {charact.Uuid}");
            }
        }

        private void AquireRequestCharacteristic()
        {
            if (RequestCharacteristic == null)
            {
                var charact = Service.GetCharacteristic(BoardCharacteristicUuids.WriteRequest);

                RequestCharacteristic = charact;
            }
        }

        /// <summary>
        /// The request characteristic is fetched before the response subscription, so both exist
        /// before the instance is returned.
        /// </summary>
        public static async Task<BoardStreamImpl> FromServiceAsync(IService service)
        {
            var streamer = new BoardStreamImpl(service);

            streamer.AquireRequestCharacteristic();
            await streamer.AquireResponseCharacteristic();

            return streamer;
        }


        /// <summary>
        /// Only notifications from the response characteristic are decoded; others are ignored.
        /// </summary>
        private void Charact_ValueChanged(ICharacteristic sender, ICharacteristicValueChangedEventArgs args)
        {
            if (sender.Uuid == BoardCharacteristicUuids.ReadResponse)
            {
                HandleIncomingResponsePart(args.CharacteristicValue);
            }
        }

        /// <summary>
        /// The id has to fit in two header bits; starting from 1 this yields 2, 3, 0, 1, 2 and so
        /// on.
        /// </summary>
        private byte NextIdentifier()
        {
            byte result = 0;

            lock(LockThis)
            {
                if (nextIdentifier > 2)
                {
                    nextIdentifier = 0;
                }
                else
                {
                    nextIdentifier++;
                }

                result = nextIdentifier;
            }

            return result;
        }


        /// <summary>
        /// write a single request and wait for the requests condition for finish to be fulfilled
        /// </summary>
        /// <param name="request"></param>
        private async Task<ReadResponsePart> SendRequestPartAsync(WriteRequestPart request)
        {
            // make request object, write
            var headerLength = 0x2; // because of name, id, length, and sequence type

            // if it is part of a sequence, there is 2 more bytes of sequence index.
            // these indexes may be omitted in the read response, then. handle this case, too.
            if (request.SequenceType == SequenceType.SequentialRequest ||
                request.SequenceType == SequenceType.LastPartRequest ||
                request.SequenceType == SequenceType.ReadPart)
            {
                headerLength += 2;
            }

            // Two header bytes, plus two for the sequence index on sequenced types, plus the
            // payload.
            var buffer = new byte[headerLength + request.Data.Length];

            // Name takes the low six bits and id the top two, so names above 63 and ids above 3
            // lose bits.
            BitSet.Union(ref buffer[0], request.Name, 0, 6);
            BitSet.Union(ref buffer[0], request.Id, 6, 2);

            // The length is stored in six bits, so a part may carry at most 63 data bytes.
            BitSet.Union(ref buffer[1], (byte)request.Data.Length, 0, 6);
            BitSet.Union(ref buffer[1], request.SequenceType, 6, 2);

            if (request.SequenceType == SequenceType.SequentialRequest ||
                request.SequenceType == SequenceType.LastPartRequest ||
                request.SequenceType == SequenceType.ReadPart)
            {
                // BitConverter uses the machine byte order, which is little-endian on the
                // platforms this runs on.
                Array.Copy(BitConverter.GetBytes(request.SequenceIndex), 0, buffer, 2, 2);
            }

            Array.Copy(request.Data, 0, buffer, headerLength, request.Data.Length);

            logger.Debug($"Request part: {request} [{ByteArray.Print(buffer)}]");

            // add request part to collection and use request key for association
            lock (LockThis)
            {
                // Registered before the write so a fast notification still finds its request.
                RequestParts[request.Key] = request;
            }

            try
            {
                await RequestCharacteristic.WriteValueAsync(buffer);

                // wait for response part
                if (request.Response == null)
                {
                    // Skipped when the response already came in during the write; the timeout
                    // result is ignored and a null Response decides.
                    await Task.Run(() => request.Event.WaitOne(RequestTimeout));
                }
            }
            catch
            {
                // timed out
            }

            // Removed on both success and timeout so a late notification cannot fill in a finished
            // part.
            lock (LockThis)
            {
                RequestParts.Remove(request.Key);
            }

            if (request.Response == null)
            {
                throw new BoardNetworkException("Board unreachable for sending request");
            }

            return request.Response;
        }


        /// <summary>
        /// Runs on the notification thread; parts that are too short, truncated or unmatched are
        /// logged and dropped.
        /// </summary>
        private void HandleIncomingResponsePart(byte[] buffer)
        {
            // we are missing the corresponding request
            // ignore this response
            if (buffer.Length < 3)
            {
                logger.Debug($"Response characteristic buffer + ({buffer.Length}) is too small)");
                return;
            }

            // interpret buffer
            // name, id, sequence index, sequence type, error code, data

            var name = BitSet.Extract(buffer[0], 0, 6);
            // Same bit layout as in outgoing requests: six bits for the name and two for the id.
            var id = BitSet.Extract(buffer[0], 6, 2);

            var len = BitSet.Extract(buffer[1], 0, 6);
            var sequenceType = BitSet.Extract(buffer[1], 6, 2);

            // Responses always carry a status byte, which is why three bytes is the minimum size.
            var errorCode = BitSet.Extract(buffer[2], 0, 8);

            ushort sequenceIndex = 0;
            var off = 3;

            // sequence index is only present for sequential request and when the last sequential part has been sent
            // otherwise this field would be omitted
            if (sequenceType == BoardStreamImpl.SequenceType.SequentialRequest ||
                sequenceType == BoardStreamImpl.SequenceType.LastPartRequest)
            {
                // the packet must be big enough for this kind of response
                if (buffer.Length < 5)
                {
                    logger.Debug($"Response characteristic buffer + ({buffer.Length}) doesn't cover sequence index fields");
                    return;
                }

                // Read parts come back without the index, so their SequenceIndex stays 0.
                sequenceIndex = BitConverter.ToUInt16(buffer, off);
                off += 2;
            }

            // the buffer must be big enough to have data stored in it
            if (buffer.Length < off + len)
            {
                logger.Debug($"Response buffer ({buffer.Length}) is not covering data size ({off + len}))");
                return;
            }

            var data = new byte[len];
            Array.Copy(buffer, off, data, 0, len);

            var part = new ReadResponsePart
            {
                Name = name,
                Id = id,
                SequenceIndex = sequenceIndex,
                SequenceType = sequenceType,
                Data = data,
                ErrorCode = errorCode
            };
            
            // signal waiting tasks of incoming parts, let them find out themselves if it is their part
            WriteRequestPart request = null;

            lock (LockThis)
            {
                // No pending request with this key means the part is late or unrelated.
                if (RequestParts.ContainsKey(part.Key))
                {
                    request = RequestParts[part.Key];
                }
            }

            // write response for requst ...the response data may not exist in the first place
            // as it could be contained in multiple parts, so the read will start later.
            if (request != null)
            {
                logger.Debug($"Response part: {part} [{ByteArray.Print(buffer)}]");
                // Response is set before the event, so the waiting task sees it as soon as it
                // wakes.
                request.Response = part;
                request.Event.Set(); // if asynchronous request to obtain more fragments is in progress, the set signals it.
            }
        }


        /// <summary>
        /// the bibo bendel is sending a fixed length data set which shouldn't be subjeced to be longer than 16-ish bytes
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        private async Task<byte[]> SendSoleRequestAsync(byte name, byte[] data)
        {
            // don't write anymore than 18 bytes in a single write, bibo bendel
            // thereby, sending any request must occurr sequentially. There may be no concurrent writes to the board.
            
            // Write single datagram into the request characteristic
            // if necessary, take chunks of the buffer until all is sent.

            var id = NextIdentifier();

            // first, write sample request
            var request = new WriteRequestPart { Name = name, Id = id, Data = data, SequenceIndex = 0, SequenceType = SequenceType.SampleRequest };
            
            // The first reply either holds the whole answer or starts a sequence the board then
            // sends part by part.
            var response = await SendRequestPartAsync(request);

            var status = (StatusCode)response.ErrorCode;

            if (status != StatusCode.NoError)
            {
                var msg = $"Received inexpective status code: {status}";
                logger.Error(msg);
                throw new BoardHardwareException(msg);
            }

            // if the response requires sequence
            // --> according to doc, it should be clear that we obtained the corresponding response by these values
            if (response.SequenceType == SequenceType.SequentialRequest || response.SequenceType == SequenceType.LastPartRequest)
            {
                // The sequenced answer starts with two bytes of length and two of CRC16 over the
                // payload.
                var buffer = new byte[] { };
                MutableArray.Append(ref buffer, response.Data);

                // Each ReadPart asks for the index after the previous one until the board marks
                // the last part.
                while (response.SequenceType != SequenceType.LastPartRequest)
                {
                    // sequential reads: continouusly read next part (parts are not part of read-request or sequential write-requests)
                    // if read answer done: confirm, finish

                    var sequenceIndex = response.SequenceIndex + 1;

                    request = new WriteRequestPart { Name = name, Id = id, SequenceIndex = (ushort)sequenceIndex, SequenceType = SequenceType.ReadPart };
                    
                    // this call is blocking and will return only when the requests
                    // condition for finish is fulfilled
                    response = await SendRequestPartAsync(request);

                    status = (StatusCode)response.ErrorCode;

                    if (status != StatusCode.NoError)
                    {
                        var msg = $"Received inexpective status code: {status}";
                        logger.Error(msg);
                        throw new BoardHardwareException(msg);
                    }
                    
                    MutableArray.Append(ref buffer, response.Data);
                }

                // calculate crc16 and check if equal to received one
                var crc = Crc16.ComputeChecksum(buffer, 4, buffer.Length - 4);
                var crcReceived = BitConverter.ToUInt16(buffer, 2);

                if (crc != crcReceived)
                {
                    var msg = $"Calculated checksum {crc} not equal to read one {crcReceived}";
                    logger.Error(msg);
                    throw new BoardHardwareException(msg);
                }

                return MutableArray.SubArray(buffer, 4, buffer.Length - 4);
            }
            else
            {
                return response.Data;
            }
        }


        /// <summary>
        /// request parts are each limited to 18 bytes in length, use sequential requests to pass a longer message
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        private async Task<byte[]> SendSequencedRequestAsync(byte name, byte[] data)
        {
            // don't write anymore than 18 bytes in a single write
            // Write single datagram into the request characteristic

            var id = NextIdentifier();

            // Prefix is the length as a ushort, then CRC16 of the data, then the data itself.
            var buffer = new byte[data.Length + 4];
            var crc = Crc16.ComputeChecksum(data, 0, data.Length);
            var lengthBytes = BitConverter.GetBytes((ushort)data.Length);
            var crcBytes = BitConverter.GetBytes(crc);

            Array.Copy(lengthBytes, 0, buffer, 0, 2);
            Array.Copy(crcBytes, 0, buffer, 2, 2);
            Array.Copy(data, 0, buffer, 4, data.Length);

            // 16 is the parcel length, ergo we have to send 16 each
            const int parcelLength = 16;

            // calculate count of requests, the last one possibly shorter
            var numOfRequests = (buffer.Length + parcelLength - 1) / parcelLength;

            // perform all requests
            for (var i = 0; i < numOfRequests; i++)
            {
                // calculate range current request  
                int startIndex = i * parcelLength;
                int endIndex = Math.Min(((i + 1) * parcelLength), buffer.Length);

                // build request
                if (i == (numOfRequests - 1))
                {
                    var request = new WriteRequestPart { Name = name, Id = id, Data = MutableArray.SubArray(buffer, startIndex, endIndex - startIndex), SequenceIndex = (ushort)i, SequenceType = SequenceType.LastPartRequest };
                    
                    var response = await SendRequestPartAsync(request);

                    var status = (StatusCode)response.ErrorCode;

                    // Only the last part's reply should say AllDataReceivedOK; earlier parts have
                    // to reply NoError.
                    if (status != StatusCode.AllDataReceivedOK)
                    {
                        var msg = $"Expected {StatusCode.AllDataReceivedOK}, but received {status}";
                        logger.Error(msg);
                        throw new BoardHardwareException(msg);
                    }

                    return response.Data;
                }
                else
                {
                    var request = new WriteRequestPart { Name = name, Id = id, Data = MutableArray.SubArray(buffer, startIndex, endIndex - startIndex), SequenceIndex = (ushort)i, SequenceType = SequenceType.SequentialRequest };
                    
                    var response = await SendRequestPartAsync(request);

                    var status = (StatusCode)response.ErrorCode;

                    if (status != StatusCode.NoError)
                    {
                        var msg = $"Expected {StatusCode.NoError}, but received {status}";
                        logger.Error(msg);
                        throw new BoardHardwareException(msg);
                    }
                }
            }

            // The loop always returns on its last pass, so this line is never reached.
            return new byte[] { };
        }
        

        public async Task<byte[]> SendRequestAsync(byte name, byte[] data)
        {
            // Released in finally, so a failed request does not block later ones.
            await semaphore.WaitAsync();

            try
            {
                // we are limiting the requests sent to the board single request limit ...collides with length fields in request
                if (data.Length <= SendSoleRequestMaximum)
                {
                    return await SendSoleRequestAsync(name, data);
                }
                else
                {
                    return await SendSequencedRequestAsync(name, data);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
