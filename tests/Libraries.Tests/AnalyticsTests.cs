using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Analytics;
using LicenseServerStandIn;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Libraries.Tests
{
    [Collection("StandIn")]
    public class AnalyticsTests
    {
        const string VendorKey = @"SOFTWARE\Larkspur Labs\";
        readonly StandInServer _server;

        public AnalyticsTests(StandInFixture fixture)
        {
            _server = fixture.Server;
            VersaNoteAnalytics.ANALYTICS_URL = _server.Url + "/new?collection=";
            VersaNoteAnalytics.IP_ADDRESS_URL = _server.Url + "/ip";
        }

        [Fact]
        public void UsageCountersAreKept()
        {
            // A fresh name each run keeps the counters at zero and keeps parallel or leftover runs
            // apart.
            string app = "Libraries.Tests " + Guid.NewGuid().ToString("N");
            // The application key is made by the installer; without it nothing is stored.
            UsageInfo.IncrementUsageCounter(UsageInfo.UsageType_e.Trial, app);
            // This check must come before the key is created.
            Assert.Equal(0, UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.Trial, app));
            Registry.CurrentUser.CreateSubKey(VendorKey + app).Close();
            try
            {
                // Trial is counted twice, so 2 is expected for it.
                foreach (UsageInfo.UsageType_e type in new[] { UsageInfo.UsageType_e.Trial, UsageInfo.UsageType_e.Trial, UsageInfo.UsageType_e.Purch, UsageInfo.UsageType_e.NoLicense, UsageInfo.UsageType_e.GlobalNew })
                    UsageInfo.IncrementUsageCounter(type, app);
                // The time is stored as given and read back with " ms" added.
                UsageInfo.StoreLastLoadTime("850", app);

                UsageCounters counters = UsageInfo.GetAllUsageCounters(app);
                Assert.Equal(new[] { 2, 1, 0 }, new[] { counters.TrialCounter, counters.PurchasedCounter, counters.AdminCounter });
                Assert.Equal(1, UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.NoLicense, app));
                // The add-in's own counters are kept apart by name.
                Assert.Equal(new[] { 1, 0 }, new[] { UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.GlobalNew, app), UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.LicenseError, app) });
                Assert.Equal("850 ms", UsageInfo.GetLastLoadTime(app));
                Assert.InRange(UsageInfo.GetLastTrialRunDate(app), DateTime.Now.AddMinutes(-5), DateTime.Now);
                // Creating the diagnostics key stamps the report date, so no report is due yet.
                Assert.InRange(UsageInfo.GetLastUsageReportDate(app), DateTime.Now.AddMinutes(-5), DateTime.Now);
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(VendorKey + app, false); }
        }

        [Fact]
        public async Task UsageIsReportedOnceDue()
        {
            string appKey = VendorKey + VersaNoteAnalytics.APPNAME, diagKey = appKey + @"\" + UsageInfo.DIAG_KEY;
            // The existing key and value are recorded so the finally block can put them back.
            bool appExisted = Registry.CurrentUser.OpenSubKey(appKey) != null;
            object lastReport = Registry.CurrentUser.OpenSubKey(diagKey)?.GetValue("LastUsageReport");
            // With no last-report date, a usage report is due at once.
            using (RegistryKey diag = Registry.CurrentUser.CreateSubKey(diagKey)) diag.DeleteValue("LastUsageReport", false);
            // The error log: one compact JSON object a line, braces inside the text and
            // nested objects included.
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Larkspur Labs", VersaNoteAnalytics.APPNAME, "log.json");
            string oldLog = File.Exists(logPath) ? File.ReadAllText(logPath) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            File.WriteAllText(logPath, "{\"@t\":\"2026-12-14T10:00:00Z\",\"@mt\":\"Loaded {Count} notes\",\"Count\":3}\n" +
                              "{\"@t\":\"2026-12-14T10:00:01Z\",\"@mt\":\"Failed\",\"@x\":\"System.Exception: x\",\"Note\":{\"Id\":1}}\n");
            try
            {
                HttpResponseMessage response = await VersaNoteAnalytics.LogEventAsync(LogType_e.Usage, "user@example.com", "2.1.0");

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                AnalyticsPost post = Posts("Usage").Single();
                JObject body = JObject.Parse(post.Body);
                Assert.Equal("user@example.com", (string)body["email"]);
                Assert.Equal("2.1.0", (string)body["versa_note_version"]);
                Assert.Equal("127.0.0.1", (string)body["ip_address"]);
                Assert.NotNull(body["trial_usage"]);
                Assert.Equal(new[] { "Loaded {Count} notes", "Failed" }, body["error_log"].Select(e => (string)e["@mt"]));

                // As the add-in does after a successful report: the next one is due in 14 days.
                UsageInfo.StoreLastUsageReportDate(VersaNoteAnalytics.APPNAME);
                Task<HttpResponseMessage> notDue = VersaNoteAnalytics.LogEventAsync(LogType_e.Usage, "user@example.com", "2.1.0");
                // The five-second delay stops a hung call from stalling the test. A report that is
                // not due completes with Continue and posts nothing.
                Assert.Same(notDue, await Task.WhenAny(notDue, Task.Delay(5000)));
                Assert.Equal(HttpStatusCode.Continue, (await notDue).StatusCode);
                Assert.Single(Posts("Usage"));

                // Activation is always sent; install records go through LogEvent only.
                await VersaNoteAnalytics.LogEventAsync(LogType_e.Activation, "user@example.com", "2.1.0");
                Assert.Equal("user@example.com", (string)JObject.Parse(Posts("Activation").Single().Body)["email"]);
                // Record.Exception sees only a synchronous throw, so the rejection must happen
                // before a task is returned.
                Assert.Contains("Activation or Usage", Record.Exception(() => { _ = VersaNoteAnalytics.LogEventAsync(LogType_e.Install, "user@example.com", "2.1.0"); }).Message);
            }
            finally
            {
                // Restores the user's own log and registry state, whether the test passed or
                // failed.
                if (oldLog == null) File.Delete(logPath); else File.WriteAllText(logPath, oldLog);
                if (!appExisted) Registry.CurrentUser.DeleteSubKeyTree(appKey, false);
                else using (RegistryKey diag = Registry.CurrentUser.CreateSubKey(diagKey))
                    if (lastReport == null) diag.DeleteValue("LastUsageReport", false); else diag.SetValue("LastUsageReport", lastReport);
            }
        }

        AnalyticsPost[] Posts(string collection)
        {
            // The server adds posts from its own threads, so reads take the same lock.
            lock (_server.AnalyticsPosts) return _server.AnalyticsPosts.Where(p => p.Collection == collection).ToArray();
        }
    }
}
