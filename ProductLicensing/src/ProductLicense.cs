/*
 * Wraps a license-manager client to create, activate, check and otherwise act on a license held on
 * a remote server, then turns the server's reply into a simple valid/invalid result. Each public
 * action first rebuilds the shared static configuration, manager and license through
 * SetLicenseInfo or SetNewLicenseInfo, then sends the request and stores the reply in
 * ProductLicenseInfo. SetResponseInfo reads that stored reply, so it must run after an action on
 * the same instance. Creation sends with the secret key and then activates with the activation
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WordPressLicenseManagerNETClient;
using WordPressLicenseManagerNETClient.Consts;
using WordPressLicenseManagerNETClient.Models;
using Action = WordPressLicenseManagerNETClient.Consts.Action;

namespace ProductLicensing
{
    public class ProductLicense
    {
        /// <summary>
        /// Static, so every ProductLicense instance shares and overwrites the same configuration,
        /// license and manager; each action replaces all three before sending its request.
        /// </summary>
        private static Configuration _configuration;
        private static License _license;
        private static ILicenseManager _licenseManager;

        /// <summary>
        /// Result handed to callers; a default value has LicenseValid false, and LicenseKey,
        /// TransactionID and ExpiryDate are set only on the final success path of SetResponseInfo.
        /// </summary>
        public struct LicenseResponseInfo
        {
            public bool LicenseValid;
            public string LicenseResponseMessage;
            public string LicenseKey;
            public string TransactionID;
            public DateTime ExpiryDate;
        }

        /// <summary>
        /// Last reply from the server, overwritten by each PerformAction call; it stays null until
        /// the first action and is what SetResponseInfo inspects.
        /// </summary>
        public ILicenseResponse ProductLicenseInfo { get; private set; }

        private string GenerateNewKey()
        {
            // A "D" format GUID has five hyphen-separated groups, and index 4 is the last one of
            // 12 hex characters, e.g. a GUID ending in -0123456789ab gives 0123456789ab.
            return Guid.NewGuid().ToString("D").Split(new [] { "-" }, StringSplitOptions.None)[4];
        }

        public async Task LicenseActionAsync(Action action, string licenseServerURL, string activationKey, string licenseKey, string createKey = "", string productReference = "", string email = "", int expireInHowManyDays = 0, string uniqueTransactionID = "", string companyName = "", string subscriberIDinfo = "")
        {
            try
            {
                if (action == Action.Create) //CREATE REQUESTS MUST BE SENT USING ADMIN SECRET KEY - SEND USING DIFFERENT CREATION "PROVIDER", THEN REVERT BACK
                {
                    SetNewLicenseInfo(licenseServerURL, createKey, licenseKey, productReference, email, expireInHowManyDays, uniqueTransactionID, companyName, subscriberIDinfo);
                    ProductLicenseInfo = await _licenseManager.PerformActionAsync(action, _license);

                    //as we're always registering the license to do the create request, then the request is sent using the "admin" key, the license is never registered to the computer, so we then need to re-register the license to the computer
                    //and we need to use the standard activation key (i.e. this code)
                    SetLicenseInfo(licenseServerURL, activationKey, licenseKey, "");
                    // ProductLicenseInfo is overwritten here, so after a create it holds the
                    // Activate reply rather than the Create reply.
                    ProductLicenseInfo = await _licenseManager.PerformActionAsync(Action.Activate, _license);
                }
                else
                {
                    // Every other action uses the activation key and the caller's email; the
                    // creation-only parameters are ignored on this path.
                    SetLicenseInfo(licenseServerURL, activationKey, licenseKey, email);
                    ProductLicenseInfo = await _licenseManager.PerformActionAsync(action, _license);
                }
            }
            catch (Exception)
            {
                // Rethrows the exception unchanged, keeping its original stack trace.
                throw;
            }
        }

        public void LicenseAction(Action action, string licenseServerURL, string activationKey, string licenseKey, string createKey = "", string productReference = "", string email = "", int expireInHowManyDays = 0, string uniqueTransactionID = "", string companyName = "", string subscriberIDinfo = "")
        {
            try
            {
                if (action == Action.Create) //CREATE REQUESTS MUST BE SENT USING ADMIN SECRET KEY - SEND USING DIFFERENT CREATION "PROVIDER", THEN REVERT BACK
                {
                    SetNewLicenseInfo(licenseServerURL, createKey, licenseKey, productReference, email, expireInHowManyDays, uniqueTransactionID, companyName, subscriberIDinfo);
                    ProductLicenseInfo = _licenseManager.PerformAction(action, _license);

                    //as we're always registering the license to do the create request, then the request is sent using the "admin" key, the license is never registered to the computer, so we then need to re-register the license to the computer
                    //and we need to use the standard activation key (i.e. this code)
                    SetLicenseInfo(licenseServerURL, activationKey, licenseKey, "");
                    ProductLicenseInfo = _licenseManager.PerformAction(Action.Activate, _license);
                    // Unlike the async version, the sync create path also runs a Status check,
                    // which replaces ProductLicenseInfo with the status reply; the
                    // LicenseResponseInfo it returns is discarded here.
                    CheckLicense(licenseServerURL, activationKey, productReference, licenseKey);
                }
                else
                {
                    SetLicenseInfo(licenseServerURL, activationKey, licenseKey, email);
                    ProductLicenseInfo = _licenseManager.PerformAction(action, _license);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void SetLicenseInfo(string licenseServerURL, string activationKey, string licenseKey, string email)
        {
            _configuration = new Configuration
            {
                PostURL = licenseServerURL,
                ActivationKey = activationKey
            };

            // A fresh manager is built on each call so it uses this configuration's activation key
            // rather than a secret key left behind by a create.
            _licenseManager = LicenseManagerFactory.New(_configuration);

            _license = new License {Key = licenseKey, Email = email};
            // SetResponseInfo later expects RegisteredDomain text containing "- [" so it can cut
            // out the machine name.
            _license.RegisterDomain("");
        }

        private void SetNewLicenseInfo(string licenseServerURL, string createKey, string licenseKey, string productReference, string email, int expiryInHowManyDays, string uniqueTransactionID, string companyInfo, string subscriberIDinfo)
        {
            _configuration = new Configuration
            {
                PostURL = licenseServerURL,
                SecretKey = createKey
            };

            _licenseManager = LicenseManagerFactory.New(_configuration);

            // DateExpired is now plus the day count, e.g. 30 gives thirty days from now and 0
            // gives roughly the current time.
            _license = new License { ProductReference = productReference, 
                                     Key = licenseKey, 
                                     DateExpired = DateTime.Now.AddDays(expiryInHowManyDays), 
                                     DateCreated = DateTime.Now, 
                                     CompanyName = companyInfo,
                                     Email = email,
                                     TransactionID = uniqueTransactionID,
                                     SubscriberID = subscriberIDinfo };
            // Copies DateCreated rather than reading DateTime.Now again, so created and renewed
            // carry the same instant.
            _license.DateRenewed = _license.DateCreated;
            _license.RegisterDomain("");
        }

        public async Task<LicenseResponseInfo> GenerateNewLicenseKeyAsync(string serverURL, string activationKey, string createKey, string productReference)
        {
            var licenseKey = GenerateNewKey();
            // The creation request here carries an empty product reference, email and a 0-day
            // expiry; productReference is used only when building the response.
            await LicenseActionAsync(Action.Create, serverURL, activationKey, licenseKey, createKey, "", "", 0, "", "", "");
            return SetResponseInfo(productReference, licenseKey);
        }

        public LicenseResponseInfo GenerateNewLicenseKey(string serverURL, string activationKey, string createKey, string productReference, string email, int expiryInHowManyDays, string subscriberIDinfo = "", string companyInfo = "")
        {
            var licenseKey = GenerateNewKey();
            LicenseAction(Action.Create, serverURL, activationKey, licenseKey, createKey, productReference, email, expiryInHowManyDays, subscriberIDinfo, companyInfo);
            return SetResponseInfo(productReference, licenseKey);
        }

        public async Task<LicenseResponseInfo> CheckLicenseAsync(string serverURL, string activationKey, string productReference, string licenseKey, bool requestedDeActivation = false)
        {
            try
            {
                await LicenseActionAsync(Action.Status, serverURL, activationKey, licenseKey);
                // No new key is reported on a status check; requestedDeActivation only changes the
                // message shown when the license has no registered domains.
                return SetResponseInfo(productReference, "", requestedDeActivation);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public LicenseResponseInfo CheckLicense(string serverURL, string activationKey, string productReference, string licenseKey)
        {
            try
            {
                LicenseAction(Action.Status, serverURL, activationKey, licenseKey);
                return SetResponseInfo(productReference, "");
            }
            catch (Exception)
            {
                throw;
            }
        }
 
        /// <summary>
        /// Checks run in order and the first failure returns: no reply, no product reference on the
        /// reply, product mismatch, no registered domains, this machine not among them, then
        /// expiry.
        /// </summary>
        private LicenseResponseInfo SetResponseInfo(string productReference, string newLicenseKey = "", bool requestedDeActivation = false)
        {
            var licenseResponseInfo = new LicenseResponseInfo();
            License myLicense = new License();
            myLicense.RegisterDomain("");

            if (ProductLicenseInfo == null)
            {
                licenseResponseInfo.LicenseValid = false;
                licenseResponseInfo.LicenseResponseMessage = "The server returned an empty response while checking license. Please try again...";
                return licenseResponseInfo;
            }

            var productRefMatch = productReference;
            if (ProductLicenseInfo.ProductReference == null)
            {
                licenseResponseInfo.LicenseValid = false;
                licenseResponseInfo.LicenseResponseMessage = ProductLicenseInfo.Message;
                return licenseResponseInfo;
            }

            // Comparison is case-insensitive through ToLower, so "MyApp" matches "myapp".
            if (productRefMatch.ToLower() != ProductLicenseInfo.ProductReference.ToLower())
            {
                licenseResponseInfo.LicenseValid = false;
                licenseResponseInfo.LicenseResponseMessage = "The provided license is invalid for this product";
                return licenseResponseInfo;
            }

            if (ProductLicenseInfo.RegisteredDomains == null || ProductLicenseInfo.RegisteredDomains.Count == 0)
            {
                licenseResponseInfo.LicenseValid = false;
                if (requestedDeActivation)
                {
                    licenseResponseInfo.LicenseResponseMessage = "The license has been successfully de-activated, and is no longer registered to this comptuer.";
                }
                else
                {
                    licenseResponseInfo.LicenseResponseMessage = "The license is not registered to this computer. Please activate the license first.";
                }
                return licenseResponseInfo;
            }

            // Text before "- [" is trimmed to give the machine name, e.g. "PC01 - [x]" gives
            // "PC01"; a value lacking "- [" makes IndexOf return -1 and Substring throw.
            var machineName = myLicense.RegisteredDomain.Substring(0, myLicense.RegisteredDomain.IndexOf("- [")).Trim();
            // True if any server-side domain value, cut the same way, names this machine.
            licenseResponseInfo.LicenseValid = ProductLicenseInfo.RegisteredDomains.Any(i => i.Value.Substring(0, i.Value.IndexOf("- [")).Trim() == machineName);

            if (licenseResponseInfo.LicenseValid == false)
            {
                licenseResponseInfo.LicenseResponseMessage = "The license is not registered to this computer. Please de-activate and then activate on this system";
                return licenseResponseInfo;
            }

            DateTime dateExpiry;
            // A failed parse leaves dateExpiry at the default DateTime, which the next check
            // treats as having no expiry.
            DateTime.TryParse(ProductLicenseInfo.DateExpiry, out dateExpiry);
            if (dateExpiry != new DateTime() && dateExpiry < DateTime.Now)
            {
                licenseResponseInfo.LicenseValid = false;
                licenseResponseInfo.LicenseResponseMessage = "The provided license is expired.";
                return licenseResponseInfo;
            }

            licenseResponseInfo.LicenseValid = true;
            licenseResponseInfo.LicenseResponseMessage = "License is valid until " + dateExpiry.ToString("yyyy-MM-dd");
            licenseResponseInfo.LicenseKey = newLicenseKey;
            licenseResponseInfo.ExpiryDate = dateExpiry;
            // TransactionID is filled from the reply's TaxID field.
            licenseResponseInfo.TransactionID = ProductLicenseInfo.TaxID;
            return licenseResponseInfo;
        }

        /// <summary>
        /// Joins the domain values with ", ", e.g. values A and B give "A, B"; an empty list gives
        /// an empty string.
        /// </summary>
        public static string GetDomainListText(List<RegisteredDomain> domainList)
        {
            var registeredDomainText = "";
            foreach (var domain in domainList)
            {
                if (registeredDomainText != "")
                {
                    registeredDomainText += ", ";
                }
                registeredDomainText += domain.Value;
            }
            return registeredDomainText;
        }
    }
}
