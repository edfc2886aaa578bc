/*
 * A dialog for checking, activating, deactivating and generating license keys, all through one
 * shared ProductLicense instance. The constructor fills the entry boxes from its arguments. The
 * three license buttons all go through LicenseActionAndShowStatusAsync, which stops on a blank
 * key, optionally runs the action, then always checks the license and shows the result. Key
 * generation copies a valid new key into the key box. Exceptions on both paths are shown as
 * messages rather than thrown further.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Action = WordPressLicenseManagerNETClient.Consts.Action;

namespace ProductLicensing
{
    public partial class LicenseInformationForm : Form
    {
        /// <summary>
        /// ShowResponse takes the registered domains from this instance's ProductLicenseInfo, not
        /// from the response object passed to it.
        /// </summary>
        private readonly ProductLicense _productLicense = new ProductLicense();

        public LicenseInformationForm(string applicationName, string licenseServerURL, string activationKey, string productReference, string licenseKey)
        {
            InitializeComponent();

            applicationNameTextBox.Text = applicationName;
            licenseServerURLTextBox.Text = licenseServerURL;
            activationKeyTextBox.Text = activationKey;
            productReferenceTextBox.Text = productReference;
            licenseKeyTextBox.Text = licenseKey;
        }

        private async void checkButton_Click(object sender, EventArgs e)
        {
            // A null action means check only, with no activate or deactivate call before it.
            await LicenseActionAndShowStatusAsync(null);
        }

        private async void activateButton_Click(object sender, EventArgs e)
        {
            await LicenseActionAndShowStatusAsync(Action.Activate);
        }

        private async void deactivateButton_Click(object sender, EventArgs e)
        {
            await LicenseActionAndShowStatusAsync(Action.Deactivate);
        }

        /// <summary>
        /// Runs the action (none for a plain check) on the entered key, then shows its status.
        /// </summary>
        private async Task LicenseActionAndShowStatusAsync(Action? action)
        {
            // A blank or whitespace-only key ends the operation before any server call.
            if (!LicenseKeyEntered())
            {
                return;
            }

            try
            {
                if (action != null)
                {
                    // The action runs before the check, so the status shown reflects the license
                    // after activation or deactivation.
                    await _productLicense.LicenseActionAsync(action.Value, licenseServerURLTextBox.Text, activationKeyTextBox.Text, licenseKeyTextBox.Text);
                }
                // The last argument is true only when the action was Deactivate.
                ShowResponse(await _productLicense.CheckLicenseAsync(licenseServerURLTextBox.Text, activationKeyTextBox.Text, productReferenceTextBox.Text, licenseKeyTextBox.Text, action == Action.Deactivate));
            }
            catch (Exception ex)
            {
                // An exception from either call is reported here, labelled with the application
                // name text.
                StandardMessages.ErrorMessage(applicationNameTextBox.Text, ex);
            }
        }

        private void generateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Days valid is limited to 0–3650 in the designer (default 365) and is cast from
                // decimal to int.
                var licenseResponseInfo = _productLicense.GenerateNewLicenseKey(licenseServerURLTextBox.Text, activationKeyTextBox.Text, createKeyTextBox.Text, productReferenceTextBox.Text, emailTextBox.Text, (int)expiryDaysNumericUpDown.Value, subscriberIDTextBox.Text, companyTextBox.Text);
                // Only a valid response replaces the key box, so an invalid result leaves the
                // previously entered key in place.
                if (licenseResponseInfo.LicenseValid)
                {
                    licenseKeyTextBox.Text = licenseResponseInfo.LicenseKey;
                }
                ShowResponse(licenseResponseInfo);
            }
            catch (Exception ex)
            {
                StandardMessages.ErrorMessage(applicationNameTextBox.Text, ex);
            }
        }

        private bool LicenseKeyEntered()
        {
            // Trim makes a key of spaces count as blank.
            if (licenseKeyTextBox.Text.Trim() != "")
            {
                return true;
            }

            // Answering Yes to the blank-key prompt moves focus to the key box; either answer
            // returns false.
            if (StandardMessages.BlankLicenseKey(applicationNameTextBox.Text) == DialogResult.Yes)
            {
                licenseKeyTextBox.Focus();
            }
            return false;
        }

        private void ShowResponse(ProductLicense.LicenseResponseInfo licenseResponseInfo)
        {
            licenseStatusValueLabel.Text = licenseResponseInfo.LicenseValid ? "Valid" : "Invalid";
            messageValueLabel.Text = licenseResponseInfo.LicenseResponseMessage;
            // The expiry date is shown as zero-padded year-month-day only for a valid license, and
            // is cleared otherwise.
            expiryDateValueLabel.Text = licenseResponseInfo.LicenseValid ? licenseResponseInfo.ExpiryDate.ToString("yyyy-MM-dd") : "";
            transactionIDValueLabel.Text = licenseResponseInfo.TransactionID;
            // If ProductLicenseInfo or its RegisteredDomains is null, the domains box is cleared.
            registeredDomainsTextBox.Text = _productLicense.ProductLicenseInfo?.RegisteredDomains == null ? "" : ProductLicense.GetDomainListText(_productLicense.ProductLicenseInfo.RegisteredDomains);

            // An invalid response also shows a message, after all labels have been filled.
            if (!licenseResponseInfo.LicenseValid)
            {
                StandardMessages.InvalidLicenseKey(applicationNameTextBox.Text, licenseResponseInfo.LicenseResponseMessage);
            }
        }
    }
}
