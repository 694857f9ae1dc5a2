/*
 * Account settings response whose doc types come from the doc_types key, which DocTypesField also
 * names.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace VelnoRa.Common.Account
{
    public sealed class AccountSettings : RegisterAPIResponse
    {
        [JsonProperty("doc_types")]
        public ReadOnlyCollection<DocType> DocTypes { get; set; }

        public const string DocTypesField = "doc_types";
    }
}
