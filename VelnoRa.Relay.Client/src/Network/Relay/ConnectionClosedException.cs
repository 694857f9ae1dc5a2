/*
 * Exception type signalling that a relay connection was closed, with the usual message and
 * inner-cause constructors.
 */
using System;
using System.Runtime.Serialization;

namespace VelnoRa.Relay.Client.Network.Relay {
    [Serializable]
    internal sealed class ConnectionClosedException : Exception {
        public ConnectionClosedException()
        {
        }

        public ConnectionClosedException(string message)
            : base(message)
        {
        }

        public ConnectionClosedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the exception from serialized state; private suffices because the sealed class
        /// can have no subclasses to call it.
        /// </summary>
        private ConnectionClosedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
