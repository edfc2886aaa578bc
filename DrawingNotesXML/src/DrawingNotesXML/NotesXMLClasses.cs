/*
 * Defines plain data shapes that XmlSerializer reads from and writes to XML. A Template holds
 * category definitions, note definitions and settings. An AllDwgNotes holds one drawing's
 * per-sheet note tables, annotations and datums, and a BatchDwgNotes wraps one AllDwgNotes with
 * sheet names, annotation views and a file path and hash. The classes carry no logic. Each public
 * field maps to an XML attribute or element named exactly after the field, so renaming a field
 * changes the file format and existing XML would no longer fill it.
 */
using System;
using System.Xml.Serialization;

namespace DrawingNotesXML
{
    public class Template
    {
        /// <summary>
        /// These are const fields, which are static, so XmlSerializer never writes them to the XML.
        /// </summary>
        public const string PER_XID = "bt78y94";
        public const string PRO_XID = "qf17p86";
        public const string ENT_XID = "n69ff0";

        [XmlAttribute]
        public string TemplateID;
        /// <summary>
        /// The XML attribute is spelled exactly as this field, TemlateXID, so files must use that
        /// spelling to be read into it.
        /// </summary>
        [XmlAttribute]
        public string TemlateXID;
        [XmlAttribute]
        public string LockLicense;
        [XmlAttribute]
        public string CustomerId;
        [XmlAttribute]
        public string LicenseFilePath;
        /// <summary>
        /// XmlSerializer assigns only the attributes present in the input, so XML without this
        /// attribute leaves the initialiser's true, while the other bool attributes here come back
        /// false.
        /// </summary>
        [XmlAttribute]
        public bool FixedLicense = true;


        [XmlElement]
        public LinkedCategorySettings LinkedCategorySettings;
        [XmlElement]
        public NoteSettings NoteSettings;
        [XmlElement]
        public QRSettings QRSettings;
        [XmlElement]
        public Category[] Category;
        [XmlElement]
        public Note[] Note;
        /// <summary>
        /// Each string becomes its own SymbolLibrary element, with no wrapping element around the
        /// list.
        /// </summary>
        [XmlElement]
        public string[] SymbolLibrary;
        /// <summary>
        /// Unlike the flags above, this bool is written as a child element, and because it is a
        /// value type it is always emitted.
        /// </summary>
        [XmlElement]
        public bool Migrated;
    }

    /// <summary>
    /// Used both in Template's category list and as the single Category inside each DwgNote.
    /// Default and Deleted are strings, so their text is kept as written rather than parsed as
    /// booleans.
    /// </summary>
    public class Category
    {
        [XmlAttribute]
        public string CategoryID;
        [XmlAttribute]
        public string CategoryName;
        [XmlAttribute]
        public string Default;
        [XmlAttribute]
        public string Deleted;
        [XmlAttribute]
        public string LinkToPropVal1;
        [XmlAttribute]
        public string LinkToPropVal2;
        [XmlElement]
        public AutoScaleInfo[] AutoScaleInfo;
    }

    /// <summary>
    /// SheetNotes, SheetAnnotations and SheetDatums are separate arrays, and the last two identify
    /// their sheet by SheetIndex rather than by position in the array.
    /// </summary>
    public class AllDwgNotes
    {
        [XmlElement]
        public SheetNotes[] SheetNotes;
        [XmlElement]
        public SheetAnnotations[] SheetAnnotations;
        [XmlElement]
        public string[] GeneralProfileDatums;

        [XmlElement]
        public SheetDatums[] SheetDatums;
        /// <summary>
        /// This flag is a child element, while the bools below are attributes on the AllDwgNotes
        /// element itself.
        /// </summary>
        [XmlElement]
        public bool LockedNotes;

        [XmlAttribute]
        public bool AutoAddMigrationTables;

        [XmlAttribute]
        public bool AutoAddStandalone;
        [XmlAttribute]
        public bool AutoUpdateTables;
        [XmlAttribute]
        public bool AllowDeferredUpdate;
        [XmlElement]
        public string[] AutoUpdateSheetNames;

        [XmlAttribute]
        public string OriginalMigrateDwgPath;
        [XmlElement]
        public DwgMigrateData DwgMigrateData;
    }

    public class BatchDwgNotes
    {
        [XmlElement]
        public AllDwgNotes AllDwgNotes;
        [XmlElement]
        public string[] SheetNames;
        /// <summary>
        /// XmlElement without a name uses the field name, so each item is written as an AnnViews
        /// element, not AnnViewInfo.
        /// </summary>
        [XmlElement]
        public AnnViewInfo[] AnnViews;

