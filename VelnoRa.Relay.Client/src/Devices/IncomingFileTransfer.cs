/*
 * Drives one download. DownloadAsync creates the file, subscribes to the device's messages
 * filtered to this transfer, and sends the first request. OnDeviceMessage appends chunks in order
 * under a lock and asks for the next offset. CompleteAsync checks the hash and settles the
 * TaskCompletionSource that DownloadAsync awaits. Success, a mismatch, a handler error or
 * cancellation all end that wait, and then the using blocks close the file and the subscription.
 * The file's current length is the only record of progress.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Relay.Client.Messages;
using VelnoRa.Relay.Client.Util;
using VelnoRa.Relay.Shared.Messages;
using NLog;

namespace VelnoRa.Relay.Client.Devices
{
    /// <summary>
    /// Downloads one file from a remote device: the receiving half of OutgoingFileTransfer. Each
    /// "transfer_accepted" asks for the chunk at an offset; once the whole file is written its
    /// hash is checked and the transfer answered complete or failed.
    /// </summary>
    internal sealed class IncomingFileTransfer
    {
        private readonly IncomingFileTransferRequest request;
        private readonly string filePath;
        private readonly RemoteDevice device;
        private readonly ILogger log;
        /// <summary>
        /// Handlers run one at a time. Each one treats the file length as the next offset, so two
        /// chunks written at once could interleave.
        /// </summary>
        private readonly SemaphoreSlim chunkLock = new SemaphoreSlim(1, 1);

        private TaskCompletionSource<bool> downloadTaskCompletionSource;
        private FileStream fileStream;
        private IProgress<int> downloadProgress;
        private CancellationToken cancellationToken;

        public IncomingFileTransfer(IncomingFileTransferRequest request, string filePath, RemoteDevice device, ILogger log)
        {
            this.request = request ?? throw new ArgumentNullException(nameof(request));
            this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public async Task DownloadAsync(IProgress<int> progress, CancellationToken token)
        {
            log.Info("Starting file download: \"{0}\" <- \"{1}\"", request.FileName, device.Info.Name);
            downloadProgress = progress;
            cancellationToken = token;
            downloadTaskCompletionSource = new TaskCompletionSource<bool>();

            // File.Create truncates any existing file, so every download starts at offset 0.
            using (fileStream = File.Create(filePath))
            using (device.Messages.Where(IsThisTransferMessage).Subscribe(OnDeviceMessage))
            using (token.Register(() => downloadTaskCompletionSource.TrySetCanceled()))
            {
                // An empty file needs no chunks, so its hash is checked at once.
                if (request.FileSize == 0)
                    await CompleteAsync().ConfigureAwait(false);
                else
                    await SendAsync(new TransferAcceptedMessage(request, 0)).ConfigureAwait(false);
                // This rethrows whatever ended the download, so the success log runs only after a
                // verified completion.
                await downloadTaskCompletionSource.Task.ConfigureAwait(false);
            }
            log.Info("File \"{0}\" was downloaded successfully.", request.FileName);
        }

        private bool IsThisTransferMessage(Message message)
        {
            // Both the file name and the hash must match, so two transfers of the same name with
            // different contents stay apart.
            return (message.MessageType == MessageType.TransferData || message.MessageType == MessageType.TransferRequest) &&
                message.Get<string>("filename") == request.FileName &&
                message.Get<string>("crc") == request.Hash;
        }

        /// <summary>
        /// A repeated request is answered with the offset still wanted; a chunk at another offset
        /// than the one wanted is answered the same way.
        /// </summary>
        private async void OnDeviceMessage(Message message)
        {
            await chunkLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Messages that arrive after completion or failure are ignored.
                if (downloadTaskCompletionSource.Task.IsCompleted)
                    return;
                var offset = fileStream.Length;
                // With the file at 65536 bytes, a chunk at offset 65536 is appended. A resent
                // chunk at offset 0 is skipped, and the reply still asks for 65536.
                if (message.MessageType == MessageType.TransferData && message.Get<long>("offset") == offset)
                {
                    var chunk = Data.Decode(message.Get<string>("data"), message.Get<string>("encoding"));
                    await fileStream.WriteAsync(chunk, 0, chunk.Length, cancellationToken).ConfigureAwait(false);
                    offset = fileStream.Length;
                    // 65536 of 262144 bytes reports 25. The product is computed as a long before
                    // the division.
                    downloadProgress?.Report((int)(100 * offset / request.FileSize));
                    // The >= test also ends the download when the last chunk overshoots; the hash
                    // check then fails it.
                    if (offset >= request.FileSize)
                    {
                        await CompleteAsync().ConfigureAwait(false);
                        return;
                    }
                }
                await SendAsync(new TransferAcceptedMessage(request, offset)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to process a chunk of \"{0}\".", request.FileName);
                // Any failure ends DownloadAsync with this exception. No failure message is sent
                // to the device from here.
                downloadTaskCompletionSource.TrySetException(ex);
            }
            finally
            {
                chunkLock.Release();
            }
        }

        private async Task CompleteAsync()
        {
            await fileStream.FlushAsync().ConfigureAwait(false);
            // The stream is rewound so the hash covers the whole file; it stays open for the using
            // block to close.
            fileStream.Position = 0;
            var hash = Hash.Compute(fileStream);
            if (hash == request.Hash)
            {
                await SendAsync(new TransferCompleteMessage(request)).ConfigureAwait(false);
                downloadTaskCompletionSource.TrySetResult(true);
            }
            else
            {
                var error = $"Hash mismatch: expected {request.Hash}, received {hash}.";
                await SendAsync(new TransferFailedMessage(request, error)).ConfigureAwait(false);
                // The device has been told about the mismatch, and DownloadAsync throws
                // FileTransferException.
                downloadTaskCompletionSource.TrySetException(new FileTransferException(error));
            }
        }

        private Task SendAsync(Message message)
        {
            return device.SendMessageAsync(message, cancellationToken);
        }
    }
}
