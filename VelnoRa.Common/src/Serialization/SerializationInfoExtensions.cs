/*
 * Each reader checks for the name before reading, so a missing entry yields the caller's default
 * instead of the SerializationException that SerializationInfo's getters throw for an unknown
 * name; the private HasValue does that check for every public reader.
 */
using System.Runtime.Serialization;

namespace VelnoRa.Common.Serialization
{
    /// <summary>
    /// Readers that return a default for a key the stored data does not hold, so that data written
    /// by older versions still loads.
    /// </summary>
    public static class SerializationInfoExtensions
    {
        public static string GetStringOrDefault(this SerializationInfo info, string name, string defaultValue)
        {
            return info.HasValue(name) ? info.GetString(name) : defaultValue;
        }

        public static bool GetBooleanOrDefault(this SerializationInfo info, string name, bool defaultValue)
        {
            return info.HasValue(name) ? info.GetBoolean(name) : defaultValue;
        }

        public static int GetInt32OrDefault(this SerializationInfo info, string name, int defaultValue)
        {
            return info.HasValue(name) ? info.GetInt32(name) : defaultValue;
        }

        public static T GetValueOrDefault<T>(this SerializationInfo info, string name, T defaultValue)
        {
            // Only the name's presence decides, so a stored null is returned as stored, not
            // replaced by the default.
            return info.HasValue(name) ? (T)info.GetValue(name, typeof(T)) : defaultValue;
        }

        private static bool HasValue(this SerializationInfo info, string name)
        {
            // A linear scan over every entry with an ordinal, case-sensitive name comparison.
            foreach (var entry in info)
            {
                if (entry.Name == name)
                    return true;
            }
            return false;
        }
    }
}
