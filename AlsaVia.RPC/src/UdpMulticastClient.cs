/*
 * Adapts a UdpClient supplied by the caller to IMulticastClient: sends always go to the fixed
 * group endpoint, and receives return the sender's address with the payload. Binding and joining
 * the group happen elsewhere; this class only uses the client and disposes it.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.Tasks;

namespace AlsaVia.RPC
{
    /// <summary>
    /// Sends datagrams to a multicast group and receives those sent to it.
    /// </summary>
    public sealed class UdpMulticastClient : IMulticastClient
    {
        private readonly UdpClient udpClient;
        private readonly IPEndPoint groupEndPoint;

        public UdpMulticastClient(UdpClient udpClient, IPEndPoint groupEndPoint, string localAddress)
        {
            this.udpClient = udpClient;
            this.groupEndPoint = groupEndPoint;
            // Stored as given; it is not read from the socket.
            LocalAddress = localAddress;
        }

        public string LocalAddress { get; }

        public Task SendAsync(byte[] data, CancellationToken cancellationToken)
        {
            // Each call sends the whole array as one datagram.
            return this.udpClient.SendAsync(data, data.Length, this.groupEndPoint).WithCancellation(cancellationToken);
        }

        public async Task<MulticastReceiveResult> ReceiveAsync(CancellationToken cancellationToken)
        {
            var result = await this.udpClient.ReceiveAsync().WithCancellation(cancellationToken).ConfigureAwait(false);
            // Only the sender's address is kept, not its port.
            return new MulticastReceiveResult(result.RemoteEndPoint.Address.ToString(), result.Buffer);
        }

        public void Dispose() => this.udpClient.Dispose();
    }
}
