/*
 * Declares the enums and plain data structs shared by the notes code, in nested Enums and
 * Structures namespaces. The structs hold only public fields, so new GTolInfo() or new
 * TableReset() leaves every field at false, null or 0. NoteTableSourceData describes one note row
 * for a table and embeds a full GTolInfo value, which in turn carries an array of AutoScaleInfo
 * from DrawingNotesXML.
 */
using DrawingNotesXML;

namespace DrawingNotes.Notes
{
    namespace Enums
    {

        public enum ConfirmationType_e
        {
            AddLinked,
            ApplyCustomNote,
            ClearNotes,
            CloseWindow,
            CopyNotes,
            DeleteCustomNote,
            MoveNotes,
            NewNote,
            ResetNoteOrder,
            SwitchSheets

        }

        /// <summary>
        /// The two names mirror the $PRP and $PRPSHEET codes that LinkMethods resolves, the latter
        /// against a drawing's first referenced model.
        /// </summary>
        public enum PropType
        {
            PRP,
            PRPSHEET
        }

        public enum Theme_e
        {
            Light,
            Dark
        }

        public enum ContextMenuType_e
        {
            Custom,
            GTol,
            Symbols,
            System
        }

    }

    namespace Structures
    {
        public struct GTolInfo
        {
            public bool AddGTol;
            public string NoteID;
            public string NoteNum;
            public string Tolerance;
            public string Datum1;
            public string Datum2;
            public string Datum3;
            public double GTolxOffset;
            public double GTolyOffset;
            public bool GTolReadOnly;
            public double yPos;
            public double gTolRowTextHeight;
            public int RowIndex;
            public bool SubNote;
            public bool AutoScale;
            /// <summary>
            /// Copying a GTolInfo copies this array reference, so both copies share one array.
            /// </summary>
            public AutoScaleInfo[] AutoScaleInfo; 
        }

        /// <summary>
        /// Filled by ParseCustomPropertyLinks: the quoted name, whether the code counts as a model
        /// property, and whether a matching menu entry was found.
        /// </summary>
        public struct CustomPropLink
        {
            public string PropertyName;
            public bool ModelProp;
            public bool PropExists;

        }

        public struct NoteTableSourceData
        {
            public NoteTypes_e NoteType;
            public string NoteID;
            public string FullNoteNum;
            public string NoteNum;
            public string Text;
            public bool Flag;
            public bool Preserved;
            public bool SubNote;
            public string SubNum;
            public int SheetNum;
            public int ColumnCount;
            public string ContTableHeaderText;
            public bool ContTableBorder;
            public bool ContTableHideNumColumn;
            public GTolInfo GTolInfo;
        }
        public struct TableReset
        {
            public bool Position;
            public bool Width;
        }
    }
}
