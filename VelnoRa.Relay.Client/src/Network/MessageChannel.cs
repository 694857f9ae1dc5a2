/*
 * Combines a relay connection and a local connection into one channel. Text from either one is
 * parsed as JSON and raised as MessageReceived. Outgoing messages are stamped with source and
 * destination, tried on the local network first, and sent through the relay otherwise. OpenAsync
 * starts the local listener before publishing addresses and connecting to the relay, and every
 * relay Connected event sends a login carrying LocalDeviceInfo. CloseAsync logs out, disconnects
 * both connections and raises Closed. Dispose detaches the handlers and disposes only the relay
 * connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Relay.Client.Messages;
using VelnoRa.Relay.Client.Network.Local;
using VelnoRa.Relay.Client.Network.Relay;
using VelnoRa.Relay.Shared.Devices;
using VelnoRa.Relay.Shared.Messages;
using NLog;

namespace VelnoRa.Relay.Client.Network
{
    /// <summary>
    /// Messages between this device and the others of the same account: through the relay server,
    /// where this device logs in, and directly over the local network where a device's local
    /// addresses answer. Every message received either way is raised as MessageReceived.
    /// </summary>
    public sealed class MessageChannel : IDisposable
    {
        private readonly string email;
        private readonly IRelayConnection relayConnection;
        private readonly ILocalConnection localConnection;
        private readonly ILogger log;

        public MessageChannel(string email, string name, string localDeviceType, string remoteDeviceType, IRelayConnection relayConnection, ILocalConnection localConnection, ILogger log)
        {
            this.email = email ?? throw new ArgumentNullException(nameof(email));
            this.relayConnection = relayConnection ?? throw new ArgumentNullException(nameof(relayConnection));
            this.localConnection = localConnection ?? throw new ArgumentNullException(nameof(localConnection));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            RemoteDeviceType = remoteDeviceType;
            // The device ID is the local connection's ID, which its receiver compares against each
            // incoming destination. The addresses stay empty until OpenAsync.
            LocalDeviceInfo = new DeviceInfo { Name = name, ID = localConnection.ID, Type = localDeviceType, LocalAddresses = new LocalAddress[0] };

            this.relayConnection.Connected += OnRelayConnected;
            this.relayConnection.TextReceived += OnTextReceived;
            this.localConnection.TextReceived += OnTextReceived;
        }

        public event EventHandler<MessageEventArgs> MessageReceived = delegate { };

        public event EventHandler Closed = delegate { };

        /// <summary>
        /// Read at every relay connect: when set, the login uses the token; otherwise it uses the
        /// e-mail and Password.
        /// </summary>
        public string AuthToken { get; set; }

        public string Password { get; set; }

        public DeviceInfo LocalDeviceInfo { get; }

        /// <summary>
        /// The type of the devices this one works with.
        /// </summary>
        public string RemoteDeviceType { get; }

        /// <summary>
        /// Starts the local listener, connects to the relay and logs in; the relay connection
        /// logs in again whenever it reconnects.
        /// </summary>
        public async Task OpenAsync(CancellationToken token)
        {
            localConnection.Connect();
            // This runs after Connect, so Port holds the bound port rather than the configured
            // one, such as 0.
            LocalDeviceInfo.LocalAddresses = GetLocalAddresses();
            // The login itself is sent from OnRelayConnected once the relay reports it is
            // connected.
            await relayConnection.ConnectAsync(token).ConfigureAwait(false);
        }

        public async Task CloseAsync(CancellationToken token)
        {
            try
            {
                // Only ConnectionFailedException is caught. Any other exception propagates, but
                // only after the finally block has run.
                await relayConnection.SendAsync(new LogOutMessage().ToJson(), token).ConfigureAwait(false);
            }
            catch (ConnectionFailedException ex)
            {
                log.Debug("Log out was not sent: {0}", ex.Message);
            }
            finally
            {
                relayConnection.Disconnect();
                localConnection.Disconnect();
                // Closed is raised even when the log out could not be sent.
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends to the device directly when one of its local addresses answers, through the relay
        /// otherwise.
        /// </summary>
        public async Task SendMessageAsync(DeviceInfo destination, Message message, CancellationToken token)
        {
            // This changes the caller's message object, not a copy.
            message.Set(Message.SourceField, LocalDeviceInfo.ID).Set(Message.DestinationField, destination.ID);
            var json = message.ToJson();
            // A null address list counts as empty, and entries whose IP does not parse are
            // skipped.
            var endPoints = (destination.LocalAddresses ?? new LocalAddress[0])
                .Where(a => IPAddress.TryParse(a.IP, out _))
                .Select(a => new IPEndPoint(IPAddress.Parse(a.IP), a.Port))
                .ToList();
            // With no usable local address, the message goes straight to the relay.
            if (endPoints.Count > 0)
            {
                try
                {
                    await localConnection.SendAsync(destination.ID.Guid, endPoints, json, token).ConfigureAwait(false);
                    return;
                }
                catch (ConnectionFailedException ex)
                {
                    // Only ConnectionFailedException falls back to the relay; any other exception
                    // from the local send propagates.
                    log.Debug("Device {0} is not reachable on the local network ({1}), sending through the relay.", destination.Name, ex.Message);
                }
            }
            await relayConnection.SendAsync(json, token).ConfigureAwait(false);
        }

        public void Dispose()
        {
            relayConnection.Connected -= OnRelayConnected;
            relayConnection.TextReceived -= OnTextReceived;
            localConnection.TextReceived -= OnTextReceived;
            // The local listeners are left running here; CloseAsync is what disconnects them.
            relayConnection.Dispose();
        }

        /// <summary>
        /// Nothing awaits an async void event handler, so exceptions must be caught here or they
        /// would escape unobserved.
        /// </summary>
        private async void OnRelayConnected(object sender, EventArgs e)
        {
            try
            {
                var login = string.IsNullOrEmpty(AuthToken)
                    ? LogInMessage.UsingKey(LocalDeviceInfo, email, Password)
                    : LogInMessage.UsingToken(LocalDeviceInfo, email, AuthToken);
                log.Info("Logging in to the relay server as {0}.", email);
                // CancellationToken.None is used because no caller's token applies to a
                // reconnect-triggered login.
                await relayConnection.SendAsync(login.ToJson(), CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to log in to the relay server.");
            }
        }

        private void OnTextReceived(object sender, TextReceivedEventArgs e)
        {
            Message message;
            try
            {
                message = Message.FromJson(e.Text);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Message ignored, it is not JSON: {0}", e.Text);
                return;
            }
            if (message.MessageType == MessageType.LoginFailed)
                log.Warn("Relay server login failed: {0}", message.TryGet(LoginFailedMessage.MessageField, out string reason) ? reason : "");
            MessageReceived(this, new MessageEventArgs(message));
        }

        private LocalAddress[] GetLocalAddresses()
        {
            // A wildcard listener publishes the IPv4, non-loopback addresses of every interface
            // that is up. IPv6 addresses are left out even in dual mode. Otherwise exactly the
            // configured addresses are published.
            var addresses = localConnection.Addresses.Any(a => a.Equals(IPAddress.IPv6Any) || a.Equals(IPAddress.Any))
                ? NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                : localConnection.Addresses;
            // Every address carries the same port, which matches Connect binding all listeners to
            // one port.
            return addresses.Select(a => new LocalAddress { IP = a.ToString(), Port = localConnection.Port }).ToArray();
        }
    }
}
