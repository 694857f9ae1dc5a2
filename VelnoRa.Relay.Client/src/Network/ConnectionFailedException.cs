using System;

namespace VelnoRa.Relay.Client.Network
{
    /// <summary>
    /// A connection could not be made, or broke while sending.
    /// </summary>
    public sealed class ConnectionFailedException : Exception
    {
        public ConnectionFailedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
