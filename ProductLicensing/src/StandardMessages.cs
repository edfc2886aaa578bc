/*
 * Static helpers that show fixed Windows Forms message boxes titled with the application name, for
 * a missing license key, an invalid key and an error.
 */
using System;
using System.Windows.Forms;

namespace ProductLicensing
{
    public static class StandardMessages
    {
        /// <summary>
        /// Returns the user's Yes or No so the caller can decide whether to prompt for a key.
        /// </summary>
        public static DialogResult BlankLicenseKey(string applicationName)
        {
            return MessageBox.Show("No license key has been provided." + Environment.NewLine + Environment.NewLine + "Would you like to enter one now?", applicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        }

        public static void InvalidLicenseKey(string applicationName, string message)
        {
            MessageBox.Show(message, applicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ErrorMessage(string applicationName, Exception exception)
        {
            MessageBox.Show("The following error occurred:" + Environment.NewLine + Environment.NewLine + exception.Message, applicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
