/*
 * Backs the licence window. The constructor reads the stored purchase and trial keys and formats
 * the add-in's current licence state with AboutViewModel.GetLicenseStatus. The activate,
 * deactivate and validate commands call the licence manager, show its message and write the
 * outcome into the VersaNoteLicenseInfo held by SwAddin, so the rest of the add-in sees the new
 * state. Each command is async void and catches its own exceptions, passing them to
 * StandardMessages.LicenseErrorMessage so nothing escapes the UI handler.
 */
using System;
using System.Windows.Input;
using DrawingNotesXML;
using VersaNoteLicense;

namespace DrawingNotes
{
    /// <summary>
    /// Shows the stored licence keys and state; activates, deactivates and validates the purchase
    /// key through the licence manager and hands each result to SwAddin.VersaNoteLicenseInfo.
    /// </summary>
    public class LicenseInfoViewModel : ViewModelBase
    {
        public event EventHandler OnRequestClose;
        /// <summary>
        /// May be null; ValidateLicense then skips the tier and admin check.
        /// </summary>
        private Template _template;
        private VersaNoteLicenseManager _licenseManager;
        /// <summary>
        /// Its VersaNoteLicenseInfo is shared state: Deactivate edits it in place through a ref to
        /// the field, while ValidateLicense replaces it with a new object.
        /// </summary>
        private SwAddin _swAddin;
        private string _licenseKey;
        private string _trialKey;
        private string _licenseStatus;
        private string _licenseMessage;

        public ICommand ActivateCommand { get; }
        public ICommand DeactivateCommand { get; }
        public ICommand ValidateCommand { get; }
        public ICommand CloseCommand { get; }

        public LicenseInfoViewModel(Template template, VersaNoteLicenseManager licenseManager, SwAddin swAddin)
        {
            _template = template;
            _licenseManager = licenseManager;
            _swAddin = swAddin;
            ActivateCommand = new ViewModelCommand(ExecuteActivate);
            DeactivateCommand = new ViewModelCommand(ExecuteDeactivate);
            ValidateCommand = new ViewModelCommand(ExecuteValidate);
            CloseCommand = new ViewModelCommand(ExecuteClose);

            // Keys come from the static store; the manager instance is used only for the server
            // calls.
            LicenseKeys licenseKeys = VersaNoteLicenseManager.GetLicenseKeys();
            LicenseKey = licenseKeys.PurchKey;
            TrialKey = licenseKeys.TrialKey;
            // The status shown on opening is the add-in's state at that moment; nothing is
            // re-queried until a command runs.
            LicenseStatus = Notes.AboutViewModel.GetLicenseStatus(_swAddin.VersaNoteLicenseInfo);
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                OnPropertyChanged("LicenseKey");
            }
        }

        public string TrialKey
        {
            get { return _trialKey; }
            set
            {
                _trialKey = value;
                OnPropertyChanged("TrialKey");
            }
        }

        public string LicenseStatus
        {
            get { return _licenseStatus; }
            set
            {
                _licenseStatus = value;
                OnPropertyChanged("LicenseStatus");
            }
        }

        public string LicenseMessage
        {
            get { return _licenseMessage; }
            set
            {
                _licenseMessage = value;
                OnPropertyChanged("LicenseMessage");
            }
        }

        private async void ExecuteActivate(object obj)
        {
            // An empty or null key returns at once, leaving the message, the status and the stored
            // key untouched.
            if (LicenseKey == "" || LicenseKey == null)
            {
                return;
            }
            try
            {
                // The key is stored before the server call, so it stays saved even when activation
                // fails or throws.
                VersaNoteLicenseManager.SetLicenseKey(false, LicenseKey);
                VersaNoteLicenseInfo licenseInfo = await _licenseManager.ActivateLicense(LicenseKey);
                LicenseMessage = licenseInfo.ResponseMessage;
                // Validation runs only after a successful activation; on failure only the server's
                // response message is shown.
                if (licenseInfo.ResponseSuccess)
                {
                    await ValidateLicense();
                }
            }
            catch (Exception ex)
            {
                StandardMessages.LicenseErrorMessage(ex);
            }
        }

        /// <summary>
        /// A deactivated purchase leaves only an active trial valid.
        /// </summary>
        private async void ExecuteDeactivate(object obj)
        {
            // Same guard as activation: no key, no call.
            if (LicenseKey == "" || LicenseKey == null)
            {
                return;
            }
            try
            {
                VersaNoteLicenseInfo licenseInfo = await _licenseManager.DeactivateLicense(LicenseKey);
                LicenseMessage = licenseInfo.ResponseMessage;
                if (licenseInfo.ResponseSuccess)
                {
                    _licenseManager.ClearLicenseInfo(ref _swAddin.VersaNoteLicenseInfo);
                    // The &= keeps LicenseValid true only when it was already true and ActiveTrial
                    // is set; for example, valid with no active trial gives false.
                    _swAddin.VersaNoteLicenseInfo.LicenseValid &= _swAddin.VersaNoteLicenseInfo.ActiveTrial;
                    LicenseStatus = Notes.AboutViewModel.GetLicenseStatus(_swAddin.VersaNoteLicenseInfo);
                }
            }
            catch (Exception ex)
            {
                StandardMessages.LicenseErrorMessage(ex);
            }
        }

        private async void ExecuteValidate(object obj)
        {
            try
            {
                await ValidateLicense();
            }
            catch (Exception ex)
            {
                StandardMessages.LicenseErrorMessage(ex);
            }
        }

        /// <summary>
        /// The server's answer replaces the add-in's licence state; with a template, its tier
        /// check then applies as in OpenNotes.
        /// </summary>
        private async System.Threading.Tasks.Task ValidateLicense()
        {
            // Both keys are sent, so a trial alone can still validate; the result becomes the
            // add-in's state at the end of this method.
            VersaNoteLicenseInfo licenseInfo = await _licenseManager.ValidateLicenseKey(LicenseKey, TrialKey, true);
            // Shows NotifyMessage, whereas activation and deactivation show ResponseMessage.
            LicenseMessage = licenseInfo.NotifyMessage;
            if (_template != null)
            {
                // licenseInfo is passed by ref, so the tier check can change it before it is
                // stored below.
                LicenseTierandAdminStatus licenseStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, false, ref licenseInfo, false);
                if (!licenseStatus.Valid)
                {
                    // The tier message replaces the server's notice only when the check fails.
                    LicenseMessage = licenseStatus.message;
                }
            }
            // The whole object is replaced, so code that still holds the previous
            // VersaNoteLicenseInfo keeps the old values.
            _swAddin.VersaNoteLicenseInfo = licenseInfo;
            LicenseStatus = Notes.AboutViewModel.GetLicenseStatus(licenseInfo);
        }

        private void ExecuteClose(object obj)
        {
            // The event is invoked without a null check, so the view has to subscribe before
            // CloseCommand can run.
            OnRequestClose(this, new EventArgs());
        }
    }
}
