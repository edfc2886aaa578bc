namespace DrawingNotes.Tour
{
    /// <summary>
    /// These strings identify the tour steps for the add-in's main window, so a value must stay
    /// equal to the identifier the tour attaches to; renaming the field alone changes nothing.
    /// </summary>
    public static class ElementID_Intro
    {
        public static readonly string NoteCheckBox = "NoteCheckBox";

        // TreeViewItem : list of notes organized in categories
        public static readonly string NoteList = "NoteList";

        public static readonly string CustomNoteTextBox = "CustomNoteTextBox";

        // ComboBox : list of unique notes categories
        public static readonly string CategoryList = "CategoryList";

        // Button to add a Custom note
        public static readonly string AddCustomButton = "AddButton";

        // Button to "detach" the window from
        // SolidWorks and let it become free
        // to be moved over other applications
        public static readonly string MoveButton = "MoveButton";

        // Split Button to choose between
        // "Reset Order"
        // "Reset Categories"
        // "Cancel Arrangement"
        public static readonly string MoreOptions = "MoreOptions";
        /// <summary>
        /// Chosen from the MoreOptions split button.
        /// </summary>
        public static readonly string ResetOrder = "ResetOrder";

        // Start editing a new column
        public static readonly string NewColumn = "NewColumn";

        // Button to conclude the arrangement of
        // the notes for the current sheet format
        public static readonly string PreviewButton = "PreviewButton";

        // Button to finalize the changes made
        // to the sheet format or actually
        // add selected notes
        public static readonly string AddNotesButton = "AddNnotesButton";
    }
}
