/*
 * Backs the Notes tab of the template editor. The constructor reads the template's casing setting,
 * builds the category and filter lists, parses the notes (passing itself so each note can call
 * back), and only then sets _notesLoaded, so edits made later raise a dirty event through
 * NoteModified. The selected category ID drives each note's CategoryMatch flag, and category
 * changes rebuild every note's check boxes from _categories. Commands open the field editor,
 * symbol and GTol dialogs through the window manager or publish events that other parts of the
 * program handle, and two subscribed messages show or hide the flag and sub-note boxes.
 */
using Caliburn.Micro;
using DrawingNotes.Notes;
using DrawingNotesXML;
using Enums;
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VersaNoteLicense;

namespace NoteBuilder.ViewModels
{
    /// <summary>
    /// The Notes tab: the template's notes, the category filter, and the field, symbol and GTol
    /// dialogs of the selected note.
    /// </summary>
    public class EditorViewModel : ViewModelBase, IHandle<EnableDisableFlagNotes>, IHandle<EnableDisableIndent>
    {
        /// <summary>
        /// Text of a new note's first segment until the user types; it is never saved.
        /// </summary>
        public const string NOTE_PLACEHOLDER = "ENTER NOTE TEXT";
        /// <summary>
        /// Filter entry that shows every note.
        /// </summary>
        public const string NO_CATEGORY_ID = "1";

        /// <summary>
        /// Used both ways: the constructor subscribes this instance for the flag and indent
        /// messages, and the commands publish dirty, flyout, delete-confirmation and CSV export
        /// events on it.
        /// </summary>
        private IEventAggregator _events;
        private IWindowManager _windowManager;
        private BindableCollection<INoteModel> _notes;
        private NotesColumns _notesColumns = new NotesColumns();
        /// <summary>
        /// The template's current category list; AddNote reuses it so a new note gets the same
        /// check boxes as the others, and UpdateNoteCategories replaces it.
        /// </summary>
        private BindableCollection<CategoryModel> _categories;
        private BindableCollection<CategoryModel> _filterCategories = new BindableCollection<CategoryModel>();
        /// <summary>
        /// Starts on NO_CATEGORY_ID, so every note is shown until the user picks a category.
        /// </summary>
        private string _selectedCategoryID = NO_CATEGORY_ID;
        /// <summary>
        /// -1 means nothing is selected; the remove, move, dialog and GTol commands all test for it
        /// before indexing Notes.
        /// </summary>
        private int _selectedIndex = -1;
        private bool _categoriesEnabled;
        /// <summary>
        /// Upper by default; the constructor only switches it to Normal when the template has
        /// NoteSettings and AutoCapitalize is off.
        /// </summary>
        private CharacterCasing _characterCasing = CharacterCasing.Upper;
        private TextWrapping _noteTextWrapping = TextWrapping.NoWrap;
        private BindableCollection<FieldItemModel> _swCustomProps;
        private ObservableCollection<SymbolTileModel> _symbolLibrary;
        /// <summary>
        /// Stays false until the constructor has parsed the notes and rebuilt their category lists,
        /// so NoteModified publishes nothing during loading.
        /// </summary>
        private bool _notesLoaded;
        /// <summary>
        /// Neither visibility field is set in the constructor, so both start at the enum's default,
        /// Visible, until an EnableDisableFlagNotes or EnableDisableIndent message arrives.
        /// </summary>
        private Visibility _flagNoteVis;
        private Visibility _subNoteVis;

