/*
 * Wraps a connected socket in a NetworkStream that owns it, so disposing the connection also
 * closes the socket. Reads loop until exactly the requested number of bytes has arrived, and
 * writes go straight to the stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.Tasks;
using NLog;

namespace AlsaVia.RPC
{
    /// <summary>
    /// IConnection over a connected TCP socket; Address and Port are the remote end's.
    /// </summary>
    public sealed class SocketConnection : IConnection
    {
        private readonly Socket socket;
        private readonly NetworkStream stream;
        private readonly ILogger log;

        public SocketConnection(Socket socket, ILogger log)
        {
            this.socket = socket ?? throw new ArgumentNullException(nameof(socket));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            // Passing true gives the stream ownership of the socket.
            this.stream = new NetworkStream(socket, true);
            var remoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
            var address = remoteEndPoint.Address;
            // On a dual-stack socket an IPv4 peer appears as an IPv4-mapped IPv6 address; mapping
            // it back reports the plain IPv4 form.
            Address = (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
            Port = remoteEndPoint.Port;
        }

        public string Address { get; }

        public int Port { get; }

        public async Task<byte[]> ReadBytesAsync(int count, CancellationToken cancellationToken)
        {
            // A count of 0 returns an empty array without reading.
            var bytes = new byte[count];
            var offset = 0;
            // ReadAsync may return fewer bytes than asked. For a count of 8, reads of 5 and then 3
            // fill the array.
            while (offset < count)
            {
                var read = await this.stream.ReadAsync(bytes, offset, count - offset, cancellationToken)
                    .WithCancellation(cancellationToken).ConfigureAwait(false);
                // A read of 0 means the peer closed the stream; the IOException ends the session's
                // read loop.
                if (read == 0)
                    throw new IOException($"Connection with {Address}:{Port} was closed.");
                offset += read;
            }
            return bytes;
        }

        public Task WriteBytesAsync(byte[] bytes, CancellationToken cancellationToken)
        {
            // Writes the array as given, with no framing added here.
            return this.stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
        }

        public void Dispose()
        {
            this.log.Debug("Closing connection with {0}:{1}.", Address, Port);
            this.stream.Dispose();
        }
    }
}
