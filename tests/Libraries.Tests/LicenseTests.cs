using System;
using System.IO;
using System.Threading.Tasks;
using Licenseing;
using LicenseServerStandIn;
using VersaNoteLicense;
using Xunit;

namespace Libraries.Tests
{
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// One server is shared by every test in the collection and lives from the fixture's
        /// construction until Dispose.
        /// </summary>
        public readonly StandInServer Server = new StandInServer();

        public StandInFixture()
        {
            Server.Start();
            // This is set only after Start, so the URL is the live server's. Environment variables
            // are process-wide, so every test in this process sees it.
            Environment.SetEnvironmentVariable("VERSANOTE_LICENSE_SERVER_URL", Server.Url);
        }

        public void Dispose() { Server.Stop(); }
    }

    /// <summary>
    /// Classes marked with this collection name share a single fixture instance, and xUnit runs
    /// their tests one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }

    [Collection("StandIn")]
    public class LicenseTests
    {
        /// <summary>
        /// Each case supplies only one of the two keys, so both the purchase key and the trial key
        /// meet the refusal.
        /// </summary>
        [Theory]
        [InlineData("PURCH-KEY", "")]
        [InlineData("", "TRIAL-KEY")]
        public async Task ValidationIsRefused(string purchKey, string trialKey)
        {
            VersaNoteLicenseInfo info = await new VersaNoteLicenseManager().ValidateLicenseKey(purchKey, trialKey, true);

            Assert.False(info.LicenseValid);
            Assert.False(info.ActivePurch || info.ActiveTrial);
            Assert.Equal(StandInServer.REFUSED, info.ResponseMessage);
            Assert.Equal(StandInServer.REFUSED, info.NotifyMessage);
        }

        [Fact]
        public async Task ActivationIsRefused()
        {
            VersaNoteLicenseInfo info = await new VersaNoteLicenseManager().ActivateLicense("PURCH-KEY");

            Assert.False(info.LicenseValid || info.ResponseSuccess);
            Assert.Equal(StandardMessages.LicenseError, info.NotifyTitle);
            Assert.Equal(StandInServer.REFUSED, info.NotifyMessage);
        }

        [Fact]
        public async Task TrialCreationIsRefused()
        {
            // Trial refusal has a title of its own and leaves Key null, while activation uses the
            // shared LicenseError title.
            VersaNoteLicenseInfo info = await new VersaNoteLicenseManager().CreateTrialKeyAsync(VersaNoteLicenseManager.APPNAME, "1.0", "user@example.com");

            Assert.False(info.LicenseValid || info.ActiveTrial);
            Assert.Null(info.Key);
            Assert.Equal("Versa Note Trial Activation Error", info.NotifyTitle);
            Assert.Equal(StandInServer.REFUSED, info.NotifyMessage);
        }

        /// <summary>
        /// These licence details carry key K1. The cases below wrap them with either an empty
        /// signature or a placeholder signature.
        /// </summary>
        const string Details = "\"licenseDetails\":{\"appName\":\"Versa Note\",\"expiry\":\"2099-01-01\",\"features\":[\"PRO\"],\"key\":\"K1\",\"type\":\"LIC\",\"signatureExpiry\":\"2099-01-01\"}";

        [Theory]
        [InlineData(null)]
        [InlineData("{\"success\":true}")]
        [InlineData("{\"signedLicense\":{\"signature\":\"AAAA\"}}")]
        [InlineData("{\"signedLicense\":{" + Details + ",\"signature\":\"\"}}")]
        [InlineData("{\"signedLicense\":{" + Details + ",\"signature\":\"SIG\"}}")]
        public void LicenseFileIsRefused(string contents)
        {
            string path = Path.Combine(Path.GetTempPath(), "Libraries.Tests." + Guid.NewGuid().ToString("N") + ".lic");
            // A null case writes no file, so the path stays missing. "SIG" is replaced by the
            // Base64 text of a 256-byte array, which makes the signature field well-formed even
            // though it must still be refused.
            if (contents != null) File.WriteAllText(path, contents.Replace("SIG", Convert.ToBase64String(new byte[256])));
            try
            {
                // Every case must fail verification, including a missing file and a well-formed
                // file.
                Assert.False(Helpers.VerifyLicenseFile(path));
                // The unchecked reader still returns what the file holds.
                Assert.Equal(contents != null && contents.Contains("K1"), Helpers.GetLicenseFileInfo(path)?.licenseDetails?.key == "K1");
            }
            finally { File.Delete(path); }
        }
    }
}
