/*
 * Creates and tracks FileTransfer objects for incoming and outgoing files. It drives each one from
 * Running to Finished, Cancelled or Failed around the supplied copy operation. Each method builds
 * a progress reporter and a cancellation source and wraps them in a FileTransfer. It records the
 * transfer and raises NewTransfer before starting the copy. Callers observe the outcome only
 * through the transfer's state and events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.IO;
using AlsaVia.Common.Remote;
using NLog;

namespace AlsaVia.Common.FileTransfer
{
    public sealed class FileTransferManager : IFileTransferManager
    {
        private readonly IFileSystem fileSystem;
        /// <summary>
        /// Entries are only ever added, so the list keeps every transfer of this manager's
        /// lifetime.
        /// </summary>
        private readonly List<IFileTransfer> transfers;
        private readonly ILogger log;

        public event EventHandler<FileTransferEventArgs> NewTransfer = delegate { };

        public FileTransferManager(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            transfers = new List<IFileTransfer>();
            log = LogManager.GetLogger("FileTransferManager");
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so holders of this view also see transfers added later.
        /// </summary>
        public IReadOnlyList<IFileTransfer> Transfers => transfers.AsReadOnly();

        /// <summary>
        /// Returns to the caller at the first await, with no task to await. The receive delegate is
        /// handed the same progress and token that the FileTransfer exposes, so its Cancel stops
        /// this copy.
        /// </summary>
        public async void AcceptTransfer(IRemoteDevice device, string fileName, FileType fileType, Func<IProgress<int>, CancellationToken, Task> receiveFileAsync)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            var progress = new Progress<int>();
            var cts = new CancellationTokenSource();
            var transfer = new FileTransfer(fileName, device.Name, DateTime.Now, fileType, TransferType.Incoming, progress, cts);

            // Adding and announcing before the state becomes Running lets subscribers attach
            // StateChanged in time to see Running.
            transfers.Add(transfer);
            NewTransfer(this, new FileTransferEventArgs(transfer));
            try
            {
                transfer.State = FileTransferState.Running;
                await receiveFileAsync(progress, cts.Token).ConfigureAwait(false);
                transfer.State = FileTransferState.Finished;
                log.Debug("Incoming file transfer ({0}) of \"{1}\" to {2} ({3}) finished successfully.", fileType, fileName, device.Name, device.ID);
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                log.Debug("Incoming file transfer ({0}) of \"{1}\" to {2} ({3}) was cancelled.", fileType, fileName, device.Name, device.ID);
                transfer.State = FileTransferState.Cancelled;
            }
            catch (TaskCanceledException) when (cts.IsCancellationRequested)
            {
                log.Debug("Incoming file transfer ({0}) of \"{1}\" to {2} ({3}) was cancelled.", fileType, fileName, device.Name, device.ID);
                transfer.State = FileTransferState.Cancelled;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Incoming file transfer ({0}) of \"{1}\" from {2} ({3}) failed.", fileType, fileName, device.Name, device.ID);
                transfer.State = FileTransferState.Failed;
            }
        }

        public async void ScheduleTransfer(IRemoteDevice device, string filePath, FileType fileType, bool shouldDeleteFileAfterTransfer)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            var progress = new Progress<int>();
            var cts = new CancellationTokenSource();
            // Only the file name, not the full path, is shown as the transfer's name.
            var transfer = new FileTransfer(Path.GetFileName(filePath), device.Name, DateTime.Now, fileType, TransferType.Outgoing, progress, cts);

            transfers.Add(transfer);
            NewTransfer(this, new FileTransferEventArgs(transfer));
            try
            {
                transfer.State = FileTransferState.Running;
                await device.SendFileAsync(filePath, fileType, progress, cts.Token).ConfigureAwait(false);
                transfer.State = FileTransferState.Finished;
                log.Debug("Outgoing file transfer ({0}) of \"{1}\" to {2} ({3}) finished successfully.", fileType, filePath, device.Name, device.ID);
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                log.Debug("Outgoing file transfer ({0}) of \"{1}\" to {2} ({3}) was cancelled.", fileType, filePath, device.Name, device.ID);
                transfer.State = FileTransferState.Cancelled;
            }
            catch (TaskCanceledException) when (cts.IsCancellationRequested)
            {
                log.Debug("Outgoing file transfer ({0}) of \"{1}\" to {2} ({3}) was cancelled.", fileType, filePath, device.Name, device.ID);
                transfer.State = FileTransferState.Cancelled;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Outgoing file transfer ({0}) of \"{1}\" to {2} ({3}) failed.", fileType, filePath, device.Name, device.ID);
                transfer.State = FileTransferState.Failed;
            }
            finally
            {
                if (shouldDeleteFileAfterTransfer)
                {
                    if (fileSystem.TryDeleteFile(filePath))
                    {
                        log.Debug("Deleted '{0}' file \"{1}\" after transfer.", fileType, filePath);
                    }
                    else
                    {
                        log.Warn("Failed to delete '{0}' file \"{1}\" after transfer.", fileType, filePath);
                    }
                }
            }
        }
    }
}
