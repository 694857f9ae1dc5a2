/*
 * Builds a set_is_busy message that carries only the busy flag, with no device ID.
 */
namespace VelnoRa.Relay.Shared.Messages
{
    public sealed class SetIsBusyMessage : Message
    {
        public const string ValueField = "value";

        public SetIsBusyMessage(bool isBusy) : base(Messages.MessageType.SetIsBusy)
                                                    => Set(ValueField, isBusy);
    }
}
