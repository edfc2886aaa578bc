/*
 * Builds analytics reports from the registry counters, the local error log, the machine's public
 * address and the newest versioned subkey under a fixed machine registry key. It posts them as
 * JSON with HTTP Basic authentication to a collection named after the log type. The usage report
 * is throttled to one post per 14 days by the report date kept in UsageInfo, while activation,
 * install and diagnostics posts go out on every call. Separate paths email the install record and
 * a plain-text usage summary with attachments over authenticated SMTP.
 */
using Newtonsoft.Json;
using VersaNoteLicense;
using System;
using CheckVersion;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;

namespace Analytics
{
    public static class VersaNoteAnalytics
    {
        /// <summary>
        /// The log type's enum name is appended as the collection. For example, LogType_e.Usage
        /// posts to "...?collection=Usage", so renaming an enum member changes where the records
        /// go. VERSANOTE_ANALYTICS_URL, when set, replaces the address.
        /// </summary>
        public static string ANALYTICS_URL = Environment.GetEnvironmentVariable("VERSANOTE_ANALYTICS_URL") ?? "https://cloud.larkspurlabs.example/new?collection=";
        /// <summary>
        /// Public-address echo service; VERSANOTE_IP_ADDRESS_URL, when set, replaces it.
        /// </summary>
        public static string IP_ADDRESS_URL = Environment.GetEnvironmentVariable("VERSANOTE_IP_ADDRESS_URL") ?? "https://ipinfo.io/ip";
        public const string APPNAME = "Versa Note";

        #region LogTypes

