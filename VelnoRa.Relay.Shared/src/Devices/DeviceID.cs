/*
 * Wraps a Guid as a device identity with value equality: two instances with the same Guid are
 * equal, hash alike and compare equal with == and !=, and null equals only null. The nested
 * converter writes the Guid's default string form and reads it back with Guid.Parse, turning a
 * JSON null into a null DeviceID.
 */
using System;
using Newtonsoft.Json;

namespace VelnoRa.Relay.Shared.Devices
{
    /// <summary>
    /// Identifies a device; compared by its GUID and written to JSON as a plain GUID string.
    /// </summary>
    [JsonConverter(typeof(DeviceIDJsonConverter))]
    public sealed class DeviceID : IEquatable<DeviceID>
    {
        public DeviceID(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool Equals(DeviceID other) => !ReferenceEquals(other, null) && Guid == other.Guid;

        public override bool Equals(object obj) => Equals(obj as DeviceID);

        public override int GetHashCode() => Guid.GetHashCode();

        public override string ToString() => Guid.ToString();

        public static bool operator ==(DeviceID left, DeviceID right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(DeviceID left, DeviceID right) => !(left == right);

        private sealed class DeviceIDJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(DeviceID);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Guid.Parse throws FormatException on a string that is not a Guid, so a malformed
                // value makes the whole deserialization fail.
                return reader.TokenType == JsonToken.Null ? null : new DeviceID(Guid.Parse(reader.Value.ToString()));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }
    }
}
