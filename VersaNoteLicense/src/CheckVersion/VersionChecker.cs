using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace CheckVersion
{
    /// <summary>
    /// Reads the installed version of an application from its uninstall entry and the latest
    /// released version from the version feed. An empty string means not found or failed.
    /// </summary>
    public static class VersionChecker
    {
        const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Address of a plain-text file holding the latest version number, taken from the
        /// VERSANOTE_VERSION_URL environment variable. When it is not set no lookup is made.
        /// </summary>
        static readonly string _versionUrl = Environment.GetEnvironmentVariable("VERSANOTE_VERSION_URL") ?? "";

        /// <summary>
        /// DisplayVersion of the uninstall entry whose DisplayName is appName, looked for in the
        /// 64-bit and then the 32-bit view of HKLM. Returns "" when there is none.
        /// </summary>
        public static string FindInstalledVersion(string appName)
        {
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(UNINSTALL_KEY))
                    {
                        if (uninstall == null) { continue; }

                        foreach (string subKeyName in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey app = uninstall.OpenSubKey(subKeyName))
                            {
                                if (app?.GetValue("DisplayName") as string == appName)
                                {
                                    return app.GetValue("DisplayVersion") as string ?? "";
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            return "";
        }

        /// <summary>
        /// Returns "" when no feed is set, the lookup fails or the text is not a version number.
        /// </summary>
        public static async Task<string> GetLatestVersion()
        {
            if (_versionUrl == "") { return ""; }

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string latestVersion = (await client.GetStringAsync(_versionUrl)).Trim();

                    if (Version.TryParse(latestVersion, out _)) { return latestVersion; }
                }
            }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// Major.minor of the version text; text that does not parse gives 0.0.
        /// </summary>
        public static Version GetVersionWithoutPatch(string version)
        {
            if (!Version.TryParse(version, out Version parsed)) { return new Version(0, 0); }

            return new Version(parsed.Major, parsed.Minor);
        }
    }
}
