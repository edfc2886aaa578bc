/*
 * Backs the template selection window with three ways to pick a drawing-notes template: the
 * bundled sample, the separate admin builder program, or a file browse. The sample and browse
 * paths store the chosen file under the "Template Path" registry value. Each path that succeeds
 * raises OnRequestClose so the view can close itself. The view model also hides the license key
 * button when the license is already valid, and it opens a modal license dialog that re-checks
 * license validity afterwards.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.IO;
using Analytics;
using Serilog;

namespace DrawingNotes
{
    public class TemplateSelectViewModel : ViewModelBase
    {
        public event EventHandler OnRequestClose;
        /// <summary>
        /// Written by the view's Closing handler; a plain field with no change notification, so
        /// callers read it after the window has closed.
        /// </summary>
        public bool ClickedXbutton;
        private SwAddin _swAddin;
        private string _applicationName;
        private ILogger _logger;
        public ICommand LoadSampleCommand { get; }
        public ICommand OpenBuilderCommand { get; }
        public ICommand BrowseTemplateCommand { get; }

        public ICommand OpenLicenseDialog { get; }

        public TemplateSelectViewModel(SwAddin swAddin, string applicationName, ILogger logger)
        {
            LoadSampleCommand = new ViewModelCommand(ExecuteLoadSampleCommand);
            OpenBuilderCommand = new ViewModelCommand(ExecuteOpenBuilderCommand);
            BrowseTemplateCommand = new ViewModelCommand(ExecuteBrowseTemplateCommand);
            this.OpenLicenseDialog = new ViewModelCommand(this.ExecuteOpenLicenseDialog);
            _applicationName = applicationName;
            _swAddin = swAddin;
            _logger = logger;
            // License state is read only once here; the backing field otherwise keeps Visibility's
            // default, Visible, so the button shows unless the license is valid.
            if (_swAddin.VersaNoteLicenseInfo.LicenseValid)
            {
                _showLicenseKeyButton = Visibility.Hidden;
            }
        }
        private Visibility _showLicenseKeyButton;
        public Visibility ShowLicenseKeyButton
        {
            get
            {
                return this._showLicenseKeyButton;
            }

            set
            {
                this._showLicenseKeyButton = value;
                this.OnPropertyChanged("ShowLicenseKeyButton");
            }
        }
        private void ExecuteLoadSampleCommand(object obj)
        {
            string ExecPath = Assembly.GetExecutingAssembly().Location;
            string directoryPath = Path.GetDirectoryName(ExecPath);
            // The sample template is expected beside the executing assembly, for example a DLL in
            // C:\Addin gives C:\Addin\Sample_Template.vnt; the file's existence is not checked.
            string samplePath = Path.Combine(directoryPath, "Sample_Template.vnt");
            HelperMethods.SetRegValue("Template Path", samplePath);
            // Invoked without a null check, so a handler must be attached before any command runs.
            OnRequestClose(this, new EventArgs());
        }
        private void ExecuteOpenBuilderCommand(object obj)
        {
            string execPath = Assembly.GetExecutingAssembly().Location;
            string directoryPath = Path.GetDirectoryName(execPath);
            string builderPath = Path.Combine(directoryPath, "Versa Note Admin.exe");
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = builderPath;
                p.Start();
                // The close request comes only after Start returns, so a failed launch shows the
                // error and leaves the window open.
                OnRequestClose(this, new EventArgs());
            }
            catch (Exception ex)
            {
                StandardMessages.ErrorMessage(ex);
            }
        }
        private void ExecuteBrowseTemplateCommand(object obj)
        {
            try
            {
                string selectedFile = HelperMethods.BrowseTemplatePath("");
                if (selectedFile != null)
                {
                    // Both null and an empty string count as a cancelled browse, leaving the
                    // registry and the window unchanged.
                    if (selectedFile != "")
                    {
                        HelperMethods.SetRegValue("Template Path", selectedFile);
                        OnRequestClose(this, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                StandardMessages.ErrorMessage(ex);
            }
        }

        private void ExecuteOpenLicenseDialog(object obj)
        {
            try
            {
                LicenseInfoView licenseInfoView = new LicenseInfoView();
                LicenseInfoViewModel licenseInfoViewModel = new LicenseInfoViewModel(null, this._swAddin.LicenseManager, this._swAddin);
                licenseInfoViewModel.OnRequestClose += (s, e) => licenseInfoView.Close();
                licenseInfoView.DataContext = licenseInfoViewModel;
                licenseInfoView.Topmost = true;
                // ShowDialog blocks until the dialog closes, which the dialog's view model
                // triggers through its own OnRequestClose.
                licenseInfoView.ShowDialog();

                // Validity is read again after the dialog, since the dialog is given the add-in
                // and may have changed the license.
                if (_swAddin.VersaNoteLicenseInfo.LicenseValid)
                {
                    _swAddin.VersaNoteLicenseInfo.LicenseValid = true;
                    // The usage counter is incremented only when the last report date is
                    // DateTime.MinValue.
                    if (UsageInfo.GetLastUsageReportDate(_applicationName) == DateTime.MinValue)
                    {
                        UsageInfo.IncrementUsageCounter(UsageInfo.UsageType_e.LicenseKeyInformationUpdated, _applicationName);
                    }
                }
                else
                {
                    _swAddin.VersaNoteLicenseInfo.LicenseValid = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the dialog or updating usage is logged
                // first, then shown to the user.
                EventLogger.LogError(this._logger, ex, "An error occurred");
                StandardMessages.LicenseErrorMessage(ex);
            }
        }
    }
}
