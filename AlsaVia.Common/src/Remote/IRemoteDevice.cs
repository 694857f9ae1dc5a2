/*
 * A remote device that can be listed and that can receive a file, with progress reporting and
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlsaVia.Common.FileTransfer;

namespace AlsaVia.Common.Remote
{
    public interface IRemoteDevice
    {
        Guid ID { get; }

        string Name { get; }

        bool IsAvailable { get; }

        Task SendFileAsync(string filePath, FileType fileType, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
