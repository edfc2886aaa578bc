using DrawingNotes.Models;
using DrawingNotes.Notes;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VersaNoteLicense;
using ConfirmationType_e = DrawingNotes.Notes.Enums.ConfirmationType_e;
using NoteTableSourceData = DrawingNotes.Notes.Structures.NoteTableSourceData;
using TableReset = DrawingNotes.Notes.Structures.TableReset;

namespace DrawingNotes
{
    /// <summary>
    /// State, commands and list building of the note editor. The same view model serves the
    /// editor window, the flag page and background table updates in the add-in (ISldWorks
    /// document) and the standalone program (Document Manager document, no ISldWorks).
    /// </summary>
    public partial class NotesViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Standalone sheets holding notes not yet placed on a drawing sheet are listed as
        /// "Pending 1*", "Pending 2*" ... (see CheckSheetsForNotes and GetPendingIndex).
        /// </summary>
        public readonly string STANDALONE_PENDING_PREFIX = "Pending";
        public readonly string STANDALONE_NEW = "New Sheet Notes";
        public const double MAX_SEG_WIDTH = 400;

        #endregion

        #region Fields

        private ILogger _logger;
        private Dictionary<string, string> _xmlNotes;
        private VersaNoteLicenseInfo _versaNoteLicenseInfo;
        public ISldWorks iSwApp;
        private ModelDoc2 _swDoc;
        private SwDMDocument19 _swDmDoc;
        private DocumentEventHandler _docHandler;
        private FlagNotePMP _pmpPage;
        private SwAddin _swAddin;
        private Template _template;
        private string _templatePath;

        // Template settings (PopulateSettingsFields)
        private bool _allowModifyTableHeader;
        private bool _showHeaderText;
        private bool _allowCustom = true;
        private bool _allowLinks = true;
        private bool _keepDeletedNotes;
        private bool _allowEditGTol;
        private bool _allowReordering = true;
        private bool _allowReposition = true;
        private bool _forceAddNew;
        private bool _updateExistingTemplateNotes;
        private bool _removeDeletedNotes;
        private bool _clearDeletedFieldSelection;
        private bool _enableEnterpriseFeatures;
        private bool _enableProfessionalFeatures;
        private bool _allowModelNotes;
        private bool _allowDrawingNotes = true;
        private bool _multiColumnEnabled;
        private bool _continueSequenceSetting;
        private bool _preserveNumbering;
        private bool _omitPreservedNumbers;
        private bool _linkCategoryToProp;
        private string _linkedCategoryPropName;
        private bool _linkedCategoryModelProp;
        private string _replacementText;
        public bool lockColumnWidths;
        public bool lockRowHeights;
        public bool reverseOrder;
        public bool disableToast;
        public bool linkedAnns;
        public bool enableFlagNotes;
        public bool tableAnchored;
        public TableAnchorCorner_e tableAnchorCorner;

        // Sheet state
        public string childLinkDrawingView = "";
        private Dictionary<string, int> annViewIndicies = new Dictionary<string, int>();
        private int _columnCount = 1;
        private int _startNoteNum = 1;
        private int _initLastNoteNum;
        private List<string> _initGtolNotes;
        private List<string> _unusedNoteFlagIDs;
        private List<string> _newDefaultNoteIDs = new List<string>();
        private int _removedDefaultNoteCount;
        private bool _fieldValueRemoved;
        private string _defaultCategoryID;
        private string _annotationViewNotesLoaded;
        private bool _focusOnNotes;
        private bool _closeWindow;

        /// <summary>
        /// Set by every change in the list, cleared when the notes are applied or reloaded.
        /// </summary>
        public bool uiDirtyFlag;

        /// <summary>
        /// True until the window is closed by one of its own commands, so the view can tell an X
        /// close apart.
        /// </summary>
        public bool xButton = true;

        #endregion

        public event EventHandler OnRequestClose;

        /// <summary>
        /// The 6-argument form (table updates, API, transfer) and the editor forms fill the lists
        /// straight away; the flag page and the sheet-format update (suppressPopulate) fill only
        /// what they use.
        /// </summary>
        public NotesViewModel(ILogger logger, ref Dictionary<string, string> xmlNotes, VersaNoteLicenseInfo versaNoteLicenseInfo, string appName, ISldWorks swApp,
            DocumentEventHandler docHandler, FlagNotePMP pmpPage = null, bool flagNoteMode = false, bool suppressPopulate = false, SwDMDocument19 swDmDoc = null, SwAddin swAddin = null)
        {
            _logger = logger;
            _xmlNotes = xmlNotes;
            _versaNoteLicenseInfo = versaNoteLicenseInfo;
            iSwApp = swApp;
            _docHandler = docHandler;
            _pmpPage = pmpPage;
            _swDmDoc = swDmDoc;
            _swAddin = swAddin;
            if (iSwApp != null)
            {
                _swDoc = iSwApp.ActiveDoc;
            }

            // An active trial unlocks what Enterprise does.
            PurchasedLicenseTier tier = versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier;
            _enableEnterpriseFeatures = tier == PurchasedLicenseTier.Enterprise || versaNoteLicenseInfo.ActiveTrial;
            _enableProfessionalFeatures = tier == PurchasedLicenseTier.Professional;

            Notes = new ObservableCollection<NoteModel>();
            Categories = new ObservableCollection<CategoryModel>();
            NoteSheetList = new ObservableCollection<NoteSheetModel>();
            SWCustomProps = new ObservableCollection<ContextMenuModel>();

            AddNoteCommand = new ViewModelCommand(ExecuteAddNoteCommand);
            AddNotesCommand = new ViewModelCommand(ExecuteApplyNotes, o => EnableSave);
            PreviewCommand = new ViewModelCommand(ExecutePreview, o => EnableSave);
            MoveUpCommand = new ViewModelCommand(ExecuteMoveUp);
            MoveDnCommand = new ViewModelCommand(ExecuteMoveDn);
            NewColumnCommand = new ViewModelCommand(ExecuteNewColumn);
            ResetOrderCommand = new ViewModelCommand(ExecuteAskResetOrder);
            ResetCategoriesCommand = new ViewModelCommand(ExecuteResetCategories);
            CancelArrangementCommand = new ViewModelCommand(ExecuteCancel);
            ConfirmYesCommand = new ViewModelCommand(ExecuteConfirmYes);
            ConfirmNoCommand = new ViewModelCommand(ExecuteConfirmNo);
            MoveNotesCommand = new ViewModelCommand(o => ExecuteMoveOrCopy(false), o => EnableSave);
            CopyNotesCommand = new ViewModelCommand(o => ExecuteMoveOrCopy(true), o => EnableSave);
            RepositionCommand = new ViewModelCommand(ExecuteReposition, o => EnableSave);
            OpenAdminCommand = new ViewModelCommand(ExecuteOpenAdmin);

            LoadTemplate();
            PopulateSettingsFields(_template);
            PopulateNoteSheetList();

            if (!suppressPopulate && !flagNoteMode)
            {
                PopulateUIMethods();
            }
        }

        #region Properties

