/*
 * Carries the transfer that a NewTransfer event announces.
 */
using System;

namespace AlsaVia.Common.FileTransfer
{
    public sealed class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(IFileTransfer fileTransfer)
        {
            FileTransfer = fileTransfer;
        }

        public IFileTransfer FileTransfer { get; }
    }
}
