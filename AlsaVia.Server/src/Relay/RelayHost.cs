/*
 * Connects a relay office to the application. It lists online devices of type "ipad" as
 * RelayDevice objects and turns the office's incoming transfer requests into TransferRequest
 * events. Each event carries a callback that, when a subscriber runs it with progress and a token,
 * receives the file into a temp file, unpacks a single-entry zip and then raises
 * PatientDataReceived or DocumentReceived. Requests from unknown devices or with unknown file
 * types are declined at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using VelnoRa.Common.IO;
using VelnoRa.Relay.Client.Devices;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.Remote;
using NLog;

namespace AlsaVia.Server.Relay
{
    public sealed class RelayHost : IRemoteDeviceHost
    {
        public RelayHost(Office office, IFileSystem fileSystem, ILogger log)
        {
            this.office = office ?? throw new ArgumentNullException(nameof(office));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));

            this.office.FileTransferRequest += OnOfficeFileTransferRequest;
        }

        public IReadOnlyList<IRemoteDevice> GetDevices()
        {
            // The list is rebuilt on every call, so it reflects only the devices online at that
            // moment.
            return office.OnlineDevices.Where(IsIPad).Select(CreateRelayDevice).ToList().AsReadOnly();
        }

        /// <summary>
        /// Errors raised while a request is being handled are logged here; errors from the receive
        /// callback surface wherever a subscriber later runs it.
        /// </summary>
        private async void OnOfficeFileTransferRequest(object sender, FileTransferRequestEventArgs e)
        {
            var request = e.Request;
            try
            {
                // The sender is matched by ID among online devices, so a device that has gone
                // offline is declined.
                var sourceDevice = office.OnlineDevices.FirstOrDefault(t => t.Info.ID == request.SourceDevice);
                if (sourceDevice == null)
                {
                    log.Warn("Could not identify device [{0}] requesting transfer. Declining.", request.SourceDevice);
                    await office.DeclineFileAsync(request, "Unknown device.", System.Threading.CancellationToken.None).ConfigureAwait(false);
                    return;
                }

                switch (request.FileType)
                {
                    case "patient":
                    {
                        // The patient name is the file name without its extension, so
                        // "patient42.zip" becomes "patient42".
                        var patientName = Path.GetFileNameWithoutExtension(request.FileName);
                        // Nothing is received until a subscriber runs the callback; this handler
                        // does not decline requests that no subscriber acts on.
                        TransferRequest(this, new TransferRequestEventArgs(CreateRelayDevice(sourceDevice),
                            patientName, FileType.Patient, async (progress, token) =>
                            {
                                var filePath = await ReceiveFileAsync(request, progress, token).ConfigureAwait(false);
                                PatientDataReceived(this, new PatientEventArgs(patientName, filePath));
                            }));
                        break;
                    }
                    case "document":
                    {
                        // The document name keeps its extension, so "report.pdf" stays
                        // "report.pdf".
                        var documentName = Path.GetFileName(request.FileName);
                        TransferRequest(this, new TransferRequestEventArgs(CreateRelayDevice(sourceDevice), documentName,
                            FileType.Document, async (progress, token) =>
                            {
                                var filePath = await ReceiveFileAsync(request, progress, token).ConfigureAwait(false);
                                DocumentReceived(this, new DocumentEventArgs(documentName, filePath));
                            }));
                        break;
                    }
                    default:
                    {
                        log.Warn("Unknown file type [{0}] in transfer request. Declining.", request.FileType);
                        await office.DeclineFileAsync(request, "Unknown file type.", System.Threading.CancellationToken.None).ConfigureAwait(false);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to process file transfer request [type = {0}].", request.FileType);
            }
        }

        public event EventHandler<TransferRequestEventArgs> TransferRequest = delegate { };

        public event EventHandler<DocumentEventArgs> DocumentReceived = delegate { };

        public event EventHandler<PatientEventArgs> PatientDataReceived = delegate { };

        private static bool IsIPad(RemoteDevice device)
        {
            // The match ignores case, so "iPad" and "IPAD" both count.
            return string.Equals(device.Info.Type, "ipad", StringComparison.InvariantCultureIgnoreCase);
        }

        private async Task<string> ReceiveFileAsync(IncomingFileTransferRequest request, IProgress<int> progress,
            System.Threading.CancellationToken token)
        {
            var filePath = fileSystem.GetTempFileName();
            try
            {
                await office.ReceiveFileAsync(request, filePath, progress, token).ConfigureAwait(false);
            }
            catch
            {
                // A cancelled or failed transfer leaves no partial file behind.
                fileSystem.TryDeleteFile(filePath);
                throw;
            }

            // If received zip archive, extract and forward the content.
            if (!string.Equals(Path.GetExtension(request.FileName), ".zip", StringComparison.OrdinalIgnoreCase))
                return filePath;

            try
            {
                using (var archive = ZipFile.Open(filePath, ZipArchiveMode.Read))
                {
                    // An archive with zero or two entries throws, and the finally block still
                    // deletes the archive, so the caller receives no file.
                    if (archive.Entries.Count != 1)
                        throw new InvalidOperationException("Received zip archive must contain exactly one file.");

                    var entry = archive.Entries[0];
                    var extractedFilePath = fileSystem.GetTempFileName();
                    // Overwrite is allowed so that a file already present at the temp path does
                    // not make the extraction fail.
                    entry.ExtractToFile(extractedFilePath, true);
                    return extractedFilePath;
                }
            }
            finally
            {
                // The archive is deleted whether extraction succeeded or not; only the extracted
                // copy is returned to the caller.
                fileSystem.TryDeleteFile(filePath);
            }
        }

        private RelayDevice CreateRelayDevice(RemoteDevice remoteDevice)
        {
            return new RelayDevice(remoteDevice, log);
        }

        private readonly Office office;
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;
    }
}
