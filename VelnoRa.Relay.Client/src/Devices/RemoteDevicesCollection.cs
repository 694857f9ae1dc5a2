/*
 * Adds items directly to the underlying Items list, which raises no per-item events, and then
 * raises one Count change, one indexer change and one Reset. Reset clears and refills the same
 * way, so a full device refresh produces a single round of notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace VelnoRa.Relay.Client.Devices
{
    /// <summary>
    /// <see cref="RemoteDevice"/> collection with support of adding ranges to reduce number of notifications.
    /// </summary>
    public sealed class RemoteDevicesCollection : ObservableCollection<RemoteDevice>
    {
        public void AddRange(IEnumerable<RemoteDevice> range)
        {
            foreach (RemoteDevice item in range)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<RemoteDevice> range)
        {
            Items.Clear();
            AddRange(range);
        }
    }
}
