/*
 * Plain value types holding drawing note data: DrawingSheetInfo bundles one DrawingHeader with
 * lists of DrawingNote and MigrateNote values and a set of annotation IDs.
 */
using System.Collections.Generic;

namespace VersaNoteAPI
{
    public struct DrawingGtolInfo
    {
        public double Tolerance;
        public string Datum1;
        public string Datum2;
        public string Datum3;
    }

    public struct DrawingHeader
    {
        public string CategoryName;
        public string CategoryID;
        public DrawingNotesXML.DwgCategory[] Categories;
        public int SheetNum;
        public double TableWidth;
        public double RowSpacing;
        public bool Anchored;
        public string AnchorCorner;
        public double tableXcoord;
        public double tableYcoord;
        public string AnnotationViewName;
        public int AnnotationViewIndex;
        public string TemplateID;
        public string LastKnownTemplatePath;
        public int ColumnCount;
        public bool ContinueSequence;
        public string ContinueFromAnnView;
        public int MaxNoteNum;
        public bool ReverseOrder;
        public string TableHeaderText;
        public bool TableDirectlyModified;
        public string ChildLinkDrawingView;
    }

    /// <summary>
    /// Copying this struct copies the header by value, but the three collection fields are
    /// references, so copies share the same lists and set; they stay null until assigned.
    /// </summary>
    public struct DrawingSheetInfo
    {
        public DrawingHeader DrawingHeader;
        public List<DrawingNote> DrawingNotes;
        /// <summary>
        /// Being a HashSet, adding the same annotation ID twice keeps only one entry.
        /// </summary>
        public HashSet<int> AnnotationIDsToRemove;
        public List<MigrateNote> ExtractedMigrateNotes;
    }

    public struct DrawingNote
    {
        public DrawingNotesXML.NoteTypes_e NoteType;
        public string NoteID;
        public string Seg1Text;
        public string Field1Value;
        public string Seg2Text;
        public string Field2Value;
        public string Seg3Text;
        public bool SubNote;
        public bool ToBeStandardized;
        /// <summary>
        /// Embedded by value; a new DrawingNote has Tolerance 0 and null datum strings until they
        /// are set.
        /// </summary>
        public DrawingGtolInfo GtolInfo;
    }

    public struct MigrateNote
    {
        public int AnnotationID;
        public string NoteText;
        public double xCoord;
        public double yCoord;
        public bool HasLeader;
    }
}
