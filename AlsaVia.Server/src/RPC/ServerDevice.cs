/*
 * Wraps one Server as a remote device: its ID is the session's remote host ID, its name is the
 * server's client name, and it always reports itself available. Sending a file dispatches on the
 * file type to printing, sending the file's text as JSON, or sending a document; the progress and
 * cancellation arguments are not passed on.
 */
using VelnoRa.Common.IO;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.Remote;
using AlsaVia.RPC;
using NLog;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.Collections;
using FileType = AlsaVia.Common.FileTransfer.FileType;

namespace AlsaVia.Server.RPC
{
    internal sealed class ServerDevice : IRemoteDevice
    {
        public ServerDevice(Server server)
        {
            this.server = server;
        }

        public Guid ID => this.server.Session.RemoteHostID;

        public string Name => this.server.ClientName;

        public bool IsAvailable => true;

        public Task SendFileAsync(string filePath, FileType fileType, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            switch (fileType)
            {
                case FileType.Print:
                    return this.server.Print(filePath);

                case FileType.Patient:
                    // The whole file is read synchronously before the send task exists, so a read
                    // error throws from SendFileAsync itself rather than faulting the returned
                    // task.
                    return this.server.SendJson(System.IO.File.ReadAllText(filePath));

                case FileType.Document:
                    return this.server.SendDocument(filePath);

                // Any other value, including an undefined integer cast to FileType, throws
                // synchronously here.
                default:
                    throw new InvalidEnumArgumentException(nameof(fileType), (int)fileType, typeof(FileType));
            }
        }

        private readonly Server server;
    }
}
