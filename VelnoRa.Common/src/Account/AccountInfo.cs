using Newtonsoft.Json;

namespace VelnoRa.Common.Account
{
    /// <summary>
    /// Account details from the registration service. IsLicensed reflects whether the subscription
    /// is paid.
    /// </summary>
    public sealed class AccountInfo : RegisterAPIResponse
    {
        /// <summary>
        /// Gets email.
        /// </summary>
        [JsonProperty("email")]
        public string EMail { get; set; }

        /// <summary>
        /// Gets company name.
        /// </summary>
        [JsonProperty("company")]
        public string Company { get; set; }

        /// <summary>
        /// Gets address.
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// The setter is internal, yet Json.NET still fills it from "practice_software" because the
        /// property carries JsonProperty.
        /// </summary>
        [JsonProperty("practice_software")]
        public string PracticeSoftware { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the user has a valid paid subscription.
        /// </summary>
        [JsonProperty("is_licensed")]
        public bool IsLicensed { get; set; }
    }
}
