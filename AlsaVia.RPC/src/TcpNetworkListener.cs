/*
 * Binds a TcpListener to every IPv4 address on port 0, so the system picks a free port, which
 * LocalPort then reports. Cancelling the start token stops the listener, which makes a pending
 * accept fail. Each accepted socket becomes its own SocketConnection.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace AlsaVia.RPC
{
    /// <summary>
    /// Listens for TCP connections on every IPv4 address, on a port the system picks.
    /// </summary>
    public sealed class TcpNetworkListener : INetworkListener
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Any, 0);

        /// <summary>
        /// Before Start the endpoint still holds port 0.
        /// </summary>
        public int LocalPort => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        public Task StartAsync(CancellationToken cancellationToken)
        {
            this.listener.Start();
            // The registration stops the listener on cancellation; it is not needed for Dispose,
            // which stops it as well.
            cancellationToken.Register(this.listener.Stop);
            return Task.CompletedTask;
        }

        public async Task<IConnection> AcceptConnectionAsync()
        {
            var socket = await this.listener.AcceptSocketAsync().ConfigureAwait(false);
            return new SocketConnection(socket, LogManager.GetLogger("SocketConnection"));
        }

        public void Dispose()
        {
            this.listener.Stop();
        }
    }
}
