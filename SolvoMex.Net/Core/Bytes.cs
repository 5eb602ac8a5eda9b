using System;
using System.Collections;

namespace SolvoMex.Net.Core
{
    /// <summary>
    /// Bit fields inside a byte.
    /// </summary>
    internal static class BitSet
    {
        /// <summary>
        /// ORs the low count bits of value into target at offset.
        /// </summary>
        public static void Union(ref byte target, byte value, int offset, int count)
        {
            int mask = (1 << count) - 1;
            target = (byte)(target | ((value & mask) << offset));
        }

        /// <summary>
        /// The count bits of value at offset.
        /// </summary>
        public static byte Extract(byte value, int offset, int count)
        {
            int mask = (1 << count) - 1;
            return (byte)((value >> offset) & mask);
        }
    }

    internal static class MutableArray
    {
        public static void Append(ref byte[] target, byte[] value)
        {
            int length = target.Length;
            Array.Resize(ref target, length + value.Length);
            Array.Copy(value, 0, target, length, value.Length);
        }

        public static void Append(ref byte[] target, byte value)
        {
            Array.Resize(ref target, target.Length + 1);
            target[target.Length - 1] = value;
        }

        /// <summary>
        /// A copy of length elements from offset.
        /// </summary>
        public static T[] SubArray<T>(this T[] source, int offset, int length)
        {
            var result = new T[length];
            Array.Copy(source, offset, result, 0, length);
            return result;
        }
    }

    internal static class ByteArray
    {
        /// <summary>
        /// Bytes as space-separated hex pairs, e.g. "0A FF".
        /// </summary>
        public static string Print(byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", " ");
        }

        /// <summary>
        /// The bytes without their trailing zero padding.
        /// </summary>
        public static byte[] Trim(byte[] value)
        {
            int length = value.Length;
            while (length > 0 && value[length - 1] == 0)
            {
                length--;
            }
            return value.SubArray(0, length);
        }
    }

    /// <summary>
    /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF, no reflection, no final XOR.
    /// </summary>
    internal static class Crc16
    {
        public static ushort ComputeChecksum(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }

    internal static class BitArrayExtensions
    {
        /// <summary>
        /// The count bits from offset, least significant first; bits past the end read as 0.
        /// </summary>
        public static uint ExtractUInt32(this BitArray bits, int offset, int count)
        {
            uint result = 0;
            for (int i = 0; i < count && offset + i < bits.Length; i++)
            {
                if (bits[offset + i])
                {
                    result |= 1u << i;
                }
            }
            return result;
        }
    }
}
