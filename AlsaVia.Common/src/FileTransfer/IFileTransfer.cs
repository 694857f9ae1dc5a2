/*
 * Read-only view of a single transfer, with progress and state notifications and a way to request
 * cancellation.
 */
using System;

namespace AlsaVia.Common.FileTransfer
{
    public interface IFileTransfer
    {
        event EventHandler<int> ProgressChanged;

        event EventHandler StateChanged;

        FileTransferState State { get; }

        string FileName { get; }

        string DeviceName { get; }

        DateTime Started { get; }

        FileType FileType { get; }

        TransferType TransferType { get; }

        int Progress { get; }

        void Cancel();
    }
}