        public EditorViewModel(IEventAggregator events, Category[] templateCategories, Template template, BindableCollection<FieldItemModel> swCustomProps, IWindowManager windowManager)
        {
            _events = events;
            // Subscribing on the UI thread lets the HandleAsync methods set the bound visibility
            // properties directly.
            _events.SubscribeOnUIThread(this);
            _windowManager = windowManager;
            _swCustomProps = swCustomProps;
            // A template without NoteSettings keeps upper-case input.
            if (template.NoteSettings != null && !template.NoteSettings.AutoCapitalize)
            {
                _characterCasing = CharacterCasing.Normal;
            }
            // Wrapping comes from a stored boolean read by HelperMethods.GetBoolRegValue, not from
            // the template.
            if (HelperMethods.GetBoolRegValue(HelperMethods.WRAP_TEXT_KEY))
            {
                _noteTextWrapping = TextWrapping.Wrap;
            }
            // A null category array gives an empty list, which leaves CategoriesEnabled false.
            _categories = templateCategories != null ? HelperMethods.PopulateCategoryModel(templateCategories) : new BindableCollection<CategoryModel>();
            _categoriesEnabled = _categories.Count > 0;
            // Runs before Notes exists: with the selection on "1" and no category of that ID, the
            // SelectedCategoryID setter fires, and ApplyCategoryFilter returns early because Notes
            // is still null.
            UpdateFilterCategories(_categories);
            _symbolLibrary = SymbolMethods.ReturnSymbolLibrary(template);
            // _notesColumns goes in by ref, so the parser can change or replace the column layout
            // that later refreshes reuse.
            _notes = HelperMethods.ParseNotes(this, template, ref _notesColumns, DisplayMode_e.Normal, _characterCasing);
            // Notes get every template category as a check box, so new categories are added too.
            UpdateNoteCategories(_categories);
            _notesLoaded = true;

            CmdOpenDialog = new ViewModelCommand(ExecuteOpenDialog);
            AddNoteCommand = new ViewModelCommand(o => AddNote(false));
            AddGTolNoteCommand = new ViewModelCommand(o => AddNote(true));
            RemoveNoteCommand = new ViewModelCommand(ExecuteRemoveNote);
            MoveUpCommand = new ViewModelCommand(ExecuteMoveUp);
            MoveDnCommand = new ViewModelCommand(ExecuteMoveDn);
            EditSymbolsCommand = new ViewModelCommand(ExecuteEditSymbols);
            OpenGTolSettingsCommand = new ViewModelCommand(ExecuteOpenGTolSettings);
            // The publish task is not awaited; the export itself is done by whoever handles
            // ExportNotesToCsv.
            ExportCsvCommand = new ViewModelCommand(o => _events.PublishOnUIThreadAsync(new ExportNotesToCsv()));
        }

        public ICommand CmdOpenDialog { get; }
        public ICommand AddNoteCommand { get; }
        public ICommand AddGTolNoteCommand { get; }
        public ICommand RemoveNoteCommand { get; }
        public ICommand MoveUpCommand { get; }
        public ICommand MoveDnCommand { get; }
        public ICommand EditSymbolsCommand { get; }
        public ICommand OpenGTolSettingsCommand { get; }
        public ICommand ExportCsvCommand { get; }

        public VersaNoteLicenseInfo VersaNoteLicenseInfo { get; set; }

        /// <summary>
        /// The field editor dialog while it is open (the tour closes it).
        /// </summary>
        public FieldEditorViewModel FieldEditorViewModel { get; set; }

        public BindableCollection<INoteModel> Notes
        {
            get { return _notes; }
            set { _notes = value; OnPropertyChanged(nameof(Notes)); }
        }

        public NotesColumns NotesColumns
        {
            get { return _notesColumns; }
            set { _notesColumns = value; OnPropertyChanged(nameof(NotesColumns)); }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; OnPropertyChanged(nameof(SelectedIndex)); }
        }

        public BindableCollection<CategoryModel> FilterCategories
        {
            get { return _filterCategories; }
            set { _filterCategories = value; OnPropertyChanged(nameof(FilterCategories)); }
        }

        /// <summary>
        /// Choosing a category shows only the notes assigned to it; NO_CATEGORY_ID shows all.
        /// </summary>
        public string SelectedCategoryID
        {
            get { return _selectedCategoryID; }
            set
            {
                _selectedCategoryID = value;
                // The filter is applied before the change notice so the view sees the updated
                // CategoryMatch flags together with the new selection.
                ApplyCategoryFilter();
                OnPropertyChanged(nameof(SelectedCategoryID));
            }
        }

        public bool CategoriesEnabled
        {
            get { return _categoriesEnabled; }
            set { _categoriesEnabled = value; OnPropertyChanged(nameof(CategoriesEnabled)); }
        }

        public CharacterCasing CharacterCasing
        {
            get { return _characterCasing; }
            set { _characterCasing = value; OnPropertyChanged(nameof(CharacterCasing)); }
        }

