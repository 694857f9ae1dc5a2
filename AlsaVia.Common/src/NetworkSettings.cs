/*
 * Serializable network options for legacy and relay connections, defaulting to legacy off and
 * relay on. Property setters mark the settings as changed only when a value actually differs.
 * Serialization uses the same two keys in the deserialization constructor and GetObjectData, so
 * renaming one key breaks reading saved settings.
 */
using System;
using System.Runtime.Serialization;
using AlsaVia.Common.GUI;
using VelnoRa.Common.Settings;

namespace AlsaVia.Common
{
    [Serializable]
    public class NetworkSettings : SettingsBase
    {
        private const bool DefaultUseLegacyConnections = false;
        private const bool DefaultUseRelayConnections = true;

        private bool useLegacyConnections;
        private bool useRelayConnections;

        public NetworkSettings()
        {
            useLegacyConnections = DefaultUseLegacyConnections;
            useRelayConnections = DefaultUseRelayConnections;
        }

        /// <summary>
        /// Both keys must be present. GetBoolean throws if stored data lacks either one.
        /// </summary>
        protected NetworkSettings(SerializationInfo info, StreamingContext context)
        {
            useLegacyConnections = info.GetBoolean("UseLegacyConnections");
            useRelayConnections = info.GetBoolean("UseRelayConnections");
        }

        public bool UseLegacyConnections
        {
            get => useLegacyConnections;
            set
            {
                // Skips the IsChanged flag when the value is unchanged, so reloading identical
                // values leaves the settings clean.
                if (useLegacyConnections == value)
                    return;
                useLegacyConnections = value;
                IsChanged = true;
            }
        }

        public bool UseRelayConnections
        {
            get => useRelayConnections;
            set
            {
                if (useRelayConnections == value)
                    return;
                useRelayConnections = value;
                IsChanged = true;
            }
        }

        public override string Category => "General";

        public override string Name => "Network";

        /// <summary>
        /// Links this settings type to the editor page that displays it.
        /// </summary>
        public override Type EditorType => typeof(NetworkSettingsEditor);

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("UseLegacyConnections", UseLegacyConnections);
            info.AddValue("UseRelayConnections", UseRelayConnections);
        }

        /// <summary>
        /// The cast throws if another settings type is passed. Copying through the setters sets
        /// IsChanged only when a value differs, before the base copy runs.
        /// </summary>
        public override void CopyFrom(SettingsBase settings)
        {
            var networkSettings = (NetworkSettings)settings;
            UseLegacyConnections = networkSettings.UseLegacyConnections;
            UseRelayConnections = networkSettings.UseRelayConnections;

            base.CopyFrom(settings);
        }
    }
}
