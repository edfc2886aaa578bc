/*
 * Tracks how often an application runs in each license state, keeping its counters, last load time
 * and last report date as values in one per-application registry subkey under the current user. It
 * also mails a usage report through Gmail SMTP. GetUsageCounter, IncrementUsageCounter,
 * StoreLastLoadTime and StoreLastUsageReportDate create that subkey when it is missing. The two
 * counter methods also seed the report date with the current time at that point, so an automatic
 * report first becomes due a month after the subkey appears. SendUsageStats reads the stored date
 * through GetLastUsageReportDate and, after it queues a mail, writes a new date through
 * StoreLastUsageReportDate.
 */
using System;
using System.Net;
using System.Net.Mail;
using Microsoft.Win32;
using System.IO;
using VersaNoteLicense;
using System.Windows.Forms;

namespace VersaNoteLicense
{
    /// <summary>
    /// Keeps per-application usage counters, the last load time and the last report date under
    /// HKCU\SOFTWARE\DordaFen\&lt;applicationName&gt;\Diagnostics, and mails them to the vendor.
    /// </summary>
    public class UsageStats
    {
        /// <summary>
        /// Names of the registry values that hold the four counters. Each is stored as a decimal
        /// string, not as a DWORD.
        /// </summary>
        const string ADMIN_COUNTER_KEY = "acount_val";
        const string PURCH_COUNTER_KEY = "rcount_val";
        const string TRIAL_COUNTER_KEY = "ncount_val";
        const string NO_LICENSE_COUNTER_KEY = "ucount_val";
        const string LAST_LOAD_TIME = "last_load_time";
        const string DIAG_KEY = "Diagnostics";
        const string LAST_USAGE_REPORT_DATE = "LastUsageReport";

        private static string usageStats;

        /// <summary>
        /// Selects which counter value GetUsageCounter and IncrementUsageCounter read or write.
        /// </summary>
        public enum UsageType
        {
            Admin,
            NoLicense,
            Purch,
            Trial
            
        }

        /// <summary>
        /// Returns the stored count for one license state. It gives 0 when the value is absent or
        /// unparsable, and also when any registry step throws, because the catch swallows every
        /// exception.
        /// </summary>
        public static int GetUsageCounter(UsageType usageType, string applicationName)
        {
            try
            {
                string usageCounter = "";
                if (usageType == UsageType.Admin)
                {
                    usageCounter = ADMIN_COUNTER_KEY;
                }
                else if (usageType == UsageType.Trial)
                {
                    usageCounter = TRIAL_COUNTER_KEY;
                }
                else if (usageType == UsageType.Purch)
                {
                    usageCounter = PURCH_COUNTER_KEY;
                }
                else if (usageType == UsageType.NoLicense)
                {
                    usageCounter = NO_LICENSE_COUNTER_KEY;
                };
                // If the value exists but is not a string, the cast below throws and the method
                // returns 0. If it is missing, the cast yields null and TryParse leaves usageCount
                // at 0.
                int usageCount = 0;

                RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey elKey;
                elKey = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName + @"\" + DIAG_KEY, false);
                // First use creates the Diagnostics subkey and stamps the report date. If the
                // application key itself is absent, the inner OpenSubKey returns null, the next
                // call throws, and the catch returns 0.
                if (elKey == null)
                {
                    hklm = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName, true);
                    elKey = hklm.CreateSubKey(DIAG_KEY, true);
                    elKey.SetValue(LAST_USAGE_REPORT_DATE, DateTime.Now);
                }

                string usageCountStr = (string)elKey.GetValue(usageCounter);

                int.TryParse(usageCountStr, out usageCount);

                return usageCount;
            }
            catch
            {

            };

            return 0;
        }


