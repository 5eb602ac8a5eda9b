/*
 * Exception type for service communication failures, offering the standard empty, message and
 * message-with-inner constructors.
 */
using System;

namespace SolvoMex.Net.Gatt {
    /// <summary>
    /// Exception relating to service communication.
    /// </summary>
    public class ServiceException : Exception {
        public ServiceException() { }
        public ServiceException(string message) : base(message) { }
        public ServiceException(string message, Exception inner) : base(message, inner) { }
    }
}
