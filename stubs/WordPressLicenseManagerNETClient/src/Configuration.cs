// Stand-in for the licence manager client: where requests go and the key they carry.
namespace WordPressLicenseManagerNETClient.Models
{
    public class Configuration
    {
        public string PostURL { get; set; }
        public string ActivationKey { get; set; }
        public string SecretKey { get; set; }
    }
}
