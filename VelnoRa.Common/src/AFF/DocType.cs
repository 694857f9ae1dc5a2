using Newtonsoft.Json;

namespace VelnoRa.Common.AFF
{
    /// <summary>
    /// Deserialized from the form filler's doc-types output. Its shape mirrors the DocType under
    /// Account.
    /// </summary>
    public sealed class DocType
    {
        /// <summary>
        /// Gets ID for this doc type.
        /// </summary>
        /// <remarks>A combination of doc type ID and location ID.</remarks>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets referenced location ID.
        /// </summary>
        [JsonProperty("office_id")]
        public string OfficeID { get; set; }

        /// <summary>
        /// Gets doc type name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
