/*
 * Represents one file transfer for display and control. It exposes fixed details, the latest
 * progress value and a state whose changes raise StateChanged. Cancel signals the token source
 * shared with whoever performs the copy.
 */
using System;
using System.Threading;

namespace AlsaVia.Common.FileTransfer
{
    public sealed class FileTransfer : IFileTransfer
    {
        private readonly Progress<int> progress;
        private readonly CancellationTokenSource cts;
        private FileTransferState state;

        public event EventHandler<int> ProgressChanged
        {
            add { progress.ProgressChanged += value; }
            remove { progress.ProgressChanged -= value; }
        }

        /// <summary>
        /// Initialised with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event EventHandler StateChanged = delegate { };

        public FileTransfer(string fileName, string deviceName, DateTime started, FileType fileType, TransferType transferType, Progress<int> progress, CancellationTokenSource cts)
        {
            FileName = fileName;
            DeviceName = deviceName;
            Started = started;
            FileType = fileType;
            TransferType = transferType;
            this.progress = progress;
            this.cts = cts;
            // Progress<int> posts reports to the synchronization context captured when it was
            // created, so Progress is updated there and not on the worker thread.
            this.progress.ProgressChanged += (sender, p) => { Progress = p; };
        }

        public FileTransferState State
        {
            get => state;
            set
            {
                // Setting the same state again raises no event.
                if (state == value)
                    return;
                state = value;
                StateChanged(this, EventArgs.Empty);
            }
        }

        public string FileName { get; }

        public string DeviceName { get; }

        public DateTime Started { get; }

        public FileType FileType { get; }

        public TransferType TransferType { get; }

        public int Progress { get; private set; }

        public void Cancel() => cts.Cancel();
    }
}