        /// <summary>
        /// Reads a counter and writes it back one higher, for example "41" becomes "42". A missing
        /// or unparsable value counts as 0, so the first call writes "1". Every failure is
        /// swallowed.
        /// </summary>
        public static void IncrementUsageCounter(UsageType usageType, string applicationName)
        {
            try
            {
                string usageCounter = "";
                if (usageType == UsageType.Admin)
                {
                    usageCounter = ADMIN_COUNTER_KEY;
                }
                else if (usageType == UsageType.Trial)
                {
                    usageCounter = TRIAL_COUNTER_KEY;
                }
                else if (usageType == UsageType.Purch)
                {
                    usageCounter = PURCH_COUNTER_KEY;
                }
                else if (usageType == UsageType.NoLicense)
                {
                    usageCounter = NO_LICENSE_COUNTER_KEY;
                };

                int usageCount = 0;
                RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey elKey;
                // The subkey is opened writable here, unlike in GetUsageCounter, because SetValue
                // follows.
                elKey = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName + @"\" + DIAG_KEY, true);
                if (elKey == null)
                {
                    hklm = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName, true);
                    elKey = hklm.CreateSubKey(DIAG_KEY, true);
                    elKey.SetValue(LAST_USAGE_REPORT_DATE, DateTime.Now);
                }

                string usageCountStr = (string)elKey.GetValue(usageCounter);

                int.TryParse(usageCountStr, out usageCount);
                elKey.SetValue(usageCounter, (usageCount + 1).ToString());
            }
            catch
            {

            }; return;
        }


        /// <summary>
        /// Saves the caller's text with " ms" appended. This method has no catch, so a missing
        /// application key surfaces as an exception to the caller.
        /// </summary>
        public static void StoreLastLoadTime(string lastOpenTime, string applicationName)
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey elKey;
            elKey = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName + @"\" + DIAG_KEY, true);
            if (elKey == null)
            {
                hklm = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName, true);
                elKey = hklm.CreateSubKey(DIAG_KEY, true);
            }

            elKey.SetValue(LAST_LOAD_TIME, lastOpenTime + " ms");
        }

        /// <summary>
        /// Attaches the optional template and every .txt file from the application's local app-data
        /// folder. The body lists the installed version and the trial, purchased and admin
        /// counters, plus any issue text. The mail goes out only when the Diagnostics subkey exists
        /// and either a month has passed since the last report or userClickSend is true.
        /// </summary>
        public static void SendUsageStats(string applicationName, bool userClickSend = false, bool doNotContact = false, string issueDetails = "", string templatePath = "")
        {
            string companyName = "DordaFen";

            MailMessage mail = new MailMessage();
            SmtpClient SmtpServer = new SmtpClient("smtp.gmail.com");
            mail.From = new MailAddress("usage-reports@mailer.example");
            mail.To.Add("usage-reports@mailer.example");

            String diagsPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                companyName, applicationName);

         

            try
            {
                // A failed template attachment is ignored so that the diagnostic files are still
                // tried. If the folder is missing, GetFiles throws and the outer catch skips every
                // file attachment.
                if (templatePath != "")
                {
                    try
                    {
                      
                        Attachment attachment = new Attachment(templatePath);
                        mail.Attachments.Add(attachment);
                    }
                    catch (Exception ex){

                    }
                }

                foreach (string path in Directory.GetFiles(diagsPath))
                {
                    // The match is case-sensitive, so a file ending in ".TXT" is not attached.
                    if (path.EndsWith(".txt"))
                    {
                        Attachment attach = new Attachment(path);
                        mail.Attachments.Add(attach);
                    }
                }

            }
            catch (Exception ex)
            {

            }



            SmtpServer.Port = 587;
            SmtpServer.Credentials = new System.Net.NetworkCredential("usage-reports@mailer.example", "SMTP_PASSWORD_PLACEHOLDER");
            SmtpServer.EnableSsl = true;


            RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey elKey = regKey.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName + @"\" + DIAG_KEY);


            if (elKey != null)
            {
                mail.Body += "Installed Version: " + CheckVersion.VersionChecker.FindInstalledVersion(applicationName) + Environment.NewLine;
                mail.Body += "Trial Usage: " + (string)elKey.GetValue(TRIAL_COUNTER_KEY) + Environment.NewLine;
                mail.Body += "Purchased Usage: " + (string)elKey.GetValue(PURCH_COUNTER_KEY) + Environment.NewLine;
                mail.Body += "Admin Usage: " + (string)elKey.GetValue(ADMIN_COUNTER_KEY);

                if (issueDetails != "")
                {
                    mail.Body += Environment.NewLine + Environment.NewLine + issueDetails;
                }

                try
                {
                    // With a stored date of 15 March, the report is due from 15 April on. With no
                    // stored date, GetLastUsageReportDate returns DateTime.MinValue, so the report
                    // is due at once.
                    if (GetLastUsageReportDate(applicationName).AddMonths(1) <= DateTime.Now || userClickSend)
                    {
                        mail.Subject = applicationName + " Usage Stastics - " + VersaNoteLicenseManager.GetUserEmail();
                        if (doNotContact)
                        {
                            mail.Subject += " (DO NOT CONTACT)";
                        }
                        // SendAsync returns before delivery finishes, so the report date is stored
                        // even if the send later fails.
                        SmtpServer.SendAsync(mail, null);
                        StoreLastUsageReportDate(applicationName);
                    }

                }
                catch (Exception e)
                {
                    throw;
                }

            }

        }

        /// <summary>
        /// Parses the stored date text with the current culture. It returns DateTime.MinValue when
        /// the subkey or value is missing or the text does not parse. Registry exceptions are
        /// rethrown.
        /// </summary>
        public static DateTime GetLastUsageReportDate(string applicationName)
        {
            DateTime lastUsageReport = DateTime.MinValue;

            try
            {
                string keyName = LAST_USAGE_REPORT_DATE;

                RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey elKey = regKey.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName + @"\" + DIAG_KEY);

                if (elKey != null)
                {
                    DateTime.TryParse(Convert.ToString(elKey.GetValue(keyName)), out lastUsageReport);
                }
            }
            catch(Exception ex)
            {
                throw;
            }
            

            return lastUsageReport;
        }

        /// <summary>
        /// Writes the current time as the last report date, creating the Diagnostics subkey if
        /// needed. Errors propagate to the caller.
        /// </summary>
        public static void StoreLastUsageReportDate(string applicationName)
        {

            try
            {
                string keyName = LAST_USAGE_REPORT_DATE;


                RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey elKey;
                elKey = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName + @"\" + DIAG_KEY, true);
                if (elKey == null)
                {
                    hklm = hklm.OpenSubKey(@"SOFTWARE\DordaFen\" + applicationName, true);
                    elKey = hklm.CreateSubKey(DIAG_KEY, true);
                }

                // SetValue stores a DateTime as its ToString text in the current culture, which is
                // the form GetLastUsageReportDate parses back.
                elKey.SetValue(keyName, DateTime.Now);
            }
            catch(Exception ex)
            {
                throw;
            }

        }
    }

}
