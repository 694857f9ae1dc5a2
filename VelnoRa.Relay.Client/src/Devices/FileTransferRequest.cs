using System;
using Newtonsoft.Json;
using VelnoRa.Relay.Shared.Devices;

namespace VelnoRa.Relay.Client.Devices
{
    /// <summary>
    /// The fields that name one file transfer in every transfer message.
    /// </summary>
    public class FileTransferRequest
    {
        [JsonProperty("filename", Required = Required.Always)]
        public string FileName { get; set; }

        [JsonProperty("file_type", Required = Required.Always)]
        public string FileType { get; set; }

        [JsonProperty("file_size", Required = Required.Always)]
        public long FileSize { get; set; }

        [JsonProperty("crc", Required = Required.Always)]
        public string Hash { get; set; }

        public virtual bool Equals(FileTransferRequest otherRequest)
        {
            return otherRequest != null && FileName == otherRequest.FileName && FileType == otherRequest.FileType &&
                FileSize == otherRequest.FileSize && Hash == otherRequest.Hash;
        }
    }

    /// <summary>
    /// A transfer that a remote device offers to this one.
    /// </summary>
    public sealed class IncomingFileTransferRequest : FileTransferRequest
    {
        [JsonProperty("source", Required = Required.Always)]
        public DeviceID SourceDevice { get; set; }
    }

    public sealed class FileTransferRequestEventArgs : EventArgs
    {
        public FileTransferRequestEventArgs(IncomingFileTransferRequest request)
        {
            Request = request;
        }

        public IncomingFileTransferRequest Request { get; }
    }

    public class FileTransferException : Exception
    {
        public FileTransferException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The remote device refused the transfer; the message is its reason.
    /// </summary>
    public sealed class FileTransferRefusedException : FileTransferException
    {
        public FileTransferRefusedException(string message)
            : base(message)
        {
        }
    }
}
