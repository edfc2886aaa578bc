// Stand-in for the licence manager client: the server's JSON reply.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WordPressLicenseManagerNETClient
{
    public interface ILicenseResponse
    {
        string ProductReference { get; }
        string Message { get; }
        string DateExpiry { get; }
        string TaxID { get; }
        List<RegisteredDomain> RegisteredDomains { get; }
    }

    public class RegisteredDomain
    {
        [JsonProperty("registered_domain")]
        public string Value { get; set; }
    }

    internal class LicenseResponse : ILicenseResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("product_ref")]
        public string ProductReference { get; set; }

        [JsonProperty("date_expiry")]
        public string DateExpiry { get; set; }

        [JsonProperty("txn_id")]
        public string TaxID { get; set; }

        [JsonProperty("registered_domains")]
        public List<RegisteredDomain> RegisteredDomains { get; set; }
    }
}
