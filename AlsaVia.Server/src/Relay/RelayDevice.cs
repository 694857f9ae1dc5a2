/*
 * Presents one relay device as an IRemoteDevice. It reads its ID, name and availability from the
 * device info and forwards file sends to the device's office, logging each send. The file type
 * enum is turned into the lowercase string the relay transfer expects.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Relay.Client.Devices;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.Remote;
using NLog;

namespace AlsaVia.Server.Relay
{
    internal sealed class RelayDevice : IRemoteDevice
    {
        public RelayDevice(RemoteDevice remoteDevice, ILogger log)
        {
            this.remoteDevice = remoteDevice ?? throw new ArgumentNullException(nameof(remoteDevice));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public Guid ID => remoteDevice.Info.ID.Guid;

        public string Name => remoteDevice.Info.Name;

        /// <summary>
        /// A device counts as available whenever the relay does not report it as busy.
        /// </summary>
        public bool IsAvailable => !remoteDevice.Info.IsBusy;

        public Task SendFileAsync(string filePath, FileType fileType, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            log.Info("Sending {0} file {1} to {2} (ID = {3})", fileType, filePath, Name, ID);

            return remoteDevice.Office.SendFileAsync(remoteDevice.Info.ID, filePath, ToFileTypeString(fileType),
                progress, cancellationToken);
        }

        /// <summary>
        /// "patient" and "document" are the same strings RelayHost accepts on incoming requests;
        /// any unmapped value is sent as "unknown".
        /// </summary>
        private static string ToFileTypeString(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.Print:
                    return "print";

                case FileType.Patient:
                    return "patient";

                case FileType.Document:
                    return "document";

                default:
                    return "unknown";
            }
        }

        private readonly RemoteDevice remoteDevice;
        private readonly ILogger log;
    }
}
