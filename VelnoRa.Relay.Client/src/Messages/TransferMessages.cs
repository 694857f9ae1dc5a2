using System;
using Newtonsoft.Json.Linq;
using VelnoRa.Relay.Client.Devices;
using VelnoRa.Relay.Shared.Messages;

namespace VelnoRa.Relay.Client.Messages
{
    /// <summary>
    /// Plain text for a device.
    /// </summary>
    public sealed class TextMessage : Message
    {
        public TextMessage(string text) : base(Shared.Messages.MessageType.Tell)
        {
            Set("text", text);
        }
    }

    /// <summary>
    /// Base of the transfer messages: each carries every field of its request.
    /// </summary>
    public abstract class TransferMessage : Message
    {
        protected TransferMessage(string messageType, FileTransferRequest request) : base(messageType)
        {
            foreach (var property in JObject.FromObject(request).Properties())
                Set(property.Name, property.Value);
        }
    }

    /// <summary>
    /// Offers a file, or asks the receiver again which chunk it wants next.
    /// </summary>
    public sealed class TransferRequestMessage : TransferMessage
    {
        public TransferRequestMessage(FileTransferRequest request) : base(Shared.Messages.MessageType.TransferRequest, request)
        {
        }
    }

    /// <summary>
    /// One chunk of the file from the offset, in the given text encoding.
    /// </summary>
    public sealed class TransferDataMessage : TransferMessage
    {
        public TransferDataMessage(FileTransferRequest request, long offset, string encoding, string data) : base(Shared.Messages.MessageType.TransferData, request)
        {
            Set("offset", offset);
            Set("encoding", encoding);
            Set("data", data);
        }
    }

    public sealed class TransferRefusedMessage : TransferMessage
    {
        public TransferRefusedMessage(IncomingFileTransferRequest request, string message) : base(Shared.Messages.MessageType.TransferRefused, request)
        {
            Set("message", message);
        }
    }

    /// <summary>
    /// The receiver asks for the chunk at the offset.
    /// </summary>
    public sealed class TransferAcceptedMessage : TransferMessage
    {
        public TransferAcceptedMessage(FileTransferRequest request, long offset) : base(Shared.Messages.MessageType.TransferAccepted, request)
        {
            Set("offset", offset);
        }
    }

    public sealed class TransferCompleteMessage : TransferMessage
    {
        public TransferCompleteMessage(FileTransferRequest request) : base(Shared.Messages.MessageType.TransferComplete, request)
        {
        }
    }

    public sealed class TransferFailedMessage : TransferMessage
    {
        public TransferFailedMessage(FileTransferRequest request, string error) : base(Shared.Messages.MessageType.TransferFailed, request)
        {
            Set("error", error);
        }
    }

    public sealed class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; }
    }
}
