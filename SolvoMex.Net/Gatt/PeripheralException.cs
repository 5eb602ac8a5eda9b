/*
 * Thrown by Characteristic when a read, write or configuration descriptor operation returns a
 * non-success status; offers the three standard exception constructors.
 */
using System;

namespace SolvoMex.Net.Gatt {
    /// <summary>
    /// Exception relating to peripheral communication.
    /// </summary>
    public class PeripheralException : Exception {
        public PeripheralException() { }
        public PeripheralException(string message) : base(message) { }
        public PeripheralException(string message, Exception inner) : base(message, inner) { }
    }
}
