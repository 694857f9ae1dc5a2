/*
 * Keeps one Server per RPC session the host establishes, keyed by server ID in a concurrent
 * dictionary, and re-raises each server's patient-data and document events as its own with the
 * host as sender. A server is added when the RPC host raises SessionEstablished and removed when
 * that server raises Disposed. GetDevices exposes the connected, initialized servers as
 * ServerDevice wrappers. Dispose unhooks from the RPC host and disposes every tracked server,
 * after which session and server-disposed events are ignored and entries stay in the dictionary.
 */
using VelnoRa.Common.Collections;
using VelnoRa.Common.IO;
using AlsaVia.Common.Remote;
using AlsaVia.RPC;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TransferRequestEventArgs = AlsaVia.Common.Remote.TransferRequestEventArgs;

namespace AlsaVia.Server.RPC
{
    public sealed class ServerDeviceHost : IRemoteDeviceHost
    {
        public ServerDeviceHost(RPCHost rpcHost, IFileSystem fileSystem, ILogger log)
        {
            this.rpcHost = rpcHost ?? throw new ArgumentNullException(nameof(rpcHost));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.servers = new ConcurrentDictionary<Guid, Server>();
            this.rpcHost.SessionEstablished += this.OnRPCSessionEstablished;
        }

        /// <summary>
        /// The events start with empty delegates so they can be raised without a null check even
        /// when nobody subscribed.
        /// </summary>
        public event EventHandler<TransferRequestEventArgs> TransferRequest = delegate{ };

        public event EventHandler<DocumentEventArgs> DocumentReceived = delegate { };

        public event EventHandler<PatientEventArgs> PatientDataReceived = delegate { };

        public IReadOnlyList<IRemoteDevice> GetDevices()
        {
            // Builds a fresh snapshot per call; DistinctBy keeps only the first server per remote
            // host ID, so two sessions from the same host give one device, and each call creates
            // new ServerDevice wrappers.
            return this.servers.Values
                .Where(s => (s != null) && s.IsInitialized && s.Session.IsConnected)
                .DistinctBy(s => s.Session.RemoteHostID)
                .Select(server => new ServerDevice(server))
                .ToList()
                .AsReadOnly();
        }

        public void Dispose()
        {
            if (this.IsDisposed)
                return;
            // The flag is set before the servers are disposed, so any Disposed event a server
            // raises during the loop returns early in OnServerDisposed and does not remove entries
            // while the dictionary is enumerated.
            this.IsDisposed = true;
            this.rpcHost.SessionEstablished -= this.OnRPCSessionEstablished;
            this.servers.Values.ForEach(server =>
            {
                server.Dispose();
            });
        }

        private bool IsDisposed { get; set; }

        private void AddNewServer(RPCSession session)
        {
            var server = new Server(session, this.fileSystem);
            // If the ID is already present the new server is neither stored nor subscribed to.
            if (this.servers.TryAdd(server.ID, server))
            {
                this.log.Debug($"New server [{server.ID}] added for session [{session.RemoteHostID}].");
                server.FileReceived += this.OnServerFileReceived;
                server.PatientJsonReceived += this.OnServerPatientJsonReceived;
                server.Disposed += this.OnServerDisposed;
                // A server disposed before its Disposed handler was attached would never raise the
                // event to this host, so removal is run directly in that case.
                if (server.IsDisposed)
                    this.OnServerDisposed(server, EventArgs.Empty);
            }
            else
                this.log.Warn($"Server with ID '{server.ID}' is already in the list.");
        }

        private void RemoveServer(Server server)
        {
            // Removal is by ID, so the removed entry may be a different Server that later took the
            // same ID; handlers are detached from the sender either way.
            if (this.servers.TryRemove(server.ID, out var removedServer))
            {
                server.Disposed -= this.OnServerDisposed;
                server.PatientJsonReceived -= this.OnServerPatientJsonReceived;
                server.FileReceived -= this.OnServerFileReceived;
                if (ReferenceEquals(removedServer, server))
                    this.log.Debug($"Server [{server.ID}] removed.");
                else
                    this.log.Warn($"Other server has the same ID [{server.ID}] as a disposed one.");
            }
            else
                this.log.Warn($"Could not remove server [{server.ID}]: not found.");
        }

        private void OnRPCSessionEstablished(object sender, SessionEventArgs e)
        {
            if (this.IsDisposed)
                return;
            this.AddNewServer(e.Session);
        }

        private void OnServerDisposed(object sender, EventArgs eventArgs)
        {
            if (this.IsDisposed)
                return;
            // The cast holds because this handler is only attached to Server instances in
            // AddNewServer.
            this.RemoveServer((Server)sender);
        }

        private void OnServerPatientJsonReceived(object sender, PatientEventArgs e)
        {
            // The host replaces the server as sender, so subscribers never see the individual
            // Server.
            this.PatientDataReceived(this, e);
        }

        private void OnServerFileReceived(object sender, DocumentEventArgs e)
        {
            this.DocumentReceived(this, e);
        }

        private readonly RPCHost rpcHost;
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;
        private readonly ConcurrentDictionary<Guid, Server> servers;
    }
}
