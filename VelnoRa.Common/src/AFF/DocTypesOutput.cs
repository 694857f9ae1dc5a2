/*
 * Shape of the tool's doc types JSON: a document_types array deserialized into AFF DocType items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelnoRa.Common.AFF
{
    internal sealed class DocTypesOutput
    {
        /// <summary>
        /// Gets available doc types.
        /// </summary>
        [JsonProperty("document_types")]
        public IReadOnlyCollection<DocType> DocumentTypes { get; set; }
    }
}
