/*
 * Tracks file transfers and starts them. AcceptTransfer runs a caller-supplied receive delegate
 * with a progress reporter and cancellation token, and ScheduleTransfer sends a local file to a
 * remote device.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AlsaVia.Common.Remote;

namespace AlsaVia.Common.FileTransfer
{
    public interface IFileTransferManager
    {
        event EventHandler<FileTransferEventArgs> NewTransfer;

        IReadOnlyList<IFileTransfer> Transfers { get; }

        void AcceptTransfer(IRemoteDevice device, string fileName, FileType fileType, Func<IProgress<int>, CancellationToken, Task> receiveFileAsync);

        void ScheduleTransfer(IRemoteDevice device, string filePath, FileType fileType, bool shouldDeleteFileAfterTransfer);
    }
}
