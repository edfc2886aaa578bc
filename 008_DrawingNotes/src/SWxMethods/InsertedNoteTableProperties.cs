namespace DrawingNotes.SWxMethods
{
    /// <summary>
    /// Placement of one inserted note table column, handed on to the next column. A value type, so
    /// changes made to a copy must be assigned back to take effect. Unset numbers stay zero and
    /// unset flags false.
    /// </summary>
    public struct InsertedNoteTableProperties
    {
        public int tableColumnIndex;
        public bool existingTable;
        public double tableXpos;
        public double tableYpos;
        public double nextColumnXpos;
        public double nextColumnYpos;
        public double rowSpacing;
        public double column1width;
        public bool column1hidden;
        public double column2width;
        public bool anchored;
        public bool continueNumFromPreviousColumn;
        public int lastNoteIndex;
        public bool indented;
    }
}