        public ObservableCollection<NoteModel> Notes { get; set; }
        public ObservableCollection<CategoryModel> Categories { get; set; }
        public ObservableCollection<NoteSheetModel> NoteSheetList { get; set; }
        public ObservableCollection<ContextMenuModel> SWCustomProps { get; set; }
        public ObservableCollection<ContextMenuModel> GTolItems { get; set; }
        public ObservableCollection<ContextMenuModel> SymbolItems { get; set; }

        private ObservableCollection<SymbolTileModel> _symbolLibrary;
        public ObservableCollection<SymbolTileModel> SymbolLibrary
        {
            get { return _symbolLibrary; }
            set { _symbolLibrary = value; OnPropertyChanged(); }
        }

        public string TemplatePath
        {
            get { return _templatePath; }
        }

        /// <summary>
        /// False while the lists are being built, so model setters do not renumber or refilter.
        /// </summary>
        public bool NotesLoaded { get; set; }

        private bool _categoriesEnabled;
        public bool CategoriesEnabled
        {
            get { return _categoriesEnabled; }
            set { _categoriesEnabled = value; OnPropertyChanged(); }
        }

        public string SelectedCategoryID { get; set; }
        public bool AllowDeselectDefault { get; set; }
        public bool ForceNoteInsertion { get; set; }
        public string FlagStyle { get; set; }
        public bool AllowRemoveFlag { get; set; }
        public ConfirmationType_e ConfirmationType { get; set; }
        public string SelectedMoveSheet { get; set; }
        public List<LinkItem> SelectedBomLinks { get; set; }
        public List<LinkItem> SelectedChildPropLinks { get; set; }
        public bool CustomBoxExpanded { get; set; }

        /// <summary>
        /// The licence gate: SwAddin.OpenNotes clears it for an invalid licence or tier, and the
        /// apply, preview, move/copy and reposition commands then do nothing.
        /// </summary>
        private bool _enableSave = true;
        public bool EnableSave
        {
            get { return _enableSave; }
            set { _enableSave = value; OnPropertyChanged(); }
        }

        private int _selectedNoteSheetIndex;
        /// <summary>
        /// In the add-in, choosing another sheet activates it and reloads the list (asking first
        /// when there are unapplied changes). The standalone program reloads itself.
        /// </summary>
        public int SelectedNoteSheetIndex
        {
            get { return _selectedNoteSheetIndex; }
            set
            {
                if (value == _selectedNoteSheetIndex)
                {
                    return;
                }

                int previousIndex = _selectedNoteSheetIndex;
                _selectedNoteSheetIndex = value;
                OnPropertyChanged();
                if (!NotesLoaded || _swDoc == null || value < 0)
                {
                    return;
                }

                if (uiDirtyFlag)
                {
                    _pendingSheetIndex = value;
                    _selectedNoteSheetIndex = previousIndex;
                    OnPropertyChanged();
                    ConfirmationType = ConfirmationType_e.SwitchSheets;
                    ShowFlyout("Would you like to apply changes?", true, true);
                    return;
                }
                SwitchSheet(value);
            }
        }
        private int _pendingSheetIndex = -1;