        /// <summary>
        /// Log an event for either Activation or Usage.
        /// Note this method version will call the async method when assigned to a task as now otherwise called synchronously for now.
        /// </summary>
        /// <param name="logType">Enum of LogType_e where either Activation or Usage</param>
        /// <param name="userEmail">Email of the user operating the application</param>
        /// <param name="versaNoteVersion">Version of Versa Note package installed</param>
        public static Task<HttpResponseMessage> LogEventAsync(LogType_e logType, string userEmail, string versaNoteVersion)
        {
            // Only Usage and Activation are handled here. Install and Diagnostics have their own
            // overloads and reach the final throw if passed in.
            if (logType == LogType_e.Usage)
            {
                // Example: a report date stamped 10 days ago plus 14 days lies 4 days ahead, so
                // nothing is sent. A missing or unparsable date reads as DateTime.MinValue and
                // always sends. The date is read before GetAllUsageCounters, since that call
                // creates a missing Diagnostics subkey stamped with now. When not due, a completed
                // task with status 100 Continue is returned instead of a post.
                if (UsageInfo.GetLastUsageReportDate(APPNAME).AddDays(14) <= DateTime.Now)
                {
                    UsageCounters usageCounters = UsageInfo.GetAllUsageCounters(APPNAME);

                    // The address lookup, the registry reads and the log read run synchronously
                    // before the task is returned. The caller therefore blocks on them, and their
                    // exceptions are thrown directly rather than through the task.
                    var jsonContent = new StringContent(JsonConvert.SerializeObject(new UsageJSON
                    {
                        log_date = DateTime.Now,
                        email = userEmail,
                        ip_address = GetIPaddress(),
                        solidworks_version = GetSWxVersion(),
                        versa_note_version = versaNoteVersion,
                        trial_usage = usageCounters.TrialCounter,
                        purchased_usage = usageCounters.PurchasedCounter,
                        admin_usage = usageCounters.AdminCounter,
                        admin_load_time = UsageInfo.GetLastLoadTime(APPNAME),
                        error_log = JsonConvert.DeserializeObject<ErrorJSON[]>(UsageInfo.GetErrorLogText(APPNAME))
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    return SendLogAsync(logType, jsonContent);
                }
                else return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Continue));
            }

            else if (logType == LogType_e.Activation)
            {
                // Activation posts on every call, with no date check and no counters or error log.
                var jsonContent = new StringContent(JsonConvert.SerializeObject(new ActivationJSON
                {
                    log_date = DateTime.Now,
                    email = userEmail,
                    ip_address = GetIPaddress(),
                    solidworks_version = GetSWxVersion(),
                    versa_note_version = versaNoteVersion
                }, Formatting.Indented), Encoding.UTF8, "application/json");

                return SendLogAsync(logType, jsonContent);
            }
            else throw new Exception("Invalid log type for specified parameters (Activation or Usage type expected)");
        }

        /// <summary>
        /// Synchronous counterpart for Install: it blocks until the server answers and accepts no
        /// other log type.
        /// </summary>
        public static HttpResponseMessage LogEvent(LogType_e logType, string userEmail, string versaNoteVersion, bool installFailed, bool clickedHelpLink)
        {
            if (logType == LogType_e.Install)
            {
                var jsonContent = new StringContent(JsonConvert.SerializeObject(new InstallJSON
                {
                    log_date = DateTime.Now,
                    email = userEmail,
                    ip_address = GetIPaddress(),
                    solidworks_version = GetSWxVersion(),
                    versa_note_version = versaNoteVersion,
                    install_failed = installFailed,
                    clicked_help_link = clickedHelpLink
                }, Formatting.Indented), Encoding.UTF8, "application/json");

                return SendLog(logType, jsonContent);
            }
            else throw new Exception("Invalid log type for specified parameters (Install type expected)");
        }

        /// <summary>
        /// Log an event for diagnostics based upon user interaction with application
        /// </summary>
        /// <param name="logType">Enum of LogType_e where Diagnostics type expected</param>
        /// <param name="userEmail">Email of the user operating the application</param>
        /// <param name="versaNoteVersion">Version of Versa Note package installed</param>
        /// <param name="issueDetails">Details which the user provided in the Diagnostics form</param>
        /// <param name="doNotContact">Flag expressing if user has indicated that they do not want to be contacted</param>
        /// <param name="templateXML">XML stream string representing the current Template</param>
        /// <param name="noteDataXML">XML stream string representing the data in the current note</param>
        public static Task<HttpResponseMessage> LogEventAsync(LogType_e logType, string userEmail, string versaNoteVersion, string issueDetails, bool doNotContact, string templateXML, string noteDataXML)
        {
            // Diagnostics are not throttled. They carry the same counters and error log as the
            // usage report, plus the user's text and both XML strings. A log that exists but is
            // malformed makes GetErrorLogText throw before anything is posted.
            if (logType == LogType_e.Diagnostics)
            {
                UsageCounters usageCounters = UsageInfo.GetAllUsageCounters(APPNAME);

                var jsonContent = new StringContent(JsonConvert.SerializeObject(new DiagnosticsJSON
                {
                    log_date = DateTime.Now,
                    email = userEmail,
                    ip_address = GetIPaddress(),
                    solidworks_version = GetSWxVersion(),
                    versa_note_version = versaNoteVersion,
                    trial_usage = usageCounters.TrialCounter,
                    purchased_usage = usageCounters.PurchasedCounter,
                    admin_usage = usageCounters.AdminCounter,
                    admin_load_time = UsageInfo.GetLastLoadTime(APPNAME),
                    issue_details = issueDetails,
                    do_not_contact = doNotContact,
                    vnt_template = templateXML,
                    xml_note_data = noteDataXML,
                    error_log = JsonConvert.DeserializeObject<ErrorJSON[]>(UsageInfo.GetErrorLogText(APPNAME))
                }, Formatting.Indented), Encoding.UTF8, "application/json");

                return SendLogAsync(logType, jsonContent);
            }
            else throw new Exception("Invalid log type for specified parameters (Diagnostics type expected)");
        }

        #endregion LogTypes

        private static Task<HttpResponseMessage> SendLogAsync(LogType_e logType, StringContent jsonContent)
        {
            // A new HttpClient is made per call. The full collection URL, such as the base URL
            // plus "Diagnostics", is both the base address and the post target.
            var httpClient = new HttpClient { BaseAddress = new Uri(ANALYTICS_URL + logType.ToString()) };
            // For Basic authentication, the ASCII "user:password" pair is Base64-encoded into the
            // Authorization header sent with every post from this client.
            byte[] encoding = Encoding.ASCII.GetBytes("<analytics-user>:<analytics-password>");
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(encoding));

            return httpClient.PostAsync(httpClient.BaseAddress.ToString(), jsonContent);
        }

