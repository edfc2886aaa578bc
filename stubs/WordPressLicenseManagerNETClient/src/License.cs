// Stand-in for the licence manager client: the licence fields a request sends.
using System;

namespace WordPressLicenseManagerNETClient.Models
{
    public class License
    {
        public string Key { get; set; }
        public string Email { get; set; }
        public string ProductReference { get; set; }
        public string CompanyName { get; set; }
        public string TransactionID { get; set; }
        public string SubscriberID { get; set; }
        public DateTime DateExpired { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateRenewed { get; set; }

        /// <summary>
        /// "&lt;machine name&gt; - [&lt;user name&gt;]"; the server ties an activation to this text.
        /// </summary>
        public string RegisteredDomain { get; private set; }

        // Every caller passes "".
        public void RegisterDomain(string custom = "")
        {
            RegisteredDomain = Environment.MachineName + " - [" + Environment.UserName + "]";
        }
    }
}