        public TextWrapping NoteTextWrapping
        {
            get { return _noteTextWrapping; }
            set { _noteTextWrapping = value; OnPropertyChanged(nameof(NoteTextWrapping)); }
        }

        public BindableCollection<FieldItemModel> SWCustomProps
        {
            get { return _swCustomProps; }
            set { _swCustomProps = value; OnPropertyChanged(nameof(SWCustomProps)); }
        }

        public ObservableCollection<SymbolTileModel> SymbolLibrary
        {
            get { return _symbolLibrary; }
            set { _symbolLibrary = value; OnPropertyChanged(nameof(SymbolLibrary)); }
        }

        /// <summary>
        /// The notes' Flag and Sub-note boxes, shown while the template's settings enable them.
        /// </summary>
        public Visibility FlagNoteVis
        {
            get { return _flagNoteVis; }
            set { _flagNoteVis = value; OnPropertyChanged(nameof(FlagNoteVis)); }
        }

        public Visibility SubNoteVis
        {
            get { return _subNoteVis; }
            set { _subNoteVis = value; OnPropertyChanged(nameof(SubNoteVis)); }
        }

        public Task HandleAsync(EnableDisableFlagNotes message, CancellationToken cancellationToken)
        {
            FlagNoteVis = message.EnableFlagNotes ? Visibility.Visible : Visibility.Collapsed;
            return Task.CompletedTask;
        }

