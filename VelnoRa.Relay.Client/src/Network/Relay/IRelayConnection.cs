using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRa.Relay.Client.Network.Relay
{
    /// <summary>
    /// Relay network connection API.
    /// </summary>
    public interface IRelayConnection : IDisposable
    {
        /// <summary>
        /// Relay network connected event.
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Relay network disconnected event.
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Relay network activity event.
        /// </summary>
        event EventHandler<TextReceivedEventArgs> TextReceived;

        /// <summary>
        /// Asynchronously connects to the relay network.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="ConnectionFailedException"/>
        Task ConnectAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Synchronously disconnects from the relay network.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Asynchronously sends a text message to the relay network.
        /// </summary>
        /// <param name="text">Message text.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="ConnectionFailedException"/>
        Task SendAsync(string text, CancellationToken cancellationToken);
    }
}
