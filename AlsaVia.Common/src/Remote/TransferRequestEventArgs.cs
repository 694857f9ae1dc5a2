/*
 * Event data for an incoming transfer request. It carries exactly the device, file name, type and
 * receive delegate that IFileTransferManager.AcceptTransfer takes, so a handler can pass them
 * straight through. Device, name and delegate must be non-null. The delegate does the actual copy
 * and is given a progress reporter and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlsaVia.Common.FileTransfer;

namespace AlsaVia.Common.Remote
{
    public sealed class TransferRequestEventArgs : EventArgs
    {
        public TransferRequestEventArgs(IRemoteDevice device, string fileName, FileType fileType, Func<IProgress<int>, CancellationToken, Task> receiveFileAsync)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            FileType = fileType;
            ReceiveFileAsync = receiveFileAsync ?? throw new ArgumentNullException(nameof(receiveFileAsync));
        }

        public IRemoteDevice Device { get; }

        public string FileName { get; }

        public FileType FileType { get; }

        public Func<IProgress<int>, CancellationToken, Task> ReceiveFileAsync { get; }
    }
}
