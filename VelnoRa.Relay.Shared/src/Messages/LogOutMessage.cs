/*
 * Builds a logout message whose only field is its type.
 */
namespace VelnoRa.Relay.Shared.Messages
{
    public sealed class LogOutMessage : Message
    {
        public LogOutMessage() : base(Messages.MessageType.LogOut)
        {
        }
    }
}