        [XmlAttribute]
        public string FilePath;
        /// <summary>
        /// FileHash is stored as a plain string, and nothing in this class computes or compares it.
        /// </summary>
        [XmlAttribute]
        public string FileHash;
        [XmlAttribute]
        public bool DocMgrKeyInvalid;
    }

    public class AnnViewInfo
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public int Index;
    }

    public class SheetNotes
    {
        [XmlElement]
        public DwgNoteHeader NoteHeader;
        [XmlElement]
        public DwgNote[] DwgNote;
    }

    public class SheetAnnotations
    {
        [XmlAttribute]
        public int SheetIndex;
        [XmlElement]
        public AnnotationInfo[] AnnotationInfo;
    }

    public class SheetDatums
    {
        [XmlAttribute]
        public int SheetIndex;
        [XmlElement]
        public string[] Datums;
    }

    public class AnnotationInfo
    {
        [XmlAttribute]
        public string NoteText;
        /// <summary>
        /// Doubles are written by XmlSerializer in invariant-culture form, so a point is always the
        /// decimal separator, whatever the machine's locale.
        /// </summary>
        [XmlAttribute]
        public double xCoord;
        [XmlAttribute]
        public double yCoord;
        [XmlAttribute]
        public bool HasLeader;
        [XmlAttribute]
        public bool LinkedVersaNote;
        [XmlAttribute]
        public string LinkedAnnText;
        [XmlAttribute]
        public string LinkedNoteId;

    }

    public class DwgMigrateData
    {
        [XmlAttribute]
        public bool TableFontBold;
        [XmlAttribute]
        public string TableFontName;
        [XmlAttribute]
        public int TableFontSize;
        [XmlElement]
        public SheetMigrateData[] SheetMigrateData;
    }

    public class SheetMigrateData
    {
        [XmlAttribute]
        public int SheetNum;
        /// <summary>
        /// Each integer is written as its own AnnotationIDsToRemove element.
        /// </summary>
        [XmlElement]
        public int[] AnnotationIDsToRemove;
        [XmlElement]
        public ExtractedMigrateDwgNotes[] ExtractedMigrateDwgNotes;
    }

    /// <summary>
    /// Attributes and elements are interleaved in field order, but XmlSerializer puts every
    /// XmlAttribute field on the DwgNoteHeader tag and writes DwgCategories and
    /// RemovedNotesToBeStandardized items as children.
    /// </summary>
    public class DwgNoteHeader
    {
        [XmlAttribute]
        public int SheetIndex;
        [XmlAttribute]
        public string AnnotationViewName;
        [XmlAttribute]
        public int AnnotationViewIndex;
        [XmlAttribute]
        public string TemplateID;
        [XmlAttribute]
        public string LastKnownTemplatePath;
        [XmlAttribute]
        public string CategoryID;
        [XmlAttribute]
        public string CategoryName;
        [XmlElement]
        public DwgCategory[] DwgCategories;
        [XmlAttribute]
        public int ColumnCount;
        [XmlAttribute]
        public bool ContinueSequence;
        [XmlAttribute]
        public string ContinueFromAnnView;
        /// <summary>
        /// Read as 0 when the attribute is missing, like every int attribute in this document.
        /// </summary>
        [XmlAttribute]
        public int MaxNoteNum;
        [XmlAttribute]
        public bool ReverseOrder;
        [XmlAttribute]
        public string TableHeaderText;
        [XmlAttribute]
        public double RowSpacing;
        [XmlAttribute]
        public bool TableDirectlyModified;
        [XmlAttribute]
        public string ChildLinkDrawingView;
        [XmlAttribute]
        public bool DeletedSheet;
        [XmlElement]
        public RemovedNotesToBeStandardized[] RemovedNotesToBeStandardized;
    }

    public class RemovedNotesToBeStandardized
    {
        [XmlAttribute]
        public int SheetNum;
        /// <summary>
        /// A string array used as an attribute is written as one space-separated list, for example
        /// NoteNums="3 7 12". A note number that contains a space would therefore come back as two
        /// entries.
        /// </summary>
        [XmlAttribute]
        public string[] NoteNums;
    }

    public class DwgCategory
    {
        [XmlAttribute]
        public string CategoryID;
        [XmlAttribute]
        public string CategoryName;
        [XmlAttribute]
        public bool IsPrimary;
    }

    /// <summary>
    /// NoteNum and SubNum are strings, so numbering text such as leading zeros survives a round
    /// trip. GTolInfo and the two link arrays stay null when their elements are absent.
    /// </summary>
    public class DwgNote
    {
        [XmlElement]
        public TextSegment[] TextSegment;
        [XmlElement]
        public Category Category;
        [XmlAttribute]
        public string ContTableHeaderText;
        [XmlAttribute]
        public bool ContTableBorder;
        [XmlAttribute]
        public bool ContTableHideNumColumn;
        [XmlAttribute]
        public string NoteID;
        [XmlAttribute]
        public string NoteNum;
        [XmlAttribute]
        public string NoteType;
        [XmlAttribute]
        public bool IsDeletedCustom;
        [XmlAttribute]
        public bool LinkNote;
        [XmlAttribute]
        public bool FlagNote;
        [XmlAttribute]
        public bool Preserved;
        [XmlAttribute]
        public bool SubNote;
        [XmlAttribute]
        public string SubNum;
        [XmlAttribute]
        public bool ToBeStandardized;
        [XmlElement]
        public GTolInfo GTolInfo;
        /// <summary>
        /// BomLinkItems and ChildPropLinks share the LinkItem shape and are told apart in the XML
        /// only by their element names.
        /// </summary>
        [XmlElement]
        public LinkItem[] BomLinkItems;
        [XmlElement]
        public LinkItem[] ChildPropLinks;
    }

    public class LinkItem
    {
        [XmlAttribute]
        public string AssyPath;
        [XmlAttribute]
        public string ColumnTitle;
        [XmlAttribute]
        public string ComponentPath;
        [XmlAttribute]
        public string DisplayText;
        [XmlAttribute]
        public string DwgNoteText;
        [XmlAttribute]
        public string DwgIdText;
        [XmlAttribute]
        public string ItemNum;
        [XmlAttribute]
        public string PartNum;
        [XmlAttribute]
        public string PropName;
        [XmlAttribute]
        public int TableID;
        /// <summary>
        /// TableID and RowIndexAtInsertion are ints, so a missing attribute reads as 0 and is
        /// indistinguishable from an explicit 0.
        /// </summary>
        [XmlAttribute]
        public int RowIndexAtInsertion;
        [XmlAttribute]
        public string IdLinkColumn;
    }

    public class GTolInfo
    {
        [XmlAttribute]
        public string Tolerance;
        [XmlAttribute]
        public string Datum1;
        [XmlAttribute]
        public string Datum2;
        [XmlAttribute]
        public string Datum3;
        [XmlAttribute]
        public double GTolxOffset;
        [XmlAttribute]
        public double GTolyOffset;
    }

    public class AutoScaleInfo
    {
        [XmlAttribute]
        public double Tolerance;
        [XmlAttribute]
        public double From;
        [XmlAttribute]
        public double To;
    }

    /// <summary>
    /// Unlike DwgNote, this template-level note refers to categories only by the IDs in
    /// CategoryIDs, and its Deleted is a bool rather than a string.
    /// </summary>
    public class Note
    {
        [XmlElement]
        public TextSegment[] TextSegment;
        /// <summary>
        /// Written as a space-separated attribute list like NoteNums, so category IDs must not
        /// contain spaces to round-trip intact.
        /// </summary>
        [XmlAttribute]
        public string[] CategoryIDs;
        [XmlAttribute]
        public string NoteID;
        [XmlAttribute]
        public string NoteType;
        [XmlAttribute]
        public bool DefaultNote;
        [XmlAttribute]
        public bool FlagNote;
        [XmlAttribute]
        public bool Deleted;
        [XmlAttribute]
        public bool SubNote;
        [XmlElement]
        public GTolInfo GTolInfo;

    }

    public class TextSegment
    {
        [XmlAttribute]
        public string SegmentID;
        [XmlAttribute]
        public string SegmentValue;
        [XmlAttribute]
        public string SegmentType;
        /// <summary>
        /// FieldItem entries repeat directly under the TextSegment element, while the segment's
        /// other fields are attributes on it.
        /// </summary>
        [XmlElement]
        public FieldItem[] FieldItem;
        [XmlAttribute]
        public string FieldLabel;
        [XmlAttribute]
        public bool Editable;
        [XmlAttribute]
        public bool Optional;
    }

    public class FieldItem
    {
        [XmlAttribute]
        public string ItemID;
        [XmlAttribute]
        public string ItemValue;
        /// <summary>
        /// ItemIndex is stored alongside the item, so readers can order items by it rather than by
        /// their position in the array.
        /// </summary>
        [XmlAttribute]
        public int ItemIndex;
        [XmlAttribute]
        public bool Default;
    }

    /// <summary>
    /// All three fields are attributes on the single LinkedCategorySettings element, and absent
    /// bools read back as false.
    /// </summary>
    public class LinkedCategorySettings
    {
        [XmlAttribute]
        public bool LinkCategoryToProp;
        [XmlAttribute]
        public string LinkedCategoryPropName;
        [XmlAttribute]
        public bool ModelProp;
    }
}
