/*
 * Finds RPC hosts on the local network and keeps one RPC session per remote host. Start launches a
 * TCP listener and, for each usable local IPv4 address, a UDP multicast client that repeatedly
 * sends an announce packet (header, host Guid, listening port) and listens for announces from
 * other hosts. An announce from an unknown or disconnected host triggers an outgoing TCP
 * connection, after which both sides swap Guids and CreateOrUpdateSession stores the session by
 * remote Guid. Disconnected sessions are either reconnected (outgoing) or awaited (incoming), and
 * are disposed if not restored within ten minutes. One CancellationTokenSource, cancelled only by
 * Dispose, stops every loop and delay, and an access-denied socket error disposes the host and
 * raises FirewallDetected.
 */
using VelnoRa.Common.Collections;
using VelnoRa.Common.Tasks;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace AlsaVia.RPC
{
    /// <summary>
    /// Owns the listener, the multicast clients and every session it creates, so a single Dispose
    /// call tears all of them down.
    /// </summary>
    public sealed class RPCHost : IDisposable
    {
        /// <summary>
        /// A session that stays disconnected this long is disposed by
        /// DisposeDisconnectedSessionAfterTimeout, unless its LastConnectionTime shows a reconnect
        /// during the wait.
        /// </summary>
        private const int DisconnectedSessionWaitTimeoutSeconds = 600; // 10 minutes
        /// <summary>
        /// An outgoing session gets up to 5 reconnect attempts, 1 second apart, before the 600 s
        /// wait applies to it.
        /// </summary>
        private const int MaxReconnectAttempts = 5;
        private const int ReconnectTimeoutSeconds = 1;

        /// <summary>
        /// Call timeouts handed to RPCSession: remote sessions get 15000 ms, and the two self
        /// sessions over loopback get 500 ms.
        /// </summary>
        private const int RemoteSessionCallTimeoutMilliseconds = 15000;
        private const int LocalSessionCallTimeoutMilliseconds = 500;

        /// <summary>
        /// Target of the self-connection probe; ProcessConnectionAsync also compares
        /// connection.Address to it to tolerate a failed handshake.
        /// </summary>
        private const string Localhost = "127.0.0.1";

        /// <summary>
        /// Every multicast client binds to this port and sends announces to this group.
        /// </summary>
        private const string MulticastAddress = "239.255.255.250";
        private const int MulticastPort = 3702;

        /// <summary>
        /// Length of Guid.ToByteArray output, used both to build and to parse announce packets.
        /// </summary>
        private const int GuidByteLength = 16;

        private static readonly ILogger Logger = LogManager.GetLogger("RPCHost");

        private readonly string name;
        /// <summary>
        /// Milliseconds passed to CancelAfter, both for opening a TCP connection and for the Guid
        /// handshake on it.
        /// </summary>
        private readonly int connectionTimeout;
        /// <summary>
        /// Cancelled only in Dispose; its token reaches every delay, send, receive, listener start
        /// and session Start.
        /// </summary>
        private readonly CancellationTokenSource cts;
        /// <summary>
        /// Keyed by remote host Guid; a null value marks a key reserved while CreateOrUpdateSession
        /// builds the session, so every reader must allow null.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RPCSession> sessions;
        /// <summary>
        /// Filled only in Start and disposed in Dispose.
        /// </summary>
        private readonly List<IMulticastClient> multicastClients = new List<IMulticastClient>();

        /// <summary>
        /// Self sessions are kept outside the dictionary; each is reset to null by its own Disposed
        /// handler, so the next self connection builds a fresh one.
        /// </summary>
        private RPCSession incomingSelfSession;
        private RPCSession outgoingSelfSession;
        /// <summary>
        /// Null until StartListenerAsync assigns it.
        /// </summary>
        private INetworkListener listener;

        public RPCHost(string name, int connectionTimeout)
        {
            this.name = name;
            this.connectionTimeout = connectionTimeout;

            // A new random ID per instance; it is sent in announces and in the handshake, and it
            // is compared to drop this host's own announces and to detect self connections.
            ID = Guid.NewGuid();
            cts = new CancellationTokenSource();
            sessions = new ConcurrentDictionary<Guid, RPCSession>();
        }

        /// <summary>
        /// Initialised with an empty handler so raising the event needs no null check.
        /// </summary>
        public event EventHandler FirewallDetected = (e, i) => { };

        /// <summary>
        /// Also starts with an empty handler; it is raised for remote and self sessions alike.
        /// </summary>
        public event EventHandler<SessionEventArgs> SessionEstablished = (e, i) => { };

        private Guid ID { get; }

        private CancellationToken CancellationToken => cts.Token;

        /// <summary>
        /// Stays 0 until the listener is assigned.
        /// </summary>
        private int LocalPort => listener?.LocalPort ?? 0;

        /// <summary>
        /// Seconds between announces; SetMulticastDelay only accepts positive values.
        /// </summary>
        private int MulticastDelaySeconds { get; set; } = 1;

        /// <summary>
        /// SendMulticast treats 0 or less as unlimited and announces until disposal.
        /// </summary>
        private int MulticastTransmissionsCount { get; set; } = 60;

        /// <summary>
        /// Announces from hosts built with a different name are ignored, because
        /// IsAnotherHostMulticast compares this prefix byte for byte.
        /// </summary>
        private string MulticastHeader => "RPCHOST:" + name;

        private bool IsDisposed { get; set; }

        /// <summary>
        /// Start must run once before any announce is sent.
        /// </summary>
        public void Start()
        {
            ThrowIfDisposed();
            // StartAcceptConnections runs synchronously up to its first await, so the listener
            // field is already assigned when SendMulticast and CheckSelfConnection read its port
            // below.
            StartAcceptConnections().FireAndForget();

            // Only non-loopback, non-link-local IPv4 addresses are returned; an empty list means
            // no discovery, but ConnectAsync still works.
            var localAddresses = GetLocalAddresses();

            Logger.Debug("Local PC addresses: {0}.", string.Join(", ", localAddresses));

            foreach (var address in localAddresses)
            {
                // An address whose client cannot be created is skipped with a logged message.
                if (TryCreateMulticastClient(address, out var multicastClient))
                {
                    multicastClients.Add(multicastClient);
                    // The send and receive loops for each client run independently and end when
                    // IsDisposed is set.
                    ReceiveMulticast(multicastClient).FireAndForget();
                    SendMulticast(multicastClient).FireAndForget();
                }
            }

            // Only probes the own listener over loopback; the connection is disposed as soon as it
            // opens, so no self session comes from this call.
            CheckSelfConnection().FireAndForget();
        }

        /// <summary>
        /// Opens a connection and creates or updates a session for it; a connection that times out
        /// ends without an error, while other socket errors apart from access-denied reach the
        /// caller.
        /// </summary>
        public Task ConnectAsync(string address, int port)
        {
            ThrowIfDisposed();
            return ConnectAsync(address, port, true);
        }

        /// <summary>
        /// The delay is read again on every loop pass, so a change reaches running announce loops
        /// at their next pause.
        /// </summary>
        public void SetMulticastDelay(int delaySeconds)
        {
            ThrowIfDisposed();

            // Zero or negative delays are refused and the previous value stays.
            if (delaySeconds > 0)
            {
                MulticastDelaySeconds = delaySeconds;
            }
            else
            {
                Logger.Warn("Cannot set multicast delay to {0} seconds.", delaySeconds);
            }
        }

        /// <summary>
        /// The counted loop in SendMulticast re-reads the count as its bound on every pass, but it
        /// chooses between the counted and unlimited loop only once at its start.
        /// </summary>
        public void SetMulticastTransmissionsCount(int count)
        {
            ThrowIfDisposed();

            // 0 selects the unlimited loop, while a negative value becomes a large finite count.
            if (count >= 0)
            {
                MulticastTransmissionsCount = count;
            }
            else
            {
                MulticastTransmissionsCount = 31536000; // 365 days
            }
        }

        /// <summary>
        /// Repeated calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // IsDisposed is set before the token is cancelled, so the loops and catch blocks that
            // check it treat the cancellation as shutdown and not as an error.
            IsDisposed = true;

            // Cancelling first ends the delays and receives before the objects they use are
            // disposed.
            cts.Cancel();
            listener?.Dispose();
            multicastClients.ForEach(c => c.Dispose());
            // Null values are key reservations in progress, hence the null check; disposing a
            // session removes it from the dictionary through OnSessionDisposed.
            sessions.Values.ForEach(s => s?.Dispose());

            incomingSelfSession?.Dispose();
            outgoingSelfSession?.Dispose();
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Builds one announce packet and sends it repeatedly. Layout: UTF-8 header, then 16 Guid
        /// bytes, then 4 port bytes from BitConverter in machine byte order. For example, name "A"
        /// gives the 9-byte header "RPCHOST:A", so the packet is 9 + 16 + 4 = 29 bytes.
        /// </summary>
        private async Task SendMulticast(IMulticastClient multicastClient)
        {
            var nameData = System.Text.Encoding.UTF8.GetBytes(MulticastHeader);
            var idData = ID.ToByteArray();
            // The port is read once, so the packet is not rebuilt later.
            var portNumberData = BitConverter.GetBytes(listener.LocalPort);

            var announceData = nameData.Concat(idData).Concat(portNumberData).ToArray();

            try
            {
                Logger.Debug(
                    "Sending announce multicast started ({0}).",
                    MulticastTransmissionsCount <= 0 ? "Infinite" : MulticastTransmissionsCount.ToString());

                // The branch is chosen once from the value at loop start.
                if (MulticastTransmissionsCount > 0)
                {
                    for (var i = 0; i < MulticastTransmissionsCount && !IsDisposed; i++)
                    {
                        await SendAnnounceAsync(multicastClient, announceData).ConfigureAwait(false);
                        // Dispose cancels this delay, and the TaskCanceledException ends the loop
                        // quietly.
                        await Task.Delay(MulticastDelaySeconds * 1000, CancellationToken)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    while (!IsDisposed)
                    {
                        await SendAnnounceAsync(multicastClient, announceData).ConfigureAwait(false);
                        await Task.Delay(MulticastDelaySeconds * 1000, CancellationToken)
                            .ConfigureAwait(false);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Ignore if the host has been disposed
            }
            catch (Exception ex)
            {
                // Socket errors other than access-denied, rethrown by SendAnnounceAsync, end the
                // loop for this client only.
                Logger.Error(ex, "Error sending announce multicast.");
            }
            finally
            {
                Logger.Debug("Sending announce multicast stopped.");
            }
        }

        /// <summary>
        /// Access-denied disposes the host and raises FirewallDetected without throwing; the
        /// following delay then sees the cancelled token and ends SendMulticast.
        /// </summary>
        private async Task SendAnnounceAsync(IMulticastClient multicastClient, byte[] announceData)
        {
            try
            {
                await multicastClient.SendAsync(announceData, CancellationToken)
                    .ConfigureAwait(false);
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.AccessDenied)
                {
                    OnFirewallDetected(EventArgs.Empty);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Errors while receiving one datagram are logged and the loop goes on; it ends only when
        /// IsDisposed is true.
        /// </summary>
        private async Task ReceiveMulticast(IMulticastClient multicastClient)
        {
            try
            {
                Logger.Debug(
                    "Receiving announce multicast on {0} started.",
                    multicastClient.LocalAddress);

                while (!IsDisposed)
                {
                    try
                    {
                        var multicastReceiveResult = await multicastClient.ReceiveAsync(CancellationToken)
                            .ConfigureAwait(false);

                        // MulticastLoopback is on, so the host's own announces arrive here and are
                        // dropped by the ID comparison.
                        if (IsAnotherHostMulticast(
                            multicastReceiveResult.Data,
                            out var remoteID,
                            out var remotePort) && remoteID != ID)
                        {
                            // A null value (reserved key) is treated like a missing session, so a
                            // connect is attempted; CreateOrUpdateSession then rejects the
                            // duplicate.
                            sessions.TryGetValue(remoteID, out var session);

                            if (session == null || !session.IsConnected)
                            {
                                // Connects to the datagram's sender address on the port from the
                                // payload. Because the call is awaited, this client handles no
                                // further announces until the connect and handshake finish or time
                                // out.
                                await ConnectAsync(multicastReceiveResult.Address, remotePort)
                                    .ConfigureAwait(false);
                            }
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Ignore
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error receiving multicast on {0}.", multicastClient.LocalAddress);
                    }
                }
            }
            finally
            {
                Logger.Debug(
                    "Receiving announce multicast on {0} stopped.",
                    multicastClient.LocalAddress);
            }
        }

        /// <summary>
        /// Accepts only a packet of exactly header + 16 + 4 bytes whose prefix matches. With
        /// "RPCHOST:A", a 29-byte packet gives the Guid from bytes 9–24 and the port from bytes
        /// 25–28.
        /// </summary>
        private bool IsAnotherHostMulticast(byte[] data, out Guid remoteID, out int remotePort)
        {
            var nameData = System.Text.Encoding.UTF8.GetBytes(MulticastHeader);

            if (data.Length == nameData.Length + GuidByteLength + sizeof(int))
            {
                // Only the header positions are compared; the length check above keeps data[i] in
                // range.
                var allBytesEqual = !nameData.Where((t, i) => t != data[i]).Any();

                if (allBytesEqual)
                {
                    var buffer = new byte[GuidByteLength];
                    Array.Copy(data, nameData.Length, buffer, 0, GuidByteLength);
                    remoteID = new Guid(buffer);
                    remotePort = BitConverter.ToInt32(data, nameData.Length + GuidByteLength);
                    return true;
                }
            }

            remoteID = Guid.Empty;
            remotePort = 0;

            return false;
        }

        /// <summary>
        /// Errors are logged and never thrown, because the task is started fire-and-forget.
        /// </summary>
        private async Task CheckSelfConnection()
        {
            Exception connectionException = null;

            try
            {
                await ConnectAsync(Localhost, LocalPort, false).ConfigureAwait(false);
            }
            catch (SocketException ex)
            {
                // Only a refused connection during disposal stays silent; every other failure is
                // logged.
                if (ex.SocketErrorCode != SocketError.ConnectionRefused || !IsDisposed)
                {
                    connectionException = ex;
                }
            }
            catch (Exception ex)
            {
                connectionException = ex;
            }

            if (connectionException != null)
            {
                Logger.Error(connectionException, "Self connection failed.");
            }
        }

        /// <summary>
        /// If the listener fails to start, no connection is ever accepted.
        /// </summary>
        private async Task StartAcceptConnections()
        {
            if (!await StartListenerAsync().ConfigureAwait(false))
            {
                return;
            }

            while (!IsDisposed)
            {
                try
                {
                    var connection = await listener.AcceptConnectionAsync().ConfigureAwait(false);
                    // Not awaited, so the loop goes straight back to accepting.
                    ProcessConnectionAsync(connection, true).FireAndForget();
                }
                catch (ObjectDisposedException)
                {
                    // Ignore
                }
                catch (OperationCanceledException)
                {
                    // Ignore
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unexpected exception happened while accepting a connection.");
                }
            }
        }

        /// <summary>
        /// With createSession false, the connection is only opened and closed again, as a probe. A
        /// null connection means timeout or disposal, and ends without an error.
        /// </summary>
        private async Task ConnectAsync(string address, int port, bool createSession)
        {
            try
            {
                var connection = await OpenConnectionAsync(address, port).ConfigureAwait(false);

                if (connection == null)
                {
                    return;
                }

                if (createSession)
                {
                    await ProcessConnectionAsync(connection, false).ConfigureAwait(false);
                }
                else
                {
                    connection.Dispose();
                }
            }
            catch (SocketException ex)
            {
                // A blocked connect is handled like a blocked announce, disposing the host; other
                // socket errors, such as a refused connect, go to the caller.
                if (ex.SocketErrorCode == SocketError.AccessDenied)
                {
                    OnFirewallDetected(EventArgs.Empty);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Bridges a SocketAsyncEventArgs connect to a TaskCompletionSource and waits on it with a
        /// token that fires on timeout or disposal. It returns null in that case, and a socket
        /// error arrives as the SocketException set by OnConnectionCompleted.
        /// </summary>
        private async Task<IConnection> OpenConnectionAsync(string address, int port)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            using (var combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token, CancellationToken))
            {
                timeoutCancellationTokenSource.CancelAfter(connectionTimeout);
                Logger.Debug("Opening connection to {0}:{1}.", address, port);

                var tcs = new TaskCompletionSource<IConnection>();

                var socketAsyncEventArgs = new SocketAsyncEventArgs
                {
                    UserToken = tcs,
                    RemoteEndPoint = new IPEndPoint(IPAddress.Parse(address), port)
                };

                socketAsyncEventArgs.Completed += OnConnectionCompleted;

                // A false return means the connect finished synchronously and Completed will not
                // be raised, so the handler is called directly.
                if (!Socket.ConnectAsync(SocketType.Stream, ProtocolType.Tcp, socketAsyncEventArgs))
                {
                    OnConnectionCompleted(null, socketAsyncEventArgs);
                }

                try
                {
                    // The catch below treats TaskCanceledException as the timeout or disposal
                    // case.
                    var connection = await tcs.Task
                        .WithCancellation(combinedCancellationTokenSource.Token)
                        .ConfigureAwait(false);

                    Logger.Debug("Successfully connected to {0}:{1}.", address, port);
                    return connection;
                }
                catch (TaskCanceledException)
                {
                    if (!IsDisposed)
                    {
                        Logger.Debug("Failed to open connection within timeout ({0} ms).", connectionTimeout);
                    }

                    // A connection that completes after the timeout is not used.
                    _ = tcs.Task.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
                    // The caller sees null rather than an exception.
                    return null;
                }
            }
        }

        /// <summary>
        /// Static because all state travels in UserToken. TrySet calls cannot throw if the task is
        /// already completed. A failed connect is turned into a SocketException carrying the same
        /// error code.
        /// </summary>
        private static void OnConnectionCompleted(object sender, SocketAsyncEventArgs e)
        {
            var tcs = (TaskCompletionSource<IConnection>)e.UserToken;

            if (e.SocketError == SocketError.Success)
            {
                var logger = LogManager.GetLogger("SocketConnection");
                tcs.TrySetResult(new SocketConnection(e.ConnectSocket, logger));
            }
            else
            {
                tcs.TrySetException(new SocketException((int)e.SocketError));
            }
        }

        /// <summary>
        /// Exchanges host Guids and hands the connection to a session. The accepting side writes
        /// first and then reads, while the connecting side reads first and then writes, so both
        /// never wait to read at the same time. Any timeout leaves remoteHostID empty, and the
        /// connection is then disposed.
        /// </summary>
        private async Task ProcessConnectionAsync(IConnection connection, bool isIncoming)
        {
            await Task.Yield(); // This ensures that listener won't be blocked in ProcessConnectionAsync

            try
            {
                using (var timeoutCancellationTokenSource = new CancellationTokenSource())
                using (var combinedCancellationTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(
                        timeoutCancellationTokenSource.Token,
                        CancellationToken))
                {
                    timeoutCancellationTokenSource.CancelAfter(connectionTimeout);
                    var remoteHostID = Guid.Empty;

                    try
                    {
                        if (isIncoming)
                        {
                            Logger.Debug("Processing incoming connection from {0}:{1}", connection.Address, connection.Port);

                            try
                            {
                                await connection.WriteAsync(ID, combinedCancellationTokenSource.Token).ConfigureAwait(false);
                                remoteHostID = await connection.ReadGuidAsync(combinedCancellationTokenSource.Token).ConfigureAwait(false);
                            }
                            catch (System.IO.IOException)
                            {
                                // On loopback the peer may already have closed the connection, as
                                // the self-connection probe does; remoteHostID then stays empty
                                // and the connection is dropped without an error being logged.
                                if (connection.Address != Localhost)
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            Logger.Debug("Processing outgoing connection to {0}:{1}", connection.Address, connection.Port);
                            remoteHostID = await connection.ReadGuidAsync(combinedCancellationTokenSource.Token).ConfigureAwait(false);
                            await connection.WriteAsync(ID, combinedCancellationTokenSource.Token).ConfigureAwait(false);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Falls through with an empty ID, which CreateOrUpdateSession rejects.
                        if (!IsDisposed)
                        {
                            Logger.Debug("Failed to process connection within timeout ({0} ms).", connectionTimeout);
                        }
                    }

                    if (!CreateOrUpdateSession(remoteHostID, connection, isIncoming))
                    {
                        Logger.Debug("Connection was not used, disposing.");
                        connection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error happened while establishing a connection");
                connection.Dispose();
            }
        }

        /// <summary>
        /// Returns true when a session now owns the connection; on false the caller disposes it.
        /// </summary>
        private bool CreateOrUpdateSession(Guid remoteHostID, IConnection connection, bool isIncoming)
        {
            if (remoteHostID == Guid.Empty)
            {
                return false;
            }

            // Only a loopback connection to the own listener ends here, and it yields one outgoing
            // and one accepted side, each with its own slot.
            if (remoteHostID == ID)
            {
                // Self-session
                if (!isIncoming)
                {
                    return CreateOrUpdateOutgoingSelfSession(connection);
                }

                return CreateOrUpdateIncomingSelfSession(connection);
            }

            // A new session is built only when the key is missing: for a reserved (null) or
            // still-connected entry, TryAdd below fails and the connection is refused. Only a
            // stored disconnected session reaches SetConnection.
            if (!sessions.TryGetValue(remoteHostID, out var session) || session == null || session.IsConnected)
            {
                // Create new session

                if (!sessions.TryAdd(remoteHostID, null))
                {
                    // The session is being created somewhere else
                    return false;
                }

                Logger.Debug(
                    "Adding new session with {0} (Host ID = {1}). {2} session(s) total.",
                    connection.Address,
                    remoteHostID,
                    sessions.Count);

                // Dispose old sessions with the same address (if any).
                DisposeOldSessionsWithAddress(connection.Address);

                session = new RPCSession(ID, remoteHostID, connection, RemoteSessionCallTimeoutMilliseconds);
                session.Disposed += OnSessionDisposed;

                // Replaces the reservation only if the key still holds null.
                if (!sessions.TryUpdate(remoteHostID, session, null))
                {
                    Logger.Warn("Session was created somewhere else");
                    session.Dispose();
                    return false;
                }

                // The connecting side reconnects by itself, while the accepting side only waits
                // for the remote host to come back.
                if (isIncoming)
                {
                    session.Disconnected += OnIncomingSessionDisconnected;
                }
                else
                {
                    session.Disconnected += OnOutgoingSessionDisconnected;
                }

                // Subscribers receive the session before Start is called on it.
                OnSessionEstablished(new SessionEventArgs(session));

                session.Start(CancellationToken);

                return true;
            }

            // Update existing session connection
            try
            {
                // SetConnection can throw InvalidOperationException, and that is turned into false
                // so the caller disposes the connection.
                session.SetConnection(connection);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Debug(ex, "Failed to set session connection.");
                return false;
            }
        }

        /// <summary>
        /// The matches are copied to a list first, because disposing a session removes it from the
        /// dictionary through OnSessionDisposed.
        /// </summary>
        private void DisposeOldSessionsWithAddress(string address)
        {
            var oldSessions = sessions.Values.Where(s => s != null && s.Address == address && !s.IsConnected).ToList();

            if (oldSessions.Count == 0)
            {
                return;
            }

            Logger.Debug(
                "Disposing old sessions with {0} ({1} session(s) found).",
                address,
                oldSessions.Count);

            oldSessions.ForEach(s => s.Dispose());
        }

        /// <summary>
        /// Removes the entry by the session's remote ID and logs when the removed value is a
        /// different object or the key is missing.
        /// </summary>
        private void OnSessionDisposed(object sender, EventArgs eventArgs)
        {
            var disposedSession = (RPCSession)sender;

            if (sessions.TryRemove(disposedSession.RemoteHostID, out var removedSession))
            {
                Logger.Debug(
                    "Disposed session {0} was removed. {1} session(s) remaining.",
                    disposedSession.RemoteHostID,
                    sessions.Count);

                if (!ReferenceEquals(disposedSession, removedSession))
                {
                    Logger.Debug("Disposed and removed sessions are different!");
                }
            }
            else
            {
                Logger.Debug("Disposed session {0} not found.", disposedSession.RemoteHostID);
            }
        }

        /// <summary>
        /// The accepted side of a self connection. It has no Disconnected handler, so it is never
        /// reconnected or disposed by a timer, only given a new connection while disconnected; a
        /// connected one refuses new connections.
        /// </summary>
        private bool CreateOrUpdateIncomingSelfSession(IConnection connection)
        {
            var updated = false;

            if (incomingSelfSession == null)
            {
                incomingSelfSession = new RPCSession(ID, ID, connection, LocalSessionCallTimeoutMilliseconds);

                incomingSelfSession.Disposed += (e, i) =>
                {
                    incomingSelfSession = null;
                };

                OnSessionEstablished(new SessionEventArgs(incomingSelfSession));

                incomingSelfSession.Start(CancellationToken);
                updated = true;
            }
            else if (!incomingSelfSession.IsConnected)
            {
                try
                {
                    incomingSelfSession.SetConnection(connection);
                    updated = true;
                }
                catch (InvalidOperationException)
                {
                    // Ignore
                }
            }

            return updated;
        }

        /// <summary>
        /// The connecting side of a self connection; unlike the incoming one, it reconnects through
        /// OnOutgoingSessionDisconnected.
        /// </summary>
        private bool CreateOrUpdateOutgoingSelfSession(IConnection connection)
        {
            var updated = false;

            if (outgoingSelfSession == null)
            {
                outgoingSelfSession = new RPCSession(ID, ID, connection, LocalSessionCallTimeoutMilliseconds);
                outgoingSelfSession.Disconnected += OnOutgoingSessionDisconnected;

                outgoingSelfSession.Disposed += (e, i) =>
                {
                    outgoingSelfSession = null;
                };

                OnSessionEstablished(new SessionEventArgs(outgoingSelfSession));

                outgoingSelfSession.Start(CancellationToken);
                updated = true;
            }
            else if (!outgoingSelfSession.IsConnected)
            {
                try
                {
                    outgoingSelfSession.SetConnection(connection);
                    updated = true;
                }
                catch (InvalidOperationException)
                {
                    // Ignore
                }
            }

            return updated;
        }

        /// <summary>
        /// Each attempt calls the public ConnectAsync, whose handshake hands the new connection to
        /// this same stored session through SetConnection. Five failures with a 1 s pause after
        /// each, including the fifth, take about 5 s plus connect timeouts before the 600 s
        /// disposal wait starts.
        /// </summary>
        private async void OnOutgoingSessionDisconnected(object sender, EventArgs eventArgs)
        {
            if (IsDisposed)
            {
                return;
            }

            var session = (RPCSession)sender;

            for (var attemptNumber = 1; attemptNumber <= MaxReconnectAttempts; attemptNumber++)
            {
                try
                {
                    Logger.Info(
                        "Trying to restore connection to {0}:{1} (attempt {2}).",
                        session.Address,
                        session.Port,
                        attemptNumber);

                    await ConnectAsync(session.Address, session.Port).ConfigureAwait(false);
                    // A connect or handshake that ran into the timeout ends without an error but
                    // leaves the session disconnected.
                    if (!session.IsConnected)
                        throw new TimeoutException("The connection was not restored within the timeout.");
                    // Success ends the handler and no disposal timer is started.
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Info(
                        "Failed to restore connection to {0}:{1} (attempt {2} - {3}).",
                        session.Address,
                        session.Port,
                        attemptNumber,
                        ex.Message);
                }

                try
                {
                    await Task.Delay(ReconnectTimeoutSeconds * 1000, CancellationToken)
                        .ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    if (!IsDisposed)
                    {
                        throw;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            await DisposeDisconnectedSessionAfterTimeout(session).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts only the disposal timer; the remote host is expected to reconnect.
        /// </summary>
        private async void OnIncomingSessionDisconnected(object sender, EventArgs eventArgs)
        {
            if (IsDisposed)
            {
                return;
            }

            var session = (RPCSession)sender;

            Logger.Info(
                "Waiting for the remote host {0}:{1} to restore connection.",
                session.Address,
                session.Port);

            await DisposeDisconnectedSessionAfterTimeout(session).ConfigureAwait(false);
        }

        /// <summary>
        /// Remembers the disconnect time and keeps the session if it reconnected at any point
        /// during the wait. For example, a disconnect at t = 0 s and a reconnect at t = 120 s give
        /// LastConnectionTime ≥ disconnectTime at t = 600 s, so the session is kept even if it has
        /// since dropped again; that later drop starts its own timer.
        /// </summary>
        private async Task DisposeDisconnectedSessionAfterTimeout(RPCSession session)
        {
            var disconnectTime = DateTime.Now;

            try
            {
                await Task.Delay(DisconnectedSessionWaitTimeoutSeconds * 1000, CancellationToken).ConfigureAwait(false);

                if (session.LastConnectionTime >= disconnectTime)
                {
                    // The session was restored by the remote host
                    return;
                }
                else
                {
                    Logger.Info(
                        "Connection with the remote host {0}:{1} was not restored within timeout. Disposing session...",
                        session.Address,
                        session.Port);

                    // The remote host didn't restore the connection.
                    // Dispose the session as "disconnected".
                    session.Dispose();
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation caused by Dispose is swallowed.
                if (!IsDisposed)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The listener is assigned before StartAsync, so LocalPort reads it from then on; on
        /// failure this returns false and the accept loop never starts.
        /// </summary>
        private async Task<bool> StartListenerAsync()
        {
            try
            {
                listener = new TcpNetworkListener();

                await listener.StartAsync(CancellationToken).ConfigureAwait(false);

                Logger.Info("Started on port {0}", LocalPort);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to start listener.");
                return false;
            }
        }

        /// <summary>
        /// Logs the session and then raises SessionEstablished synchronously on the calling thread.
        /// </summary>
        private void OnSessionEstablished(SessionEventArgs args)
        {
            Logger.Info(
                "Established new session with [{0}] on {1}:{2}.",
                args.Session.RemoteHostID,
                args.Session.Address,
                args.Session.Port);

            SessionEstablished(this, args);
        }

        /// <summary>
        /// The host is disposed before handlers run, so any call they make on it throws
        /// ObjectDisposedException.
        /// </summary>
        private void OnFirewallDetected(EventArgs args)
        {
            Logger.Warn("Firewall block detected. Disposing...");
            Dispose();
            FirewallDetected(this, args);
        }

        #region Network utils

        /// <summary>
        /// ReuseAddress and ExclusiveAddressUse are set before Bind so several sockets can share
        /// the multicast port. The socket is bound to one local address and joins the group on that
        /// interface. On failure the UdpClient is disposed and false is returned.
        /// </summary>
        private static bool TryCreateMulticastClient(string localAddress, out IMulticastClient multicastClient)
        {
            multicastClient = null;
            UdpClient udpClient = null;

            try
            {
                var multicastAddress = IPAddress.Parse(MulticastAddress);
                var localIPAddress = IPAddress.Parse(localAddress);

                udpClient = new UdpClient();

                udpClient.Client.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.ReuseAddress,
                    true);

                udpClient.ExclusiveAddressUse = false;

                udpClient.Client.Bind(new IPEndPoint(localIPAddress, MulticastPort));
                udpClient.JoinMulticastGroup(multicastAddress, localIPAddress);
                // Loopback lets other hosts on the same machine receive announces; the host's own
                // announces are dropped by ID.
                udpClient.MulticastLoopback = true;

                multicastClient = new UdpMulticastClient(udpClient, new IPEndPoint(multicastAddress, MulticastPort), localAddress);

                return true;
            }
            catch (SocketException ex)
            {
                Logger.Warn("Could not create a multicast client for \"{0}\": {1}", localAddress, ex.Message);
                udpClient?.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error happened when trying to create a multicast client for \"{0}\".", localAddress);
                udpClient?.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Collects unicast addresses from all interfaces, keeping IPv4 only and dropping loopback
        /// and 169.254.x.x link-local addresses.
        /// </summary>
        private static IReadOnlyCollection<string> GetLocalAddresses()
        {
            var result = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(e => e.Address)
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address) && !address.ToString().StartsWith("169.254."))
                .Select(address => address.ToString())
                .ToList();

            return result.AsReadOnly();
        }

        #endregion
    }
}