        private int _selectedIndex = -1;
        /// <summary>
        /// Selecting a custom note puts its text and links into the custom note box for editing.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged();
                NoteModel note = SelectedNote();
                if (note != null && note.NoteType == NoteTypes_e.Custom)
                {
                    CustomNoteText = note.Seg1Value;
                    SelectedBomLinks = note.BomLinks;
                    SelectedChildPropLinks = note.ChildPropLinks;
                }
                OnPropertyChanged("IndentNotes");
                OnPropertyChanged("LinkNote");
            }
        }

        private string _customNoteText;
        public string CustomNoteText
        {
            get { return _customNoteText; }
            set { _customNoteText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Indent of the selected note, when indenting is enabled.
        /// </summary>
        public bool IndentNotes
        {
            get { return SelectedNote()?.SubNote ?? false; }
            set
            {
                NoteModel note = SelectedNote();
                if (note != null && EnableIndentSetting)
                {
                    note.SubNote = value;
                    uiDirtyFlag = true;
                    UpdateNoteNums();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Linked flag of the selected note, when linked annotations are enabled.
        /// </summary>
        public bool LinkNote
        {
            get { return SelectedNote()?.LinkNote ?? false; }
            set
            {
                NoteModel note = SelectedNote();
                if (note != null && linkedAnns)
                {
                    note.LinkNote = value;
                    uiDirtyFlag = true;
                }
                OnPropertyChanged();
            }
        }

        private bool _lockedNotes;
        public bool LockedNotes
        {
            get { return _lockedNotes; }
            set { _lockedNotes = value; OnPropertyChanged(); }
        }

        private bool _continueSequence;
        public bool ContinueSequence
        {
            get { return _continueSequence; }
            set
            {
                _continueSequence = value && (_continueSequenceSetting || !NotesLoaded);
                OnPropertyChanged();
                // Ticked or unticked in the list (not while loading), the rows are renumbered.
                if (NotesLoaded)
                {
                    AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swDoc, ref _xmlNotes, _logger, true, _swDmDoc);
                    SetStartNoteNum(allDwgNotes, GetSelectedSheetNotes(allDwgNotes));
                    UpdateNoteNums();
                }
            }
        }
        public string ContinueFromAnnView { get; set; } = "";

        private string _headerText;
        public string HeaderText
        {
            get { return _headerText; }
            set { _headerText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Professional or Enterprise licence (an active trial counts as Enterprise), the tier the
        /// flag page and the note lock need.
        /// </summary>
        public bool EnableProfessionalFeatures
        {
            get { return _enableEnterpriseFeatures || _enableProfessionalFeatures; }
        }

        public bool EnableIndentSetting { get; set; }
        public CharacterCasing CharacterCasing { get; set; } = CharacterCasing.Normal;
        public Visibility TableHeaderVis { get; set; } = Visibility.Collapsed;
        public Visibility ShowCustomControls { get; set; } = Visibility.Visible;
        public Visibility AllowRepositionVis { get; set; } = Visibility.Visible;
        public double LinkRowHeight { get; set; } = double.NaN;
        public string SwLinkTip { get; set; } = "Link custom property";
        public string NewColumnTip { get; set; } = "Start a new table column after the selected note";
        public string ContinueSequenceTip { get; set; } = "Continue note numbering from the previous sheet";
        public string NoteLock_EnterpriseTip { get; set; } = "Lock note numbers so removed notes keep their place";

        // Flyout (same fields as the standalone program's main view model)
        private string _flyoutMessage;
        public string FlyoutMessage { get { return _flyoutMessage; } set { _flyoutMessage = value; OnPropertyChanged(); } }
        private string _flyoutMessageDetails;
        public string FlyoutMessageDetails { get { return _flyoutMessageDetails; } set { _flyoutMessageDetails = value; OnPropertyChanged(); } }
        private int _flyoutDuration;
        public int FlyoutDuration { get { return _flyoutDuration; } set { _flyoutDuration = value; OnPropertyChanged(); } }
        private bool _flyoutAutoClose;
        public bool FlyoutAutoClose { get { return _flyoutAutoClose; } set { _flyoutAutoClose = value; OnPropertyChanged(); } }
        private Visibility _flyoutShowHelpIcon = Visibility.Hidden;
        public Visibility FlyoutShowHelpIcon { get { return _flyoutShowHelpIcon; } set { _flyoutShowHelpIcon = value; OnPropertyChanged(); } }
        private Visibility _showFlyoutConfirmation = Visibility.Hidden;
        public Visibility ShowFlyoutConfirmation { get { return _showFlyoutConfirmation; } set { _showFlyoutConfirmation = value; OnPropertyChanged(); } }
        private bool _notificationFlyoutOpen;
        public bool NotificationFlyoutOpen { get { return _notificationFlyoutOpen; } set { _notificationFlyoutOpen = value; OnPropertyChanged(); } }
        private bool _controlsEnabled = true;
        public bool ControlsEnabled { get { return _controlsEnabled; } set { _controlsEnabled = value; OnPropertyChanged(); } }

        public ICommand AddNoteCommand { get; private set; }
        public ICommand AddNotesCommand { get; private set; }
        public ICommand PreviewCommand { get; private set; }
        public ICommand MoveUpCommand { get; private set; }
        public ICommand MoveDnCommand { get; private set; }
        public ICommand NewColumnCommand { get; private set; }
        public ICommand ResetOrderCommand { get; private set; }
        public ICommand ResetCategoriesCommand { get; private set; }
        public ICommand CancelArrangementCommand { get; private set; }
        public ICommand ConfirmYesCommand { get; private set; }
        public ICommand ConfirmNoCommand { get; private set; }
        public ICommand MoveNotesCommand { get; private set; }
        public ICommand CopyNotesCommand { get; private set; }
        public ICommand RepositionCommand { get; private set; }
        public ICommand OpenAdminCommand { get; private set; }

        #endregion

        #region Loading

        /// <summary>
        /// The template named in the registry, else the stored setting; a missing file leaves the
        /// template null.
        /// </summary>
        private void LoadTemplate()
        {
            string templatePath = HelperMethods.GetRegValue("Template Path", false);
            if (templatePath == "" || templatePath == null)
            {
                templatePath = Settings.Default.StoredTemplatePath;
            }

            if (templatePath != null && File.Exists(templatePath))
            {
                _templatePath = templatePath;
                _template = NoteDeserializer.ReadXMLTemplate(templatePath, false);
            }
        }

        /// <summary>
        /// Drawings list their sheets and models their annotation views, with the active one
        /// selected. The standalone program lists sheets 1 to the highest stored sheet number (sheet
        /// n at position n-1, the number ApplyNotesFromUI takes from the position), then stored
        /// view names, then its pending notes, then an entry for new pending notes, which is
        /// selected.
        /// </summary>
        private void PopulateNoteSheetList()
        {
            NoteSheetList.Clear();
            if (_swDoc != null)
            {
                if (General.ActiveDocIsDwg(_swDoc))
                {
                    foreach (string sheetName in General.GetSheetOrder(_swDoc))
                    {
                        NoteSheetList.Add(new NoteSheetModel { SheetName = sheetName });
                    }
                    _selectedNoteSheetIndex = Math.Max(General.GetCurrentSheetIndex(_swDoc) - 1, 0);
                }
                else
                {
                    foreach (string annView in General.GetAnnotationViewList(_swDoc))
                    {
                        NoteSheetList.Add(new NoteSheetModel { SheetName = annView });
                    }
                    string currentView = General.GetCurrentAnnotationView(_swDoc);
                    _selectedNoteSheetIndex = Math.Max(NoteSheetList.ToList().FindIndex(x => x.SheetName == currentView), 0);
                }
            }
            else if (_swDmDoc != null)
            {
                var storedSheets = CheckSheetsForNotes(false).Keys.ToList();
                int lastSheet = storedSheets.Select(x => int.TryParse(x, out int n) ? n : 0).DefaultIfEmpty(0).Max();
                foreach (string sheet in Enumerable.Range(1, lastSheet).Select(x => x.ToString()).Concat(storedSheets.Where(x => !int.TryParse(x, out _))))
                {
                    NoteSheetList.Add(new NoteSheetModel { SheetName = sheet });
                }
                foreach (string sheet in CheckSheetsForNotes(true).Keys)
                {
                    NoteSheetList.Add(new NoteSheetModel { SheetName = sheet, PendingNotes = true });
                }
                NoteSheetList.Add(new NoteSheetModel { SheetName = STANDALONE_NEW });
                _selectedNoteSheetIndex = NoteSheetList.Count - 1;
            }
        }

        /// <summary>
        /// Rebuilds categories and notes for the selected sheet from the template and the stored
        /// notes. backgroundMode skips what only the window shows (tolerance and symbol menus, sheet
        /// warnings); clearNotes hides text notes (see SetNoteVisibilityForSelectedCategories); a
        /// template passed in replaces the one read from disk; resetCategories ignores the
        /// categories stored on the sheet.
        /// </summary>
        public void PopulateUIMethods(bool backgroundMode = false, bool clearNotes = false, Template template = null, bool resetCategories = false)
        {
            NotesLoaded = false;
            // The constructor already applied the settings of the template it loaded; applying
            // them again would repeat the disabled-feature text in the tips.
            if (template != null)
            {
                _template = template;
                PopulateSettingsFields(_template);
            }
            if (_template == null)
            {
                return;
            }

            if (NoteSheetList.Count == 0)
            {
                PopulateNoteSheetList();
            }

            if (_swDoc != null && General.ActiveDocIsDwg(_swDoc))
            {
                DwgTemplateInfo dwgTemplateInfo = General.GetDwgTemplateInfo(_swDoc, _template);
                if (dwgTemplateInfo != null)
                {
                    tableAnchored = dwgTemplateInfo.Anchored;
                    Enum.TryParse(dwgTemplateInfo.AnchorCorner, out tableAnchorCorner);
                    if (dwgTemplateInfo.UseDefaultCategory)
                    {
                        _defaultCategoryID = dwgTemplateInfo.DefaultCategoryID;
                    }
                }
            }

            AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swDoc, ref _xmlNotes, _logger, true, _swDmDoc);
            // The editor refreshes the item numbers of BOM-linked notes when it opens a sheet (see
            // the end of UpdateBomLinksReturnTrueIfBroken), before the list is built from them.
            bool brokenBomLinks = !backgroundMode && _swDoc != null && General.ActiveDocIsDwg(_swDoc)
                && LinkBomItems.UpdateBomLinksReturnTrueIfBroken(_swDoc, allDwgNotes, ref _xmlNotes, _logger);
            LockedNotes = allDwgNotes.LockedNotes;
            SheetNotes sheetNotes = GetSelectedSheetNotes(allDwgNotes);

            Categories.Clear();
            PopulateCategoryModel(_template);
            _initLastNoteNum = 0;
            if (sheetNotes != null)
            {
                if (!resetCategories)
                {
                    SetCategories(sheetNotes.NoteHeader);
                }
                ContinueSequence = sheetNotes.NoteHeader.ContinueSequence;
                ContinueFromAnnView = sheetNotes.NoteHeader.ContinueFromAnnView ?? "";
                if (sheetNotes.NoteHeader.TableHeaderText != null && _showHeaderText)
                {
                    HeaderText = sheetNotes.NoteHeader.TableHeaderText;
                }
                childLinkDrawingView = sheetNotes.NoteHeader.ChildLinkDrawingView ?? "";
                _initLastNoteNum = GetLastNoteNum(sheetNotes);
            }
            else
            {
                // A sheet without notes starts from the template, not from the sheet shown before.
                ContinueSequence = false;
                ContinueFromAnnView = "";
                childLinkDrawingView = "";
                if (_showHeaderText)
                {
                    HeaderText = _template.NoteSettings.HeaderText;
                }
            }
            if (sheetNotes == null || resetCategories)
            {
                // A template linking categories to a custom property assigns the category whose
                // linked value the property holds; without a match the defaults are assigned.
                string linkedPropVal = GetLinkedCategoryPropValue();
                CategoryModel linkedCategory = Categories.FirstOrDefault(x => linkedPropVal != "" && (x.LinkToPropVal1 == linkedPropVal || x.LinkToPropVal2 == linkedPropVal));
                foreach (CategoryModel category in Categories.Where(x => linkedCategory == null ? x.Default : x == linkedCategory))
                {
                    category.IsAssigned = true;
                }
            }
            SelectPrimaryCategory();

            SetStartNoteNum(allDwgNotes, sheetNotes);

            // The property list is filled before the notes, whose property links are checked
            // against it. The link entries open dialogs that need a CAD document.
            SWCustomProps.Clear();
            foreach (ContextMenuModel option in HelperMethods.ReturnAssyLinkOptions(!_allowLinks || _swDoc == null, !_allowLinks || _swDoc == null))
            {
                SWCustomProps.Add(option);
            }
            ReadCustomProps();
            HelperMethods.ReturnSystemProperties(SWCustomProps);

            Notes.Clear();
            _newDefaultNoteIDs.Clear();
            _removedDefaultNoteCount = 0;
            PopulateDrawingNotes(sheetNotes, _allowReordering, CharacterCasing);
            InsertColumnSeparators(sheetNotes);
            SetNoteVisibilityForSelectedCategories(clearNotes);
            UpdateNoteNums();

            if (_swDoc != null)
            {
                int sheetIndex = General.ActiveDocIsDwg(_swDoc) ? General.GetCurrentSheetIndex(_swDoc) : 0;
                _initGtolNotes = GTol.GetGTolNoteIDs(_swDoc, allDwgNotes, sheetIndex);
            }

            if (!backgroundMode)
            {
                GTolItems = HelperMethods.ReturnGTolItems();
                SymbolItems = HelperMethods.ReturnSymbolItems();
                SymbolLibrary = SymbolMethods.ReturnSymbolLibrary(_template);
                ShowSheetWarnings(allDwgNotes, sheetNotes, brokenBomLinks);
                if (_fieldValueRemoved)
                {
                    ShowFlyout("One or more field values have been removed by administrator", false, false, "Field selections no longer in the template were cleared.", 3000);
                }
            }

            uiDirtyFlag = false;
            NotesLoaded = true;
        }

        /// <summary>
        /// The value of the custom property the template links categories to, read from the
        /// document or, when the template names the model's property, from the drawing's first
        /// referenced model. "" when no link is set or the property is not found.
        /// </summary>
        private string GetLinkedCategoryPropValue()
        {
            if (!_linkCategoryToProp || string.IsNullOrEmpty(_linkedCategoryPropName))
            {
                return "";
            }

            string propVal;
            if (_swDoc != null)
            {
                ModelDoc2 propDoc = _swDoc;
                if (_linkedCategoryModelProp && General.ActiveDocIsDwg(_swDoc))
                {
                    List<string> refModelPaths = General.GetReferencedModels(_swDoc);
                    propDoc = refModelPaths.Count > 0 ? iSwApp.GetOpenDocumentByName(refModelPaths[0]) : null;
                }
                propVal = General.GetCustomPropertyValue(propDoc, _linkedCategoryPropName);
            }
            else
            {
                SwDMDocument19 propDoc = _swDmDoc;
                if (_linkedCategoryModelProp && _swDmDoc != null && General.ActiveDocIsDwg(_swDmDoc))
                {
                    List<string> refModelPaths = General.GetReferencedModels(_swDmDoc);
                    propDoc = refModelPaths.Count > 0 ? General.GetReferencedModelDm(_swDmDoc, refModelPaths[0]) : null;
                }
                propVal = General.GetCustomPropertyValue(propDoc, _linkedCategoryPropName);
            }
            return propVal ?? "";
        }

        /// <summary>
        /// On a drawing, one flyout lists what the notes of the sheet point to and no longer
        /// find: BOM items gone from their table, suppressed or missing components of child links,
        /// properties the document lacks; and datums of the general profile tolerance that no
        /// sheet shows (as the idle datum reader stored them).
        /// </summary>
        private void ShowSheetWarnings(AllDwgNotes allDwgNotes, SheetNotes sheetNotes, bool brokenBomLinks)
        {
            if (_swDoc == null || !General.ActiveDocIsDwg(_swDoc))
            {
                return;
            }

            List<string> warnings = new List<string>();
            if (brokenBomLinks)
            {
                warnings.Add("A linked BOM item is no longer in its table (shown as ?).");
            }
            if (sheetNotes != null && sheetNotes.DwgNote != null)
            {
                int sheetIndex = sheetNotes.NoteHeader.SheetIndex;
                LinkResult childLink = LinkMethods.NotesContainBrokenChildLink(iSwApp, allDwgNotes, sheetIndex);
                if (childLink.LinkSatus != LinkStatus_e.Linked)
                {
                    warnings.Add("A child property link points to a " + childLink.LinkSatus.ToString().ToLower() + " component: " + childLink.CmponentName);
                }
                if (LinkMethods.NotesContainMissingPrpRef(_swDoc, allDwgNotes, sheetIndex, SWCustomProps))
                {
                    warnings.Add("A note links a custom property the document does not have.");
                }
            }
            List<string> missingDatums = GTol.DwgIsMissingGeneralProfileDatums(_swDoc, allDwgNotes);
            if (missingDatums.Count > 0)
            {
                warnings.Add("Datums of the general profile tolerance found on no sheet: " + string.Join(", ", missingDatums));
            }
            if (warnings.Count > 0)
            {
                ShowFlyout("One or more notes need attention", false, false, string.Join(Environment.NewLine, warnings), 3000);
            }
        }

        /// <summary>
        /// The stored block of the selected entry: the active sheet of a drawing, the selected
        /// annotation view of a model, or in the standalone program a stored sheet (by number or
        /// view name) or a pending block (by the negative index its name gives). The new-notes entry
        /// has none.
        /// </summary>
        private SheetNotes GetSelectedSheetNotes(AllDwgNotes allDwgNotes)
        {
            if (allDwgNotes.SheetNotes == null || NoteSheetList.Count == 0 || SelectedNoteSheetIndex < 0 || SelectedNoteSheetIndex >= NoteSheetList.Count)
            {
                return null;
            }

            string sheetName = NoteSheetList[SelectedNoteSheetIndex].SheetName;
            if (_swDoc != null)
            {
                if (General.ActiveDocIsDwg(_swDoc))
                {
                    int sheetIndex = General.GetCurrentSheetIndex(_swDoc);
                    return allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
                }
                return allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.AnnotationViewName == (_annotationViewNotesLoaded ?? sheetName));
            }

            if (sheetName == STANDALONE_NEW)
            {
                return null;
            }
            if (NoteSheetList[SelectedNoteSheetIndex].PendingNotes)
            {
                return allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == GetPendingIndex(sheetName));
            }
            int storedIndex;
            if (int.TryParse(sheetName, out storedIndex))
            {
                return allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == storedIndex);
            }
            return allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == 0 && x.NoteHeader.AnnotationViewName == sheetName);
        }

        /// <summary>
        /// The last stored note number, "12." giving 12; 0 when the sheet has none.
        /// </summary>
        private static int GetLastNoteNum(SheetNotes sheetNotes)
        {
            DwgNote lastNote = sheetNotes.DwgNote?.LastOrDefault(x => x.NoteNum != null && x.NoteNum != "");
            if (lastNote == null)
            {
                return 0;
            }
            return Convert.ToInt16(lastNote.NoteNum.Replace(".", ""));
        }

        /// <summary>
        /// A sheet continuing the sequence starts after the last number of the sheet before, also
        /// when it has no stored notes yet (then the active drawing sheet counts); else at 1.
        /// </summary>
        private void SetStartNoteNum(AllDwgNotes allDwgNotes, SheetNotes sheetNotes)
        {
            int sheetIndex = sheetNotes?.NoteHeader.SheetIndex ?? General.GetCurrentSheetIndex(_swDoc);
            SheetNotes previousSheet = ContinueSequence && sheetIndex > 1 ? allDwgNotes.SheetNotes?.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex - 1) : null;
            _startNoteNum = previousSheet != null ? GetLastNoteNum(previousSheet) + 1 : 1;
        }

        private void SwitchSheet(int sheetIndex)
        {
            if (General.ActiveDocIsDwg(_swDoc))
            {
                General.ActivateSheet(_swDoc, NoteSheetList[sheetIndex].SheetName, _focusOnNotes);
            }
            _annotationViewNotesLoaded = NoteSheetList[sheetIndex].SheetName;
            PopulateUIMethods();
        }

        /// <summary>
        /// Empties the map of annotation view names to indexes, so every view counts as index 0:
        /// stored model notes are matched by view name only when their index is 0
        /// (NoteSerializer). The clear pass that precedes every apply calls it.
        /// </summary>
        public void SetAnnViewIndexNums()
        {
            annViewIndicies = new Dictionary<string, int>();
        }

        #endregion

        #region Numbering and counts

        /// <summary>
        /// Numbers the notes that will be drawn (shown in the selected categories and checked, or
        /// holding a preserved number) in list order from the sheet's first number: "1.", "2." ...
        /// An indented note under a numbered one takes that number with a sub number ("2." and
        /// "1." → "2.1."). Column breaks and other notes get no number.
        /// </summary>
        public void UpdateNoteNums()
        {
            int noteNum = _startNoteNum - 1;
            int subNum = 0;
            bool hasParent = false;
            foreach (NoteModel note in Notes)
            {
                if (note.NoteType == NoteTypes_e.NewColumn)
                {
                    continue;
                }

                bool numbered = note.CategoryMatch && (note.Checked || note.PreserveNumber) && !note.IsDeletedCustom;
                if (!numbered)
                {
                    note.NoteNum = "";
                    note.SubNum = "";
                    continue;
                }

                if (note.SubNote && EnableIndentSetting && hasParent)
                {
                    subNum++;
                    note.NoteNum = noteNum + ".";
                    note.SubNum = subNum + ".";
                }
                else
                {
                    noteNum++;
                    subNum = 0;
                    hasParent = true;
                    note.NoteNum = noteNum + ".";
                    note.SubNum = "";
                }
            }
        }

        /// <summary>
        /// Column breaks always show, whatever the categories, and set the number of table
        /// columns; the notes are renumbered after a break moves.
        /// </summary>
        public void UpdateColumnNums()
        {
            int columnCount = 1;
            foreach (NoteModel note in Notes.Where(x => x.NoteType == NoteTypes_e.NewColumn))
            {
                note.CategoryMatch = true;
                note.Checked = true;
                columnCount++;
            }
            _columnCount = columnCount;
            UpdateNoteNums();
        }

        /// <summary>
        /// Notes that will be drawn; with countPreserved, preserved numbers count too.
        /// </summary>
        public int CountSelectedNotes(bool countPreserved = false)
        {
            return Notes.Count(x => x.CategoryMatch && x.NoteType != NoteTypes_e.NewColumn && (x.Checked || (countPreserved && x.PreserveNumber)));
        }

        /// <summary>
        /// Checked notes whose field is still "-" (not chosen). The first one is selected so the
        /// list shows it.
        /// </summary>
        public int CountUnpopulatedNoteFieldSelections()
        {
            int count = 0;
            for (int i = 0; i < Notes.Count; i++)
            {
                NoteModel note = Notes[i];
                if (!note.CategoryMatch || !note.Checked)
                {
                    continue;
                }
                if (note.Seg2Value == "-" || note.Seg4Value == "-" || note.Seg6Value == "-" || note.Seg8Value == "-")
                {
                    if (count == 0)
                    {
                        SelectedIndex = i;
                    }
                    count++;
                }
            }
            return count;
        }

        public void ClearNoteHighlighting()
        {
            SelectedIndex = -1;
        }

        /// <summary>
        /// The categories assigned on the sheet, as stored in the note header.
        /// </summary>
        public List<DwgCategory> GetSelectedCategories()
        {
            return Categories.Where(x => x.IsAssigned)
                .Select(x => new DwgCategory { CategoryID = x.CategoryID, CategoryName = x.CategoryName, IsPrimary = x.IsPrimary })
                .ToList();
        }

        /// <summary>
        /// The spacing stored with the sheet's notes, else the drawing template's spacing.
        /// </summary>
        public double GetTableRowSpacing(AllDwgNotes allDwgNotes)
        {
            SheetNotes sheetNotes = allDwgNotes != null ? GetSelectedSheetNotes(allDwgNotes) : null;
            if (sheetNotes != null && sheetNotes.NoteHeader.RowSpacing > 0)
            {
                return sheetNotes.NoteHeader.RowSpacing;
            }
            if (_swDoc == null || _template == null)
            {
                return new SheetFormatTableParameters().tableRowSpacing;
            }
            return HelperMethods.GetSheetFormatTableParametersFromTemplate(_swDoc, _template.NoteSettings).tableRowSpacing;
        }

        /// <summary>
        /// Whether the selected sheet already has stored notes.
        /// </summary>
        public bool DwgHasNotes()
        {
            AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swDoc, ref _xmlNotes, _logger, true, _swDmDoc);
            SheetNotes sheetNotes = GetSelectedSheetNotes(allDwgNotes);
            return sheetNotes != null && sheetNotes.DwgNote != null && sheetNotes.DwgNote.Length > 0;
        }

        /// <summary>
        /// The notes that carry a flag (flag notes enabled) or a linked annotation (otherwise), in
        /// list order, the way ShowFlagPMP filters them.
        /// </summary>
        private List<NoteModel> GetFlagCandidates()
        {
            return Notes.Where(x => x.CategoryMatch && x.Checked && (enableFlagNotes ? x.FlagNote : x.LinkNote)).ToList();
        }

        /// <summary>
        /// Index (among the flag candidates) of the first note that has no flag or linked
        /// annotation in the document yet; -1 when every one has.
        /// </summary>
        public int CountNewFlagNotesAdded()
        {
            if (_swDoc == null)
            {
                return -1;
            }
            List<NoteModel> candidates = GetFlagCandidates();
            for (int i = 0; i < candidates.Count; i++)
            {
                if (LinkedFlagAnns.CountNoteLinkOrFlagAnnotations(_swDoc, candidates[i].NoteId) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public List<string> GetLinkOrFlagNoteIDs()
        {
            return Notes.Where(x => x.Checked && (x.FlagNote || x.LinkNote)).Select(x => x.NoteId).ToList();
        }

        /// <summary>
        /// The flag notes (flag notes enabled) or linked notes of one sheet of a drawing, or of the
        /// active annotation view of a model, for the flag page.
        /// </summary>
        public IEnumerable<NoteModel> GetFlagNoteList(ModelDoc2 swModel, AllDwgNotes allDwgNotes, int sheetIndex)
        {
            List<NoteModel> flagNotes = new List<NoteModel>();
            if (allDwgNotes == null || allDwgNotes.SheetNotes == null)
            {
                return flagNotes;
            }

            SheetNotes sheetNotes;
            if (General.ActiveDocIsDwg(swModel))
            {
                sheetNotes = allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
            }
            else
            {
                string annotationView = General.GetCurrentAnnotationView(swModel);
                sheetNotes = allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.AnnotationViewName == annotationView);
            }
            if (sheetNotes == null || sheetNotes.DwgNote == null)
            {
                return flagNotes;
            }

            foreach (DwgNote dwgNote in sheetNotes.DwgNote)
            {
                bool flagged = enableFlagNotes ? dwgNote.FlagNote : dwgNote.LinkNote;
                if (!flagged || dwgNote.IsDeletedCustom)
                {
                    continue;
                }
                flagNotes.Add(new NoteModel(iSwApp, _keepDeletedNotes, null)
                {
                    NoteId = dwgNote.NoteID,
                    NoteNum = dwgNote.NoteNum,
                    SubNum = dwgNote.SubNum,
                    SubNote = dwgNote.SubNote,
                    FlagNote = dwgNote.FlagNote,
                    LinkNote = dwgNote.LinkNote,
                    CategoryMatch = true,
                    Checked = true,
                    Seg1Value = HelperMethods.BuildNoteTextFromSegments(dwgNote)
                });
            }
            return flagNotes;
        }

        /// <summary>
        /// Shifts the numbers of the sheets after curSheetIndex that continue its sequence (each
        /// continuing from the one before it) by numNewNotes and redraws their tables from the
        /// shifted notes. Returns those sheets, whose linked annotations are renumbered next; with
        /// locked notes they are returned even when no number moved.
        /// </summary>
        public List<int> IncrementContinuedSequenceNotes(ref AllDwgNotes allDwgNotes, ref List<List<NoteTableSourceData>> noteTableSourceDataAllSheets, int curSheetIndex, int numNewNotes, bool lockedNotes)
        {
            List<int> incrementedSheets = new List<int>();
            if (allDwgNotes.SheetNotes == null || (numNewNotes == 0 && !lockedNotes))
            {
                return incrementedSheets;
            }

            int sheetIndex = curSheetIndex + 1;
            SheetNotes sheetNotes = allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
            while (sheetNotes != null && sheetNotes.NoteHeader.ContinueSequence)
            {
                if (sheetNotes.DwgNote != null && numNewNotes != 0)
                {
                    foreach (DwgNote dwgNote in sheetNotes.DwgNote.Where(x => x.NoteNum != null && x.NoteNum != ""))
                    {
                        dwgNote.NoteNum = (Convert.ToInt16(dwgNote.NoteNum.Replace(".", "")) + numNewNotes) + ".";
                    }
                    if (_swDoc != null)
                    {
                        UpdateNoteTables.AddToUpdateSheets(_swDoc, sheetIndex, ref allDwgNotes);
                    }
                }
                incrementedSheets.Add(sheetIndex);

                sheetIndex++;
                sheetNotes = allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
            }

            // AutoUpdateTables empties the list; the tables of the current sheet are inserted next,
            // so that sheet is made active again.
            if (allDwgNotes.AutoUpdateSheetNames != null && allDwgNotes.AutoUpdateSheetNames.Length > 0 && iSwApp != null)
            {
                UpdateNoteTables.AutoUpdateTables(iSwApp, this, _xmlNotes, _logger, allDwgNotes, _docHandler);
                General.ActivateSheet(_swDoc, curSheetIndex, null, false);
            }
            return incrementedSheets;
        }

        #endregion

        #region Tables

        /// <summary>
        /// Inserts one table per column of each source list on the active sheet or the named
        /// annotation view. A column keeps the place (and widths) of the table it replaces, unless
        /// resetPosition; a new column goes beside the previous one.
        /// </summary>
        public void AddorUpdateNoteTables(ModelDoc2 swModel, int sheetIndex, string sheetName, List<InsertedNoteTableProperties> existingTableInfo, double tableRowSpacing,
            List<List<NoteTableSourceData>> noteTableSourceDataAllSheets, AllDwgNotes allDwgNotes, DocumentEventHandler docHandler, bool resetPosition)
        {
            SheetFormatTableParameters parms = HelperMethods.GetSheetFormatTableParametersFromTemplate(swModel, _template.NoteSettings);
            TableReset tableReset = new TableReset { Position = resetPosition, Width = resetPosition };
            bool existingTables = existingTableInfo != null && existingTableInfo.Count > 0;

            foreach (List<NoteTableSourceData> noteSource in noteTableSourceDataAllSheets)
            {
                int columns = noteSource.Count(x => x.NoteType == NoteTypes_e.NewColumn) + 1;
                InsertedNoteTableProperties previousColumn = new InsertedNoteTableProperties();
                for (int column = 0; column < columns; column++)
                {
                    InsertedNoteTableProperties columnInfo = previousColumn;
                    // Drawing tables carry their 1-based column in their name; model tables do
                    // not, and are taken in the order they were found.
                    int existingIndex = existingTables ? existingTableInfo.FindIndex(x => x.tableColumnIndex == column + 1) : -1;
                    if (existingIndex < 0 && existingTables && column < existingTableInfo.Count && existingTableInfo[column].tableColumnIndex == 0)
                    {
                        existingIndex = column;
                    }
                    if (existingIndex > -1 && existingTableInfo[existingIndex].existingTable)
                    {
                        columnInfo = existingTableInfo[existingIndex];
                        columnInfo.continueNumFromPreviousColumn = previousColumn.continueNumFromPreviousColumn;
                        columnInfo.lastNoteIndex = previousColumn.lastNoteIndex;
                    }

                    string headerText = column == 0 ? HeaderText : "";
                    InsertedNoteTableProperties inserted = NoteTables.InsertDwgNoteTable(swModel, noteSource, columnInfo, parms.sheetFormatDefined, headerText,
                        tableAnchored, tableAnchorCorner, parms.tableXcoord, parms.tableYcoord, parms.tableMaxWidth, tableRowSpacing,
                        enableFlagNotes, FlagStyle, reverseOrder, lockColumnWidths, lockRowHeights, column, sheetName, docHandler,
                        tableReset, _focusOnNotes, _omitPreservedNumbers, existingTables, parms.columnXoffset, parms.columnYoffset);

                    // An empty column inserts nothing and returns blank placement; the next
                    // column then follows the last table actually placed.
                    if (inserted.continueNumFromPreviousColumn)
                    {
                        previousColumn = inserted;
                    }
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A message alone is a question (Yes/No, acted on by ConfirmationType).
        /// </summary>
        public void ShowFlyout(string flyoutMessage, bool yesNoConfirmation = true, bool autoClose = false, string details = "", int flyoutDuration = 3000)
        {
            FlyoutMessage = flyoutMessage;
            FlyoutDuration = flyoutDuration;
            FlyoutAutoClose = autoClose;
            FlyoutShowHelpIcon = details != "" && details != null ? Visibility.Visible : Visibility.Hidden;
            FlyoutMessageDetails = details;
            ShowFlyoutConfirmation = Visibility.Hidden;
            if (yesNoConfirmation)
            {
                // A question never times out without an answer.
                ControlsEnabled = false;
                FlyoutAutoClose = false;
                ShowFlyoutConfirmation = Visibility.Visible;
            }
            NotificationFlyoutOpen = true;
        }

        private void CloseFlyout()
        {
            NotificationFlyoutOpen = false;
            ShowFlyoutConfirmation = Visibility.Hidden;
            ControlsEnabled = true;
        }

        private NoteModel SelectedNote()
        {
            if (Notes == null || _selectedIndex < 0 || _selectedIndex >= Notes.Count)
            {
                return null;
            }
            return Notes[_selectedIndex];
        }

        /// <summary>
        /// The custom note box adds a new custom note below the selected one (or at the end), or,
        /// when a custom note is selected, replaces its text.
        /// </summary>
        public void ExecuteAddNoteCommand(object obj)
        {
            if (!_allowCustom || CustomNoteText == null || CustomNoteText.Trim() == "")
            {
                return;
            }

            NoteModel selected = SelectedNote();
            if (selected != null && selected.NoteType == NoteTypes_e.Custom)
            {
                UpdateSelectedNote();
                return;
            }

            List<LinkItem> bomLinks = SelectedBomLinks ?? new List<LinkItem>();
            List<LinkItem> childLinks = SelectedChildPropLinks ?? new List<LinkItem>();
            NoteModel note = new NoteModel(iSwApp, _keepDeletedNotes, this)
            {
                NoteId = NoteSerializer.GenerateID(),
                NoteType = NoteTypes_e.Custom,
                Casing = CharacterCasing,
                CategoryMatch = true,
                Seg1Value = CustomNoteText,
                Seg1Vis = Visibility.Visible,
                Seg1WidthMax = MAX_SEG_WIDTH,
                BomLinks = bomLinks,
                ChildPropLinks = childLinks,
                CustomNoteDwgText = LinkMethods.GetDwgTextFromLinkInfo(CustomNoteText, bomLinks, childLinks),
                InitNoteOrder = Notes.Count
            };
            note.NotePreviewTip = LinkMethods.GetResolvedNoteText(iSwApp, note.Seg1Value, bomLinks, childLinks, _swDmDoc);
            note.LinkIconVisibility = linkedAnns ? Visibility.Visible : Visibility.Collapsed;
            note.FlagIconVisibility = enableFlagNotes ? Visibility.Visible : Visibility.Collapsed;
            note.IndentIconVisibility = EnableIndentSetting ? Visibility.Visible : Visibility.Collapsed;

            int insertAt = selected != null ? _selectedIndex + 1 : Notes.Count;
            Notes.Insert(insertAt, note);
            note.Checked = true;

            CustomNoteText = "";
            SelectedBomLinks = null;
            SelectedChildPropLinks = null;
            uiDirtyFlag = true;
            UpdateNoteNums();
        }

        /// <summary>
        /// Writes the custom note box back into the selected custom note.
        /// </summary>
        public void UpdateSelectedNote()
        {
            NoteModel note = SelectedNote();
            if (note == null || note.NoteType != NoteTypes_e.Custom || CustomNoteText == null)
            {
                return;
            }
            note.Seg1Value = CustomNoteText;
            note.BomLinks = SelectedBomLinks ?? new List<LinkItem>();
            note.ChildPropLinks = SelectedChildPropLinks ?? new List<LinkItem>();
            note.CustomNoteDwgText = LinkMethods.GetDwgTextFromLinkInfo(note.Seg1Value, note.BomLinks, note.ChildPropLinks);
            note.NotePreviewTip = LinkMethods.GetResolvedNoteText(iSwApp, note.Seg1Value, note.BomLinks, note.ChildPropLinks, _swDmDoc);
            uiDirtyFlag = true;
        }

        public void InsertSymbol(string symbol, int caretIndex)
        {
            string text = CustomNoteText ?? "";
            caretIndex = Math.Max(0, Math.Min(caretIndex, text.Length));
            CustomNoteText = text.Insert(caretIndex, symbol);
        }

        public void ExecuteMoveUp(object obj)
        {
            MoveSelectedNote(-1);
        }

        public void ExecuteMoveDn(object obj)
        {
            MoveSelectedNote(1);
        }

        /// <summary>
        /// Moves the selected note past the next shown note in that direction, when the template
        /// allows reordering.
        /// </summary>
        private void MoveSelectedNote(int direction)
        {
            NoteModel note = SelectedNote();
            if (note == null || !_allowReordering)
            {
                return;
            }

            int target = _selectedIndex + direction;
            while (target >= 0 && target < Notes.Count && !Notes[target].CategoryMatch)
            {
                target += direction;
            }
            if (target < 0 || target >= Notes.Count)
            {
                return;
            }

            Notes.Move(_selectedIndex, target);
            SelectedIndex = target;
            uiDirtyFlag = true;
            UpdateNoteNums();
        }

        private void ExecuteNewColumn(object obj)
        {
            if (!_multiColumnEnabled)
            {
                ShowFlyout("New columns are not available", false, true, NewColumnTip, 3000);
                return;
            }

            NoteModel columnBreak = new NoteModel(iSwApp, _keepDeletedNotes, null)
            {
                NoteId = NoteSerializer.GenerateID(),
                NoteType = NoteTypes_e.NewColumn,
                Seg1Value = "",
                InitNoteOrder = Notes.Count
            };
            int insertAt = SelectedNote() != null ? _selectedIndex + 1 : Notes.Count;
            Notes.Insert(insertAt, columnBreak);
            uiDirtyFlag = true;
            UpdateColumnNums();
        }

        private void ExecuteAskResetOrder(object obj)
        {
            ConfirmationType = ConfirmationType_e.ResetNoteOrder;
            ShowFlyout("Reset the notes to their original order?", true, true);
        }

        private void ExecuteResetOrder(object obj)
        {
            List<NoteModel> ordered = Notes.OrderBy(x => x.InitNoteOrder).ToList();
            Notes.Clear();
            foreach (NoteModel note in ordered)
            {
                Notes.Add(note);
            }
            uiDirtyFlag = true;
            UpdateColumnNums();
        }

        /// <summary>
        /// Back to the template's default categories.
        /// </summary>
        private void ExecuteResetCategories(object obj)
        {
            NotesLoaded = false;
            foreach (CategoryModel category in Categories.Where(x => !x.IsMissing))
            {
                category.IsPrimary = false;
                category.IsAssigned = category.Default;
            }
            SelectedCategoryID = null;
            SelectPrimaryCategory();
            NotesLoaded = true;
            SetNoteVisibilityForSelectedCategories(false);
            uiDirtyFlag = true;
            UpdateNoteNums();
        }

        /// <summary>
        /// Applies the list to the document and closes the editor, unless flag notes wait for
        /// their annotations (ApplyNotesFromUI then asks first). Nothing is written without a
        /// valid licence (EnableSave).
        /// </summary>
        private void ExecuteApplyNotes(object obj)
        {
            _closeWindow = true;
            ApplyNotes();
        }

        /// <summary>
        /// Applies the list to the document and keeps the editor open.
        /// </summary>
        private void ExecutePreview(object obj)
        {
            _closeWindow = false;
            ApplyNotes();
        }

        private void ApplyNotes()
        {
            if (!EnableSave || _swDoc == null)
            {
                return;
            }

            // The admin program's allow-drawing / allow-model notes switches.
            bool isDwg = General.ActiveDocIsDwg(_swDoc);
            if (isDwg ? !_allowDrawingNotes : !_allowModelNotes)
            {
                ShowFlyout((isDwg ? "Drawing" : "Model") + " notes have been disabled by your administrator", false, true, "", 3000);
                return;
            }

            ClearNoteHighlighting();
            if (CountUnpopulatedNoteFieldSelections() > 0)
            {
                ShowFlyout("One or more field values have not been populated", false, true, "", 3000);
                return;
            }

            try
            {
                List<InsertedNoteTableProperties> existingTableInfo = CleaDwgNotesFromSheet(_docHandler);
                ApplyNotesFromUI(CountSelectedNotes(true), existingTableInfo);
                if (!_closeWindow)
                {
                    PopulateUIMethods();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred applying notes");
                StandardMessages.ErrorMessage(ex);
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        private void ExecuteCancel(object obj)
        {
            uiDirtyFlag = false;
            OnRequestClose?.Invoke(this, new CloseWindowEvent(true));
        }

        private void ExecuteMoveOrCopy(bool copyNotes)
        {
            if (SelectedMoveSheet == null || SelectedMoveSheet == "" || _swDoc == null)
            {
                return;
            }
            ConfirmationType = copyNotes ? ConfirmationType_e.CopyNotes : ConfirmationType_e.MoveNotes;
            ShowFlyout((copyNotes ? "Copy" : "Move") + " the notes to " + SelectedMoveSheet + "?", true, true);
        }

        private void ExecuteReposition(object obj)
        {
            if (_swDoc == null || _template == null)
            {
                return;
            }
            NoteTables.RepositionTables(_swDoc, _template, _xmlNotes, reverseOrder);
        }

        /// <summary>
        /// Opens the admin program on the template the document was made with, and closes the
        /// editor.
        /// </summary>
        private void ExecuteOpenAdmin(object obj)
        {
            HelperMethods.OpenAdmin(HelperMethods.GetTemplateLocationFromOpenFile(_swDoc, ref _xmlNotes, _logger));
            OnRequestClose?.Invoke(this, new CloseWindowEvent(true));
        }

        private void ExecuteConfirmYes(object obj)
        {
            CloseFlyout();
            switch (ConfirmationType)
            {
                case ConfirmationType_e.CloseWindow:
                    ExecuteApplyNotes(obj);
                    break;
                case ConfirmationType_e.SwitchSheets:
                    _closeWindow = false;
                    ApplyNotes();
                    SwitchToPendingSheet();
                    break;
                case ConfirmationType_e.AddLinked:
                    xButton = false;
                    OnRequestClose?.Invoke(this, new CloseWindowEvent(false));
                    // The same rule as the command's FlagEnable.
                    if ((linkedAnns || enableFlagNotes) && EnableProfessionalFeatures)
                    {
                        LinkedFlagAnns.ShowFlagPMP(Notes, CountNewFlagNotesAdded(), _pmpPage, enableFlagNotes, General.GetCurrentAnnotationView(_swDoc));
                    }
                    break;
                case ConfirmationType_e.MoveNotes:
                case ConfirmationType_e.CopyNotes:
                    if (EnableSave)
                    {
                        MoveOrCopyNotes(_swDoc, ConfirmationType == ConfirmationType_e.CopyNotes);
                    }
                    break;
                case ConfirmationType_e.ResetNoteOrder:
                    ExecuteResetOrder(obj);
                    break;
            }
        }

        private void ExecuteConfirmNo(object obj)
        {
            CloseFlyout();
            switch (ConfirmationType)
            {
                case ConfirmationType_e.CloseWindow:
                    uiDirtyFlag = false;
                    OnRequestClose?.Invoke(this, new CloseWindowEvent(true));
                    break;
                case ConfirmationType_e.AddLinked:
                    xButton = false;
                    OnRequestClose?.Invoke(this, new CloseWindowEvent(false));
                    break;
                case ConfirmationType_e.SwitchSheets:
                    uiDirtyFlag = false;
                    SwitchToPendingSheet();
                    break;
            }
        }

        private void SwitchToPendingSheet()
        {
            if (_pendingSheetIndex < 0)
            {
                return;
            }
            _selectedNoteSheetIndex = _pendingSheetIndex;
            _pendingSheetIndex = -1;
            OnPropertyChanged("SelectedNoteSheetIndex");
            SwitchSheet(_selectedNoteSheetIndex);
        }

        /// <summary>
        /// Drops the cached note XML of the document, so the next read goes to its storage.
        /// </summary>
        public void RemoveDataFromMemory()
        {
            ThirdPartyStorage.RemoveXMLDwgNotesFromDictionary(_swDoc, ref _xmlNotes, _swDmDoc);
        }

        #endregion
    }
}
