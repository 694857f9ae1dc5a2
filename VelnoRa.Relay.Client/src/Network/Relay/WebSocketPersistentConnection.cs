/*
 * Keeps a WebSocket client connected to the relay server at a ws or wss URI built from host and
 * port, and opens a new socket five seconds after each drop that was not asked for. ConnectAsync
 * and the reconnect loop both go through OpenAsync. OpenAsync stores the socket, starts a
 * background receive loop and then raises Connected. The receive loop joins partial reads into
 * whole text messages for TextReceived. When the socket closes or fails, it clears the field,
 * raises Disconnected and hands over to the reconnect loop. One cancellation source per
 * ConnectAsync ties these loops together, so Disconnect or a later ConnectAsync stops them all.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace VelnoRa.Relay.Client.Network.Relay
{
    /// <summary>
    /// WebSocket connection to the relay server (wss when secure). While it is meant to be open it
    /// connects again by itself after the connection drops, raising Connected each time.
    /// </summary>
    public sealed class WebSocketPersistentConnection : IRelayConnection
    {
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(5);

        private readonly Uri uri;
        private readonly ILogger log;
        /// <summary>
        /// ClientWebSocket allows only one send at a time, so callers of SendAsync that overlap
        /// queue here.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Null while no connection is open; each user reads it once into a local, because the
        /// receive loop or Disconnect may clear it meanwhile.
        /// </summary>
        private ClientWebSocket webSocket;
        private CancellationTokenSource openCancellation;

        public WebSocketPersistentConnection(string host, int port, bool secure, ILogger log)
        {
            uri = new UriBuilder(secure ? "wss" : "ws", host, port).Uri;
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public event EventHandler Connected = delegate { };

        public event EventHandler Disconnected = delegate { };

        public event EventHandler<TextReceivedEventArgs> TextReceived = delegate { };

        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            // Stops the receive and reconnect loops of any earlier connection before a new one
            // starts.
            openCancellation?.Cancel();
            openCancellation = new CancellationTokenSource();
            try
            {
                // The caller's token only limits the handshake; after that the loops follow the
                // open token alone.
                await OpenAsync(openCancellation.Token, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                log.Warn("Failed to connect to {0}: {1}", uri, ex.Message);
                // A failed first attempt still starts the reconnect loop, so Connected may be
                // raised later even though this call throws; a cancellation skips this block and
                // starts no loop.
                ReconnectAsync(openCancellation.Token);
                throw new ConnectionFailedException($"Failed to connect to {uri}.", ex);
            }
        }

        public void Disconnect()
        {
            // Cancelling before the abort makes the reconnect call of the ending receive loop
            // return at once.
            openCancellation?.Cancel();
            var socket = webSocket;
            webSocket = null;
            socket?.Abort();
            socket?.Dispose();
        }

        public async Task SendAsync(string text, CancellationToken cancellationToken)
        {
            var socket = webSocket;
            // While a reconnect is pending the field is null, so sends fail at once instead of
            // waiting.
            if (socket == null || socket.State != WebSocketState.Open)
                throw new ConnectionFailedException($"Not connected to {uri}.");
            var data = Encoding.UTF8.GetBytes(text);
            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
                throw new ConnectionFailedException($"Failed to send to {uri}.", ex);
            }
            finally
            {
                sendLock.Release();
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        private async Task OpenAsync(CancellationToken openToken, CancellationToken cancellationToken)
        {
            var socket = new ClientWebSocket();
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(openToken, cancellationToken))
                await socket.ConnectAsync(uri, linked.Token).ConfigureAwait(false);
            webSocket = socket;
            log.Info("Connected to {0}.", uri);
            ReceiveAsync(socket, openToken);
            Connected(this, EventArgs.Empty);
        }

        private async void ReceiveAsync(ClientWebSocket socket, CancellationToken openToken)
        {
            var buffer = new byte[64 * 1024];
            try
            {
                using (var message = new MemoryStream())
                {
                    while (true)
                    {
                        var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), openToken).ConfigureAwait(false);
                        if (result.MessageType == WebSocketMessageType.Close)
                            break;
                        // A message longer than the 64 KiB buffer, say 100 KiB, could arrive as a
                        // 64 KiB read with EndOfMessage false and then a 36 KiB read; only the
                        // second read leads to decoding.
                        message.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage)
                            continue;
                        var text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        TextReceived(this, new TextReceivedEventArgs(text));
                    }
                }
            }
            catch (Exception ex)
            {
                // A requested stop cancels the token, so only unexpected drops are logged.
                if (!openToken.IsCancellationRequested)
                    log.Warn("Connection to {0} lost: {1}", uri, ex.Message);
            }
            // Cleared only if a newer connection has not replaced this socket.
            if (ReferenceEquals(webSocket, socket))
                webSocket = null;
            socket.Dispose();
            Disconnected(this, EventArgs.Empty);
            ReconnectAsync(openToken);
        }

        /// <summary>
        /// Tries again every ReconnectDelay until one OpenAsync succeeds or the token is cancelled;
        /// the new receive loop calls this again on its next drop.
        /// </summary>
        private async void ReconnectAsync(CancellationToken openToken)
        {
            while (!openToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(ReconnectDelay, openToken).ConfigureAwait(false);
                    await OpenAsync(openToken, CancellationToken.None).ConfigureAwait(false);
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    log.Debug("Reconnecting to {0} failed: {1}", uri, ex.Message);
                }
            }
        }
    }
}
