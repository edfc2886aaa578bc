// Stand-in for the licence manager client: sends a licence request to Configuration.PostURL and reads the reply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WordPressLicenseManagerNETClient.Consts;
using WordPressLicenseManagerNETClient.Models;
using Action = WordPressLicenseManagerNETClient.Consts.Action;

namespace WordPressLicenseManagerNETClient
{
    public interface ILicenseManager
    {
        ILicenseResponse PerformAction(Action action, License license);
        Task<ILicenseResponse> PerformActionAsync(Action action, License license);
    }

    public static class LicenseManagerFactory
    {
        public static ILicenseManager New(Configuration configuration)
        {
            return new LicenseManager(configuration);
        }
    }

    internal class LicenseManager : ILicenseManager
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly Configuration _configuration;

        public LicenseManager(Configuration configuration)
        {
            _configuration = configuration;
        }

        public ILicenseResponse PerformAction(Action action, License license)
        {
            return Task.Run(() => PerformActionAsync(action, license)).GetAwaiter().GetResult();
        }

        public async Task<ILicenseResponse> PerformActionAsync(Action action, License license)
        {
            using (var response = await _client.GetAsync(BuildUrl(action, license)).ConfigureAwait(false))
            {
                // Anything but 200 is no answer at all.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<LicenseResponse>(json);
            }
        }

        private string BuildUrl(Action action, License license)
        {
            var query = new List<KeyValuePair<string, string>>();
            if (action == Action.Create)
            {
                query.Add(Pair("slm_action", "slm_create_new"));
                query.Add(Pair("secret_key", _configuration.SecretKey));
                query.Add(Pair("license_key", license.Key));
                query.Add(Pair("registered_domain", license.RegisteredDomain));
                query.Add(Pair("email", license.Email));
                query.Add(Pair("product_ref", license.ProductReference));
                query.Add(Pair("company_name", license.CompanyName));
                query.Add(Pair("txn_id", license.TransactionID));
                query.Add(Pair("subscr_id", license.SubscriberID));
                query.Add(Pair("date_created", license.DateCreated.ToString("yyyy-MM-dd")));
                query.Add(Pair("date_renewed", license.DateRenewed.ToString("yyyy-MM-dd")));
                query.Add(Pair("date_expiry", license.DateExpired.ToString("yyyy-MM-dd")));
            }
            else
            {
                query.Add(Pair("slm_action", action == Action.Activate ? "slm_activate" : action == Action.Deactivate ? "slm_deactivate" : "slm_check"));
                query.Add(Pair("secret_key", _configuration.ActivationKey));
                query.Add(Pair("license_key", license.Key));
                query.Add(Pair("registered_domain", license.RegisteredDomain));
                query.Add(Pair("email", license.Email));
            }
            var url = _configuration.PostURL ?? "";
            return url + (url.Contains("?") ? "&" : "?") + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        private static KeyValuePair<string, string> Pair(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }
    }
}
