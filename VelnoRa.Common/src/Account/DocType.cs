using Newtonsoft.Json;

namespace VelnoRa.Common.Account
{
    /// <summary>
    /// Service-side doc type, with the same JSON names as the form filler's DocType so that values
    /// map directly between them.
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
