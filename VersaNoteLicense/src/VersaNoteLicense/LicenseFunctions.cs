/*
 * Keeps the license state: license and trial keys and a user email are stored as values under one
 * HKCU registry subkey, while a LicenseClient built in the constructor talks to the license server
 * for activation, deactivation, validation, trial creation and leases. Server and license-file
 * results become a VersaNoteLicenseInfo the same way: GetLicenseInfo, or GetLeaseInfo for leases,
 * copies expiry, type, key and features. ReadTierInfo then turns the feature strings into a tier,
 * flags and limits. SetNotifyMessageBasedOnResponse fills the notification fields from that
 * result, and ValidateLicenseTierandAdminStatus weighs such a result against a template through a
 * fixed order of checks.
 */
using System;
using System.Linq;
using Licenseing;
using Microsoft.Win32;
using Serilog;
using System.DirectoryServices.AccountManagement;
using DrawingNotesXML;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Windows;

namespace VersaNoteLicense
{
    public class VersaNoteLicenseManager
    {
        public const string APPNAME = "Versa Note";

        // VERSANOTE_LICENSE_SERVER_URL, when set, points the client at another server.
        string _licenseServerUrl = Environment.GetEnvironmentVariable("VERSANOTE_LICENSE_SERVER_URL") ?? "https://license-api.dordafen.ca";

        /// <summary>
        /// Activation and lease requests hand this path to the client, and GetLicenseFileInfo
        /// verifies the same file. It is static, so it is the same for every instance, and it
        /// resolves under the current user's local application data folder.
        /// </summary>
        static string _licenseFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DordaFen", APPNAME, "license.lic");

        /// <summary>
        /// Templates whose TemplateID equals this skip the Personal-tier lock and XID checks, and
        /// the non-standalone branch of ValidateLicenseTierandAdminStatus accepts them.
        /// </summary>
        const string SAMPLE_ID = "9a9a9a9a";
        /// <summary>
        /// Registry value names under the product's HKCU subkey. SetLicenseKey writes the trial and
        /// purchased keys; GetLicenseKeys and CheckIfLicenseKeyExists read them.
        /// </summary>
        const string TRIALKEY = "TrialKey";
        const string LICENSEKEY = "LicenseKey";
        /// <summary>
        /// Feature-string prefixes for the Personal-tier limits. ReadTierInfo reads the number
        /// after the prefix, so a feature NLIM25 gives a note limit of 25.
        /// </summary>
        const string NOTELIMTXT = "NLIM";
        const string CATLIMTXT = "CLIM";
        /// <summary>
        /// StoreUserEmail writes this value name, and GetUserEmail reads it before any other
        /// source.
        /// </summary>
        const string USEREMAIL = "UserEmail";
        const string LASTRUN = "LastRun";

        /// <summary>
        /// Bound to _licenseServerUrl in the constructor; every server call in the class goes
        /// through this one client.
        /// </summary>
        private LicenseClient _licenseClient { get; set; }
        /// <summary>
        /// Reflects the path passed to the constructor, not _licenseFileLocation.
        /// </summary>
        public bool LicenseFileExists { get; private set; }
        public string PublicKey { get; set; }
        public bool PreferAdmin { get; set; }

        /// <summary>
        /// Both defaults work. With an empty path, LoadPublicKey swallows the read failure and
        /// returns an empty PublicKey, and LicenseFileExists is false. PreferAdmin is only stored
        /// here; RequestLeaseAsync takes its own preferAdmin argument.
        /// </summary>
        public VersaNoteLicenseManager(string licenseKeyFilePath = "", bool preferAdmin = false)
        {
            _licenseClient = new LicenseClient(_licenseServerUrl);
            PreferAdmin = preferAdmin;

            PublicKey = LoadPublicKey(licenseKeyFilePath);
            LicenseFileExists = File.Exists(licenseKeyFilePath);
        }

