/*
 * Describes a device and the local IP and port pairs it listens on, as JSON. Every property except
 * remote_address must be present and non-null, or Newtonsoft.Json throws while deserializing.
 */
using Newtonsoft.Json;

namespace VelnoRa.Relay.Shared.Devices
{
    public sealed class DeviceInfo
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("guid", Required = Required.Always)]
        public DeviceID ID { get; set; }

        [JsonProperty("device_type", Required = Required.Always)]
        public string Type { get; set; }

        [JsonProperty("local_addresses", Required = Required.Always)]
        public LocalAddress[] LocalAddresses { get; set; }

        /// <summary>
        /// This is optional: JSON without remote_address still deserializes and leaves this
        /// property null.
        /// </summary>
        [JsonProperty("remote_address")]
        public string RemoteAddress { get; set; }

        [JsonProperty("is_busy", Required = Required.Always)]
        public bool IsBusy { get; set; }
    }

    public sealed class LocalAddress
    {
        [JsonProperty("ip", Required = Required.Always)]
        public string IP { get; set; }

        [JsonProperty("port", Required = Required.Always)]
        public int Port { get; set; }
    }
}
