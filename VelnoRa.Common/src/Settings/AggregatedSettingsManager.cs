/*
 * Routes settings requests to the ISettingsManager registered for each exact settings type, so
 * several stores act as one. A manager shared by several types is subscribed only once, and its
 * SettingsChanged events are raised again with this object as the sender. Lookups by an
 * unregistered type throw, except TryGetSettings, which returns false. Dispose unsubscribes from
 * every registered manager and disposes it.
 */
using System;
using System.Collections.Generic;

namespace VelnoRa.Common.Settings
{
    public sealed class AggregatedSettingsManager : ISettingsManager
    {
        public event EventHandler<SettingsChangedEventArgs> SettingsChanged = delegate { };

        private readonly Dictionary<Type, ISettingsManager> settingsManagersBySettingsType;
        private readonly HashSet<ISettingsManager> allSettingsManagers;

        public AggregatedSettingsManager()
        {
            this.settingsManagersBySettingsType = new Dictionary<Type, ISettingsManager>();
            this.allSettingsManagers = new HashSet<ISettingsManager>();
        }

        /// <summary>
        /// Registering the same type twice throws from Dictionary.Add. The HashSet check keeps a
        /// shared manager from being subscribed twice, which would raise each of its changes twice.
        /// </summary>
        public void AddSettingsType(Type settingsType, ISettingsManager settingsManager)
        {
            this.settingsManagersBySettingsType.Add(settingsType, settingsManager);
            if (this.allSettingsManagers.Add(settingsManager))
                settingsManager.SettingsChanged += this.OnSettingsChanged;
        }

        public bool TryGetSettings(Type settingsType, out object settings)
        {
            ISettingsManager settingsManager;
            // Matching is by exact type, so a subclass of a registered type is not found.
            if (this.settingsManagersBySettingsType.TryGetValue(settingsType, out settingsManager) &&
                settingsManager.TryGetSettings(settingsType, out settings))
                return true;
            settings = null;
            return false;
        }

        public object GetSettings(Type settingsType)
        {
            return this.GetSettingsManager(settingsType).GetSettings(settingsType);
        }

        public void RemoveSettings(Type settingsType)
        {
            this.GetSettingsManager(settingsType).RemoveSettings(settingsType);
        }

        public void SaveSettings(IReadOnlyCollection<ISettings> settingsToSave)
        {
            // All settings are grouped before anything is saved, so an unknown type throws before
            // any manager writes. Each manager then gets one SaveSettings call covering all its
            // types: A and B on manager M and C on N give M.SaveSettings([A, B]) and
            // N.SaveSettings([C]).
            var settingsToSaveBySettingsManager = new Dictionary<ISettingsManager, List<ISettings>>();
            foreach (var settings in settingsToSave)
            {
                var settingsManager = this.GetSettingsManager(settings.GetType());
                List<ISettings> settingsToSaveByCurrentSettingsManager;
                if (!settingsToSaveBySettingsManager.TryGetValue(settingsManager, out settingsToSaveByCurrentSettingsManager))
                {
                    settingsToSaveByCurrentSettingsManager = new List<ISettings>();
                    settingsToSaveBySettingsManager.Add(settingsManager, settingsToSaveByCurrentSettingsManager);
                }
                settingsToSaveByCurrentSettingsManager.Add(settings);
            }
            foreach (var kvp in settingsToSaveBySettingsManager)
                kvp.Key.SaveSettings(kvp.Value);
        }

        public void Dispose()
        {
            // Child managers are owned by this object. They are disposed here, and both
            // collections are cleared, so later lookups throw as unknown types.
            foreach (var settingsManager in this.allSettingsManagers)
            {
                settingsManager.SettingsChanged -= this.OnSettingsChanged;
                settingsManager.Dispose();
            }
            this.settingsManagersBySettingsType.Clear();
            this.allSettingsManagers.Clear();
        }

        private ISettingsManager GetSettingsManager(Type settingsType)
        {
            ISettingsManager settingsManager;
            if (!this.settingsManagersBySettingsType.TryGetValue(settingsType, out settingsManager))
                throw new InvalidOperationException(string.Format("Unknown settings type {0}.", settingsType));
            return settingsManager;
        }

        private void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            this.SettingsChanged(this, e);
        }
    }
}
