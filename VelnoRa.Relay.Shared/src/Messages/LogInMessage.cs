using VelnoRa.Relay.Shared.Devices;

namespace VelnoRa.Relay.Shared.Messages
{
    /*
     * Device authentication may be one of:
     *     1. Using client key (permanent), combined with device info.
     *     2. Using the authentication token (temporary), combined with device info.
     */

    public sealed class LogInMessage : Message
    {
        public const string EMailField = "email";
        public const string KeyField = "key";
        public const string TokenField = "token";
        public const string ClientField = "client";

        /// <summary>
        /// A key login carries "key" and no "token"; a token login does the reverse.
        /// </summary>
        public static LogInMessage UsingKey(DeviceInfo clientInfo, string email, string key)
        {
            var message = new LogInMessage(clientInfo, email);
            message.Set(KeyField, key);
            return message;
        }

        public static LogInMessage UsingToken(DeviceInfo clientInfo, string email, string authToken)
        {
            var message = new LogInMessage(clientInfo, email);
            message.Set(TokenField, authToken);
            return message;
        }

        /// <summary>
        /// Email and device info are common to both login forms; the credential field is added by
        /// the factory.
        /// </summary>
        private LogInMessage(DeviceInfo clientInfo, string email) : base(Messages.MessageType.LogIn)
        {
            Set(EMailField, email);
            Set(ClientField, clientInfo);
        }
    }
}
