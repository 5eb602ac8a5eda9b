/*
 * Reads and writes board registers over the request stream. Each call packs the 16-bit register ID
 * into a payload and sends it through SendRequestAsync with a fixed request code, 6 to read and 7
 * to write. It then checks the reply length, logging and throwing BoardHardwareException when the
 * length does not fit.
 */
using System;
using System.Threading.Tasks;
using SolvoMex.Net.Core;
using NLog;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// Board 'REGISTER' protocol implementation.
    /// </summary>
    internal sealed class BoardRegisterImpl
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();

        private BoardStreamImpl Stream;

        public BoardRegisterImpl(BoardStreamImpl stream)
        {
            Stream = stream;
        }

        /// <summary>
        /// Read a register.
        /// </summary>
        /// <param name="register">Register ID.</param>
        /// <returns>Task with <see cref="BoardHardwareException"/> on error.</returns>
        public async Task<byte[]> ReadRegisterAsync(UInt16 register)
        {
            // BitConverter uses host byte order; on a little-endian machine register 0x0102
            // becomes {0x02, 0x01}.
            byte[] payload = BitConverter.GetBytes(register);
            byte[] response = await Stream.SendRequestAsync(
                6, payload);

            // The reply must carry at least the two leading bytes that are stripped below.
            if (response.Length < 2)
            {
                string message = String.Format(
                    "Expected {0} bytes for register '{1}', but received {2} bytes",
                    2, register, response.Length);

                logger.Error(message);
                throw new BoardHardwareException(message);
            }

            // Drops the first two bytes: a 5-byte reply yields 3 data bytes, and a 2-byte reply
            // yields an empty array.
            return response.SubArray(2, response.Length - 2);
        }

        /// <summary>
        /// Write to a register.
        /// </summary>
        /// <param name="register">Register ID.</param>
        /// <param name="buffer">Bytes to write.</param>
        /// <returns>Task with <see cref="BoardHardwareException"/> on error.</returns>
        public async Task WriteRegisterAsync(UInt16 register, byte[] buffer)
        {
            // Layout is two register bytes followed by the data, so a 4-byte buffer gives a 6-byte
            // payload.
            byte[] payload = new byte[2 + buffer.Length];

            Array.Copy(BitConverter.GetBytes(register), 0, payload, 0, 2);
            Array.Copy(buffer, 0, payload, 2, buffer.Length);

            byte[] response = await Stream.SendRequestAsync(
                7, payload);

            // A write counts as done only when the reply is empty.
            if (response.Length != 0)
            {
                string message = String.Format(
                    "Expected {0} bytes for register '{1}', but received {2} bytes",
                    0, register, response.Length);

                logger.Error(message);
                throw new BoardHardwareException(message);
            }
        }
    }
}
