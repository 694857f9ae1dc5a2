/*
 * Runs calls in both directions over one framed connection. An outgoing call gets a fresh call ID
 * and is registered in pendingCalls. It is then written under writeLock and completed when the
 * read loop sees an inbound command with that ID. Inbound commands with any other ID are requests
 * from the other side, answered on the thread pool by listing the callables or invoking one. Only
 * Start and SetConnection start a read loop, so a call made before Start times out. When a loop
 * fails the session marks itself disconnected and raises Disconnected, and Dispose fails every
 * call still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace AlsaVia.RPC
{
    /// <summary>
    /// Calls between two hosts over one connection at a time. Each side registers ICallable
    /// objects that the other side may list and call; a lost connection can be replaced with
    /// SetConnection while the session lives on.
    /// </summary>
    public sealed class RPCSession : IDisposable
    {
        /// <summary>
        /// Used only in the error text sent back when a call names an object that is not
        /// registered.
        /// </summary>
        private readonly Guid localHostID;
        /// <summary>
        /// Counted from the moment the write finishes, not from when the call began.
        /// </summary>
        private readonly int callTimeoutMilliseconds;
        /// <summary>
        /// Keyed by callable ID; AddCallable overwrites an entry with the same ID.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ICallable> callables = new ConcurrentDictionary<Guid, ICallable>();
        /// <summary>
        /// Entries are added before the write and removed when SendAndWaitAsync returns or throws,
        /// so a late answer no longer matches.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<InboundRemoteCommand>> pendingCalls = new ConcurrentDictionary<Guid, TaskCompletionSource<InboundRemoteCommand>>();
        /// <summary>
        /// Serialises writes so the bytes of two commands written from different threads never
        /// interleave on the connection.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards IsConnected, IsDisposed and the connection swap, so that SetConnection, Dispose
        /// and the read loop's failure handler each see one consistent state.
        /// </summary>
        private readonly object connectionLock = new object();
        private readonly ILogger log;

        private IConnection connection;
        /// <summary>
        /// Set by Start and shared by every read and write, including those on later connections;
        /// before Start it is the default token, which never cancels.
        /// </summary>
        private CancellationToken cancellationToken;

        public RPCSession(Guid localHostID, Guid remoteHostID, IConnection connection, int callTimeoutMilliseconds)
        {
            this.localHostID = localHostID;
            RemoteHostID = remoteHostID;
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.callTimeoutMilliseconds = callTimeoutMilliseconds;
            Address = connection.Address;
            Port = connection.Port;
            // A new session counts as connected at once, although nothing is read until Start
            // runs.
            IsConnected = true;
            LastConnectionTime = DateTime.Now;
            this.log = LogManager.GetLogger($"RPCSession [{remoteHostID}]");
        }

        /// <summary>
        /// The empty delegates let the events be raised without a null check.
        /// </summary>
        public event EventHandler Started = delegate { };

        public event EventHandler Disconnected = delegate { };

        public event EventHandler Disposed = delegate { };

        public Guid RemoteHostID { get; }

        public string Address { get; private set; }

        public int Port { get; private set; }

        public bool IsConnected { get; private set; }

        public bool IsDisposed { get; private set; }

        public DateTime LastConnectionTime { get; private set; }

        public void Start(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            // The loop is async void, so this returns at its first await and reading carries on in
            // the background; its own catch handles failures.
            ReadCommandsAsync(this.connection);
            Started(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces a lost connection; throws InvalidOperationException while still connected.
        /// </summary>
        public void SetConnection(IConnection newConnection)
        {
            lock (this.connectionLock)
            {
                // Only a session whose read loop has already failed can be given a new connection.
                if (IsConnected)
                    throw new InvalidOperationException("The session is still connected.");
                if (IsDisposed)
                    throw new ObjectDisposedException(nameof(RPCSession));
                this.connection = newConnection;
                Address = newConnection.Address;
                Port = newConnection.Port;
                IsConnected = true;
                LastConnectionTime = DateTime.Now;
            }
            this.log.Info("Connection restored with {0}:{1}.", Address, Port);
            // Started outside the lock. If the old loop fails later, its handler sees that its
            // connection is no longer current and leaves this state alone.
            ReadCommandsAsync(newConnection);
        }

        public void AddCallable(ICallable callable)
        {
            this.callables[callable.ID] = callable;
        }

        public async Task<IEnumerable<Tuple<Guid, string>>> GetRemoteObjects()
        {
            using (var command = new OutboundRemoteCommand(RemoteCommandType.GetObjects, Guid.NewGuid()))
            using (var answer = await SendAndWaitAsync(command).ConfigureAwait(false))
            {
                // The answer holds a count followed by that many ID and type-name pairs, so a
                // count of 2 yields two tuples.
                var count = BitConverter.ToInt32(answer.GetNextBytes(sizeof(int)), 0);
                // ToList reads every pair before the using block disposes the answer; a lazy query
                // would read from a disposed command.
                return Enumerable.Range(0, count).Select(_ => Tuple.Create(answer.GetNextGuid(), answer.GetNextString())).ToList();
            }
        }

        /// <summary>
        /// Throws TimeoutException when no answer comes within the session's timeout, and
        /// RemoteException with the other side's message when the call failed there.
        /// </summary>
        public async Task<RPCData> CallRemoteMethod(Guid objectID, string methodName, RPCData parameters = null)
        {
            // A fresh call ID lets the read loop match the answer to this call alone.
            using (var command = new OutboundRemoteCommand(RemoteCommandType.Call, Guid.NewGuid()))
            {
                command.Add(objectID);
                command.Add(methodName);
                // Null parameters go out as an empty byte array, and the other side builds an
                // RPCData from it.
                command.Add(parameters?.RawData ?? new byte[0]);
                using (var answer = await SendAndWaitAsync(command).ConfigureAwait(false))
                {
                    // An Error answer carries only the message string; any other answer carries
                    // the result bytes.
                    if (answer.Type == RemoteCommandType.Error)
                        throw new RemoteException(answer.GetNextString());
                    return new RPCData(answer.GetNextBytes());
                }
            }
        }

        public void Dispose()
        {
            lock (this.connectionLock)
            {
                // Disposing twice does nothing more.
                if (IsDisposed)
                    return;
                IsDisposed = true;
                IsConnected = false;
            }
            // If disposing the connection makes the read loop fail, the loop's handler sees
            // IsDisposed and returns, so Disconnected is not raised.
            this.connection.Dispose();
            // Waiting callers get ObjectDisposedException at once instead of waiting out the
            // timeout.
            foreach (var pendingCall in this.pendingCalls.Values)
                pendingCall.TrySetException(new ObjectDisposedException(nameof(RPCSession)));
            Disposed(this, EventArgs.Empty);
        }

        private async Task<InboundRemoteCommand> SendAndWaitAsync(OutboundRemoteCommand command)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(RPCSession));
            // Without this, TrySetResult in the read loop would run the caller's continuation
            // inline and hold up reading of the next command.
            var answer = new TaskCompletionSource<InboundRemoteCommand>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before writing, so an answer that arrives very quickly still finds its
            // entry.
            this.pendingCalls[command.CallID] = answer;
            try
            {
                await WriteAsync(command).ConfigureAwait(false);
                // With a timeout of 5000 ms and an answer after 6 s, this throws. The finally then
                // removes the entry, and the late answer goes to AnswerAsync, which ignores it.
                if (await Task.WhenAny(answer.Task, Task.Delay(this.callTimeoutMilliseconds)).ConfigureAwait(false) != answer.Task)
                    throw new TimeoutException($"No answer to {command.Type} from {RemoteHostID} within {this.callTimeoutMilliseconds} ms.");
                // Awaited again to return the answer or rethrow the exception the task holds, such
                // as the one set by Dispose.
                return await answer.Task.ConfigureAwait(false);
            }
            finally
            {
                this.pendingCalls.TryRemove(command.CallID, out _);
            }
        }

        private async Task WriteAsync(OutboundRemoteCommand command)
        {
            await this.writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await this.connection.WriteBytesAsync(command.Data, this.cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                this.writeLock.Release();
            }
        }

        /// <summary>
        /// Each frame is a uint length followed by that many bytes. The loop ends only by an
        /// exception, including cancellation of the session token.
        /// </summary>
        private async void ReadCommandsAsync(IConnection readConnection)
        {
            try
            {
                while (true)
                {
                    var length = await readConnection.ReadUIntAsync(this.cancellationToken).ConfigureAwait(false);
                    var data = await readConnection.ReadBytesAsync((int)length, this.cancellationToken).ConfigureAwait(false);
                    var command = new InboundRemoteCommand(data);
                    // An ID with a pending entry is the answer to one of this side's calls. Any
                    // other ID is a request, handed to the thread pool so that the answer does not
                    // delay reading.
                    if (this.pendingCalls.TryGetValue(command.ID, out var pendingCall))
                        pendingCall.TrySetResult(command);
                    else
                        Task.Run(() => AnswerAsync(command));
                }
            }
            catch (Exception ex)
            {
                lock (this.connectionLock)
                {
                    // A loop on a connection that has since been replaced, or on a disposed
                    // session, ends quietly so that it does not mark the current connection lost.
                    if (IsDisposed || !ReferenceEquals(readConnection, this.connection))
                        return;
                    IsConnected = false;
                }
                this.log.Info("Connection with {0}:{1} was lost: {2}", Address, Port, ex.Message);
                // The failed connection is disposed here, once, by the loop that owned it.
                readConnection.Dispose();
                Disconnected(this, EventArgs.Empty);
            }
        }

        private async Task AnswerAsync(InboundRemoteCommand command)
        {
            using (command)
            {
                OutboundRemoteCommand answer;
                if (command.Type == RemoteCommandType.GetObjects)
                {
                    answer = new OutboundRemoteCommand(RemoteCommandType.Objects, command.ID);
                    // The snapshot keeps the count and the entries written after it in step, even
                    // if AddCallable runs meanwhile.
                    var objects = this.callables.Values.ToList();
                    answer.Add(objects.Count);
                    foreach (var callable in objects)
                    {
                        answer.Add(callable.ID);
                        // The runtime type name is what GetRemoteObjects receives as the object's
                        // name.
                        answer.Add(callable.GetType().Name);
                    }
                }
                else if (command.Type == RemoteCommandType.Call)
                {
                    answer = Call(command);
                }
                else
                {
                    // Any other type ends up here and gets no reply, for example a Result that
                    // arrives after its call timed out.
                    this.log.Debug("Answer {0} to an unknown call {1} ignored.", command.Type, command.ID);
                    return;
                }
                // A failed write is only logged; the caller on the other side then waits out its
                // timeout.
                try
                {
                    using (answer)
                        await WriteAsync(answer).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.log.Warn(ex, "Failed to answer {0}.", command.Type);
                }
            }
        }

        private OutboundRemoteCommand Call(InboundRemoteCommand command)
        {
            // The fields are read in the order CallRemoteMethod added them. These two reads sit
            // outside the try, so only failures after them become Error answers.
            var objectID = command.GetNextGuid();
            var methodName = command.GetNextString();
            try
            {
                // An unknown ID becomes an Error answer carrying this message.
                if (!this.callables.TryGetValue(objectID, out var callable))
                    throw new InvalidOperationException($"Object {objectID} is not registered on {this.localHostID}.");
                using (var parameters = new RPCData(command.GetNextBytes()))
                using (var result = callable.Call(methodName, parameters))
                {
                    var answer = new OutboundRemoteCommand(RemoteCommandType.Result, command.ID);
                    // A null result goes back as empty bytes.
                    answer.Add(result?.RawData ?? new byte[0]);
                    return answer;
                }
            }
            catch (Exception ex)
            {
                this.log.Warn(ex, "Call of {0} failed.", methodName);
                var answer = new OutboundRemoteCommand(RemoteCommandType.Error, command.ID);
                answer.Add(ex.Message);
                return answer;
            }
        }
    }
}
