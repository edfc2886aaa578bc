/*
 * Reads and writes values under one fixed per-user registry subkey in the 64-bit registry view.
 * Any exception is swallowed, so registry failures never reach callers.
 */
using Microsoft.Win32;
using System;

namespace StandAlone
{
    public class AppSettings
    {
        public const string APPNAME = "Versa Note";

        public static string GetRegValue(string regKey)
        {
            string regValue = "";
            try
            {
                RegistryKey software = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // OpenSubKey opens read-only and returns null when the subkey does not exist. In
                // that case the empty default is returned.
                software = software.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note");
                if (software != null)
                {
                    // A missing value name gives null, not the empty default. A non-string value
                    // makes the cast throw, which leaves the empty default.
                    regValue = (string)software.GetValue(regKey);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return regValue;
        }

        public static void SetRegValue(string regKey, string regValue, RegistryValueKind valueType = RegistryValueKind.String)
        {
            try
            {
                RegistryKey software = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // CreateSubKey opens the subkey writable, or creates it if it is absent, so the
                // first write needs no setup.
                RegistryKey subkey = software.CreateSubKey(@"SOFTWARE\DordaFen\Versa Note");
                subkey.SetValue(regKey, regValue, valueType);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
