/*
 * Backs a dialog that collects an email address, issue details and option flags, then sends them
 * as a diagnostics event through the analytics service. The constructor loads the stored user
 * email and the active note data, and disables the note-data option when none is found.
 * SendDiagnostics stores the email and may read the template file at the given path. It then posts
 * the report with the installed version, shows the outcome as a toast through the event
 * aggregator, and closes the dialog only on success.
 */
namespace NoteBuilder.ViewModels
{
    using Caliburn.Micro;
    using NoteBuilder.EventModels;
    using System;
    using System.Net.Http;
    using System.Windows;
    using System.Windows.Controls;

    public class DiagnosticInfoViewModel : ViewModelBase
    {
        private static Caliburn.Micro.IEventAggregator _events;
        private string _templatePath;
        private string _xmlNoteData;
        private string _emailAddress;
        private string _issueDetails;
        private bool _includeActiveNoteData;
        private bool _pleaseContact = true;
        private bool _excludeTemplate = true;
        private bool _includeTemplate = false;
        private bool _enableIncludeActiveNoteData = true;

        public DiagnosticInfoViewModel(Caliburn.Micro.IEventAggregator events, string templatePath)
        {
            _events = events;
            _templatePath = templatePath;
            // Prefills the address from the stored value, which SendDiagnostics writes back on
            // every send.
            this.EmailAddress = VersaNoteLicense.VersaNoteLicenseManager.GetUserEmail();

            _xmlNoteData = HelperMethods.GetNoteDataFromSWx();
            // Note data counts as present only when it is neither null nor empty. Then the include
            // option starts checked; otherwise the option is disabled, which also forces it off.
            if ((_xmlNoteData != "") & (_xmlNoteData != null))
            {
                this.IncludeActiveNoteData = true;
            }
            else
            {
                this.EnableIncludeActiveNoteData = false;
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
            }
        }

        public bool PleaseContact
        {
            get { return _pleaseContact; }
            set
            {
                _pleaseContact = value;
            }
        }

        public string IssueDetails
        {
            get { return _issueDetails; }
            set
            {
                _issueDetails = value;
            }
        }

        /// <summary>
        /// Setting ExcludeTemplate also sets the include flag to its opposite; setting
        /// IncludeTemplate alone leaves the exclude flag unchanged.
        /// </summary>
        public bool ExcludeTemplate
        {
            get { return _excludeTemplate; }
            set
            {
                _excludeTemplate = value;
                _includeTemplate = !_excludeTemplate;
            }
        }

        public bool IncludeTemplate
        {
            get { return _includeTemplate; }
            set
            {
                _includeTemplate = value;
            }
        }

        /// <summary>
        /// Turning this off also clears IncludeActiveNoteData; turning it on leaves that flag as it
        /// was.
        /// </summary>
        public bool EnableIncludeActiveNoteData
        {
            get { return _enableIncludeActiveNoteData; }
            set
            {
                _enableIncludeActiveNoteData = value;
                if (!this.EnableIncludeActiveNoteData)
                {
                    this.IncludeActiveNoteData = false;
                }
            }
        }

        public bool IncludeActiveNoteData
        {
            get { return _includeActiveNoteData; }
            set
            {
                _includeActiveNoteData = value;
            }
        }

        public async void SendDiagnostics()
        {

            string templ = "";

            // The template file is read only when IncludeTemplate is set; otherwise templ stays
            // empty and no file is opened.
            if (this.IncludeTemplate)
            {
                templ = _templatePath;
            }

            // The email is stored before anything is sent, so it is kept even when the send fails.
            VersaNoteLicense.VersaNoteLicenseManager.StoreUserEmail(this.EmailAddress);

            var ver = CheckVersion.VersionChecker.FindInstalledVersion("Versa Note");
            var usage = Analytics.UsageInfo.GetAllUsageCounters("Versa Note");
            string templateData = "";
            if (templ != "")
            {
                try
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(templ);
                    templateData = sr.ReadToEnd();
                    sr.Close();
                }
                catch (Exception ex)
                {
                    // A read failure shows the exception message in an error toast and returns
                    // before any report is sent.
                    await _events.PublishOnUIThreadAsync(new ShowToastEvent(
                        "Failed",
                        Notification.Wpf.NotificationType.Error,
                        "Unable to send Diagnostic report (" + ex.Message + ")"));
                    return;
                }
            }
            // The fifth argument is the negation of PleaseContact, so a checked PleaseContact
            // passes false.
            var response = await Analytics.VersaNoteAnalytics.LogEventAsync(
                Analytics.LogType_e.Diagnostics,
                this.EmailAddress,
                ver,
                this.IssueDetails,
                !(this.PleaseContact),
                templateData,
                _xmlNoteData);

            // A null response, a success status and any other status each get their own toast.
            // Only success deletes the stored error log, records the report date and closes the
            // dialog.
            if (response == null)
            {
                await _events.PublishOnUIThreadAsync(new ShowToastEvent(
                    "Failed",
                    Notification.Wpf.NotificationType.Error,
                    "Unable to send Diagnostic report (Null Response)"));
            }
            else if (response.IsSuccessStatusCode)
            {
                _events.PublishOnUIThreadAsync(new ShowToastEvent(
                "Success",
                Notification.Wpf.NotificationType.Success,
                "Diagnostic report has been submitted to DordaFen"));
                Analytics.UsageInfo.DeleteJSONerrorLog("Versa Note");
                Analytics.UsageInfo.StoreLastUsageReportDate("Versa Note");
                await this.TryCloseAsync();
            }
            else
            {
                _events.PublishOnUIThreadAsync(new ShowToastEvent(
                    "Failed",
                    Notification.Wpf.NotificationType.Error,
                    "Unable to send Diagnostic report (" + response.ReasonPhrase + ")"));
            }
        }

        /// <summary>
        /// Closes the dialog without sending anything or storing the email.
        /// </summary>
        public void CancelButton()
        {
            this.TryCloseAsync();
        }
    }
}
