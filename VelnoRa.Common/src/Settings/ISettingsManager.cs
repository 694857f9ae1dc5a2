/*
 * Holds settings objects keyed by their Type, saves batches of ISettings and raises
 * SettingsChanged. TryGetSettings reports a missing entry through its bool result.
 */
using System;
using System.Collections.Generic;

namespace VelnoRa.Common.Settings
{
    public interface ISettingsManager : IDisposable
    {
        event EventHandler<SettingsChangedEventArgs> SettingsChanged;

        bool TryGetSettings(Type settingsType, out object settings);
        object GetSettings(Type settingsType);
        void RemoveSettings(Type settingsType);
        void SaveSettings(IReadOnlyCollection<ISettings> settingsToSave);
    }
}
