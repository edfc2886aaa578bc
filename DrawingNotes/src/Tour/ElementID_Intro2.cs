namespace DrawingNotes.Tour
{
    /// <summary>
    /// Tour step identifiers for the second part of the introduction.
    /// </summary>
    public static class ElementID_Intro2
    {
        // List of shortened custom sheet formats
        // for the current document
        public static readonly string SheetList = "SheetList";

        // Button to decide whether to move or copy
        // notes from a sheet format to another
        public static readonly string MoveCopyList = "MoveCopyList";

        // Checkbox to continue numbered sequence
        public static readonly string ContinueSequence = "ContinueSequence";

        // Checkbox to add indent to points of notes ending with ":"
        public static readonly string IndentNote = "IndentNote";

        // Checkbox to avoid incrementing the note numbers
        // when a note ends with ;
        public static readonly string LinkedNote = "LinkedNote";
    }
}
