/*
 * Gives one remote device a filtered view of the office message stream and a way to send to that
 * device. Messages keeps only messages whose "source" equals this device's ID. A subscription on
 * that view updates Info.IsBusy from "client_set_is_busy" messages until Dispose, and sends go
 * through Office with this device's Info as the destination.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Relay.Client.Messages;
using VelnoRa.Relay.Shared.Messages;

namespace VelnoRa.Relay.Client.Devices
{
    /// <summary>
    /// Represents remote device available to this client.
    /// </summary>
    public sealed class RemoteDevice : IDisposable
    {
        private readonly IDisposable isBusySubscription;

        public RemoteDevice(Shared.Devices.DeviceInfo info, Office office)
        {
            Info = info;
            Office = office;

            // The view is built on the office subject, so each subscriber receives only matching
            // messages posted after it subscribes. Messages without a readable "source" are
            // dropped.
            Messages = office.Messages.Where(m =>
                m.TryGet("source", out Shared.Devices.DeviceID source) && source == Info.ID);

            // IsBusy changes on the shared Info object as status messages arrive, until Dispose
            // ends this subscription.
            isBusySubscription = Messages.Where(m => m.MessageType == "client_set_is_busy")
                                         .Subscribe(m => Info.IsBusy = m.Get<bool>("value"));
        }

        /// <summary>
        /// Basic information about this device.
        /// </summary>
        public Shared.Devices.DeviceInfo Info { get; }

        /// <summary>
        /// Parent office.
        /// </summary>
        public Office Office { get; }

        /// <summary>
        /// All messages for remote device.
        /// </summary>
        public IObservable<Message> Messages { get; }

        public Task SendMessageAsync(string text, CancellationToken cancellationToken)
        {
            return SendMessageAsync(new TextMessage(text), cancellationToken);
        }

        internal Task SendMessageAsync(Message message, CancellationToken cancellationToken)
        {
            return Office.SendMessageAsync(Info, message, cancellationToken);
        }

        #region IDisposable members

        public void Dispose()
        {
            isBusySubscription.Dispose();
        }

        #endregion
    }
}