        private static HttpResponseMessage SendLog(LogType_e logType, StringContent jsonContent)
        {
            var httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(ANALYTICS_URL + logType.ToString());
            byte[] encoding = Encoding.ASCII.GetBytes("<analytics-user>:<analytics-password>");
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(encoding));

            try
            {
                // Result blocks the calling thread until the response arrives. Network failures
                // surface wrapped in an AggregateException, while non-success status codes are
                // returned, not thrown.
                HttpResponseMessage response = httpClient.PostAsync(httpClient.BaseAddress.ToString(), jsonContent).Result;
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Emails the same record that LogEvent posts for Install, as indented JSON in the body.
        /// Send is synchronous, and every delivery failure is ignored, so callers cannot tell
        /// whether the email arrived.
        /// </summary>
        public static void SendInstallEmail(string applicationName, string userEmail, string versaNoteVersion, bool installFailed, bool clickedHelpLink)
        {
            var mailMessage = new MailMessage();
            SmtpClient smtp = new SmtpClient("smtp.gmail.com");
            mailMessage.From = new MailAddress("reports@larkspurlabs.example");
            mailMessage.To.Add("cloud@larkspurlabs.example");

            mailMessage.Subject = "Install";
            InstallJSON messageBody = new InstallJSON
            {
                log_date = DateTime.Now,
                email = userEmail,
                ip_address = GetIPaddress(),
                solidworks_version = GetSWxVersion(),
                versa_note_version = versaNoteVersion,
                install_failed = installFailed,
                clicked_help_link = clickedHelpLink
            };
            mailMessage.Body = JsonConvert.SerializeObject(messageBody, Formatting.Indented);

            // With port 587 and EnableSsl, SmtpClient upgrades the connection with STARTTLS before
            // authenticating.
            smtp.Port = 587;
            smtp.Credentials = new NetworkCredential("reports@larkspurlabs.example", "<smtp-password>");
            smtp.EnableSsl = true;

            try { smtp.Send(mailMessage); }
            catch (Exception) { }
        }

        /// <summary>
        /// Function to send an email containing various stats about the application, such as usage numbers, installed version and error logs
        /// If usage has not yet been reported successfully for the current month then usage stats will be sent in a new email.
        /// if usage has been pending for over one month then send attempt will be made.
        /// </summary>
        /// <param name="applicationName">Name of the application for obtaining error logs and installed version</param>
        public static void SendUsageStats(string applicationName, bool userClickSend = false, bool doNotContact = false, string issueDetails = "", string templatePath = "")
        {
            const string DEFINED_APPNAME = "Larkspur Labs";

            var mailMessage = new MailMessage();
            SmtpClient smtp = new SmtpClient("smtp.gmail.com");
            mailMessage.From = new MailAddress("reports@larkspurlabs.example");
            mailMessage.To.Add("reports@larkspurlabs.example");
            // This is the same per-application folder from which UsageInfo reads log.json.
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DEFINED_APPNAME, applicationName);
            try
            {
                // A template that cannot be attached is skipped on its own. A missing folder makes
                // GetFiles throw into the outer catch, leaving the template, if any, as the only
                // attachment.
                if (templatePath != "")
                {
                    try
                    {
                        Attachment templateAttachment = new Attachment(templatePath);
                        mailMessage.Attachments.Add(templateAttachment);
                    }
                    catch (Exception) { }
                }
                var files = Directory.GetFiles(folderPath);
                foreach (var file in files)
                {
                    // Only .txt files are attached, so log.json from the same folder is not sent
                    // here.
                    if (file.EndsWith(".txt"))
                    {
                        Attachment attch = new Attachment(file);
                        mailMessage.Attachments.Add(attch);
                    }
                }
            }
            catch (Exception) { }

            smtp.Port = 587;
            smtp.Credentials = new NetworkCredential("reports@larkspurlabs.example", "<smtp-password>");
            smtp.EnableSsl = true;

            // The body is built from the installed version and three counters. Reading the
            // counters creates a missing Diagnostics subkey and stamps the report date with now.
            // On a first run, the monthly check below is therefore not yet due, and only
            // userClickSend sends.
            mailMessage.Body += "Installed Version: " + VersionChecker.FindInstalledVersion(applicationName) + Environment.NewLine;
            mailMessage.Body += string.Format("Trial Usage: {0}{1}", UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.Trial, applicationName), Environment.NewLine);
            mailMessage.Body += string.Format("Purchased Usage: {0}{1}", UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.Purch, applicationName), Environment.NewLine);
            mailMessage.Body += string.Format("Admin Usage: {0}", UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.Admin, applicationName));
            if (issueDetails != "") { mailMessage.Body += Environment.NewLine + Environment.NewLine + issueDetails; }

            try
            {
                // Sends when a month has passed since the last stamp or when the user asked. For
                // example, a stamp from 35 days ago plus one month lies in the past, so it sends.
                if (UsageInfo.GetLastUsageReportDate(applicationName).AddMonths(1) <= DateTime.Now || userClickSend)
                {
                    mailMessage.Subject = applicationName + " Usage Stastics - " + VersaNoteLicenseManager.GetUserEmail();
                    if (doNotContact)
                    {
                        mailMessage.Subject += " (DO NOT CONTACT)";
                    }
                    // SendAsync returns once sending starts, and the report date is stamped right
                    // after. The stamp therefore does not wait for delivery, and no completion
                    // handler is attached.
                    smtp.SendAsync(mailMessage, null);
                    UsageInfo.StoreLastUsageReportDate(applicationName);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static string GetIPaddress()
        {
            string ipAddress = "";
            // Any download failure leaves the string empty, and the empty string is returned as
            // is.
            try { ipAddress = new WebClient().DownloadString(IP_ADDRESS_URL).Replace("\\r\\n", "").Replace("\\n", "").Trim(); }
            catch (Exception) { }

            if (ipAddress == "") { return ""; }

            // Text that is not an address makes IPAddress.Parse throw. This is not caught here and
            // reaches the LogEvent methods that build reports.
            return IPAddress.Parse(ipAddress).ToString();
        }

        private static string GetSWxVersion()
        {
            string swxVersion = "";

            try
            {
                // Reads the 64-bit machine hive. A missing key leaves localKey null, and an empty
                // string is returned.
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                localKey = localKey.OpenSubKey(@"SOFTWARE\SolidWorks");

                if (localKey != null)
                {
                    string[] subKeys = localKey.GetSubKeyNames();
                    // The pattern is not anchored, so any subkey containing the name, a space and
                    // four digits matches.
                    const string KeyPattern = @"SolidWorks \d{4}";
                    RegexOptions regexOptions = RegexOptions.IgnoreCase;

                    int maxVersion = 0;

                    int i;
                    for (i = 0; i < subKeys.Count(); i++)
                    {
                        if (Regex.Match(subKeys[i], KeyPattern, regexOptions).Success)
                        {
                            // Only the last two characters are compared: names ending in 19 and 23
                            // leave the one ending in 23. If those characters are not digits,
                            // Convert throws, and the catch returns the best match found so far.
                            string value = subKeys[i].Substring(subKeys[i].Length - 2, 2);
                            if (Convert.ToInt32(value) > maxVersion)
                            {
                                maxVersion = Convert.ToInt32(value);
                                // The full subkey name is kept and returned, not just the number.
                                swxVersion = subKeys[i];
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return swxVersion;
        }
    }
}
