/*
 * Builds a client_set_is_busy message that carries the device ID under source and the busy flag
 * under value.
 */
using VelnoRa.Relay.Shared.Devices;

namespace VelnoRa.Relay.Shared.Messages
{
    public sealed class ClientSetIsBusyMessage : Message
    {
        public const string ValueField = "value";

        public ClientSetIsBusyMessage(DeviceID deviceID, bool isBusy) : base(Messages.MessageType.ClientSetIsBusy)
        {
            Set(SourceField, deviceID);
            Set(ValueField, isBusy);
        }
    }
}
