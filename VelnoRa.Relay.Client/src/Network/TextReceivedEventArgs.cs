/*
 * Carries one whole text message from the relay connection to TextReceived handlers.
 */
using System;

namespace VelnoRa.Relay.Client.Network
{
    public sealed class TextReceivedEventArgs : EventArgs
    {
        public TextReceivedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
