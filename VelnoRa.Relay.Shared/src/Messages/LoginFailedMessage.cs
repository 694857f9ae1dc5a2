/*
 * Builds a login_failed message that carries the given error text in its message field.
 */
namespace VelnoRa.Relay.Shared.Messages
{
    public sealed class LoginFailedMessage : Message
    {
        public const string MessageField = "message";

        public LoginFailedMessage(string errorMessage) : base(Messages.MessageType.LoginFailed) => Set(MessageField, errorMessage);
    }
}
