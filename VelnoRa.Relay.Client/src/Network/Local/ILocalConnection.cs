using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Relay.Shared.Devices;

namespace VelnoRa.Relay.Client.Network.Local
{
    /// <summary>
    /// Local network connection API.
    /// </summary>
    public interface ILocalConnection
    {
        /// <summary>
        /// Local device ID.
        /// </summary>
        DeviceID ID { get; }

        /// <summary>
        /// Local device IP addresses to bind to.
        /// </summary>
        /// <remarks>To listen to all IPv4 and IPv6 addresses specify <see cref="IPAddress.IPv6Any"/>.</remarks>
        IReadOnlyCollection<IPAddress> Addresses { get; }

        /// <summary>
        /// Local device port to bind to.
        /// </summary>
        /// <remarks>To auto-select unused port, specify port number 0.</remarks>
        int Port { get; }

        /// <summary>
        /// Local network activity events stream.
        /// </summary>
        event EventHandler<TextReceivedEventArgs> TextReceived;

        /// <summary>
        /// Starts listening to incoming connections.
        /// </summary>
        void Connect();

        /// <summary>
        /// Stops listening to incoming connections.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends text message to the specified device.
        /// </summary>
        /// <param name="text">Message to send.</param>
        /// <param name="deviceID">Device ID.</param>
        /// <param name="deviceEndPoints">Device IP addresses and ports where it is or used to be online.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="ConnectionFailedException"/>
        Task SendAsync(Guid deviceID, IReadOnlyCollection<IPEndPoint> deviceEndPoints, string text, CancellationToken cancellationToken);
    }
}
