/*
 * Holds the editable state of one row of the note list. That state covers the row's identity and
 * type, its check, indent, flag and link switches, its note and sub number, up to nine segments
 * with their visibility, widths and choice lists, column-break table options and tolerance data.
 * Properties with backing fields raise PropertyChanged; the many auto-properties do not, so they
 * are meant to be filled before the row is displayed. Check and indent changes call back into the
 * owning NotesViewModel only once its NotesLoaded is true, so building a list does not renumber
 * after every row. Every segment setter routes through ApplyCasing.
 */
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DrawingNotes.Models
{
    /// <summary>
    /// One row of the editor's note list. Segments alternate text (Seg1/3/5/7/9) and field choices
    /// (Seg2/4/6/8). With upper-case casing, text typed into a segment is upper-cased as it is
    /// entered; a check or sub-note change renumbers the list of the owning view model, which may be
    /// null (column separators).
    /// </summary>
    public class NoteModel : ViewModelBase
    {
        private ISldWorks _iSwApp;
        private bool _keepDeletedNotes;
        /// <summary>
        /// May be null for rows that never renumber, such as the flag page list; every callback
        /// checks it first.
        /// </summary>
        private NotesViewModel _notesVM;
        private bool _checked;
        private bool _subNote;
        private bool _flagNote;
        private bool _linkNote;
        private bool _categoryMatch = true;
        private string _noteNum;
        private string _subNum;
        private string _seg1Value;
        private string _seg2Value;
        private string _seg3Value;
        private string _seg4Value;
        private string _seg5Value;
        private string _seg6Value;
        private string _seg7Value;
        private string _seg8Value;
        private string _seg9Value;

        public NoteModel(ISldWorks iSwApp, bool keepDeletedNotes, NotesViewModel notesVM)
        {
            _iSwApp = iSwApp;
            _keepDeletedNotes = keepDeletedNotes;
            _notesVM = notesVM;
        }

        /// <summary>
        /// Auto-properties from here on raise no change notification; changing one after the row is
        /// shown does not refresh its bindings.
        /// </summary>
        public string NoteId { get; set; }
        public NoteTypes_e NoteType { get; set; }
        public int InitNoteOrder { get; set; }
        public string[] CategoryIDs { get; set; }
        public CharacterCasing Casing { get; set; } = CharacterCasing.Normal;
        public bool TemplateDefaultNote { get; set; }
        public bool TemplateFlagNote { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsDeletedCustom { get; set; }
        public bool PreserveNumber { get; set; }
        public bool BrokenLink { get; set; }
        public string NoteText { get; set; }
        public string NotePreviewTip { get; set; }
        public string CustomNoteDwgText { get; set; }
        public List<LinkItem> BomLinks { get; set; }
        public List<LinkItem> ChildPropLinks { get; set; }

        private bool _disableCheckbox;
        public bool DisableCheckbox
        {
            get { return _disableCheckbox; }
            // Notifies, so the check box can be enabled or disabled while the row is on screen.
            set { _disableCheckbox = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// A change renumbers the list, so the numbers shown follow the checked notes.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // The new value is stored and announced before renumbering, so UpdateNoteNums
                // already reads it.
                _checked = value;
                OnPropertyChanged();
                if (_notesVM != null && _notesVM.NotesLoaded)
                {
                    // Only Checked marks the list dirty here; an indent change made through
                    // NotesViewModel.IndentNotes sets the dirty flag there itself.
                    _notesVM.uiDirtyFlag = true;
                    _notesVM.UpdateNoteNums();
                }
            }
        }

        /// <summary>
        /// Shown, numbered and applied while true. Rows start shown; the category pass
        /// (SetNoteVisibilityForSelectedCategories) decides it for table and standard notes.
        /// </summary>
        public bool CategoryMatch
        {
            get { return _categoryMatch; }
            set { _categoryMatch = value; OnPropertyChanged(); }
        }

        public bool SubNote
        {
            get { return _subNote; }
            set
            {
                _subNote = value;
                OnPropertyChanged();
                if (_notesVM != null && _notesVM.NotesLoaded)
                {
                    // Renumbering lets an indented row take the number of the numbered row above
                    // it plus a sub number, or a full number of its own when it is not indented.
                    _notesVM.UpdateNoteNums();
                }
            }
        }

        public bool FlagNote
        {
            get { return _flagNote; }
            set { _flagNote = value; OnPropertyChanged(); }
        }

        public bool LinkNote
        {
            get { return _linkNote; }
            set { _linkNote = value; OnPropertyChanged(); }
        }

        public string NoteNum
        {
            get { return _noteNum; }
            // FullNoteNum is also announced because it is computed from both parts and has no
            // setter of its own to raise the change.
            set { _noteNum = value; OnPropertyChanged(); OnPropertyChanged("FullNoteNum"); }
        }

        public string SubNum
        {
            get { return _subNum; }
            set { _subNum = value; OnPropertyChanged(); OnPropertyChanged("FullNoteNum"); }
        }

        /// <summary>
        /// Note and sub number joined, e.g. "3." and "2." give "3.2.".
        /// </summary>
        public string FullNoteNum
        {
            // Recomputed on every read, so it always reflects the current NoteNum and SubNum.
            get { return HelperMethods.GetFullNoteNum(NoteNum, SubNum); }
        }

        /// <summary>
        /// Defaults: link icon shown, flag and indent icons hidden; the editor sets all three from
        /// its settings when it creates a row.
        /// </summary>
        public Visibility LinkIconVisibility { get; set; } = Visibility.Visible;
        public Visibility FlagIconVisibility { get; set; } = Visibility.Collapsed;
        public Visibility IndentIconVisibility { get; set; } = Visibility.Collapsed;

        // Continued-table settings of a column break
        public string ContTableHeaderText { get; set; }
        public bool ContTableBorders { get; set; }
        public bool ContTableHideNumColumn { get; set; }
        /// <summary>
        /// Hidden until a column break is set up to show a continued-table header.
        /// </summary>
        public Visibility ContTableHeaderTextVis { get; set; } = Visibility.Collapsed;

        // General profile tolerance (GTol) notes
        public Visibility GTolVis { get; set; } = Visibility.Collapsed;
        public bool GTolEditable { get; set; }
        public string Tolerance { get; set; }
        public string Datum1 { get; set; }
        public string Datum2 { get; set; }
        public string Datum3 { get; set; }
        /// <summary>
        /// Offsets are stored unchanged; this class applies no scaling to them.
        /// </summary>
        public double GTolxOffset { get; set; }
        public double GTolyOffset { get; set; }
        public bool GTolAutoScale { get; set; }
        public AutoScaleInfo[] GTolAutoScaleInfo { get; set; }

        /// <summary>
        /// With upper-case casing, only text entered after the list has loaded is upper-cased, and
        /// only the part just entered, so stored text (e.g. property links) is kept as it was.
        /// </summary>
        private string ApplyCasing(string oldValue, string newValue)
        {
            // Only Upper casing is handled: Lower and Normal, a null value, a row with no owner,
            // or any value set while the list is still loading all return the value exactly as
            // given.
            if (Casing == CharacterCasing.Upper && newValue != null && _notesVM != null && _notesVM.NotesLoaded)
            {
                return HelperMethods.ReturnUpperCaseDeltaText(oldValue, newValue);
            }
            return newValue;
        }

        public string Seg1Value
        {
            get { return _seg1Value; }
            // The old value is passed in before the assignment, so the upper-cased part is
            // measured against the previous text. PropertyChanged is raised even when the text did
            // not change.
            set { _seg1Value = ApplyCasing(_seg1Value, value); OnPropertyChanged(); }
        }
        /// <summary>
        /// Collapsed by default; a segment appears only when the row builder sets it Visible.
        /// </summary>
        public Visibility Seg1Vis { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// Custom notes created in the editor set this to NotesViewModel.MAX_SEG_WIDTH (400).
        /// </summary>
        public double Seg1WidthMax { get; set; }

        public string Seg2Value
        {
            get { return _seg2Value; }
            // A value of "-" counts as not chosen:
            // NotesViewModel.CountUnpopulatedNoteFieldSelections blocks applying while any shown,
            // checked row holds it in Seg2, Seg4, Seg6 or Seg8. Field choices also pass through
            // ApplyCasing.
            set { _seg2Value = ApplyCasing(_seg2Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg2Vis { get; set; } = Visibility.Collapsed;
        public double Seg2WidthMax { get; set; }
        public double Seg2WidthMin { get; set; }
        /// <summary>
        /// Holds the choices offered for this field.
        /// </summary>
        public ObservableCollection<string> Seg2List { get; set; }
        public bool Seg2Optional { get; set; }
        public bool Seg2UserEdit { get; set; }
        public LinkItem Seg2BomLink { get; set; }
        public LinkItem Seg2ChildPropLink { get; set; }

        public string Seg3Value
        {
            get { return _seg3Value; }
            set { _seg3Value = ApplyCasing(_seg3Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg3Vis { get; set; } = Visibility.Collapsed;
        public double Seg3WidthMax { get; set; }

        public string Seg4Value
        {
            get { return _seg4Value; }
            // Same rules as Seg2Value, including "-" meaning no choice made.
            set { _seg4Value = ApplyCasing(_seg4Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg4Vis { get; set; } = Visibility.Collapsed;
        public double Seg4WidthMax { get; set; }
        public double Seg4WidthMin { get; set; }
        public ObservableCollection<string> Seg4List { get; set; }
        public bool Seg4Optional { get; set; }
        public bool Seg4UserEdit { get; set; }
        public LinkItem Seg4BomLink { get; set; }
        public LinkItem Seg4ChildPropLink { get; set; }

        public string Seg5Value
        {
            get { return _seg5Value; }
            set { _seg5Value = ApplyCasing(_seg5Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg5Vis { get; set; } = Visibility.Collapsed;
        public double Seg5WidthMax { get; set; }

        public string Seg6Value
        {
            get { return _seg6Value; }
            // Same rules as Seg2Value, including "-" meaning no choice made.
            set { _seg6Value = ApplyCasing(_seg6Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg6Vis { get; set; } = Visibility.Collapsed;
        public double Seg6WidthMax { get; set; }
        public double Seg6WidthMin { get; set; }
        public ObservableCollection<string> Seg6List { get; set; }
        public bool Seg6Optional { get; set; }
        public bool Seg6UserEdit { get; set; }
        public LinkItem Seg6BomLink { get; set; }
        public LinkItem Seg6ChildPropLink { get; set; }

        public string Seg7Value
        {
            get { return _seg7Value; }
            set { _seg7Value = ApplyCasing(_seg7Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg7Vis { get; set; } = Visibility.Collapsed;
        public double Seg7WidthMax { get; set; }

        public string Seg8Value
        {
            get { return _seg8Value; }
            // The last field segment; "-" here also stops the notes from being applied.
            set { _seg8Value = ApplyCasing(_seg8Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg8Vis { get; set; } = Visibility.Collapsed;
        public double Seg8WidthMax { get; set; }
        public double Seg8WidthMin { get; set; }
        public ObservableCollection<string> Seg8List { get; set; }
        public bool Seg8Optional { get; set; }
        public bool Seg8UserEdit { get; set; }
        public LinkItem Seg8BomLink { get; set; }
        public LinkItem Seg8ChildPropLink { get; set; }

        public string Seg9Value
        {
            get { return _seg9Value; }
            // The last text segment, cased like the others after the list has loaded.
            set { _seg9Value = ApplyCasing(_seg9Value, value); OnPropertyChanged(); }
        }
        public Visibility Seg9Vis { get; set; } = Visibility.Collapsed;
        public double Seg9WidthMax { get; set; }
    }
}
