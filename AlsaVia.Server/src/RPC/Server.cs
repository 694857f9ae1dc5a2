/*
 * Acts as the server end of one RPC session. It registers itself as a callable object, and when
 * the session starts it finds the remote object typed "Client", wraps it in RemoteClientProxy and
 * reads the client's name and capabilities before setting IsInitialized. Outgoing documents are
 * kept in documentsToSend under a new GUID, and only that ID and the bare file name go to the
 * client. The client then pulls the bytes through GetFile, which removes the entry. Incoming calls
 * are dispatched by name in Call. Dispose runs once and is reached from session disposal, a client
 * going offline or a failed start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelnoRa.Common;
using VelnoRa.Common.Collections;
using VelnoRa.Common.IO;
using VelnoRa.Common.Tasks;
using AlsaVia.Common.Remote;
using AlsaVia.Common.RPC;
using AlsaVia.RPC;
using NLog;

namespace AlsaVia.Server.RPC
{
    internal class Server : IServer, ICallable, IDisposable
    {
        public Server(RPCSession session, IFileSystem fileSystem)
        {
            ID = Guid.NewGuid();

            Session = session ?? throw new ArgumentNullException(nameof(session));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

            log = LogManager.GetLogger($"Server [{ID}]");

            // The server must be registered before the session starts so that calls from the
            // client can reach Call.
            Session.AddCallable(this);
            Session.Started += OnSessionStarted;

            Session.Disposed += OnSessionDisposed;
            // Subscribing first and then checking covers a session that was already disposed
            // before the handler was attached.
            if (Session.IsDisposed)
                OnSessionDisposed(Session, EventArgs.Empty);
        }

        #region IServer

        public Guid ID { get; }

        public bool IsInitialized { get; private set; }

        public bool IsDisposed { get; private set; }

        public string ClientName { get; private set; }

        public bool ClientSupportsSendingDocuments { get; private set; }

        public bool ClientSupportsPrinting { get; private set; }

        public RPCSession Session { get; }

        public async Task SendDocument(string fileName)
        {
            Guid fileID = Guid.NewGuid();
            // A new GUID makes the key unique; the false flag marks the file as not to be deleted
            // after the client fetches it.
            if (documentsToSend.TryAdd(fileID, Tuple.Create(fileName, false)))
            {
                log.Info("Sending document \"{0}\".", fileName);
                // RemoteClient is assigned only when the session starts, so this requires the
                // client to have been found first; only the file name leaves the server, never the
                // full path.
                await RemoteClient.SendDocument(Path.GetFileName(fileName), fileID).ConfigureAwait(false);
            }
            else
            {
                log.Warn("Failed to initiate sending a document (\"{0}\").", fileName);
            }
        }

        public async Task SendJson(string json)
        {
            log.Info("Sending json.");
            await RemoteClient.SendJson(json).ConfigureAwait(false);
        }

        public async Task<bool> Print(string fileName)
        {
            log.Info("Printing document \"{0}\".", fileName);

            Guid fileID = Guid.NewGuid();
            // The true flag marks a file that is deleted once the client has fetched it through
            // GetFile, or when the server is disposed.
            if (!documentsToSend.TryAdd(fileID, Tuple.Create(fileName, true)))
            {
                log.Error("Failed to add \"{0}\" to the documents collection.", fileName);
                return false;
            }

            // On success the entry is left in place; GetFile removes it when the client pulls the
            // bytes.
            if (await RemoteClient.Print(Path.GetFileName(fileName), fileID).ConfigureAwait(false))
            {
                log.Info("Document \"{0}\" was successfully printed.", fileName);
                return true;
            }

            // Removal can fail when GetFile has already taken the entry, for example if the client
            // fetched the file and then reported that printing failed.
            if (documentsToSend.TryRemove(fileID, out var fileInfo))
                log.Debug("Document \"{0}\" was removed from the documents collection.", fileInfo.Item1);
            else
                log.Warn("Failed to remove \"{0}\" from the documents collection.", fileName);

            return false;
        }

        public void Dispose()
        {
            // Several paths can call Dispose, including session disposal, ClientOffline and a
            // failed start, so this flag makes any second call do nothing.
            if (IsDisposed)
                return;

            IsDisposed = true;
            // The notice is started without being awaited; the null check covers disposal that
            // happens before a client was found.
            RemoteClient?.ServerOffline();
            // Only entries flagged for removal, which Print adds, have their files deleted; files
            // queued by SendDocument are left alone.
            documentsToSend.Values.Where(t => t.Item2).Select(t => t.Item1).ForEach(filePath =>
            {
                fileSystem.TryDeleteFile(filePath);
            });
            Disposed(this, EventArgs.Empty);
        }

        public Task<bool> ClientCanPrint()
        {
            return RemoteClient.CanPrintNow();
        }

        public event EventHandler<DocumentEventArgs> FileReceived = delegate { };
        public event EventHandler<PatientEventArgs> PatientJsonReceived = delegate { };
        public event EventHandler Disposed = delegate { };
        #endregion

        #region ICallable

        /// <summary>
        /// Parameters are read in the order the caller wrote them, and void methods return an empty
        /// RPCData; an unknown method name throws MissingMethodException.
        /// </summary>
        public RPCData Call(string methodName, RPCData parameters)
        {
            var result = new RPCData();
            switch (methodName)
            {
                case nameof(GetName):
                    {
                        result.Add(GetName());
                        break;
                    }

                case nameof(ClientOffline):
                    {
                        ClientOffline();
                        break;
                    }

                case nameof(GetFile):
                    {
                        byte[] file = GetFile(parameters.GetGuid());
                        // The length is written before the bytes, the layout
                        // RemoteClientProxy.GetFile reads; an unknown ID produces 0 followed by an
                        // empty array.
                        result.Add(file.Length);
                        result.Add(file);
                        break;
                    }

                case nameof(SendFile):
                    {
                        SendFile(parameters.GetString(), parameters.GetGuid());
                        break;
                    }

                case nameof(EditJsonCompleted):
                    {
                        // The first string is the patient name and the second is the JSON text.
                        EditJsonCompleted(parameters.GetString(), parameters.GetString());
                        break;
                    }

                default:
                    {
                        throw new MissingMethodException(GetType().Name, methodName);
                    }
            }
            return result;
        }

        #endregion ICallable

        #region callable methods

        public string GetName()
        {
            return ApplicationInfo.InstanceName;
        }

        public void ClientOffline()
        {
            log.Info("Remote client is offline, disposing...");
            Dispose();
        }

        public byte[] GetFile(Guid fileID)
        {
            log.Debug("GetFile({0})", fileID);

            // TryRemove makes each ID single-use: a second request for the same ID finds no entry
            // and gets an empty array.
            string filePath = documentsToSend.TryRemove(fileID, out var fileInfo) ? fileInfo.Item1 : null;

            if (filePath == null || !File.Exists(filePath))
            {
                log.Warn("File {0} not found [{1}].", fileID, filePath);
                return new byte[0];
            }

            byte[] bytes = File.ReadAllBytes(filePath);
            // The bytes are read before the delete, and only files flagged for removal by Print
            // are deleted.
            if (fileInfo.Item2)
                fileSystem.TryDeleteFile(filePath);

            return bytes;
        }

        /// <summary>
        /// Because this is async void, Call returns before the file arrives, so every error is
        /// caught and logged here.
        /// </summary>
        public async void SendFile(string fileName, Guid fileID)
        {
            log.Debug("SendFile({0}, {1})", fileName, fileID);

            try
            {
                string extension = Path.GetExtension(fileName);
                // The check compares the exact extension text, so ".PDF" is rejected; files that
                // are not PDFs are dropped without a log entry.
                if (!AllowedSendFileExtensions.Contains(extension))
                    return;

                string tempFilePath = fileSystem.GetTempFileName();
                // The client is asked for the bytes using the same ID it supplied, and they are
                // written to a fresh temp file whose path goes to the FileReceived handlers.
                byte[] content = await RemoteClient.GetFile(fileID).ConfigureAwait(false);
                File.WriteAllBytes(tempFilePath, content);

                FileReceived(this, new DocumentEventArgs(fileName, tempFilePath));
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error receiving file.");
            }
        }

        public void EditJsonCompleted(string patientName, string json)
        {
            log.Debug("EditJsonCompleted({0}, ...json...)", patientName);

            // Handlers receive a temp file path rather than the JSON string itself.
            string filePath = fileSystem.GetTempFileName();
            File.WriteAllText(filePath, json);
            PatientJsonReceived(this, new PatientEventArgs(patientName, filePath));
        }

        #endregion callable methods

        /// <summary>
        /// As an async void event handler, it catches every failure and disposes the server, so a
        /// session with no usable client leaves no half-initialized server behind.
        /// </summary>
        private async void OnSessionStarted(object sender, EventArgs eventArgs)
        {
            try
            {
                // Obtain remote client ID.
                var result = await TaskEx.RunWithRetry(Session.GetRemoteObjects, maxRetryAttempts, log)
                    .ConfigureAwait(false);

                // Remote objects are (ID, type name) pairs, and the first one typed "Client" is
                // used.
                var clientObject = result.FirstOrDefault(t => t.Item2 == "Client");
                if (clientObject != null)
                {
                    // Initialize remote client.
                    RemoteClient = new RemoteClientProxy(clientObject.Item1, Session,
                        NLog.LogManager.GetLogger($"RemoteClient [{clientObject.Item1}]"));

                    await RetrieveClientParameters().ConfigureAwait(false);
                    // The flag is set only after all three client parameters have been read; if
                    // any read throws, the catch blocks dispose the server instead.
                    IsInitialized = true;
                }
                else
                {
                    // Remote client object is not registered. Disposing...
                    log.Info("Remote client not found. Disposing...");
                    Dispose();
                }
            }
            catch (TimeoutException ex)
            {
                log.Warn(ex, "Processing RPC session start timed out. Disposing...");
                Dispose();
            }
            catch (ObjectDisposedException ex)
            {
                // The message says whether the session itself was disposed or some other object
                // was.
                log.Warn(ex, $"{(Session.IsDisposed ? "RPC session" : "Unexpected object")} was disposed. Disposing...");
                Dispose();
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Unknown error happened on RPC session start. Disposing...");
                Dispose();
            }
        }

        private void OnSessionDisposed(object sender, EventArgs args)
        {
            log.Info("RPC session was disposed. disposing...");
            Dispose();
        }

        private IClientProxy RemoteClient { get; set; }

        private async Task RetrieveClientParameters()
        {
            log.Debug("Retrieving client parameters.");

            // Each value is fetched in sequence, and each has its own retries inside the proxy.
            ClientName = await RemoteClient.GetName().ConfigureAwait(false);
            ClientSupportsSendingDocuments = await RemoteClient.SupportsSendingDocuments().ConfigureAwait(false);
            ClientSupportsPrinting = await RemoteClient.SupportsPrinting().ConfigureAwait(false);

            log.Debug("Client parameters: ClientName = \"{0}\", ClientSupportsSendingDocuments = {1}, ClientSupportsPrinting = {2}.",
                ClientName, ClientSupportsSendingDocuments, ClientSupportsPrinting);
        }

        private const int maxRetryAttempts = 5;

        private static readonly string[] AllowedSendFileExtensions = { ".pdf" };

        private readonly IFileSystem fileSystem;
        private readonly ILogger log;
        /// <summary>
        /// Entries are added by SendDocument and Print and removed by GetFile or a failed Print,
        /// which can happen from different threads, so a concurrent dictionary is used.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Tuple<string/*file name*/, bool/*remove after sending*/>> documentsToSend
            = new ConcurrentDictionary<Guid, Tuple<string, bool>>();
    }
}
