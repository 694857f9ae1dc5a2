/*
 * Connect starts one TcpListener per configured address, and each listener runs an accept loop
 * that hands every connection to ReceiveAsync. ReceiveAsync reads two lines, answers '+' or '-',
 * and raises TextReceived for accepted text. SendAsync is the sending side: it opens a new
 * connection per message, writes the two lines, and counts the message as delivered only on '+'.
 * Port starts at the configured value, where 0 lets the system choose, and is replaced by the port
 * actually bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Relay.Shared.Devices;
using NLog;

namespace VelnoRa.Relay.Client.Network.Local
{
    /// <summary>
    /// Text messages between devices on one network over TCP: each message is a connection that
    /// carries the destination device's ID on the first line and the text on the second. A message
    /// for another device is dropped.
    /// </summary>
    public sealed class LocalNetworkConnection : ILocalConnection
    {
        /// <summary>
        /// Applied per end point: an address that does not connect within 2 seconds is abandoned
        /// and the next one is tried.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);

        private readonly ILogger log;
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private int port;

        public LocalNetworkConnection(DeviceID id, ILogger log)
        {
            ID = id ?? throw new ArgumentNullException(nameof(id));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public event EventHandler<TextReceivedEventArgs> TextReceived = delegate { };

        public DeviceID ID { get; }

        /// <summary>
        /// The default listens on every IPv6 address in dual mode, which also accepts IPv4 where
        /// the system supports it.
        /// </summary>
        public IReadOnlyCollection<IPAddress> Addresses { get; set; } = new[] { IPAddress.IPv6Any };

        /// <summary>
        /// Once connected, the port actually listened on.
        /// </summary>
        public int Port
        {
            get => port;
            set => port = value;
        }

        public void Connect()
        {
            // Stopping first means calling Connect twice does not leave the old listeners running.
            Disconnect();
            foreach (var address in Addresses)
            {
                var listener = new TcpListener(address, port);
                try
                {
                    if (address.Equals(IPAddress.IPv6Any))
                        listener.Server.DualMode = true;
                    listener.Start();
                }
                catch (SocketException) when (address.Equals(IPAddress.IPv6Any))
                {
                    // Falls back to IPv4 when the IPv6 wildcard cannot be used. A failure on any
                    // other address propagates out of Connect, and listeners already started keep
                    // running.
                    listener = new TcpListener(IPAddress.Any, port);
                    listener.Start();
                }
                // With port 0, the first listener gets a system-chosen port such as 50123, and
                // every later address binds that same port.
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listeners.Add(listener);
                // Deliberately not awaited; the loop runs until the listener is stopped.
                AcceptAsync(listener);
            }
            log.Info("Listening on port {0}.", port);
        }

        public void Disconnect()
        {
            listeners.ForEach(l => l.Stop());
            listeners.Clear();
        }

        /// <summary>
        /// Tries each end point in turn; throws ConnectionFailedException when none takes the
        /// message.
        /// </summary>
        public async Task SendAsync(Guid deviceID, IReadOnlyCollection<IPEndPoint> deviceEndPoints, string text, CancellationToken cancellationToken)
        {
            // The receiver reads only up to the first line break of the text, so text containing a
            // newline arrives cut short.
            var data = Encoding.UTF8.GetBytes(deviceID + "\n" + text + "\n");
            foreach (var endPoint in deviceEndPoints)
            {
                try
                {
                    using (var client = new TcpClient(endPoint.AddressFamily))
                    {
                        var connect = client.ConnectAsync(endPoint.Address, endPoint.Port);
                        // A cancelled token also ends the delay, so cancellation skips each end
                        // point and then ends with ConnectionFailedException rather than
                        // OperationCanceledException.
                        if (await Task.WhenAny(connect, Task.Delay(ConnectTimeout, cancellationToken)).ConfigureAwait(false) != connect)
                            continue;
                        await connect.ConfigureAwait(false);
                        using (var stream = client.GetStream())
                        {
                            await stream.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
                            // A '-', or -1 when the connection closes, moves on to the next end
                            // point. ReadByte blocks synchronously.
                            if (stream.ReadByte() == '+')
                                return;
                        }
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is IOException)
                {
                    log.Debug("Could not send to {0}: {1}", endPoint, ex.Message);
                }
            }
            // Reached when every end point timed out, failed, or did not answer '+'.
            throw new ConnectionFailedException($"Device {deviceID} did not answer on the local network.");
        }

        private async void AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Stopping the listener makes the accept throw, which is how Disconnect ends
                    // this loop.
                    return;
                }
                // Not awaited, so connections are handled concurrently and one slow sender does
                // not block others.
                ReceiveAsync(client);
            }
        }

        private async void ReceiveAsync(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var destination = await reader.ReadLineAsync().ConfigureAwait(false);
                    var text = await reader.ReadLineAsync().ConfigureAwait(false);
                    // A null destination fails TryParse. Text is null when the sender closed the
                    // connection after the first line.
                    var isForThisDevice = Guid.TryParse(destination, out var guid) && guid == ID.Guid && text != null;
                    // The reply is written before the handlers run, so the sender does not wait on
                    // their work.
                    stream.WriteByte(isForThisDevice ? (byte)'+' : (byte)'-');
                    if (isForThisDevice)
                        TextReceived(this, new TextReceivedEventArgs(text));
                }
            }
            catch (Exception ex)
            {
                log.Debug("Failed to receive a local message: {0}", ex.Message);
            }
        }
    }
}
