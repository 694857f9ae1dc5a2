/*
 * Tracks the remote devices reported by a message channel and runs file transfers to and from
 * them. Each message from the channel is handled off the raising thread and dispatched by type:
 * login and presence messages rebuild, extend or shrink OnlineDevices, a transfer request with no
 * running transfer raises FileTransferRequest, and everything else is pushed to Messages, which
 * each RemoteDevice filters by source. allDevices keeps one RemoteDevice per ID, and its entries
 * are added but never removed here. ReceiveFileAsync and SendFileAsync reserve a key before
 * building a transfer and free it when the transfer ends, so only one transfer per key runs at a
 * time.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.Collections.Concurrent;
using VelnoRa.Common.IO;
using VelnoRa.Relay.Client.Messages;
using VelnoRa.Relay.Client.Network;
using VelnoRa.Relay.Shared.Devices;
using VelnoRa.Relay.Shared.Messages;
using NLog;

namespace VelnoRa.Relay.Client.Devices
{
    ///<summary>
    ///Represents logical network (office), where all devices can talk to each other.
    ///</summary>
    public sealed class Office
    {
        private readonly MessageChannel messageChannel;
        /// <summary>
        /// Not null-checked here; a null value only fails later, when SendFileAsync passes it to
        /// the OutgoingFileTransfer constructor, which throws.
        /// </summary>
        private readonly OutgoingFileTransferSettings outgoingFileTransferSettings;
        private readonly IFileSystem fileSystem;

        private readonly ILogger log;
        private readonly Subject<Message> messages;
        /// <summary>
        /// Every remote device seen so far, keyed by ID. Lookups for transfers and removals go here
        /// rather than to OnlineDevices, and GetOrAdd makes a device that goes offline and comes
        /// back reuse the same object.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceID, RemoteDevice> allDevices;
        /// <summary>
        /// Keyed by GetIncomingFileTransferKey. A null value marks a key that is reserved while its
        /// transfer object is still being built.
        /// </summary>
        private readonly ConcurrentDictionary<string, IncomingFileTransfer> incomingFileTransfers;
        /// <summary>
        /// Keyed by GetOutgoingFileTransferKey, with the same null-placeholder reservation as the
        /// incoming dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, OutgoingFileTransfer> outgoingFileTransfers;

        /// <summary>
        /// The empty delegate lets ProcessTransferRequest invoke the event without a null check
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<FileTransferRequestEventArgs> FileTransferRequest = delegate { };

        public Office(MessageChannel messageChannel, OutgoingFileTransferSettings outgoingFileTransferSettings, IFileSystem fileSystem, ILogger log)
        {
            this.messageChannel = messageChannel ?? throw new ArgumentNullException(nameof(messageChannel));
            this.outgoingFileTransferSettings = outgoingFileTransferSettings;
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));

            // All collections are created before the channel events are hooked below, because a
            // message can arrive as soon as the handlers are attached.
            messages = new Subject<Message>();
            incomingFileTransfers = new ConcurrentDictionary<string, IncomingFileTransfer>();
            outgoingFileTransfers = new ConcurrentDictionary<string, OutgoingFileTransfer>();
            allDevices = new ConcurrentDictionary<DeviceID, RemoteDevice>();
            OnlineDevices = new RemoteDevicesCollection();

            this.messageChannel.Closed += OnMessageChannelClosed;
            this.messageChannel.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// All incoming messages.
        /// </summary>
        public IObservable<Message> Messages => messages;

        public RemoteDevicesCollection OnlineDevices { get; }

        /// <summary>
        /// Starts file downloading from remote device.
        /// </summary>
        /// <param name="request">File transfer request.</param>
        /// <param name="filePath">Path to the local file.</param>
        /// <param name="progress">Download progress in percentage, from 0% to 100%.</param>
        /// <param name="token">Cancellation token.</param>
        public async Task ReceiveFileAsync(IncomingFileTransferRequest request, string filePath, IProgress<int> progress, CancellationToken token)
        {
            // A missing device only logs a warning and the task completes normally, so the caller
            // cannot tell this apart from a finished download.
            if (!allDevices.TryGetValue(request.SourceDevice, out RemoteDevice remoteDevice))
            {
                log.Warn("Could not accept file transfer request, because device {0}, that sent it, was not found.", request.SourceDevice);
                return;
            }

            string fileTransferKey = GetIncomingFileTransferKey(request);
            // TryAdd is atomic, so a second call with the same source, name, size and hash returns
            // here instead of starting a duplicate download. While the key exists,
            // ProcessTransferRequest forwards further requests for it to Messages instead of
            // raising the event again.
            if (!incomingFileTransfers.TryAdd(fileTransferKey, null))
            {
                log.Warn("Incoming file transfer [{0}] <- [{1}] is already running.", request.FileName, request.SourceDevice);
                return;
            }

            var incomingFileTransfer = new IncomingFileTransfer(request, filePath, remoteDevice, LogManager.GetLogger("Incoming File Transfer from [" + remoteDevice.Info.Name + "]"));
            // The swap succeeds only if the value is still the null placeholder set above.
            if (!incomingFileTransfers.TryUpdate(fileTransferKey, incomingFileTransfer, null))
            {
                log.Warn("Incoming file transfer [{0}] <- [{1}] was updated somewhere else.", request.FileName, request.SourceDevice);
                return;
            }

            try
            {
                await incomingFileTransfer.DownloadAsync(progress, token).ConfigureAwait(false);
            }
            finally
            {
                // The finally frees the key whether the download completes, throws or is
                // cancelled; a failed removal is only logged.
                if (!incomingFileTransfers.TryRemove(fileTransferKey, incomingFileTransfer))
                    log.Warn("Incoming file transfer [{0}] <- [{1}] was removed somewhere else.", request.FileName, request.SourceDevice);
            }
        }

        /// <summary>
        /// Only sends a refusal to the source device; nothing is reserved or removed in
        /// incomingFileTransfers.
        /// </summary>
        public async Task DeclineFileAsync(IncomingFileTransferRequest request, string message, CancellationToken token)
        {
            if (!allDevices.TryGetValue(request.SourceDevice, out RemoteDevice remoteDevice))
            {
                log.Warn("Could not decline file transfer request, because device {0}, that sent it, was not found.", request.SourceDevice);
                return;
            }

            await remoteDevice.SendMessageAsync(new TransferRefusedMessage(request, message), token).ConfigureAwait(false);
        }

        public async Task SendFileAsync(DeviceID remoteDeviceID, string filePath, string fileType, IProgress<int> progress, CancellationToken token)
        {
            if (!allDevices.TryGetValue(remoteDeviceID, out RemoteDevice remoteDevice))
            {
                log.Warn("Could not send file to device {0}, because it was not found.", remoteDeviceID);
                return;
            }

            // The key pairs the device ID with the local path, so one file can go to several
            // devices at once but not twice to the same device.
            string fileTransferKey = GetOutgoingFileTransferKey(remoteDeviceID, filePath);
            if (!outgoingFileTransfers.TryAdd(fileTransferKey, null))
            {
                log.Warn("Outgoing file transfer [{0}] -> [{1}] is already running.", filePath, remoteDeviceID);
                return;
            }

            var outgoingFileTransfer = new OutgoingFileTransfer(filePath, fileType, remoteDevice, outgoingFileTransferSettings, fileSystem, LogManager.GetLogger("Outgoing File Transfer to [" + remoteDevice.Info.Name + "]"));
            if (!outgoingFileTransfers.TryUpdate(fileTransferKey, outgoingFileTransfer, null))
            {
                log.Warn("Outgoing file transfer [{0}] -> [{1}] was updated somewhere else.", filePath, remoteDeviceID);
                return;
            }

            try
            {
                // Exceptions from the upload, such as a refusal or a timeout, propagate to the
                // caller after the finally has freed the key.
                await outgoingFileTransfer.UploadAsync(progress, token).ConfigureAwait(false);
            }
            finally
            {
                if (!outgoingFileTransfers.TryRemove(fileTransferKey, outgoingFileTransfer))
                    log.Warn("Outgoing file transfer [{0}] -> [{1}] was removed somewhere else.", filePath, remoteDeviceID);
            }
        }

        /// <summary>
        /// Used by RemoteDevice, which passes its own DeviceInfo as the destination.
        /// </summary>
        internal Task SendMessageAsync(DeviceInfo destination, Message message, CancellationToken cancellationToken)
        {
            return messageChannel.SendMessageAsync(destination, message, cancellationToken);
        }

        private void OnMessageChannelClosed(object sender, EventArgs e)
        {
            // Only the online list is emptied; allDevices keeps its objects for the next login.
            ClearDevices();
        }

        /// <summary>
        /// This handler is async void, so Task.Yield hands the work to the awaiting context and
        /// frees the channel's raising thread. Without a context that serializes them, messages can
        /// be processed concurrently or out of order. The catch matters because an exception
        /// escaping an async void method is rethrown on that context.
        /// </summary>
        private async void OnMessageReceived(object sender, MessageEventArgs messageEventArgs)
        {
            await Task.Yield();

            try
            {
                ProcessMessage(messageEventArgs.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error processing WebSocket message [{0}].", messageEventArgs.Message);
            }
        }

        private void ProcessMessage(Message message)
        {
            // Only these four types change Office state. Every other type goes to Messages, which
            // is the only way RemoteDevice and the transfers see their replies.
            switch (message.MessageType)
            {
                case "logged_in":
                    RefreshDevices(message);
                    break;

                case "client_logged_in":
                    AddDevice(message);
                    break;

                case "client_disconnected":
                    RemoveDevice(message);
                    break;

                case "transfer_request":
                    ProcessTransferRequest(message);
                    break;

                default:
                    PostMessage(message);
                    break;
            }
        }

        private void ClearDevices()
        {
            log.Debug("Removing all remote devices.");
            // Refilling from an empty sequence raises a single Reset notification instead of one
            // removal per device.
            OnlineDevices.Reset(Enumerable.Empty<RemoteDevice>());
            log.Debug("0 devices are online.");
        }

        private void RefreshDevices(Message message)
        {
            log.Debug("Refreshing remote devices.");

            // The "clients" list includes the local device, so it is filtered out by ID. For
            // example, clients [local, A, B] leaves OnlineDevices as [A, B], with A and B reused
            // from allDevices when they already exist, all in one Reset notification.
            DeviceInfo[] onlineDevicesInfo = message.Get<DeviceInfo[]>("clients");
            var onlineDevices = onlineDevicesInfo.Where(e => e.ID != messageChannel.LocalDeviceInfo.ID)
                                                 .Select(deviceInfo => allDevices.GetOrAdd(deviceInfo.ID, s => new RemoteDevice(deviceInfo, this)))
                                                 .ToList();

            OnlineDevices.Reset(onlineDevices);

            log.Debug("[{0}] devices are online.", onlineDevices.Count);
        }

        private void AddDevice(Message message)
        {
            var deviceInfo = message.Get<DeviceInfo>("client");
            // The local device's own login announcement is ignored.
            if (deviceInfo.ID == messageChannel.LocalDeviceInfo.ID)
                return;

            var device = allDevices.GetOrAdd(deviceInfo.ID, s => new RemoteDevice(deviceInfo, this));
            // GetOrAdd returns the same instance for an ID, so Contains, which uses RemoteDevice's
            // default equality, detects a device that is already listed.
            if (!OnlineDevices.Contains(device))
            {
                OnlineDevices.Add(device);
                log.Debug("Device {0} [{1}:{2}] is online.", deviceInfo.Name, deviceInfo.ID, deviceInfo.ID.Guid);
            }
            else
            {
                log.Debug("Remote device {0} [{1}:{2}] was already online.", deviceInfo.Name, deviceInfo.ID, deviceInfo.ID.Guid);
            }
        }

        private void RemoveDevice(Message message)
        {
            // The departing device's ID is read from the "guid" field. Unknown IDs are ignored,
            // and a known device leaves only OnlineDevices.
            var guid = message.Get<DeviceID>("guid");

            if (!allDevices.TryGetValue(guid, out RemoteDevice device))
                return;

            OnlineDevices.Remove(device);
            log.Debug("Device {0} [{1}:{2}] is offline.", device.Info.Name, device.Info.ID, device.Info.ID.Guid);
        }

        private void ProcessTransferRequest(Message message)
        {
            // The request is read from the whole message and keyed exactly as ReceiveFileAsync
            // keys it.
            var request = message.Get<IncomingFileTransferRequest>();
            string fileTransferKey = GetIncomingFileTransferKey(request);

            // A key that is present, even as a null placeholder, means the transfer is already
            // running, so the message is posted to Messages instead.
            if (!incomingFileTransfers.TryGetValue(fileTransferKey, out var _))
            {
                var eventArgs = new FileTransferRequestEventArgs(request);
                // Subscribers run synchronously on the message-handling thread and normally answer
                // with ReceiveFileAsync or DeclineFileAsync.
                FileTransferRequest(this, eventArgs);
            }
            else
            {
                PostMessage(message);
            }
        }

        private void PostMessage(Message message)
        {
            messages.OnNext(message);
        }

        private static string GetIncomingFileTransferKey(IncomingFileTransferRequest request)
        {
            // Two requests that differ in any of source, name, size or hash count as separate
            // transfers.
            return $"{request.SourceDevice}-{request.FileName}-{request.FileSize}-{request.Hash}";
        }

        private static string GetOutgoingFileTransferKey(DeviceID deviceID, string filePath)
        {
            return $"{deviceID}-{filePath}";
        }
    }
}
