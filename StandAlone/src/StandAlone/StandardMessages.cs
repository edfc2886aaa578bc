/*
 * Holds the fixed user-facing wording for prompts, tips, confirmations, errors and status messages
 * as compile-time constants, so every caller shows the same text.
 */
namespace StandAlone
{
    /// <summary>
    /// Every member is a const string, so its value is copied into each compiled caller. Callers in
    /// other assemblies must be rebuilt to pick up edited wording.
    /// </summary>
    public class StandardMessages
    {
        /// <summary>
        /// This is only message text; it shares a name with HelperMethods.BrowseFile but opens no
        /// dialog.
        /// </summary>
        public const string BrowseFile = "Click the browse button to select a SolidWorks file to add/modify notes.";
        public const string DocMgrKeyTip = "Click here for information about requesting a SolidWorks Document Manager Key.";
        public const string LicenseErrorMessage = "An error occurred attempting to contact the license server";
        /// <summary>
        /// This text and NoLicenseKey both direct the user to the Settings tab.
        /// </summary>
        public const string NoDocMgrKeyMessage = "A document manager key must be provided in the Settings tab in order to read/write notes. Click here to enter your document manager key.";
        /// <summary>
        /// Names .vnt as the template file extension the user must select.
        /// </summary>
        public const string NoVersaTemplate = "A Versa Note template (.vnt) file has not been specified. Select a template file in settings to proceed.";
        public const string NoLicenseKey = "A Versa Note License key must be provided in the Settings tab to use Versa Note";
        public const string OnlyClearPending = "Only pending sheet data can be cleared";
        public const string OnlyClearPendingDetails = "Existing notes must be removed from the Versa Note Editor in SolidWorks";
        public const string RestartTourTip = "Restart the Versa Note Desktop guided tour";
        public const string TourDismissed = "To continue the tour where you left off, you can click the help button at any time.";
        /// <summary>
        /// This text and ConfirmSaveChanges are worded as yes/no questions.
        /// </summary>
        public const string ConfirmClearNotes = "Remove pending notes?";
        public const string ConfirmSaveChanges = "Would you like to save your changes?";
        public const string CannotDeleteColumnSeperators = "Column separators can only be deleted in the SolidWorks Versa Note Editor";
        public const string CannotDeleteStandardNote = "Template notes cannot be deleted - Uncheck to remove the selected note";
        /// <summary>
        /// This text tells the user that notes are added later, when a SolidWorks user opens the
        /// file, not at save time.
        /// </summary>
        public const string SavedNoteData = "Note data was successfully saved to the file. Notes be added when a SolidWorks user opens the file.";

    }
}