        /// <summary>
        /// True only when the subkey and the named value both exist in the 64-bit registry view.
        /// The value's content is not checked, so an empty string still counts as present.
        /// </summary>
        public static bool CheckIfLicenseKeyExists(bool trial)
        {
            string key = LICENSEKEY;
            if (trial) { key = TRIALKEY; }

            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            rk = rk.OpenSubKey(@"SOFTWARE\DordaFen\" + APPNAME);

            if (rk == null) { return false; }
            if (rk.GetValue(key) == null) { return false; }

            return true;
        }

        /// <summary>
        /// A missing subkey leaves both fields null. A value of a non-string registry type makes
        /// the cast throw, and the catch rethrows it unchanged.
        /// </summary>
        public static LicenseKeys GetLicenseKeys()
        {
            try
            {
                LicenseKeys licenseKeys = new LicenseKeys();

                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                rk = rk.OpenSubKey(@"SOFTWARE\DordaFen\" + APPNAME);

                if (rk != null)
                {
                    licenseKeys.TrialKey = (string)rk.GetValue(TRIALKEY);
                    licenseKeys.PurchKey = (string)rk.GetValue(LICENSEKEY);
                }

                return licenseKeys;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes. The method returns the chosen .pem path, or
        /// an empty string when the dialog is cancelled or closed.
        /// </summary>
        public static string BrowseLicenseFile(string initPath)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "License Files (*.pem)|*.pem";
            dlg.Title = "Select License File";
            dlg.InitialDirectory = initPath;

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                return dlg.FileName;
            }

            return "";
        }

        /// <summary>
        /// CreateSubKey opens the subkey or creates it on first use. SetValue overwrites any
        /// earlier key of the same kind, so only one trial key and one purchased key are ever kept.
        /// </summary>
        public static void SetLicenseKey(bool trial, string licenseKey)
        {
            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                rk = rk.CreateSubKey(@"SOFTWARE\DordaFen\" + APPNAME);

                if (trial)
                {
                    rk.SetValue(TRIALKEY, licenseKey);
                }
                else
                {
                    rk.SetValue(LICENSEKEY, licenseKey);
                }
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// The client is given _licenseFileLocation along with the key. Details are copied only
        /// when the server reports success. A null signedLicense passes null, GetLicenseInfo then
        /// leaves the result untouched, and the notification step sees LicenseValid false.
        /// </summary>
        public async Task<VersaNoteLicenseInfo> ActivateLicense(string licenseKey)
        {
            ActivateLicenseResponse activationResponse = await _licenseClient.ActivateLicense(APPNAME, licenseKey, _licenseFileLocation);

            VersaNoteLicenseInfo licenseInfo = new VersaNoteLicenseInfo()
            {
                ResponseMessage = activationResponse.message,
                ResponseSuccess = activationResponse.success
            };

            if (activationResponse.success == true)
            {
                GetLicenseInfo(activationResponse.signedLicense?.licenseDetails, ref licenseInfo);
            }

            SetNotifyMessageBasedOnResponse(ref licenseInfo, false, true);

            return licenseInfo;
        }

        /// <summary>
        /// A successful deactivation clears only the purchase fields of the returned object; the
        /// keys stored in the registry are not removed.
        /// </summary>
        public async Task<VersaNoteLicenseInfo> DeactivateLicense(string licenseKey)
        {
            DeactivateLicenseResponse deactivationResponse = await _licenseClient.DeactivateLicense(APPNAME, licenseKey);

            VersaNoteLicenseInfo licenseInfo = new VersaNoteLicenseInfo()
            {
                ResponseMessage = deactivationResponse.message,
                ResponseSuccess = deactivationResponse.success
            };

            if (deactivationResponse.success == true)
            {
                ClearLicenseInfo(ref licenseInfo);
            }

            SetNotifyMessageBasedOnResponse(ref licenseInfo, false, true);

            return licenseInfo;
        }

        /// <summary>
        /// Trial fields, LicenseValid, Type and Features keep their values, so a caller still sees
        /// any trial state after the purchase fields are cleared.
        /// </summary>
        public void ClearLicenseInfo(ref VersaNoteLicenseInfo licenseInfo)
        {
            licenseInfo.ActivePurch = false;
            licenseInfo.PurchDaysRemaining = 0;
            licenseInfo.Expiry = DateTime.MinValue;
            licenseInfo.Key = "";
            licenseInfo.PurchasedLicenseInfo = new PurchasedLicenseInfo();
        }

        /// <summary>
        /// Only a null trial key means not activated; an empty registry value counts as activated.
        /// </summary>
        public static bool HasTrialBeenActivated(LicenseKeys licenseKeys)
        {
            if (licenseKeys.TrialKey == null) return false;
            return true;
        }

        /// <summary>
        /// Returns true when the string parses and the date is later than now. A future date gives
        /// true; a past or unparseable one gives false. GetLicenseInfo stores this result as
        /// LicenseValid.
        /// </summary>
        public static bool IsExpired(string expiryStr)
        {
            DateTime expiry;

            if (DateTime.TryParse(expiryStr, out expiry))
                if (expiry > DateTime.Now) { return true; }

            return false;
        }

        /// <summary>
        /// Any exception during verification counts as an invalid file. An invalid file leaves
        /// every field at its default, and with ResponseMessage still null the notification step
        /// sets no text.
        /// </summary>
        public VersaNoteLicenseInfo GetLicenseFileInfo()
        {
            VersaNoteLicenseInfo licenseInfo = new VersaNoteLicenseInfo();

            bool fileValid = false;

            try
            {
                fileValid = Licenseing.Helpers.VerifyLicenseFile(_licenseFileLocation);
            }
            catch (Exception) { }

            if (fileValid)
            {
                licenseInfo.ResponseMessage = "License is valid.";
                licenseInfo.ResponseSuccess = true;
                GetLicenseInfo(Licenseing.Helpers.GetLicenseFileInfo(_licenseFileLocation).licenseDetails, ref licenseInfo);
            }

            SetNotifyMessageBasedOnResponse(ref licenseInfo, licenseInfo.ActiveTrial, true);

            return licenseInfo;
        }

        /// <summary>
        /// Maps a lease onto LicenseDetails so leases share the license path. The lease expiry also
        /// fills signatureExpiry, so a lease is valid exactly while its expiry is in the future.
        /// Only the leaseId travels separately.
        /// </summary>
        private static void GetLeaseInfo(Lease lease, ref VersaNoteLicenseInfo licenseInfo)
        {
            GetLicenseInfo(new LicenseDetails
            {
                expiry = lease.expiry,
                appName = lease.appName,
                features = lease.features,
                signatureExpiry = lease.expiry,
                key = lease.key,
                type = lease.type
            }, ref licenseInfo, lease.leaseId);
        }

        /// <summary>
        /// Null details return at once and leave the result unchanged. Validity comes from
        /// signatureExpiry, while Expiry and the day counts come from expiry, so the two dates can
        /// disagree.
        /// </summary>
        private static void GetLicenseInfo(LicenseDetails licenseDetails, ref VersaNoteLicenseInfo licenseInfo, string leaseId = "")
        {
            if (licenseDetails == null) return;

            licenseInfo.Expiry = Convert.ToDateTime(licenseDetails.expiry);
         
            string signatureExpiry = licenseDetails.signatureExpiry;

            licenseInfo.LicenseValid = IsExpired(signatureExpiry);

            //Trial or subscription licenses
            if (licenseDetails.type == LicenseType_e.TRL.ToString())
            {
                licenseInfo.Type = LicenseType_e.TRL;

                licenseInfo.ActiveTrial = true;
                // Casting TotalDays truncates toward zero, so an expiry 6.9 days away gives 6.
                // ActiveTrial is set whatever LicenseValid says.
                licenseInfo.TrialDaysRemaining =
                    (int)(licenseInfo.Expiry - DateTime.Now).TotalDays;
            }
          
            else if (licenseDetails.type == LicenseType_e.LIC.ToString())
            {
                licenseInfo.Type = LicenseType_e.LIC;
                licenseInfo.ActivePurch = licenseInfo.LicenseValid;
            }

            //Lease Types
            else if (licenseDetails.type == LeaseType_e.ADM.ToString())
            {
                // The admin lease type is reported as a LIC license with the Admin flag set, so
                // callers that test Type see it as a purchased license.
                licenseInfo.Type = LicenseType_e.LIC;
                licenseInfo.ActivePurch = licenseInfo.LicenseValid;
                licenseInfo.PurchasedLicenseInfo.Admin = true;
            }
            else if (licenseDetails.type == LicenseType_e.USR.ToString())
            {
                licenseInfo.Type = LicenseType_e.USR;
                licenseInfo.ActivePurch = licenseInfo.LicenseValid;
            }

            // Features and Key are copied even when the type matched no branch. In that case Type
            // and the active flags keep their earlier values.
            licenseInfo.Features = licenseDetails.features;
            licenseInfo.Key = licenseDetails.key;

            if (licenseInfo.Features != null)
            {
                ReadTierInfo(ref licenseInfo, licenseInfo.Features);
            }

            // Round-trips expiry through its string form so that only the date part is printed, as
            // yyyy-MM-dd. Appending to a null ResponseMessage yields just this text with its
            // leading space.
            string expiry = DateTime.Parse(licenseDetails.expiry.ToString()).ToString("yyyy-MM-dd");
            licenseInfo.ResponseMessage += " Expires on " + expiry;

            // Non-lease calls store an empty string here, not null, which matters to the
            // Key/LeaseId test in SetNotifyMessageBasedOnResponse.
            licenseInfo.LeaseId = leaseId;
        }

        /// <summary>
        /// The purchased key is checked first; the trial key is checked only if no purchase became
        /// active. The trial response then overwrites ResponseSuccess and ResponseMessage, and its
        /// details merge into the same object. A valid result, or any result when a purchased key
        /// was given, returns early after the notification step. Otherwise, and after any
        /// exception, which is swallowed, the last step notifies only for a failed response when
        /// notifyUser is true.
        /// </summary>
        public async Task<VersaNoteLicenseInfo> ValidateLicenseKey(string licenseKey, string trialLicenseKey, bool notifyUser)
        {
            VersaNoteLicenseInfo licenseInfo = new VersaNoteLicenseInfo();

            try
            {
                licenseInfo.ActiveTrial = false;
                licenseInfo.TrialDaysRemaining = 0;
                licenseInfo.ActivePurch = false;
                licenseInfo.PurchDaysRemaining = 0;

                if (licenseKey != "" && licenseKey != null)
                {
                    ValidateLicenseReponse licenseValidationResponse = await _licenseClient.ValidateLicense(APPNAME, licenseKey, false);

                    licenseInfo.ResponseSuccess = licenseValidationResponse.success;
                    licenseInfo.ResponseMessage = licenseValidationResponse.message;

                    GetLicenseInfo(licenseValidationResponse.signedLicense?.licenseDetails, ref licenseInfo);
                }

                if (licenseInfo.ActivePurch == false && trialLicenseKey != "" && trialLicenseKey != null)
                {
                    ValidateLicenseReponse licenseValidationResponse = await _licenseClient.ValidateLicense(APPNAME, trialLicenseKey, true);

                    licenseInfo.ResponseSuccess = licenseValidationResponse.success;
                    licenseInfo.ResponseMessage = licenseValidationResponse.message;

                    GetLicenseInfo(licenseValidationResponse.signedLicense?.licenseDetails, ref licenseInfo);
                }

                // Both branches pass trialLicense as false, so an expired response from the trial
                // check gets the license-expired title.
                if (licenseInfo.LicenseValid == false)
                {
                    if (licenseKey != "" && licenseKey != null)
                    {
                        SetNotifyMessageBasedOnResponse(ref licenseInfo, false, notifyUser);

                        if (licenseInfo.Features != null)
                        {
                            ReadTierInfo(ref licenseInfo, licenseInfo.Features);
                        }

                        return licenseInfo;
                    }
                }
                else
                {
                    SetNotifyMessageBasedOnResponse(ref licenseInfo, false, notifyUser);

                    if (licenseInfo.Features != null)
                    {
                        ReadTierInfo(ref licenseInfo, licenseInfo.Features);
                    }

                    return licenseInfo;
                }
            }
            catch (Exception)
            { }

            if (licenseInfo.ResponseSuccess == false & notifyUser) { SetNotifyMessageBasedOnResponse(ref licenseInfo, false, notifyUser); }

            return licenseInfo;
        }

        /// <summary>
        /// Checks run in a fixed order and most return early. An invalid license fails first, and
        /// an active trial then passes with no template checks. A null template fails.
        /// Personal-tier rules for non-sample templates come next, then the admin check and the
        /// standalone or template-tier checks, where a later check can overwrite an earlier
        /// message.
        /// </summary>
        public static LicenseTierandAdminStatus ValidateLicenseTierandAdminStatus(Template template, bool adminApp, ref VersaNoteLicenseInfo versaNoteLicenseInfo, bool standaloneApp = false)
        {
            LicenseTierandAdminStatus output = new LicenseTierandAdminStatus();

            output.Valid = true;

            // With no server message, the registry is read to choose a message: no stored trial
            // key asks the user to start a trial, otherwise the text says the license could not be
            // retrieved.
            if (!versaNoteLicenseInfo.LicenseValid)
            {
                
                output.Valid = false;
                if (versaNoteLicenseInfo.ResponseMessage == "" || versaNoteLicenseInfo.ResponseMessage == null)
                {
                    if (!VersaNoteLicenseManager.HasTrialBeenActivated(VersaNoteLicenseManager.GetLicenseKeys()))
                    {
                        output.message = StandardMessages.TrialActivationMessage;
                        return output;
                    }

                    output.message = StandardMessages.LicenseCheckMessage;
                }
                else
                {
                    output.message = versaNoteLicenseInfo.ResponseMessage;
                }

                return output;
            }

            if (versaNoteLicenseInfo.ActiveTrial) { output.Valid = true; return output; }

            if (template == null)
            {
                output.Valid = false;
                output.message = StandardMessages.TemplateNotFound;
                return output;
            }

            // Personal-tier rules: a non-empty LockLicense must equal the purchased key stored in
            // the registry. The two XIDs below are refused outright, each with a message naming
            // the tier the code ties to it.
            if (versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Personal
                && template.TemplateID != VersaNoteLicenseManager.SAMPLE_ID)
            {
                LicenseKeys licenseKeys = GetLicenseKeys();

                if (template.LockLicense != null)
                {
                    if (template.LockLicense != "" && template.LockLicense != licenseKeys.PurchKey)
                    {
                        output.Valid = false;

                        output.message = StandardMessages.LicenseLockMessage;
                        return output;
                    }
                }
               

                if (template.TemlateXID == "qf17p86")
                {
                    output.Valid = false;
                    output.message = StandardMessages.InvalidLicenseMessage(PurchasedLicenseTier.Professional.ToString(), versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier);
                    return output;
                }

                if (template.TemlateXID == "n69ff0")
                {
                    output.Valid = false;
                    output.message = StandardMessages.InvalidLicenseMessage(PurchasedLicenseTier.Enterprise.ToString(), versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier);
                    return output;
                }
            }

            // Admin apps need the Admin flag unless the tier is Personal, which skips this test.
            // The floating hint is added only for LIC type, which also covers admin leases mapped
            // to LIC. If the admin test passes, the Enterprise XID template still needs the
            // Enterprise tier.
            if (adminApp)
            {
                if (versaNoteLicenseInfo.PurchasedLicenseInfo.Admin == false && versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier != PurchasedLicenseTier.Personal)
                {
                    output.Valid = false;
                    output.message = StandardMessages.NoAdminMessage;
                    if (versaNoteLicenseInfo.Type == LicenseType_e.LIC) { output.message += " " + StandardMessages.AdminFloating; }
                }
                else if (versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier !=
                    PurchasedLicenseTier.Enterprise && template.TemlateXID == "n69ff0")
                {
                    output.Valid = false;
                    output.message = StandardMessages.InvalidLicenseMessage(PurchasedLicenseTier.Enterprise.ToString(), versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier);
                }
            }

            // The standalone path refuses the Personal tier and skips the template tier checks.
            // The other path accepts the sample template and otherwise requires an exact tier
            // match. For example, a Professional license on the Enterprise XID template fails, and
            // so does an Enterprise license on the Professional XID template.
            if (standaloneApp)
            {
                if (versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Personal)
                {
                    output.Valid = false;
                    output.message = StandardMessages.StandAlone;
                }
            }
            else
            {
                if (template.TemplateID == SAMPLE_ID)
                {
                    output.Valid = true;
                }
                else
                {
                    if (template.TemlateXID == "n69ff0" && versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier != PurchasedLicenseTier.Enterprise)
                    {
                        output.Valid = false;
                        output.message = StandardMessages.InvalidLicenseMessage(PurchasedLicenseTier.Enterprise.ToString(), versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier);
                    }
                    else if (template.TemlateXID == "qf17p86" && versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier != PurchasedLicenseTier.Professional)
                    {
                        output.Valid = false;
                        output.message = StandardMessages.InvalidLicenseMessage(PurchasedLicenseTier.Professional.ToString(), versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Admin and API are only ever set to true here, never cleared. Features match as whole
        /// elements. PER selects Personal with limits; otherwise PRO is checked before ENT, so a
        /// list holding both gives Professional, and a list with neither leaves the tier unchanged.
        /// </summary>
        private static void ReadTierInfo(ref VersaNoteLicenseInfo versaNoteLicenseInfo, string[] features)
        {
            //License info retreived from license.lic file you must do a little bit of extra work to translate it into something useful

            if (features.Contains("ADMIN")) { versaNoteLicenseInfo.PurchasedLicenseInfo.Admin = true; }
            if (features.Contains("API")) { versaNoteLicenseInfo.PurchasedLicenseInfo.API = true; }

            if (features.Contains("PER"))
            {
                versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier = PurchasedLicenseTier.Personal;

                string NoteLimit = "";
                string CatLimit = "";

                // Matching is case-insensitive, and the last matching feature wins.
                for (int i = 0; i < features.Length; i++)
                {
                    if (features[i].ToUpper().Contains(NOTELIMTXT)) { NoteLimit = features[i]; }
                    if (features[i].ToUpper().Contains(CATLIMTXT)) { CatLimit = features[i]; }
                }

                // The defaults stay when a limit feature is missing or malformed. An empty string
                // makes Substring throw, and XNLIM5 matches but slices off M5, which fails to
                // parse; both exceptions are swallowed. A lower-case nlim25 still gives 25.
                versaNoteLicenseInfo.PurchasedLicenseInfo.NoteLimit = 10;
                versaNoteLicenseInfo.PurchasedLicenseInfo.CategoryLimit = 3;

                try
                {
                    versaNoteLicenseInfo.PurchasedLicenseInfo.NoteLimit =
                        System.Convert.ToInt32(NoteLimit.Substring(NOTELIMTXT.Length, NoteLimit.Length - NOTELIMTXT.Length));
                }
                catch (Exception) { }

                try
                {
                    versaNoteLicenseInfo.PurchasedLicenseInfo.CategoryLimit =
                        System.Convert.ToInt32(CatLimit.Substring(CATLIMTXT.Length, CatLimit.Length - CATLIMTXT.Length));
                }
                catch (Exception) { }
            }
            else
            {
                if (features.Contains("PRO")) { versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier = PurchasedLicenseTier.Professional; return; }
                if (features.Contains("ENT")) { versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier = PurchasedLicenseTier.Enterprise; }
            }
        }

        /// <summary>
        /// Title and message are cleared first, while NotifyClickDestination and NotifyType keep
        /// their earlier values. Days remaining are written even when notifyUser is false; only the
        /// notification text depends on it.
        /// </summary>
        private void SetNotifyMessageBasedOnResponse(ref VersaNoteLicenseInfo licenseInfo, bool trialLicense, bool notifyUser)
        {
            licenseInfo.NotifyTitle = "";
            licenseInfo.NotifyMessage = "";

            if (licenseInfo.LicenseValid == true)
            {
                // Whole days, truncated. An expiry 10 days ahead warns for a purchased license,
                // since 10 ≤ 28, but not for a trial, since 10 > 7.
                int daysRemaining = (int)(System.Convert.ToDateTime(licenseInfo.Expiry) - DateTime.Now).TotalDays;

                if (licenseInfo.ActiveTrial)
                {
                    licenseInfo.TrialDaysRemaining = daysRemaining;

                    if (daysRemaining <= 7)
                    {
                        if (notifyUser)
                        {
                            licenseInfo.NotifyTitle = "Trial Expiring";
                            licenseInfo.NotifyMessage = StandardMessages.TrialExpiringMessage(daysRemaining);
                            licenseInfo.NotifyClickDestination = "https://dordafen.ca/versa-note-pricing/";
                            licenseInfo.NotifyType = NotifyType.Warning;
                        }
                    }
                }
                else
                {
                    licenseInfo.PurchDaysRemaining = daysRemaining;

                    if (daysRemaining <= 28)
                    {
                        if (notifyUser)
                        {
                            licenseInfo.NotifyTitle = "License Expiring";
                            licenseInfo.NotifyMessage = StandardMessages.LicenseExpiringMessage(daysRemaining);
                            licenseInfo.NotifyClickDestination = "https://dordafen.ca/versa-note-pricing/";
                            licenseInfo.NotifyType = NotifyType.Warning;
                        }
                    }
                }
            }
            else
            {
                // An invalid result with a null message gets no notification. A message containing
                // expired, in any case, gets the trial or license expired title according to
                // trialLicense.
                if (licenseInfo.ResponseMessage != null)
                {
                    if (licenseInfo.ResponseMessage.ToLower().Contains("expired"))
                    {
                        if (notifyUser)
                        {
                            if (trialLicense)
                            {
                                licenseInfo.NotifyTitle = StandardMessages.TrialExpiredMessage;
                                licenseInfo.NotifyMessage = "Click here to visit dordafen.ca to purchase a license.";
                                licenseInfo.NotifyClickDestination = "https://dordafen.ca/versa-note-pricing/";
                                licenseInfo.NotifyType = NotifyType.Error;
                            }
                            else
                            {
                                licenseInfo.NotifyTitle = StandardMessages.LicenseExpiredMessage;
                                licenseInfo.NotifyMessage = "Click here to visit dordafen.ca to purchase a license.";
                                licenseInfo.NotifyClickDestination = "https://dordafen.ca/versa-note-pricing/";
                                licenseInfo.NotifyType = NotifyType.Error;
                            }
                        }
                    }
                    else if (licenseInfo.Key == null && licenseInfo.LeaseId == null)
                    {
                        if (notifyUser)
                        {
                            licenseInfo.NotifyTitle = StandardMessages.LicenseError;
                            licenseInfo.NotifyMessage = licenseInfo.ResponseMessage;
                            licenseInfo.NotifyType = NotifyType.Error;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a 30-day trial, sending the embedded PEM public key with the application name
        /// and email. On success, the first returned license key is saved as the trial key before
        /// its details are copied. An empty license list or any other exception is logged when a
        /// logger is given, and the result is returned without license data.
        /// </summary>
        public async Task<VersaNoteLicenseInfo> CreateTrialKeyAsync(string applicationName, string installedVersion, string userEmail, ILogger logger = null)
        {
            VersaNoteLicenseInfo trialLicenseInfo = new VersaNoteLicenseInfo();

            try
            {
                int expiry = 30;

                string publicKey = "-----BEGIN PUBLIC KEY-----\r\n" +
                    "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAmCL6r5z5jm7l0Z5OFo2Y\r\n" +
                    "GelkhChbon2HpheNZJGo1Dl5LEu2K2oTrCFPafIWj+vqW4XjXdE7XUJ0riJ7N+i+\r\n" +
                    "Jv066RXqJbdwNK0jWOgOI5mkuGcgY0V6qQU2kgnfLwZ2gYjjpKzv4h+OT+/xwifh\r\n" +
                    "y/iOcEkZq6j/AMgmyxDeA5Tov/i8czgU3hzgPFiBAdwwvD0w90PUpK61ShnshsXQ\r\n" +
                    "N000ogpI5qC36lPFbJv02wezbLq6IClMNg76J9b1r7OJ42f5cy52oL0T/vU003Qg\r\n" +
                    "9xcstCvn9+48koJY34P5bOIQcZfBp49MsUgOx3D7ENd5+aVBoaDl5pktfxzshxfe\r\n" +
                    "FwIDAQAB\r\n" +
                    "-----END PUBLIC KEY-----\r\n";

                LicenseResponse licenseResponse = await _licenseClient.CreateTrialAsync(applicationName, userEmail, publicKey, expiry);

                if (licenseResponse.success)
                {
                    trialLicenseInfo.Key = licenseResponse.licenses[0].key;
                    SetLicenseKey(true, trialLicenseInfo.Key);

                    GetLicenseInfo(licenseResponse.licenses[0], ref trialLicenseInfo);
                }
                else
                {
                    // A failed request sets the notification fields directly; ResponseSuccess and
                    // ResponseMessage stay at their defaults.
                    trialLicenseInfo.NotifyTitle = "Versa Note Trial Activation Error";
                    trialLicenseInfo.NotifyMessage = licenseResponse.message;
                }
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "An error occurred");
            }
            finally
            {
                // Log.CloseAndFlush acts on Serilog's static Log.Logger, not on the logger
                // argument, and runs only when a logger was passed.
                if (logger != null) { Log.CloseAndFlush(); }
            }

            return trialLicenseInfo;
        }

        /// <summary>
        /// Tries four sources in order and returns the first non-empty value: the stored UserEmail
        /// value, the first identity under the first Office subkey, the name of the first
        /// IdentityCRL subkey, and the current user principal's directory email. Each source has
        /// its own try, so a missing key or an empty subkey list moves on to the next. An empty
        /// string is returned if all four fail.
        /// </summary>
        public static string GetUserEmail()
        {
            string email = "";

            try
            {
                using (RegistryKey reg =
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\DordaFen\" + APPNAME))
                {
                    // Opened through Registry.CurrentUser rather than the explicit 64-bit view
                    // used elsewhere in the class. A missing value makes ToString throw, which
                    // falls through to the next source.
                    email = reg.GetValue(USEREMAIL).ToString();

                    if (email != null && email != "") { return email; }
                }
            }
            catch (Exception) { }

            try
            {
                using (RegistryKey reg =
                Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office"))
                {
                    RegistryKey profiles =
                        reg.OpenSubKey(reg.GetSubKeyNames()[0] +
                        @"\Common\Identity\Identities");

                    string firstProfile =
                        profiles.GetSubKeyNames()[0];

                    RegistryKey key =
                        profiles.OpenSubKey(firstProfile);

                    email =
                        (string)key.GetValue("EmailAddress");
                }

                if (email != null && email != "") { return email; }
            }
            catch (Exception) { }

            try
            {
                using (RegistryKey reg =
                    Registry.CurrentUser.OpenSubKey(
                        @"Software\Microsoft\IdentityCRL\UserExtendedProperties"))
                {
                    // The subkey name itself is taken as the email address.
                    email = reg.GetSubKeyNames()[0];
                }

                if (email != null && email != "") { return email; }
            }
            catch (Exception) { }

            try
            {
                // Any exception from the directory lookup falls through to the empty result.
                email = UserPrincipal.Current.EmailAddress;

                if (email != null && email != "") { return email; }
            }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// Any read failure, including an empty or missing path, yields an empty string.
        /// </summary>
        public static string LoadPublicKey(string keyPath)
        {
            string publicKey = "";

            try
            {
                publicKey = System.IO.File.ReadAllText(keyPath);
            }
            catch (Exception) { }

            return publicKey;
        }

        /// <summary>
        /// An exception from the client becomes the response message, and success keeps the value
        /// the new RequestResponse had, so callers always get an info object. Only a successful
        /// response goes through GetLeaseInfo; the notification step always runs.
        /// </summary>
        public async Task<VersaNoteLicenseInfo> RequestLeaseAsync(string customerId, string licenseKey, bool preferAdmin = false)
        {
            RequestResponse response = new RequestResponse();

            try
            {
                response = await _licenseClient.RequestLicenseAsync(APPNAME, licenseKey, customerId, _licenseFileLocation, preferAdmin);

            }
            catch (Exception ex)
            {
                response.message = ex.Message;
            }

            VersaNoteLicenseInfo licenseInfo = new VersaNoteLicenseInfo()
            {
                ResponseMessage = response.message,
                ResponseSuccess = response.success
            };

            if (response.success == true)
            {
                GetLeaseInfo(response.lease, ref licenseInfo);
            }

            SetNotifyMessageBasedOnResponse(ref licenseInfo, false, true);

            return licenseInfo;
        }

        /// <summary>
        /// Uses only LeaseId. Results from non-lease calls carry an empty or null LeaseId here.
        /// </summary>
        public async Task<ReleaseResponse> ReleaseLeaseAsync(VersaNoteLicenseInfo licenseInfo)
        {
            return await _licenseClient.ReleaseAsync(licenseInfo.LeaseId);
        }

        /// <summary>
        /// Creates the subkey if needed. Failures are swallowed, so the caller gets no signal when
        /// the email was not saved.
        /// </summary>
        public static void StoreUserEmail(string emailAddress)
        {
            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                string keyString = $"SOFTWARE\\DordaFen\\{APPNAME}";

                rk = rk.CreateSubKey(keyString);
                rk.SetValue(USEREMAIL, emailAddress);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends a notice to a fixed mailbox over SMTP on port 587 with TLS, with the user's
        /// address in the subject and the installed version in the body. SendAsync returns before
        /// the mail is sent, so the catch only sees errors raised while starting; later failures
        /// surface through SmtpClient's SendCompleted event.
        /// </summary>
        public static void SendActivationEmail(string userEmailAddress, string installedVersion)
        {
            SmtpClient client = new SmtpClient("smtp.gmail.com");

            client.Port = 587;

            client.Credentials = new NetworkCredential("dordafen.ca@gmail.com", "<SMTP_PASSWORD>");

            client.EnableSsl = true;

            try
            {
                client.SendAsync("dordafen.ca@gmail.com", "dordafen.ca@gmail.com", $"*** Versa Note Trial Activation: {userEmailAddress}", $"Installed Version: {installedVersion}", null);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Fields are null when the registry values are absent, which is how GetLicenseKeys leaves
    /// them.
    /// </summary>
    public struct LicenseKeys
    {
        public string TrialKey;
        public string PurchKey;
    }

    /// <summary>
    /// Result of ValidateLicenseTierandAdminStatus. Several passing paths leave message unset.
    /// </summary>
    public struct LicenseTierandAdminStatus
    {
        public bool Valid;
        public string message;
    }

    public struct NewLicenseInfo
    {
        public string LicenseKey;
        public bool KeyCreated;
        public bool Admin;
        public string NotifyTitle;
        public string NotifyMessage;
    }

    public enum NotifyType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Filled by ReadTierInfo. NoteLimit and CategoryLimit are set only for the Personal tier and
    /// stay zero otherwise.
    /// </summary>
    public struct PurchasedLicenseInfo
    {
        public PurchasedLicenseTier PurchasedLicenseTier;
        public bool Admin;
        public bool API;
        public int NoteLimit;
        public int CategoryLimit;
    }
}
