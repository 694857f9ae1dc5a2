using System;

namespace VelnoRa.Relay.Shared.Messages
{
    /// <summary>
    /// A message lacks a field that its type requires.
    /// </summary>
    public sealed class MessageFormatException : Exception
    {
        public MessageFormatException(string message) : base(message)
        {
        }
    }
}
