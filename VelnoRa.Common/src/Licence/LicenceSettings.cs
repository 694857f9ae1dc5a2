/*
 * Holds the account e-mail, password, token, product key and last login time, which the settings
 * framework persists. Each setter sets IsChanged only when the value really differs. The
 * serialization constructor falls back to defaults for missing entries. GetObjectData writes the
 * same keys, encrypting the password. CopyFrom assigns every value through the setters before
 * calling the base.
 */
using System;
using System.Runtime.Serialization;
using VelnoRa.Common.Security;
using VelnoRa.Common.Serialization;
using VelnoRa.Common.Settings;

namespace VelnoRa.Common.Licence
{
    /// <summary>
    /// The account the licence is checked for. The password is stored encrypted.
    /// </summary>
    [Serializable]
    public class LicenceSettings : SettingsBase
    {
        /// <summary>
        /// Marks a last login that no longer counts: the check fell back to it and it had expired.
        /// </summary>
        public static readonly DateTime LastSuccessfulLoginExpired = DateTime.MinValue;

        private string email;
        private string password;
        private string authToken;
        private string productKey;
        private DateTime lastSuccessfulLogin;

        public LicenceSettings()
        {
            // A new instance starts with the expired marker, so no login counts yet.
            lastSuccessfulLogin = LastSuccessfulLoginExpired;
        }

        protected LicenceSettings(SerializationInfo info, StreamingContext context)
        {
            email = info.GetStringOrDefault("EMail", null);
            // Only the first item of TryDecrypt's result is kept as the password.
            password = StringEncryptor.TryDecrypt(info.GetStringOrDefault("Password", null)).Item1;
            authToken = info.GetStringOrDefault("AuthToken", null);
            productKey = info.GetStringOrDefault("ProductKey", null);
            // Data saved without this entry loads as the expired marker.
            lastSuccessfulLogin = info.GetValueOrDefault("LastSuccessfulLogin", LastSuccessfulLoginExpired);
        }

        public string EMail
        {
            get => email;
            set => Set(ref email, value);
        }

        public string Password
        {
            get => password;
            set => Set(ref password, value);
        }

        public string AuthToken
        {
            get => authToken;
            set => Set(ref authToken, value);
        }

        public string ProductKey
        {
            get => productKey;
            set => Set(ref productKey, value);
        }

        public DateTime LastSuccessfulLogin
        {
            get => lastSuccessfulLogin;
            set
            {
                // Assigning an equal value returns early, so reloading unchanged settings does not
                // mark them changed.
                if (lastSuccessfulLogin == value)
                    return;
                lastSuccessfulLogin = value;
                IsChanged = true;
            }
        }

        public override string Category => "General";

        public override string Name => "Account";

        public override Type EditorType => typeof(LicenceSettingsEditor);

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("EMail", EMail);
            // The key names must match those the serialization constructor reads, or the values
            // load as defaults.
            info.AddValue("Password", StringEncryptor.Encrypt(Password));
            info.AddValue("AuthToken", AuthToken);
            info.AddValue("ProductKey", ProductKey);
            info.AddValue("LastSuccessfulLogin", LastSuccessfulLogin);
        }

        public override void CopyFrom(SettingsBase settings)
        {
            // A settings object of another type throws InvalidCastException here, before any field
            // is touched.
            var licenceSettings = (LicenceSettings)settings;
            EMail = licenceSettings.EMail;
            Password = licenceSettings.Password;
            AuthToken = licenceSettings.AuthToken;
            ProductKey = licenceSettings.ProductKey;
            LastSuccessfulLogin = licenceSettings.LastSuccessfulLogin;

            base.CopyFrom(settings);
        }

        private void Set(ref string field, string value)
        {
            // String == compares by ordinal value. null and "" count as different, so replacing
            // null with "" sets IsChanged.
            if (field == value)
                return;
            field = value;
            IsChanged = true;
        }
    }
}
