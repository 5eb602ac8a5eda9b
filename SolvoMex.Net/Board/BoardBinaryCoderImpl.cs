/*
 * Converts board settings and sensor readings to and from raw bytes, and holds no instance state.
 * Struct decoders check the input length, copy the bytes into a temporary unmanaged buffer and
 * marshal them into the struct. Key triggers and stream timeslots are packed and unpacked by hand,
 * byte by byte. Sensor readings arrive as 12-bit codes on a log scale. Every decode failure is
 * written to the shared static logger and then thrown as a BoardHardwareException.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SolvoMex.Base;
using SolvoMex.Net.Core;
using NLog;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// Allows to encode (and decode) board structures into (and from) binary data.
    /// </summary>
    internal sealed class BoardBinaryCoderImpl
    {
        #region Instance Management and Data Members

        /// <summary>Initializes a new instance of the <see cref="BoardBinaryCoderImpl"/> type.</summary>
        public BoardBinaryCoderImpl() {}

        #endregion

        #region Board Booster Settings

        /// <summary>
        /// Turns one 12-bit sensor code into a reading by computing exp((code - 1) / 256). For
        /// example, code 1 gives 1.0, code 257 gives e (about 2.718), and the largest 12-bit code,
        /// 4095, gives about 8.8 million.
        /// </summary>
        private float UnpackSensor(uint value)
        {
            // Code 0 is kept apart to mean "no reading". The subtraction is done in double, so
            // without this check 0 would give exp(-1/256), about 0.996, instead of 0.
            if (value < 1u)
            {
                return 0f;
            }
            return (float) Math.Exp((value - 1d) / 256d);
        }

        /// <summary>
        /// The inverse of UnpackSensor: 256 * ln(value) + 1, rounded. For example, 1.0 gives 1, e
        /// (about 2.718) gives 257, and 0 gives 0, no reading.
        /// </summary>
        private uint PackSensor(float value)
        {
            // Math.Log(0) is negative infinity, so the clamp turns 0 into code 0. It also gives 0
            // for any value whose rounded result would be negative or zero, which is anything
            // below about 0.998.
            return (uint) Math.Max(0d, Math.Round(256d * Math.Log(value) + 1d));
        }

        #endregion

        #region Board Sensors Data

        /// <summary>
        /// Retrieves sensors state from transmitted bytes.
        /// </summary>
        /// <param name="value">The transmitted bytes.</param>
        /// <returns>The sensors state.</returns>
        public float[] UnpackSensors(byte[] value)
        {
            // BitArray numbers bits from the least significant bit of byte 0 upward, so each field
            // below is given as a starting bit and a width of 12.
            var bits = new BitArray(value);

            // The ten readings come in two groups of five. The first group covers bits 0 to 59.
            // Bits 60 to 63 are never read, so the second group starts on byte 8 and covers bits
            // 64 to 123.
            return new float[]
            {
                UnpackSensor(bits.ExtractUInt32(0, 12)),
                UnpackSensor(bits.ExtractUInt32(12, 12)),
                UnpackSensor(bits.ExtractUInt32(24, 12)),
                UnpackSensor(bits.ExtractUInt32(36, 12)),
                UnpackSensor(bits.ExtractUInt32(48, 12)),
                UnpackSensor(bits.ExtractUInt32(64, 12)),
                UnpackSensor(bits.ExtractUInt32(76, 12)),
                UnpackSensor(bits.ExtractUInt32(88, 12)),
                UnpackSensor(bits.ExtractUInt32(100, 12)),
                UnpackSensor(bits.ExtractUInt32(112, 12))
            };
        }

        #endregion

        #region Generic Encoding and Decoding

        public byte[] Encode<T>(T value)
        {
            // Marshal.SizeOf gives the unmanaged size of T, including any layout padding, so the
            // output can be longer than the sum of the fields.
            var size = Marshal.SizeOf(value);

            // Create empty array
            var bytes = new byte[size];

            // Allocate unmanaged memory
            var memory = Marshal.AllocHGlobal(size);

            // Copy the struct to unmanaged memory; the fresh memory holds nothing to free first
            Marshal.StructureToPtr(value, memory, false);
            Marshal.Copy(memory, bytes, 0, size);
            // The buffer is freed only after its contents have been copied out into the managed
            // array.
            Marshal.FreeHGlobal(memory);

            return bytes;
        }

        #endregion

        #region Actions Load and Store

        /// <summary>
        /// Accepts any input at least as long as the marshaled struct. Only the first link_size
        /// bytes are used and any extra trailing bytes are ignored. Shorter input is logged and
        /// thrown. The three other struct decoders below follow the same pattern.
        /// </summary>
        public BoardMotionLink DecodeActionMotionLink(byte[] bytes)
        {
            var link = new BoardMotionLink();
            var link_size = Marshal.SizeOf(link);

            if (bytes.Length >= link_size)
            {
                var link_memory = Marshal.AllocHGlobal(link_size);
                Marshal.Copy(bytes, 0, link_memory, link_size);
                // PtrToStructure returns a boxed object, and the cast unboxes it into the struct.
                link = (BoardMotionLink) Marshal.PtrToStructure(link_memory, link.GetType());
                Marshal.FreeHGlobal(link_memory);
            }
            else
            {
                var message = String.Format("Unable to decode action motion link, expected {0}, got {1}",
                    link_size, bytes.Length);
                Logger.Error(message);
                throw new BoardHardwareException(message);
            }
            return link;
        }

        /// <summary>
        /// Same length rule as the motion link decoder: at least the marshaled size of
        /// SensorDescriptor, with extra bytes ignored.
        /// </summary>
        public SensorDescriptor DecodeSensorDescriptor(byte[] bytes)
        {
            var info = new SensorDescriptor();
            var info_size = Marshal.SizeOf(info);

            if (bytes.Length >= info_size)
            {
                var info_memory = Marshal.AllocHGlobal(info_size);
                Marshal.Copy(bytes, 0, info_memory, info_size);
                info = (SensorDescriptor) Marshal.PtrToStructure(info_memory, info.GetType());
                Marshal.FreeHGlobal(info_memory);
            }
            else
            {
                var message = String.Format("Unable to decode sensor trigger info, expected {0}, got {1}",
                    info_size, bytes.Length);
                Logger.Error(message);
                throw new BoardHardwareException(message);
            }
            return info;
        }

        /// <summary>
        /// Produces the layout that DecodeKeyTrigger reads. Byte 0 is the enabled flag
        /// (BitConverter writes a bool as one byte). Byte 1 is the target, byte 2 the limit, bytes
        /// 3 to 6 and 7 to 10 are the two floats in machine byte order, and the key bytes follow
        /// from offset 11.
        /// </summary>
        public byte[] Encode(KeyTrigger value)
        {
            var bytes = new byte[0];
            MutableArray.Append(ref bytes, BitConverter.GetBytes(value.IsEnabled));
            MutableArray.Append(ref bytes, (byte) value.Target);
            MutableArray.Append(ref bytes, value.Limit);
            MutableArray.Append(ref bytes, BitConverter.GetBytes(value.MinValue));
            MutableArray.Append(ref bytes, BitConverter.GetBytes(value.MaxValue));
            MutableArray.Append(ref bytes, value.KeysBytes);
            return bytes;
        }

        public KeyTrigger DecodeKeyTrigger(byte[] bytes)
        {
            // 23 = 1 flag + 1 target + 1 limit + 4 + 4 for the two floats + 12 key bytes.
            const int kDecodedKeyTriggerSize = 23;

            var trigger = new KeyTrigger();

            // Unlike the struct decoders, this one needs the exact length, so both longer and
            // shorter input is rejected.
            if (bytes.Length == kDecodedKeyTriggerSize)
            {
                // BitConverter.ToBoolean returns true for any nonzero byte, not only 1.
                trigger.IsEnabled = BitConverter.ToBoolean(bytes, 0);
                trigger.Target = (KeyTarget) bytes[1];
                trigger.Limit = bytes[2];
                trigger.MinValue = BitConverter.ToSingle(bytes, 3);
                trigger.MaxValue = BitConverter.ToSingle(bytes, 7);
                trigger.KeysBytes = bytes.SubArray(11, 12);
            }
            else
            {
                var message = String.Format("Unable to decode key trigger, expected {0}, got {1}",
                    kDecodedKeyTriggerSize, bytes.Length);
                Logger.Error(message);
                throw new BoardHardwareException(message);
            }
            return trigger;
        }

        /// <summary>
        /// Same length rule: at least the marshaled size of BoardBoostAxisInfo, with any trailing
        /// bytes ignored.
        /// </summary>
        public BoardBoostAxisInfo DecodeBoostAxisInfo(byte[] bytes)
        {
            var info = new BoardBoostAxisInfo();
            var info_size = Marshal.SizeOf(info);

            if (bytes.Length >= info_size)
            {
                var info_memory = Marshal.AllocHGlobal(info_size);
                Marshal.Copy(bytes, 0, info_memory, info_size);
                info = (BoardBoostAxisInfo) Marshal.PtrToStructure(info_memory, info.GetType());
                Marshal.FreeHGlobal(info_memory);
            }
            else
            {
                var message = String.Format("Unable to decode BoardBoostAxisInfo, expected {0}, got {1}",
                    info_size, bytes.Length);
                Logger.Error(message);
                throw new BoardHardwareException(message);
            }
            return info;
        }

        /// <summary>
        /// Same length rule: at least the marshaled size of BoardInputAxisInfo, with any trailing
        /// bytes ignored.
        /// </summary>
        public BoardInputAxisInfo DecodeInputAxisInfo(byte[] bytes)
        {
            var info = new BoardInputAxisInfo();
            var info_size = Marshal.SizeOf(info);

            if (bytes.Length >= info_size)
            {
                var info_memory = Marshal.AllocHGlobal(info_size);
                Marshal.Copy(bytes, 0, info_memory, info_size);
                info = (BoardInputAxisInfo) Marshal.PtrToStructure(info_memory, info.GetType());
                Marshal.FreeHGlobal(info_memory);
            }
            else
            {
                var message = String.Format("Unable to decode action trigger link, expected {0}, got {1}",
                    info_size, bytes.Length);
                Logger.Error(message);
                throw new BoardHardwareException(message);
            }
            return info;
        }

        #endregion

        #region Board Timeslots and Counters

        /// <summary>
        /// One byte per stream, 13 in all. The order here must match the indices
        /// DecodeStreamTimeslots reads, or the streams would be swapped on a round trip.
        /// </summary>
        public byte[] Encode(StreamTimeslots value)
        {
            return new byte[]
            {
                value.Mouse,
                value.Keyboard,
                value.Joystick,
                value.TaredQuaternion,
                value.AbsoluteAltitude,
                value.LinearAcceleration,
                value.SensorsState,
                value.RawAcceleration,
                value.CalibratedMagnetism,
                value.GyroRate,
                value.TaredAltitude,
                value.Pressure,
                value.RawMagnetism,
            };
        }

        public StreamTimeslots DecodeStreamTimeslots(byte[] bytes)
        {
            const int kStreamTimeslotsSize = 13;

            StreamTimeslots link;

            // Input longer than 13 bytes is accepted, and only the first 13 bytes are read.
            if (bytes.Length >= kStreamTimeslotsSize)
            {
                link = new StreamTimeslots
                {
                    Mouse = bytes[0],
                    Keyboard = bytes[1],
                    Joystick = bytes[2],
                    TaredQuaternion = bytes[3],
                    AbsoluteAltitude = bytes[4],
                    LinearAcceleration = bytes[5],
                    SensorsState = bytes[6],
                    RawAcceleration = bytes[7],
                    CalibratedMagnetism = bytes[8],
                    GyroRate = bytes[9],
                    TaredAltitude = bytes[10],
                    Pressure = bytes[11],
                    RawMagnetism = bytes[12],
                };
            }
            else
            {
                var message = String.Format("Unable to decode action trigger link, expected {0}, got {1}",
                    kStreamTimeslotsSize, bytes.Length);
                Logger.Error(message);
                throw new BoardHardwareException(message);
            }
            return link;
        }

        #endregion

        #region Private Implementation

        /// <summary>
        /// The one static logger shared by every instance. Each decode failure path logs its
        /// message here before throwing.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
