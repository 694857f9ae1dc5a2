/*
 * Login token, device and expiry, bound by property name since no JsonProperty attributes are set.
 */
using System;

namespace VelnoRa.Common.Account
{
    public sealed class LoginDetails : RegisterAPIResponse
    {
        public string Token { get; set; }
        public string Device { get; set; }
        public DateTime Expiry { get; set; }

    }
}
