using System;
using System.Windows.Input;
using VersaNoteLicense;

namespace DrawingNotes.Notes
{
    /// <summary>
    /// Data for the About window: name, version and the licence state it was opened with.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// The OK button closes the window itself (AboutView.okButton_Click).
        /// </summary>
        public event EventHandler OnRequestClose;
        private bool _disableToast;

        public string AppName { get; }
        public string Version { get; }
        public string LicenseStatus { get; }
        public ICommand CheckForUpdatesCommand { get; }

        public AboutViewModel(string appName, string version, VersaNoteLicenseInfo licenseInfo, bool disableToast)
        {
            AppName = appName;
            Version = version;
            _disableToast = disableToast;
            LicenseStatus = GetLicenseStatus(licenseInfo);
            CheckForUpdatesCommand = new ViewModelCommand(ExecuteCheckForUpdates);
        }

        /// <summary>
        /// A purchased licence is named before a trial, as the licence checks prefer it.
        /// </summary>
        public static string GetLicenseStatus(VersaNoteLicenseInfo licenseInfo)
        {
            if (licenseInfo.ActivePurch)
            {
                return string.Format("{0} license, {1} days remaining", licenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier, licenseInfo.PurchDaysRemaining);
            }
            if (licenseInfo.ActiveTrial)
            {
                return string.Format("Trial license, {0} days remaining", licenseInfo.TrialDaysRemaining);
            }
            return "No active license";
        }

        private void ExecuteCheckForUpdates(object obj)
        {
            HelperMethods.CheckForUpdates(true, _disableToast);
        }
    }
}