        public Task HandleAsync(EnableDisableIndent message, CancellationToken cancellationToken)
        {
            SubNoteVis = message.EnableIndent ? Visibility.Visible : Visibility.Collapsed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by a note when a value the template stores changes (not while the template's
        /// notes are being read in).
        /// </summary>
        public void NoteModified()
        {
            if (_notesLoaded)
            {
                _events.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }

        public void ClearNoteHighlighting()
        {
            // Clears both marks on every note, deleted ones included.
            foreach (INoteModel note in Notes)
            {
                note.NewItem = false;
                note.NoCategories = false;
            }
        }

        /// <summary>
        /// Marks every live note that has no category assigned and returns how many there are.
        /// </summary>
        public int HighlightNoCategoryAssigned()
        {
            int count = 0;
            foreach (INoteModel note in Notes)
            {
                // Deleted notes are skipped, and a null category list counts as none assigned.
                // Example: one deleted note without categories, one with null Categories and one
                // with an assigned category give a count of 1.
                if (!note.IsDeleted && (note.Categories == null || !note.Categories.Any(c => c.IsAssigned)))
                {
                    note.NoCategories = true;
                    count++;
                }
            }
            return count;
        }

        public bool IsCategoryAssigned(CategoryModel category)
        {
            // Matches by CategoryID and ignores deleted notes, so a category used only by deleted
            // notes reports false.
            return Notes.Any(n => !n.IsDeleted && n.Categories != null && n.Categories.Any(c => c.CategoryID == category.CategoryID && c.IsAssigned));
        }

        /// <summary>
        /// Recomputes each note's segment layout (clearing the new/no-category colours when asked)
        /// and, when asked, applies the category filter again.
        /// </summary>
        public void RefreshList(bool clearNewImportColours, bool applyFilter)
        {
            // RefreshNoteModelVisibilities takes the note by ref, and a list element cannot be
            // passed by ref, so each note is copied into a local first.
            for (int i = 0; i < Notes.Count; i++)
            {
                INoteModel note = Notes[i];
                HelperMethods.RefreshNoteModelVisibilities(ref note, ref _notesColumns, DisplayMode_e.Normal, clearNewImportColours);
            }
            if (applyFilter)
            {
                ApplyCategoryFilter();
            }
            // Refresh makes the bound list re-read every item, since the per-note changes above
            // raise no collection change.
            Notes.Refresh();
        }

        public void UpdateFilterCategories(BindableCollection<CategoryModel> categories)
        {
            // A new collection is built and assigned so the FilterCategories setter raises its
            // change notice; the "No Category" entry always comes first.
            BindableCollection<CategoryModel> filter = new BindableCollection<CategoryModel>();
            filter.Add(new CategoryModel() { CategoryID = NO_CATEGORY_ID, CategoryName = "No Category" });
            filter.AddRange(categories);
            FilterCategories = filter;
            // Only the real categories are checked, so a removed selection falls back to show-all.
            // Example: selected "7", category 7 deleted, the setter gets "1" and reapplies the
            // filter. A selection already on NO_CATEGORY_ID also goes through the setter, which
            // just applies the show-all filter again.
            if (!categories.Any(c => c.CategoryID == _selectedCategoryID))
            {
                SelectedCategoryID = NO_CATEGORY_ID;
            }
        }

        /// <summary>
        /// Gives every note one check box per category of the list, in list order, keeping the
        /// assignments of categories the note already had.
        /// </summary>
        public void UpdateNoteCategories(BindableCollection<CategoryModel> categories)
        {
            // Stored so that a note added later gets check boxes for this same list.
            _categories = categories;
            foreach (INoteModel note in Notes)
            {
                BindableCollection<CategoryModel> noteCategories = new BindableCollection<CategoryModel>();
                foreach (CategoryModel category in categories)
                {
                    // Assignments carry over by CategoryID only, so a category missing from the
                    // new list is dropped from the note. Example: a note assigned to IDs 3 and 5,
                    // with a new list of 3 and 4, ends up assigned to 3 only.
                    bool assigned = note.Categories != null && note.Categories.Any(c => c.CategoryID == category.CategoryID && c.IsAssigned);
                    // Names are upper-cased for display while casing is Upper; a null name stays
                    // null.
                    string name = CharacterCasing == CharacterCasing.Upper ? category.CategoryName?.ToUpper() : category.CategoryName;
                    // Each note gets its own CategoryModel objects, so ticking a box on one note
                    // changes neither the template list nor any other note.
                    noteCategories.Add(new CategoryModel() { CategoryID = category.CategoryID, CategoryName = name, IsAssigned = assigned, AutoScaleInfo = category.AutoScaleInfo });
                }
                note.Categories = noteCategories;
                // Stored as text. Example: 2 of 5 boxes ticked gives "2".
                note.CategoryCount = noteCategories.Count(c => c.IsAssigned).ToString();
            }
        }

        public void UpdateNoteCapitalizationProperty()
        {
            foreach (INoteModel note in Notes)
            {
                note.CharacterCasing = CharacterCasing;
            }
            Notes.Refresh();
        }

        private void ApplyCategoryFilter()
        {
            if (Notes == null)
            {
                return;
            }
            foreach (INoteModel note in Notes)
            {
                // With NO_CATEGORY_ID every note matches; otherwise only notes with that category
                // ticked match, and a note with null Categories never does.
                note.CategoryMatch = _selectedCategoryID == NO_CATEGORY_ID
                    || (note.Categories != null && note.Categories.Any(c => c.CategoryID == _selectedCategoryID && c.IsAssigned));
            }
        }

        /// <summary>
        /// Adds a note unless the personal tier's note limit is reached.
        /// </summary>
        private void AddNote(bool gTolNote)
        {
            // VersaNoteLicenseInfo is set from outside after construction and must be present
            // before a note is added. Deleted notes do not count toward the limit. Example: limit
            // 10 with 10 live and 2 deleted notes blocks the add, while 9 live and 3 deleted
            // allows it.
            if (VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Personal
                && Notes.Count(n => !n.IsDeleted) >= VersaNoteLicenseInfo.PurchasedLicenseInfo.NoteLimit)
            {
                _events.PublishOnUIThreadAsync(new ShowFlyoutEvent("You have reached the maximum note limit for your license.", ""));
                return;
            }
            INoteModel note = new EditorNoteModel(this);
            note.NoteId = NoteSerializer.GenerateID();
            note.CharacterCasing = CharacterCasing;
            // CategoryMatch is forced true so the new note shows even while a category filter is
            // active.
            note.CategoryMatch = true;
            // NewItem highlights the note until highlighting is cleared.
            note.NewItem = true;
            note.Seg1Value = NOTE_PLACEHOLDER;
            if (gTolNote)
            {
                note.GTolVis = Visibility.Visible;
                // A GTol note starts with an empty tolerance and a visible GTol column.
                note.Tolerance = "";
            }
            Notes.Add(note);
            // Rebuilding every note's categories gives the new note its check boxes, all unticked.
            UpdateNoteCategories(_categories);
            HelperMethods.RefreshNoteModelVisibilities(ref note, ref _notesColumns, DisplayMode_e.Normal, false);
            // Selects the new note so the field and GTol commands act on it.
            SelectedIndex = Notes.IndexOf(note);
        }

        private void ExecuteRemoveNote(object obj)
        {
            if (SelectedIndex > -1)
            {
                // Only asks for confirmation; the removal is done by whoever handles
                // ConfirmDeleteEvent.
                _events.PublishOnUIThreadAsync(new ConfirmDeleteEvent(ConfirmationType_e.DeleteNote));
            }
        }

        private void ExecuteMoveUp(object obj)
        {
            if (SelectedIndex > 0)
            {
                Notes.Move(SelectedIndex, SelectedIndex - 1);
                // Reordering changes what the template stores, so the template is marked dirty.
                NoteModified();
            }
        }

        private void ExecuteMoveDn(object obj)
        {
            // Keeps the last note from moving past the end; with nothing selected the -1 check
            // stops it.
            if (SelectedIndex > -1 && SelectedIndex < Notes.Count - 1)
            {
                Notes.Move(SelectedIndex, SelectedIndex + 1);
                NoteModified();
            }
        }

        /// <summary>
        /// Opens the field editor on field 2, 4, 6 or 8 of the selected note. Without a segment
        /// number (the intro tour) it opens field 2 of the selected or first note and runs the
        /// field tour.
        /// </summary>
        private void ExecuteOpenDialog(object obj)
        {
            bool tour = obj == null;
            // The command parameter is converted to a number, for example "4" gives 4. Any number
            // other than 4, 6 or 8 selects Seg2List, but SegNum still records the number given.
            int segNum = tour ? 2 : System.Convert.ToInt32(obj);
            if (SelectedIndex < 0)
            {
                if (Notes.Count == 0)
                {
                    return;
                }
                // With nothing selected the first note is used; an empty list opens nothing.
                SelectedIndex = 0;
            }
            INoteModel note = Notes[SelectedIndex];
            QRFieldModel fieldList = segNum == 4 ? note.Seg4List : segNum == 6 ? note.Seg6List : segNum == 8 ? note.Seg8List : note.Seg2List;

            // Kept in the property so the open dialog can be reached, and closed, from outside.
            FieldEditorViewModel = new FieldEditorViewModel(fieldList, this, CharacterCasing, FieldEditorMode_e.Notes, _events, _windowManager,
                HelperMethods.AddLinkOptionsToSwPropertyList(SWCustomProps), HelperMethods.ReturnGTolItems(), HelperMethods.ReturnSymbolItems(), tour);
            FieldEditorViewModel.SegNum = segNum;
            // Not awaited, so this method returns while the dialog is still open.
            _windowManager.ShowDialogAsync(FieldEditorViewModel);
        }

        /// <summary>
        /// Edits the template's symbol library; the recent symbols row stays on top.
        /// </summary>
        private async void ExecuteEditSymbols(object obj)
        {
            // The symbol tiles are turned into a field list so the field editor, in Chars mode,
            // can edit them.
            IFieldModel symbols = new NoteFieldModel();
            symbols.FieldList = HelperMethods.ConvertSymbolTileModelsToFieldItemModels(SymbolLibrary);
            // Awaited so the library is rebuilt only after the dialog closes, from the edited
            // field list wrapped in a temporary Template.
            await _windowManager.ShowDialogAsync(new FieldEditorViewModel(symbols, null, CharacterCasing.Normal, FieldEditorMode_e.Chars, _events, null));
            SymbolLibrary = SymbolMethods.ReturnSymbolLibrary(new Template() { SymbolLibrary = HelperMethods.GetSymbolList(symbols.FieldList) });
            // The template is marked dirty after every close, whether or not a symbol changed.
            NoteModified();
        }

        private void ExecuteOpenGTolSettings(object obj)
        {
            // Opens only when a note is selected and that note has a category list.
            if (SelectedIndex > -1 && Notes[SelectedIndex].Categories != null)
            {
                _windowManager.ShowDialogAsync(new GtolAutoScaleViewModel(_events, Notes[SelectedIndex]));
            }
        }
    }
}
