/*
 * Typed wrappers over ISettingsManager that pass typeof(TSettings) to the Type-based members and
 * cast the returned object back to TSettings.
 */
namespace VelnoRa.Common.Settings
{
    public static class ISettingsManagerExtensions
    {
        /// <summary>
        /// Answers by fetching the settings and discarding them, so with JsonFileSettingsManager
        /// the check costs a full deserialization.
        /// </summary>
        public static bool HasSettings<TSettings>(this ISettingsManager settingsManager) where TSettings : ISettings
        {
            TSettings settings;
            return settingsManager.TryGetSettings(out settings);
        }

        public static bool TryGetSettings<TSettings>(this ISettingsManager settingsManager, out TSettings settings) where TSettings : ISettings
        {
            object objectSettings;
            if (!settingsManager.TryGetSettings(typeof(TSettings), out objectSettings))
            {
                settings = default(TSettings);
                return false;
            }
            settings = (TSettings)objectSettings;
            return true;
        }

        public static TSettings GetSettings<TSettings>(this ISettingsManager settingsManager) where TSettings : ISettings
        {
            return (TSettings)settingsManager.GetSettings(typeof(TSettings));
        }

        public static void RemoveSettings<TSettings>(this ISettingsManager settingsManager) where TSettings : ISettings
        {
            settingsManager.RemoveSettings(typeof(TSettings));
        }

        /// <summary>
        /// The params array is passed as the IReadOnlyCollection argument, so SaveSettings(a, b)
        /// saves both in one call.
        /// </summary>
        public static void SaveSettings(this ISettingsManager settingsManager, params ISettings[] settingsToSave)
        {
            settingsManager.SaveSettings(settingsToSave);
        }
    }
}
