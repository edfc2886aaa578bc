/*
 * Keeps per-application usage statistics in the current user's 64-bit registry view, under a
 * Diagnostics subkey of the application's key. It stores string counters per usage type, the last
 * run date, the last load time and the last report date. Readers that find the subkey missing
 * mostly return defaults, while the counter reader and the writers create it, and both counter
 * paths also stamp the report date when they do. The error log is read from a JSON file under
 * local application data and reshaped into one JSON array for the reporting code.
 */
using System;
using Microsoft.Win32;
using System.Net.Http;
using System.IO;
using System.Net.Mail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Analytics
{
    /// <summary>
    /// Activation and Usage go through the three-argument LogEventAsync, Install through LogEvent,
    /// and Diagnostics through the seven-argument LogEventAsync; each method throws for the other
    /// types.
    /// </summary>
    public enum LogType_e
    {
        Activation,
        Diagnostics,
        Install,
        Usage
    }

    /// <summary>
    /// Snapshot filled by GetAllUsageCounters. It has no slot for the NoLicense count or the named
    /// event counts, so those can only be read through GetUsageCounter.
    /// </summary>
    public struct UsageCounters
    {
        public int AdminCounter;
        public int PurchasedCounter;
        public int TrialCounter;
    }

    public static class UsageInfo
    {
        /// <summary>
        /// Registry value names inside the Diagnostics subkey. The four counter names are chosen by
        /// the UsageType_e switch, and every counter is stored as a decimal string.
        /// </summary>
        private const string ADMIN_COUNTER_KEY = "acount_val";
        private const string PURCH_COUNTER_KEY = "rcount_val";
        private const string TRIAL_COUNTER_KEY = "ncount_val";
        private const string NO_LICENSE_COUNTER_KEY = "ucount_val";
        /// <summary>
        /// Holds text such as "850 ms", written by StoreLastLoadTime and returned unparsed by
        /// GetLastLoadTime.
        /// </summary>
        private const string LAST_LOAD_TIME = "last_load_time";
        /// <summary>
        /// Written from DateTime.Now as text in the current culture's format, and read back by
        /// GetLastTrialRunDate with that culture's parsing.
        /// </summary>
        private const string LAST_RUN_DATE = "LastRunDate";
        /// <summary>
        /// Each application's log.json sits in a subfolder of this folder, named after the
        /// application.
        /// </summary>
        private static readonly string baseLogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Larkspur Labs";
        /// <summary>
        /// Name of the subkey beneath the application's own key that holds every value named above.
        /// </summary>
        public const string DIAG_KEY = "Diagnostics";
        /// <summary>
        /// Stamped with the current time when a counter method creates the Diagnostics subkey, and
        /// by StoreLastUsageReportDate. LogEventAsync waits 14 days past it and SendUsageStats one
        /// month.
        /// </summary>
        private const string LAST_USAGE_REPORT_DATE = "LastUsageReport";
        private static string usageStats;

        /// <summary>
        /// Returns a struct of usage counters for the specified application
        /// </summary>
        public static UsageCounters GetAllUsageCounters(string applicationName)
        {
            // Walks every enum value, but only the Admin, Trial and Purch cases are filled. Each
            // GetUsageCounter call opens the registry on its own, so a missing subkey is created
            // by the first call.
            UsageCounters usageCounters = new UsageCounters();
            foreach (UsageType_e usageEnum in Enum.GetValues(typeof(UsageType_e)))
            {
                switch (usageEnum)
                {
                    case UsageType_e.Admin:
                        usageCounters.AdminCounter = GetUsageCounter(usageEnum, applicationName);
                        break;
                    case UsageType_e.Trial:
                        usageCounters.TrialCounter = GetUsageCounter(usageEnum, applicationName);
                        break;
                    case UsageType_e.Purch:
                        usageCounters.PurchasedCounter = GetUsageCounter(usageEnum, applicationName);
                        break;
                }
            }
            return usageCounters;
        }

        public static int GetUsageCounter(UsageType_e usageType, string applicationName)
        {
            try
            {
                // The first four types map to fixed value names. Any other type is stored under
                // its own enum name, for example MacroLaunch under the value "MacroLaunch".
                string keyName = "";
                switch (usageType)
                {
                    case UsageType_e.Admin:
                        keyName = ADMIN_COUNTER_KEY;
                        break;
                    case UsageType_e.Trial:
                        keyName = TRIAL_COUNTER_KEY;
                        break;
                    case UsageType_e.Purch:
                        keyName = PURCH_COUNTER_KEY;
                        break;
                    case UsageType_e.NoLicense:
                        keyName = NO_LICENSE_COUNTER_KEY;
                        break;
                    default:
                        keyName = usageType.ToString();
                        break;
                }

                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}", false);
                // A missing Diagnostics subkey is created here even though this is a read, and the
                // report date is stamped at the same moment. If the application key itself is
                // missing, OpenSubKey returns null, the next line throws, and the catch returns 0.
                if (rk == null)
                {
                    localKey = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}", true);
                    rk = localKey.CreateSubKey(DIAG_KEY, true);
                    rk.SetValue(LAST_USAGE_REPORT_DATE, DateTime.Now);
                }
                // The cast expects the string form written by IncrementUsageCounter. A missing
                // value gives null, so TryParse leaves 0. A value of another registry type makes
                // the cast throw, which also yields 0 through the catch. A stored "41" returns 41.
                string counter = (string)rk.GetValue(keyName);
                int counterValue = 0;
                int.TryParse(counter, out counterValue);
                return counterValue;
            }
            catch { }
            return 0;
        }

        public static string GetErrorLogText(string applicationName)
        {
            string errorLogText = "";
            string logPath = Path.Combine(baseLogPath, applicationName, "log.json");

            // A missing log gives an empty string. Copy, read and parse failures are not caught
            // here and reach the caller.
            if(File.Exists(logPath))
            {
                string newLogPath = logPath + "_copy";

                //Create copy of log.json in case error file is written to and error is thrown
                File.Copy(logPath, newLogPath, true);

                StreamReader sreader = new StreamReader(newLogPath);

                errorLogText = sreader.ReadToEnd();
                sreader.Close();
                // The copy is removed right after reading, so only the original log stays on disk.
                File.Delete(newLogPath);

                // Each logged object is read in turn and the objects are collected into one
                // array. For example, "{a}{b}" becomes "[{a},{b}]".
                JArray entries = new JArray();
                // SupportMultipleContent lets the reader continue past the end of the first
                // top-level object. DateParseHandling.None keeps timestamps as their raw strings,
                // so they land unchanged in ErrorJSON's string fields.
                using (JsonTextReader jreader = new JsonTextReader(new StringReader(errorLogText)) { SupportMultipleContent = true, DateParseHandling = DateParseHandling.None })
                {
                    while (jreader.Read())
                    {
                        entries.Add(JToken.ReadFrom(jreader));
                    }
                }
                // Formatting.None gives a single-line array. A log file that exists but is empty
                // yields "[]".
                errorLogText = entries.ToString(Formatting.None);
            }
            
            return errorLogText;
        }

        public static void DeleteJSONerrorLog(string applicationName)
        {
            string logPath = Path.Combine(baseLogPath, applicationName, "log.json");
            // File.Delete does not throw for a missing file, and any other failure, such as a
            // locked log, is ignored.
            try { File.Delete(logPath); }
            catch (Exception) { }
        }

        public static string GetLastLoadTime(string applicationName)
        {
            string lastLoadTime = "";
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}", false);
            // A missing subkey or value yields an empty string, and a read failure inside the try
            // does too.
            if (rk != null)
            {
                try
                {
                    object lastLoadTimeValue = rk.GetValue(LAST_LOAD_TIME);
                    if (lastLoadTimeValue != null)
                    {
                        lastLoadTime = lastLoadTimeValue.ToString();
                    }
                }
                catch (Exception) { }
            }
            return lastLoadTime;
        }

        public static void IncrementUsageCounter(UsageType_e usageType, string applicationName)
        {
            try
            {
                string keyName = "";
                switch (usageType)
                {
                    case UsageType_e.Admin:
                        keyName = ADMIN_COUNTER_KEY;
                        break;
                    case UsageType_e.Trial:
                        keyName = TRIAL_COUNTER_KEY;
                        break;
                    case UsageType_e.Purch:
                        keyName = PURCH_COUNTER_KEY;
                        break;
                    case UsageType_e.NoLicense:
                        keyName = NO_LICENSE_COUNTER_KEY;
                        break;
                    default:
                        keyName = usageType.ToString();
                        break;
                }

                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // Opened writable here, unlike the read path, because the counter is written back
                // below.
                RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}", true);
                if (rk == null)
                {
                    localKey = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}", true);
                    rk = localKey.CreateSubKey(DIAG_KEY, true);
                    rk.SetValue(LAST_USAGE_REPORT_DATE, DateTime.Now);
                }

                // Records the run date on every increment, before the counter is read. A failure
                // there also skips the increment, because both share this try.
                StoreLastLoadDate(applicationName);
                string counter = (string)rk.GetValue(keyName);
                int counterValue = 0;
                int.TryParse(counter, out counterValue);
                // Stored back as a string so GetUsageCounter's cast succeeds. For example, "41"
                // becomes "42", and a missing or unparsable value restarts the count at "1".
                rk.SetValue(keyName, (counterValue + 1).ToString());
            }
            catch { }
        }

        /// <summary>
        /// This method has no try, unlike the counter methods, so registry failures reach the
        /// caller. Creating the subkey here does not stamp the report date.
        /// </summary>
        public static void StoreLastLoadTime(string lastOpenTime, string applicationName)
        {
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}", true);
            if (rk == null)
            {
                localKey = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}", true);
                rk = localKey.CreateSubKey(DIAG_KEY, true);
            }
            // The unit is appended to lastOpenTime, so "850" is kept as "850 ms".
            rk.SetValue(LAST_LOAD_TIME, lastOpenTime + " ms");
        }

        /// <summary>
        /// Called only from IncrementUsageCounter. The value is DateTime.Now as interpolated text
        /// in the current culture's format.
        /// </summary>
        private static void StoreLastLoadDate(string applicationName)
        {
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}", true);
            if (rk == null)
            {
                localKey = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}", true);
                rk = localKey.CreateSubKey(DIAG_KEY, true);
            }

            rk.SetValue(LAST_RUN_DATE, $"{DateTime.Now}");
        }
        
        public static DateTime GetLastTrialRunDate(string applicationName)
        {
            // Returns DateTime.MinValue when the subkey or value is missing, when the value is an
            // empty string, or when it does not parse, since TryParse writes MinValue on failure.
            // The catch only rethrows.
            DateTime LastRunDate = DateTime.MinValue;
            try
            {
                string dateName = LAST_RUN_DATE;

                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}");
                if (rk != null)
                {
                    object dateValueObject = rk.GetValue(dateName);
                    if (dateValueObject != null && !dateValueObject.Equals(""))
                    {
                        DateTime.TryParse(dateValueObject.ToString(), out LastRunDate);
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
            return LastRunDate;

        }

        public static DateTime GetLastUsageReportDate(string applicationName)
        {

            // Has the same fallbacks as GetLastTrialRunDate, except that empty text is not checked
            // separately and falls through TryParse to MinValue. An application that was never
            // stamped therefore counts as overdue for a report.
            DateTime LastRunDate = DateTime.MinValue;
            try
            {
                string dateName = LAST_USAGE_REPORT_DATE;

                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}");
                if (rk != null)
                {
                    object dateValueObject = rk.GetValue(dateName);
                    if (dateValueObject != null)
                    {
                        DateTime.TryParse(dateValueObject.ToString(), out LastRunDate);
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
            return LastRunDate;
        }

        public static void StoreLastUsageReportDate(string applicationName)
        {
            try
            {
                string dateName = LAST_USAGE_REPORT_DATE;

                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey rk = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}\{DIAG_KEY}", true);
                if (rk == null)
                {
                    localKey = localKey.OpenSubKey($@"SOFTWARE\Larkspur Labs\{applicationName}", true);
                    rk = localKey.CreateSubKey(DIAG_KEY, true);
                }
                // SetValue stores the DateTime as its string form, which GetLastUsageReportDate
                // parses back. Any failure propagates to the caller.
                rk.SetValue(dateName, DateTime.Now);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// GetAllUsageCounters reads only Admin, Trial and Purch from this list. Renaming any
        /// member from GlobalNew down changes the registry value it is counted under, so counts
        /// already stored under the old name stop being read.
        /// </summary>
        public enum UsageType_e
        {
            Admin,
            NoLicense,
            Purch,
            Trial,
            // Named by the add-in and the admin program (update checks, licence errors); each is
            // counted under its own name.
            GlobalNew,
            GlobalCopy,
            GlobalMigrate,
            LicenseError,
            LicenseKeyInformationUpdated,
            TemplateLoaded,
            MacroLaunch,
            EditorLaunch
        }
    }
}
