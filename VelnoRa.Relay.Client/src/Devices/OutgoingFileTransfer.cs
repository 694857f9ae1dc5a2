/*
 * Uploads one local file to a remote device in chunks whose order is chosen by the receiver.
 * UploadAsync can zip the file to a temp path first. It builds a request with name, size and hash,
 * sends it, and then waits on a TaskCompletionSource that is completed only by the message and
 * timer callbacks. Each "transfer_accepted" reply names an offset, and the chunk at that offset is
 * read, encoded and sent. Every outgoing message arms a one-shot timer; a reply disarms it and
 * clears the failure count, while each expiry resends the request until MaxFailures is exceeded.
 * Office creates one instance per upload.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.IO;
using VelnoRa.Relay.Client.Messages;
using VelnoRa.Relay.Client.Util;
using NLog;

namespace VelnoRa.Relay.Client.Devices
{
    internal sealed class OutgoingFileTransfer
    {
        private readonly string filePath;
        private readonly string fileType;
        private readonly RemoteDevice device;
        private readonly OutgoingFileTransferSettings settings;
        private readonly IFileSystem fileSystem;

        private readonly string dataEncoding;
        private readonly ILogger log;

        /// <summary>
        /// Captured by UploadAsync and used for every send, including sends made from the
        /// callbacks.
        /// </summary>
        private CancellationToken cancellationToken;
        private FileStream fileStream;
        /// <summary>
        /// Completed only through TrySet calls, so the first outcome wins and later replies or
        /// ticks have no effect.
        /// </summary>
        private TaskCompletionSource<bool> uploadTaskCompletionSource;
        private IProgress<int> uploadProgress;
        /// <summary>
        /// Reused for every read and also serves as the lock that keeps position and read together.
        /// </summary>
        private byte[] buffer;
        private OutgoingFileTransferRequest request;
        /// <summary>
        /// Created with no due time, so it does not fire until SetupTimer arms it.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Counts consecutive timeouts since the last accepted reply.
        /// </summary>
        private int failuresCount;

        public OutgoingFileTransfer(string filePath, string fileType, RemoteDevice device, OutgoingFileTransferSettings settings, IFileSystem fileSystem, ILogger log)
        {
            this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            this.fileType = fileType ?? throw new ArgumentNullException(nameof(fileType));
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));

            dataEncoding = settings.DataEncoding;
            // An unsupported encoding falls back to the first entry of Data.EncodingAlgorithms
            // instead of failing.
            if (!Data.EncodingAlgorithms.Contains(dataEncoding))
            {
                dataEncoding = Data.EncodingAlgorithms[0];
                log.Warn("\"{0}\" data encoding is not supported, using \"{1}\" instead.", settings.DataEncoding, dataEncoding);
            }
        }

        public async Task UploadAsync(IProgress<int> progress, CancellationToken token)
        {
            log.Info("Starting file upload: \"{0}\" -> \"{1}\"", filePath, device.Info.Name);

            uploadProgress = progress;
            cancellationToken = token;

            uploadTaskCompletionSource = new TaskCompletionSource<bool>();
            // For example, a ChunkSizeKilobytes of 64 gives a 65,536-byte buffer, which is the
            // most one chunk can hold.
            buffer = new byte[settings.ChunkSizeKilobytes * 1024];

            string actualFilePath = filePath;

            try
            {
                if (settings.UseCompression)
                {
                    // For example, report.pdf becomes report-<ticks>.zip in the temp folder, and
                    // the receiver sees that zip name as the file name.
                    actualFilePath = Path.Combine(fileSystem.GetTempPath(), Path.GetFileNameWithoutExtension(filePath) + "-" + DateTime.Now.Ticks + ".zip");
                    using (ZipArchive archive = ZipFile.Open(actualFilePath, ZipArchiveMode.Create))
                        archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
                }

                // The subscription is made before the first request is sent, so the first reply
                // cannot be missed. When the wait ends, the timer, the subscription and the stream
                // are disposed in reverse order.
                using (fileStream = File.OpenRead(actualFilePath))
                using (device.Messages.Subscribe(OnDeviceMessage))
                using (timer = new Timer(OnTimerTick))
                {
                    request = new OutgoingFileTransferRequest
                    {
                        DestinationDevice = device.Info.ID,
                        FileName = Path.GetFileName(actualFilePath),
                        FileType = fileType,
                        FileSize = fileStream.Length,
                        Hash = Hash.Compute(fileStream)
                    };

                    // Hash.Compute reads the stream, so it is rewound before any chunk is sent.
                    fileStream.Position = 0;

                    await RequestSendNextChunkAsync().ConfigureAwait(false);
                    // The token is not observed here; cancellation surfaces when the next send
                    // from a reply or a timer tick throws, and the callback fails this task.
                    await uploadTaskCompletionSource.Task.ConfigureAwait(false);
                }

                log.Info("File \"{0}\" was uploaded successfully.", filePath);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to upload file \"{0}\".", filePath);
                throw;
            }
            finally
            {
                // The temp zip is deleted on success and on failure alike; an uncompressed file is
                // left alone.
                if (actualFilePath != filePath)
                    fileSystem.TryDeleteFile(actualFilePath);
            }
        }

        /// <summary>
        /// Cancellation from a send fails the upload. Any other error is only logged, and the armed
        /// timer is left to retry.
        /// </summary>
        private async void OnDeviceMessage(Shared.Messages.Message message)
        {
            try
            {
                if (!IsThisTransferMessage(message))
                    return;

                switch (message.MessageType)
                {
                    case "transfer_accepted":
                        // The receiver's offset decides which chunk goes next, so a repeated
                        // offset resends the same chunk.
                        await SendNextChunkAsync(message.Get<long>("offset")).ConfigureAwait(false);
                        break;

                    case "transfer_refused":
                        uploadTaskCompletionSource.TrySetException(new FileTransferRefusedException(message.Get<string>("message")));
                        break;

                    case "transfer_complete":
                        // 100% is reported before completion because the last chunk's report is
                        // computed from its starting offset.
                        uploadProgress.Report(100);
                        uploadTaskCompletionSource.TrySetResult(true);
                        break;

                    case "transfer_failed":
                        uploadTaskCompletionSource.TrySetException(new FileTransferException(message.Get<string>("error")));
                        break;
                }
            }
            catch (TaskCanceledException ex)
            {
                uploadTaskCompletionSource.TrySetException(ex);
            }
            catch (OperationCanceledException ex)
            {
                uploadTaskCompletionSource.TrySetException(ex);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error processing device message.");
            }
        }

        private bool IsThisTransferMessage(Shared.Messages.Message message)
        {
            string messageType = message.MessageType;
            // Besides the type, a reply must carry this request's file name and a "crc" equal to
            // its hash, so replies about another transfer to the same device are ignored.
            return (messageType == "transfer_accepted" || messageType == "transfer_refused" || messageType == "transfer_complete" || messageType == "transfer_failed") &&
                message.Get<string>("filename") == request.FileName &&
                message.Get<string>("crc") == request.Hash;
        }

        private Task RequestSendNextChunkAsync()
        {
            log.Trace("Requesting to send next file chunk.");
            return SendMessageAsync(new TransferRequestMessage(request));
        }

        private async Task SendNextChunkAsync(long offset)
        {
            // A reply has arrived, so the timeout is stopped and the failure count cleared before
            // any work.
            ResetTimer();
            try
            {
                // For example, offset 32,768 of a 131,072-byte file reports 25. An empty file
                // reports 0, which avoids dividing by zero.
                int progress = fileStream.Length > 0 ? (int)(100 * offset / fileStream.Length) : 0;
                uploadProgress.Report(progress);

                // Replies to a request and to its timer retry can be handled at once; the stream
                // position and the buffer serve one chunk at a time.
                byte[] chunk;
                lock (buffer)
                {
                    fileStream.Position = offset;
                    // Near the end of the file Read returns fewer bytes than the buffer holds, and
                    // at or past the end it returns 0, so only count bytes are copied into the
                    // chunk.
                    int count = fileStream.Read(buffer, 0, settings.ChunkSizeKilobytes * 1024);

                    chunk = new byte[count];
                    Array.Copy(buffer, chunk, count);
                }

                log.Debug("Sending next file chunk [offset: {0}]", offset);
                await SendMessageAsync(new TransferDataMessage(request, offset, dataEncoding, Data.Encode(chunk, dataEncoding))).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A failed chunk is only logged; the timer, armed again here in case the failure
                // came before SendMessageAsync armed it, then retries through a new request.
                log.Warn("Sending file chunk failed: " + ex.Message);
                SetupTimer();
            }
        }

        private Task SendMessageAsync(Shared.Messages.Message message)
        {
            // The timer is armed before the send, so a send that never completes still times out.
            SetupTimer();
            return device.SendMessageAsync(message, cancellationToken);
        }

        private void SetupTimer()
        {
            // One-shot: for example, 30 seconds becomes a due time of 30,000 ms with no period.
            if (!timer.Change(1000 * settings.SendChunkTimeoutSeconds, Timeout.Infinite))
                log.Warn("Failed to setup timer.");
        }

        private void ResetTimer()
        {
            failuresCount = 0;
            if (!timer.Change(Timeout.Infinite, Timeout.Infinite))
                log.Warn("Failed to reset timer.");
        }

        private async void OnTimerTick(object state)
        {
            try
            {
                // For example, with MaxFailures 3, ticks 1 to 3 resend the request, and each
                // resend arms the timer again through SendMessageAsync; tick 4 fails the upload.
                if (++failuresCount <= settings.MaxFailures)
                {
                    log.Warn("Sending next file chunk timed out {0} times. Sending request.", failuresCount);
                    await RequestSendNextChunkAsync().ConfigureAwait(false);
                }
                else
                {
                    log.Error("Sending next file chunk timed out {0} times. Transfer will be cancelled.", failuresCount);
                    uploadTaskCompletionSource.TrySetException(new FileTransferException("Sending file timed out."));
                }
            }
            catch (TaskCanceledException ex)
            {
                uploadTaskCompletionSource.TrySetException(ex);
            }
            catch (OperationCanceledException ex)
            {
                uploadTaskCompletionSource.TrySetException(ex);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error processing timer tick.");
                // Unlike errors in OnDeviceMessage, an unexpected error here ends the upload,
                // because no timer would be armed to retry.
                uploadTaskCompletionSource.TrySetException(new FileTransferException("Unknown error.", ex));
            }
        }
    }
}
