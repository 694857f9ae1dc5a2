using Newtonsoft.Json;

namespace VelnoRa.Common.Account
{
    /// <summary>
    /// Result of an account check. The remaining response fields come from RegisterAPIResponse.
    /// </summary>
    public sealed class AccountCheckResult : RegisterAPIResponse
    {
        /// <summary>
        /// Gets ID.
        /// </summary>
        [JsonProperty("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets email.
        /// </summary>
        [JsonProperty("email")]
        public string EMail { get; set; }

        /// <summary>
        /// Gets when the account is licensed.
        /// </summary>
        [JsonProperty("is_licensed")]
        public bool IsLicensed { get; set; }
    }
}
