/*
 * Lists the string values that the message classes write into a message's type field.
 * Message.MessageType returns the received value so it can be compared with these constants. The
 * values are grouped by purpose: greeting and error, session and login, tell, busy state, and
 * transfers.
 */
namespace VelnoRa.Relay.Shared.Messages
{
    public static class MessageType
    {
        public const string Hello = "hello";
        public const string Error = "error";

        public const string LogIn = "login";
        public const string LogOut = "logout";
        public const string DisconnectedDuplicate = "disconnected_duplicate";
        public const string LoggedIn = "logged_in";
        public const string LoginFailed = "login_failed";
        public const string ClientLoggedIn = "client_logged_in";
        public const string ClientDisconnected = "client_disconnected";
        public const string Ping = "ping";

        public const string Tell = "tell";

        /// <summary>
        /// SetIsBusyMessage sends only a value field, while ClientSetIsBusyMessage also names the
        /// device under source.
        /// </summary>
        public const string SetIsBusy = "set_is_busy";
        public const string ClientSetIsBusy = "client_set_is_busy";

        public const string TransferRequest = "transfer_request";
        public const string TransferAccepted = "transfer_accepted";
        public const string TransferRefused = "transfer_refused";
        public const string TransferData = "transfer_data";
        public const string TransferComplete = "transfer_complete";
        public const string TransferFailed = "transfer_failed";
    }
}
