/*
 * Reads single values from the product's per-user registry key, or from its Admin subkey when
 * admin is true, and converts them to bool or string. Both readers swallow every error and fall
 * back to false or an empty string, so callers cannot tell a missing value from a failed read.
 * StandardMessages holds the fixed user-facing texts and builds the few that need a tier name or a
 * day count.
 */
using Microsoft.Win32;

namespace VersaNoteLicense
{
    /// <summary>
    /// Per-user settings live under HKCU\SOFTWARE\DordaFen\Versa Note; admin-only settings go in
    /// its Admin subkey.
    /// </summary>
    public static class LicenseSettings
    {
        /// <summary>
        /// Must match the constant of the same name in VersaNoteLicenseManager, since both build
        /// the same registry path from it.
        /// </summary>
        public const string APPNAME = "Versa Note";
        /// <summary>
        /// Registry value names, not paths, passed to the readers below as regKey.
        /// </summary>
        public const string ADMIN_KEY_PATH = "AdminLicenseFile";
        public const string PREFER_ADMIN_KEY = "PreferAdmin";

        /// <summary>
        /// Convert.ToBoolean maps a missing value, which is null, to false, parses strings such as
        /// True or false, and treats a nonzero DWORD as true. A string such as 1 throws
        /// FormatException, which is swallowed, so it also reads as false.
        /// </summary>
        public static bool GetBoolRegValue(string regKey, bool admin = false)
        {
            bool blnRegVal = false;
            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                string keyString = @"SOFTWARE\DordaFen\" + APPNAME;

                if (admin) { keyString += @"\Admin"; }

                rk = rk.OpenSubKey(keyString);

                if (rk != null)
                {
                    blnRegVal = System.Convert.ToBoolean(rk.GetValue(regKey));
                }
            }
            catch (System.Exception) { }

            return blnRegVal;
        }

        /// <summary>
        /// Convert.ToString turns a missing value into an empty string and a DWORD into its decimal
        /// text, so a stored 1 becomes "1".
        /// </summary>
        public static string GetRegValue(string regKey, bool admin = false)
        {
            string regVal = "";
            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                string keyString = @"SOFTWARE\DordaFen\" + APPNAME;

                if (admin) { keyString += @"\Admin"; }

                rk = rk.OpenSubKey(keyString);

                if (rk != null)
                {
                    regVal = System.Convert.ToString(rk.GetValue(regKey));
                }
            }
            catch (System.Exception) { }

            return regVal;
        }
    }

    /// <summary>
    /// Static texts shown to the user. The methods below fill in a tier name or a day count.
    /// </summary>
    public static class StandardMessages
    {
        public const string AdminFloating = "To enable admin privileges, enable the 'Prefer Admin' option.";
        public const string NoAdminMessage = "The license registered to this workstation does not have admin privileges. You will not be able to save changes to the template.";
        public const string LicenseLockMessage = "The selected template file is locked to another license.\r\n\r\nFor help accessing this template, please visit https://dordafen.ca for more info and to contact support.";
        public const string LicenseCheckMessage = "License information could not be retrieved form the DordaFen server - save has been disabled";
        public const string TrialActivationMessage = "No active license found. To activate trial, open Versa Note in SolidWorks.";
        public const string NoteLimitMessage = "You have reached the maximum note limit for your license.";
        public const string CategoryLimitMessage = "You have reached the maximum category limit for your license.";
        public const string InvalidTiermessage = "Invalid Versa Note license";
        public const string LicenseError = "License Error";
        public const string TrialExpiredMessage = "Your free trial has expired.";
        public const string LicenseExpiredMessage = "Your Versa Note license has expired.";

        public const string LicenseCheckErrorMessage = "Unable to contact license server";
        public const string TemplateNotFound = "Template not found - unable to validate license tier";
        public const string StandAlone = "Versa Note Desktop is only available to Professional and Enterprise license users";
        public const string ContactServer = "Contacting server...";

        //Lease Mesasges
        public const string InvalidLicenseFile = "A valid license was not found. Click 'Activate' to register the license to this workstation, check internet connection or try again later.";
        public const string LicenseFileNotFound = "License file not found at specified path. Please check the path specified in the notes template file and try again.";
        public const string AdminLicenseFileMissingDetails = "Admin license file not found at specified path. Please check the path and try again.";

        /// <summary>
        /// Uses an when the template tier name starts with e in either case, so Enterprise gives an
        /// Enterprise. The registered tier is printed with its enum name, and an empty templateTier
        /// makes Substring throw.
        /// </summary>
        public static string InvalidLicenseMessage(string templateTier, PurchasedLicenseTier licenseTier)
        {
            string article = "a";
            if (templateTier.Substring(0, 1).ToLower() == "e") { article = "an"; }
            return "The selected template has been saved with " + article + " " + templateTier +
                " license, but a " + licenseTier.ToString() +
                " license is registered to this workstation.\r\n\r\n" +
                "Click here to visit https://dordafen.ca for more info and to contact support for help accessing this template.";
        }

        /// <summary>
        /// The day count is inserted as given. The caller truncates it, so an expiry half a day
        /// away reads 0 days.
        /// </summary>
        public static string TrialExpiringMessage(int days)
        {
            return "Your free trial of Versa Note expires in " + days + " days. Click here to visit dordafen.ca to continue enjoying this product.";
        }

        public static string LicenseExpiringMessage(int days)
        {
            return "Your Versa Note license will expire in " + days + " days. Click here to visit dordafen.ca to continue enjoying this product.";
        }
    }
}
