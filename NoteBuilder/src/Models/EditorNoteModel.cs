/*
 * Holds one note row's state for WPF binding. Nine segment slots alternate between text values (1,
 * 3, 5, 7, 9) and field lists (2, 4, 6, 8), alongside category, flag and geometric-tolerance
 * settings. Every setter stores its value and raises PropertyChanged through Caliburn.Micro's
 * NotifyOfPropertyChange. The setters of note content then call NoteModified on the
 * EditorViewModel given to the constructor, after the notification, so the editor sees the new
 * value. Visibilities, font styles, read-only and button flags never call it, nor do IsDeleted,
 * NoteId, CategoryIDs, Categories or the field lists. GTolVis copies into GTolSettingsVis, and
 * each SegNOptional sets its SegNOptionalVis.
 */
using Caliburn.Micro;
using NoteBuilder.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace NoteBuilder.Models
{
    /// <summary>
    /// One note row of the editor, import and recycle-bin lists. A change to what the template
    /// stores tells the owning editor (if any) that the template has unsaved edits; marking a
    /// field optional shows its optional marker.
    /// </summary>
    public class EditorNoteModel : PropertyChangedBase, INoteModel
    {
        /// <summary>
        /// May be null: every call goes through ?., so a model built with null still raises
        /// PropertyChanged but reports no edits.
        /// </summary>
        private readonly EditorViewModel _editorViewModel;

        /// <summary>
        /// The editor is only stored here and is not read during construction.
        /// </summary>
        public EditorNoteModel(EditorViewModel editorViewModel)
        {
            _editorViewModel = editorViewModel;
        }

        /// <summary>
        /// ShowHelpText, CategoryMatch, IsChecked, NewItem and NoCategories only raise
        /// PropertyChanged; none of them is reported to the editor.
        /// </summary>
        private bool _showHelpText;
        public bool ShowHelpText
        {
            get { return _showHelpText; }
            set { _showHelpText = value; NotifyOfPropertyChange(nameof(ShowHelpText)); }
        }
        /// <summary>
        /// Replacing the collection notifies once. BindableCollection raises its own change events
        /// for adds and removes, but neither path calls NoteModified.
        /// </summary>
        private BindableCollection<CategoryModel> _categories;
        public BindableCollection<CategoryModel> Categories
        {
            get { return _categories; }
            set { _categories = value; NotifyOfPropertyChange(nameof(Categories)); }
        }
        /// <summary>
        /// Starts as Upper rather than the WPF default of Normal.
        /// </summary>
        private CharacterCasing _characterCasing = CharacterCasing.Upper;
        public CharacterCasing CharacterCasing
        {
            get { return _characterCasing; }
            set { _characterCasing = value; NotifyOfPropertyChange(nameof(CharacterCasing)); }
        }
        private bool _categoryMatch;
        public bool CategoryMatch
        {
            get { return _categoryMatch; }
            set { _categoryMatch = value; NotifyOfPropertyChange(nameof(CategoryMatch)); }
        }
        /// <summary>
        /// Held as a string, so a count must be formatted by whoever sets it.
        /// </summary>
        private string _categoryCount;
        public string CategoryCount
        {
            get { return _categoryCount; }
            set { _categoryCount = value; NotifyOfPropertyChange(nameof(CategoryCount)); }
        }
        /// <summary>
        /// Assigning a new array raises PropertyChanged, but writing into its elements does not,
        /// and neither reports an edit.
        /// </summary>
        private string[] _categoryIDs;
        public string[] CategoryIDs
        {
            get { return _categoryIDs; }
            set { _categoryIDs = value; NotifyOfPropertyChange(nameof(CategoryIDs)); }
        }
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; NotifyOfPropertyChange(nameof(IsChecked)); }
        }
        private bool _defaultNote;
        public bool DefaultNote
        {
            get { return _defaultNote; }
            // There is no equality check, so every assignment, even of the current value, calls
            // NoteModified. The same holds for each reporting setter in this class.
            set { _defaultNote = value; NotifyOfPropertyChange(nameof(DefaultNote)); _editorViewModel?.NoteModified(); }
        }
        private bool _flagNote;
        public bool FlagNote
        {
            get { return _flagNote; }
            set { _flagNote = value; NotifyOfPropertyChange(nameof(FlagNote)); _editorViewModel?.NoteModified(); }
        }
        private bool _subNote;
        public bool SubNote
        {
            get { return _subNote; }
            set { _subNote = value; NotifyOfPropertyChange(nameof(SubNote)); _editorViewModel?.NoteModified(); }
        }
        /// <summary>
        /// Changing it raises PropertyChanged only; NoteModified is not called.
        /// </summary>
        private bool _isDeleted;
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; NotifyOfPropertyChange(nameof(IsDeleted)); }
        }
        private bool _newItem;
        public bool NewItem
        {
            get { return _newItem; }
            set { _newItem = value; NotifyOfPropertyChange(nameof(NewItem)); }
        }
        private bool _noCategories;
        public bool NoCategories
        {
            get { return _noCategories; }
            set { _noCategories = value; NotifyOfPropertyChange(nameof(NoCategories)); }
        }
        /// <summary>
        /// The ID is not reported as an edit when it changes.
        /// </summary>
        private string _noteId;
        public string NoteId
        {
            get { return _noteId; }
            set { _noteId = value; NotifyOfPropertyChange(nameof(NoteId)); }
        }
        /// <summary>
        /// Starts Collapsed, unlike the Hidden segment visibilities, so the tolerance area takes no
        /// layout space until it is shown.
        /// </summary>
        private Visibility _gTolVis = Visibility.Collapsed;
        public Visibility GTolVis
        {
            get { return _gTolVis; }
            // Setting it also sets GTolSettingsVis to the same value, overwriting any separate
            // setting. To show the two differently, set GTolSettingsVis afterwards.
            set { _gTolVis = value; NotifyOfPropertyChange(nameof(GTolVis)); GTolSettingsVis = value; }
        }
        private Visibility _gTolSettingsVis = Visibility.Collapsed;
        public Visibility GTolSettingsVis
        {
            get { return _gTolSettingsVis; }
            set { _gTolSettingsVis = value; NotifyOfPropertyChange(nameof(GTolSettingsVis)); }
        }
        /// <summary>
        /// Tolerance, the three datums and both offsets are kept as raw strings; nothing here
        /// parses or range-checks them before reporting the edit.
        /// </summary>
        private string _tolerance;
        public string Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; NotifyOfPropertyChange(nameof(Tolerance)); _editorViewModel?.NoteModified(); }
        }
        private string _datum1;
        public string Datum1
        {
            get { return _datum1; }
            set { _datum1 = value; NotifyOfPropertyChange(nameof(Datum1)); _editorViewModel?.NoteModified(); }
        }
        private string _datum2;
        public string Datum2
        {
            get { return _datum2; }
            set { _datum2 = value; NotifyOfPropertyChange(nameof(Datum2)); _editorViewModel?.NoteModified(); }
        }
        private string _datum3;
        public string Datum3
        {
            get { return _datum3; }
            set { _datum3 = value; NotifyOfPropertyChange(nameof(Datum3)); _editorViewModel?.NoteModified(); }
        }
        private string _gTolxOffset;
        public string GTolxOffset
        {
            get { return _gTolxOffset; }
            set { _gTolxOffset = value; NotifyOfPropertyChange(nameof(GTolxOffset)); _editorViewModel?.NoteModified(); }
        }
        private string _gTolyOffset;
        public string GTolyOffset
        {
            get { return _gTolyOffset; }
            set { _gTolyOffset = value; NotifyOfPropertyChange(nameof(GTolyOffset)); _editorViewModel?.NoteModified(); }
        }
        /// <summary>
        /// Seg1 is the first text slot. Unlike Seg3, Seg5, Seg7 and Seg9, it has no read-only flag
        /// in this class.
        /// </summary>
        private string _seg1Value;
        public string Seg1Value
        {
            get { return _seg1Value; }
            set { _seg1Value = value; NotifyOfPropertyChange(nameof(Seg1Value)); _editorViewModel?.NoteModified(); }
        }
        private FontStyle _seg1FontStyle = FontStyles.Normal;
        public FontStyle Seg1FontStyle
        {
            get { return _seg1FontStyle; }
            set { _seg1FontStyle = value; NotifyOfPropertyChange(nameof(Seg1FontStyle)); }
        }
        /// <summary>
        /// Each field list starts as a new QRFieldModel, so bindings find an object before any list
        /// is assigned. Replacing a list raises PropertyChanged but not NoteModified, and changes
        /// made inside the list are not seen by this class.
        /// </summary>
        private QRFieldModel _seg2List = new QRFieldModel();
        public QRFieldModel Seg2List
        {
            get { return _seg2List; }
            set { _seg2List = value; NotifyOfPropertyChange(nameof(Seg2List)); }
        }
        private bool _seg2Optional;
        public bool Seg2Optional
        {
            get { return _seg2Optional; }
            // Sets Seg2OptionalVis before reporting the edit. True gives Visible and false gives
            // Hidden, which keeps the marker's layout space so the row does not shift when it
            // toggles.
            set { _seg2Optional = value; NotifyOfPropertyChange(nameof(Seg2Optional)); Seg2OptionalVis = value ? Visibility.Visible : Visibility.Hidden; _editorViewModel?.NoteModified(); }
        }
        private Visibility _seg2OptionalVis = Visibility.Hidden;
        public Visibility Seg2OptionalVis
        {
            get { return _seg2OptionalVis; }
            set { _seg2OptionalVis = value; NotifyOfPropertyChange(nameof(Seg2OptionalVis)); }
        }
        private bool _seg2UserEdit;
        public bool Seg2UserEdit
        {
            get { return _seg2UserEdit; }
            // Whether the user may edit this field is part of the note, so it is reported as an
            // edit.
            set { _seg2UserEdit = value; NotifyOfPropertyChange(nameof(Seg2UserEdit)); _editorViewModel?.NoteModified(); }
        }
        private Visibility _seg2Vis = Visibility.Hidden;
        public Visibility Seg2Vis
        {
            get { return _seg2Vis; }
            set { _seg2Vis = value; NotifyOfPropertyChange(nameof(Seg2Vis)); }
        }
        /// <summary>
        /// Text slots 3, 5, 7 and 9 start read-only and stay so until this flag is set to false.
        /// </summary>
        private bool _seg3ReadOnly = true;
        public bool Seg3ReadOnly
        {
            get { return _seg3ReadOnly; }
            set { _seg3ReadOnly = value; NotifyOfPropertyChange(nameof(Seg3ReadOnly)); }
        }
        private string _seg3Value;
        public string Seg3Value
        {
            get { return _seg3Value; }
            set { _seg3Value = value; NotifyOfPropertyChange(nameof(Seg3Value)); _editorViewModel?.NoteModified(); }
        }
        private FontStyle _seg3FontStyle = FontStyles.Normal;
        public FontStyle Seg3FontStyle
        {
            get { return _seg3FontStyle; }
            set { _seg3FontStyle = value; NotifyOfPropertyChange(nameof(Seg3FontStyle)); }
        }
        private QRFieldModel _seg4List = new QRFieldModel();
        public QRFieldModel Seg4List
        {
            get { return _seg4List; }
            set { _seg4List = value; NotifyOfPropertyChange(nameof(Seg4List)); }
        }
        private bool _seg4Optional;
        public bool Seg4Optional
        {
            get { return _seg4Optional; }
            set { _seg4Optional = value; NotifyOfPropertyChange(nameof(Seg4Optional)); Seg4OptionalVis = value ? Visibility.Visible : Visibility.Hidden; _editorViewModel?.NoteModified(); }
        }
        private Visibility _seg4OptionalVis = Visibility.Hidden;
        public Visibility Seg4OptionalVis
        {
            get { return _seg4OptionalVis; }
            set { _seg4OptionalVis = value; NotifyOfPropertyChange(nameof(Seg4OptionalVis)); }
        }
        private bool _seg4UserEdit;
        public bool Seg4UserEdit
        {
            get { return _seg4UserEdit; }
            set { _seg4UserEdit = value; NotifyOfPropertyChange(nameof(Seg4UserEdit)); _editorViewModel?.NoteModified(); }
        }
        /// <summary>
        /// Fields 4, 6 and 8 carry a button with enabled, visibility and tooltip settings that
        /// field 2 lacks; none of these marks the note modified.
        /// </summary>
        private bool _seg4ButtonEnabled;
        public bool Seg4ButtonEnabled
        {
            get { return _seg4ButtonEnabled; }
            set { _seg4ButtonEnabled = value; NotifyOfPropertyChange(nameof(Seg4ButtonEnabled)); }
        }
        private Visibility _seg4ButtonVis = Visibility.Hidden;
        public Visibility Seg4ButtonVis
        {
            get { return _seg4ButtonVis; }
            set { _seg4ButtonVis = value; NotifyOfPropertyChange(nameof(Seg4ButtonVis)); }
        }
        /// <summary>
        /// A plain string that stays null until assigned.
        /// </summary>
        private string _showSeg4Tip;
        public string ShowSeg4Tip
        {
            get { return _showSeg4Tip; }
            set { _showSeg4Tip = value; NotifyOfPropertyChange(nameof(ShowSeg4Tip)); }
        }
        /// <summary>
        /// Segment slots start Hidden, so their space is reserved in the row even before they are
        /// shown.
        /// </summary>
        private Visibility _seg4Vis = Visibility.Hidden;
        public Visibility Seg4Vis
        {
            get { return _seg4Vis; }
            set { _seg4Vis = value; NotifyOfPropertyChange(nameof(Seg4Vis)); }
        }
        private bool _seg5ReadOnly = true;
        public bool Seg5ReadOnly
        {
            get { return _seg5ReadOnly; }
            set { _seg5ReadOnly = value; NotifyOfPropertyChange(nameof(Seg5ReadOnly)); }
        }
        private string _seg5Value;
        public string Seg5Value
        {
            get { return _seg5Value; }
            set { _seg5Value = value; NotifyOfPropertyChange(nameof(Seg5Value)); _editorViewModel?.NoteModified(); }
        }
        private FontStyle _seg5FontStyle = FontStyles.Normal;
        public FontStyle Seg5FontStyle
        {
            get { return _seg5FontStyle; }
            set { _seg5FontStyle = value; NotifyOfPropertyChange(nameof(Seg5FontStyle)); }
        }
        private QRFieldModel _seg6List = new QRFieldModel();
        public QRFieldModel Seg6List
        {
            get { return _seg6List; }
            set { _seg6List = value; NotifyOfPropertyChange(nameof(Seg6List)); }
        }
        private bool _seg6Optional;
        public bool Seg6Optional
        {
            get { return _seg6Optional; }
            // Follows the same rule as Seg2Optional: Visible for true, Hidden for false, then
            // NoteModified.
            set { _seg6Optional = value; NotifyOfPropertyChange(nameof(Seg6Optional)); Seg6OptionalVis = value ? Visibility.Visible : Visibility.Hidden; _editorViewModel?.NoteModified(); }
        }
        private Visibility _seg6OptionalVis = Visibility.Hidden;
        public Visibility Seg6OptionalVis
        {
            get { return _seg6OptionalVis; }
            set { _seg6OptionalVis = value; NotifyOfPropertyChange(nameof(Seg6OptionalVis)); }
        }
        private bool _seg6UserEdit;
        public bool Seg6UserEdit
        {
            get { return _seg6UserEdit; }
            set { _seg6UserEdit = value; NotifyOfPropertyChange(nameof(Seg6UserEdit)); _editorViewModel?.NoteModified(); }
        }
        private bool _seg6ButtonEnabled;
        public bool Seg6ButtonEnabled
        {
            get { return _seg6ButtonEnabled; }
            set { _seg6ButtonEnabled = value; NotifyOfPropertyChange(nameof(Seg6ButtonEnabled)); }
        }
        private Visibility _seg6ButtonVis = Visibility.Hidden;
        public Visibility Seg6ButtonVis
        {
            get { return _seg6ButtonVis; }
            set { _seg6ButtonVis = value; NotifyOfPropertyChange(nameof(Seg6ButtonVis)); }
        }
        private string _showSeg6Tip;
        public string ShowSeg6Tip
        {
            get { return _showSeg6Tip; }
            set { _showSeg6Tip = value; NotifyOfPropertyChange(nameof(ShowSeg6Tip)); }
        }
        /// <summary>
        /// Starts Hidden like the other slot visibilities; setting it does not report an edit.
        /// </summary>
        private Visibility _seg6Vis = Visibility.Hidden;
        public Visibility Seg6Vis
        {
            get { return _seg6Vis; }
            set { _seg6Vis = value; NotifyOfPropertyChange(nameof(Seg6Vis)); }
        }
        private bool _seg7ReadOnly = true;
        public bool Seg7ReadOnly
        {
            get { return _seg7ReadOnly; }
            set { _seg7ReadOnly = value; NotifyOfPropertyChange(nameof(Seg7ReadOnly)); }
        }
        private string _seg7Value;
        public string Seg7Value
        {
            get { return _seg7Value; }
            set { _seg7Value = value; NotifyOfPropertyChange(nameof(Seg7Value)); _editorViewModel?.NoteModified(); }
        }
        private FontStyle _seg7FontStyle = FontStyles.Normal;
        public FontStyle Seg7FontStyle
        {
            get { return _seg7FontStyle; }
            set { _seg7FontStyle = value; NotifyOfPropertyChange(nameof(Seg7FontStyle)); }
        }
        private QRFieldModel _seg8List = new QRFieldModel();
        public QRFieldModel Seg8List
        {
            get { return _seg8List; }
            set { _seg8List = value; NotifyOfPropertyChange(nameof(Seg8List)); }
        }
        private bool _seg8Optional;
        public bool Seg8Optional
        {
            get { return _seg8Optional; }
            // Follows the same rule as the other optional flags: the marker visibility is set
            // first, then the editor is told.
            set { _seg8Optional = value; NotifyOfPropertyChange(nameof(Seg8Optional)); Seg8OptionalVis = value ? Visibility.Visible : Visibility.Hidden; _editorViewModel?.NoteModified(); }
        }
        private Visibility _seg8OptionalVis = Visibility.Hidden;
        public Visibility Seg8OptionalVis
        {
            get { return _seg8OptionalVis; }
            set { _seg8OptionalVis = value; NotifyOfPropertyChange(nameof(Seg8OptionalVis)); }
        }
        private bool _seg8UserEdit;
        public bool Seg8UserEdit
        {
            get { return _seg8UserEdit; }
            set { _seg8UserEdit = value; NotifyOfPropertyChange(nameof(Seg8UserEdit)); _editorViewModel?.NoteModified(); }
        }
        private bool _seg8ButtonEnabled;
        public bool Seg8ButtonEnabled
        {
            get { return _seg8ButtonEnabled; }
            set { _seg8ButtonEnabled = value; NotifyOfPropertyChange(nameof(Seg8ButtonEnabled)); }
        }
        private Visibility _seg8ButtonVis = Visibility.Hidden;
        public Visibility Seg8ButtonVis
        {
            get { return _seg8ButtonVis; }
            set { _seg8ButtonVis = value; NotifyOfPropertyChange(nameof(Seg8ButtonVis)); }
        }
        private string _showSeg8Tip;
        public string ShowSeg8Tip
        {
            get { return _showSeg8Tip; }
            set { _showSeg8Tip = value; NotifyOfPropertyChange(nameof(ShowSeg8Tip)); }
        }
        private Visibility _seg8Vis = Visibility.Hidden;
        public Visibility Seg8Vis
        {
            get { return _seg8Vis; }
            set { _seg8Vis = value; NotifyOfPropertyChange(nameof(Seg8Vis)); }
        }
        private bool _seg9ReadOnly = true;
        public bool Seg9ReadOnly
        {
            get { return _seg9ReadOnly; }
            set { _seg9ReadOnly = value; NotifyOfPropertyChange(nameof(Seg9ReadOnly)); }
        }
        /// <summary>
        /// The last text slot is the only text slot with a button visibility; it has no enabled
        /// flag or tooltip like the field buttons.
        /// </summary>
        private Visibility _seg9ButtonVis = Visibility.Hidden;
        public Visibility Seg9ButtonVis
        {
            get { return _seg9ButtonVis; }
            set { _seg9ButtonVis = value; NotifyOfPropertyChange(nameof(Seg9ButtonVis)); }
        }
        private string _seg9Value;
        public string Seg9Value
        {
            get { return _seg9Value; }
            // This is the last content setter that reports an edit; any assignment here calls
            // NoteModified.
            set { _seg9Value = value; NotifyOfPropertyChange(nameof(Seg9Value)); _editorViewModel?.NoteModified(); }
        }
        /// <summary>
        /// Font styles start Normal and are display-only; changing one never reports an edit.
        /// </summary>
        private FontStyle _seg9FontStyle = FontStyles.Normal;
        public FontStyle Seg9FontStyle
        {
            get { return _seg9FontStyle; }
            set { _seg9FontStyle = value; NotifyOfPropertyChange(nameof(Seg9FontStyle)); }
        }
    }
}
