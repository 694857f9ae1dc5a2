/*
 * Exception type for local network errors, with the usual message and inner-cause constructors
 * plus serialization support.
 */
using System;
using System.Runtime.Serialization;

namespace VelnoRa.Relay.Client.Network.Local {
    [Serializable]
    internal sealed class LocalNetworkException : Exception {
        public LocalNetworkException()
        {
        }

        public LocalNetworkException(string message)
            : base(message)
        {
        }

        public LocalNetworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that restores the exception from stored state; private is
        /// enough because the class is sealed.
        /// </summary>
        private LocalNetworkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
