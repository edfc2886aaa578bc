/*
 * Builds the add-in's fixed message text: some methods return strings for the caller to show, and
 * others show a Windows Forms message box at once, titled Versa Note, which blocks until the user
 * dismisses it.
 */
using System;
using System.Windows.Forms;

namespace DrawingNotes
{
    /// <summary>
    /// Fixed user-facing text kept in one place so wording matches across screens. The methods
    /// with no return value show a message box.
    /// </summary>
    public static class StandardMessages
    {
        public static string InvalidLicenseForModel()
        {
            return "Notes in part and assembly files require an Enterprise license. Notes can be viewed, but changes cannot be saved.";
        }

        /// <summary>
        /// Example: isDwg true and flagNotes false gives "There are no linked notes on the active
        /// sheet..."; flagNotes picks the note kind and isDwg picks the place.
        /// </summary>
        public static string LinkedAnnMessage(bool isDwg, bool flagNotes)
        {
            string noteKind = flagNotes ? "flag notes" : "linked notes";
            string location = isDwg ? "the active sheet" : "the active model";
            return "There are no " + noteKind + " on " + location + ". Add them in the Versa Note Editor first.";
        }

        /// <summary>
        /// Joins the two texts as given, with no separator, so any space or line break must already
        /// be in one of them.
        /// </summary>
        public static string AddDisabledTipText(string tipText, string disabledText)
        {
            return tipText + disabledText;
        }

        public static string AddNoteFlags(bool flagNotes)
        {
            string noteKind = flagNotes ? "flag notes" : "linked notes";
            return "New " + noteKind + " were added. Would you like to place their annotations now?";
        }

        public static void ErrorMessage(Exception ex)
        {
            // Only the exception's Message follows the shared standard text; the stack trace and
            // inner exceptions are left out.
            MessageBox.Show(EventLogger.standardErrorMessage + ":\r\n\r\n" + ex.Message, "Versa Note", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void LicenseErrorMessage(Exception ex)
        {
            MessageBox.Show("An error occurred attempting to contact the license server:\r\n\r\n" + ex.Message, "Versa Note", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void InvalidEmailCode()
        {
            MessageBox.Show("The verification code is not valid. Please check the code or request a new one.", "Versa Note", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void InvalidEmailCodeLimit()
        {
            MessageBox.Show("Too many invalid verification codes were entered. Please enter your e-mail address again.", "Versa Note", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// details is appended after a lead sentence that ends in a space, so it should read as a
        /// sentence of its own.
        /// </summary>
        public static void ShowNewVersionCheckError(string details)
        {
            MessageBox.Show("The message could not be sent. " + details, "Versa Note", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
