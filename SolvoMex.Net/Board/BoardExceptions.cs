/*
 * Three BoardException subtypes that let callers tell failure categories apart; each offers a
 * message-only constructor and one that keeps an inner exception. In the board stream code,
 * hardware errors cover unexpected status codes and checksum mismatches, and network errors cover
 * a response part that never arrives.
 */
using SolvoMex.Base;
using System;

namespace SolvoMex.Net.Board
{
    public class BoardHardwareException : BoardException
    {
        public BoardHardwareException(string message) : base(message)
        {

        }

        public BoardHardwareException(string message, Exception inner) : base(message, inner)
        {

        }
    }

    public class BoardInvalidArgException : BoardException
    {
        public BoardInvalidArgException(string message) : base(message)
        {

        }

        public BoardInvalidArgException(string message, Exception inner) : base(message, inner)
        {

        }
    }

    public class BoardNetworkException : BoardException
    {
        public BoardNetworkException(string message) : base(message)
        {

        }

        public BoardNetworkException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
