using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools;
using System.Windows.Forms;
using NoteXML;
using Serilog;

namespace DrawingNotes.Notes
{
    /// <summary>
    /// A default instance leaves every string field null, not empty.
    /// </summary>
    public struct LinkedAnnInfo
    {
        public string annIDwithHash;
        public string noteID;
        public string noteNum;
        public string prefix;
        public string suffix;
        public string fullText;
    }

    public struct BOMCellInfo
    {
        public string CellText;
        public string ColumnTitle;
        public string ComponentName;
    }
}

namespace DrawingNotes.SWxMethods
{
    /// <summary>
    /// Placement of one inserted note table column, handed on to the next column. A value type,
    /// so each copy is separate; changes made to a copy must be assigned back to take effect.
    /// </summary>
    public struct InsertedNoteTableProperties
    {
        /// <summary>
        /// Unset numbers stay zero and unset flags false.
        /// </summary>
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
