/*
 * Backs the Settings tab. It copies a template's NoteSettings and sheet-format entries into
 * bindable properties, and reports user changes by publishing events on the Caliburn event
 * aggregator rather than writing the template itself. Most template settings sit in one dictionary
 * keyed by property name, and a flag set at the end of the constructor keeps the initial fill from
 * marking the template dirty. Sheet formats are edited through a separate set of edit fields:
 * selecting an entry fills them, the add/update command writes them back, and deletion is a round
 * trip through a confirmation event and HandleAsync. Per-user choices such as text wrapping and
 * the admin licence path go to the registry or application settings instead of the template.
 */
using Caliburn.Micro;
using DrawingNotesXML;
using Enums;
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using VersaNoteLicense;

namespace NoteBuilder.ViewModels
{
    /// <summary>
    /// The Settings tab: template file, note settings, drawing sheet formats, licence and updates.
    /// The note settings start from the template and are read back when the template is saved.
    /// </summary>
    public class SettingsViewModel : ViewModelBase, IHandle<UserConfirmedDeleteDwgTemplateEvent>
    {
        private IEventAggregator _events;
        private IWindowManager _windowManager;
        private string _noteTemplatePath;
        /// <summary>
        /// Starts empty and is filled from the template's DwgTemplateInfo in the constructor;
        /// ExecuteAddUpdateDwgTemplate edits its entries in place.
        /// </summary>
        private BindableCollection<TemplateInsertionInfo> _templateList = new BindableCollection<TemplateInsertionInfo>();
        private BindableCollection<FieldItemModel> _swCustomProps;
        private BindableCollection<CategoryModel> _categories;
        /// <summary>
        /// _autoCapitalize, _enableIndent and _enableFlagNotes have fields of their own rather than
        /// living in _noteSettings, because their setters do more than store a value.
        /// </summary>
        private bool _autoCapitalize;
        private bool _wrapNoteText;
        private bool _enableIndent;
        private bool _enableFlagNotes;
        private bool _linkedCategoryEnabled;
        private int _settingsTabIndex;
        private bool _showSpinner;
        private string _licenseKey;
        private string _licenseMessage;
        /// <summary>
        /// Both icons stay hidden until UpdateLicenseInfo, called near the end of the constructor,
        /// makes exactly one of them visible.
        /// </summary>
        private Visibility _validLicenseIcon = Visibility.Hidden;
        private Visibility _invalidLicenseIcon = Visibility.Hidden;
        /// <summary>
        /// Starts true so the fixed option shows as chosen; FloatingLicense holds the inverse,
        /// false.
        /// </summary>
        private bool _fixedLicense = true;
        private bool _floatingLicense;
        private Theme_e _selectedTheme;
        /// <summary>
        /// -1 means no sheet format is selected; the code that reads this index treats any value
        /// outside 0..Count-1 the same way.
        /// </summary>
        private int _selectedTemplateIndex = -1;
        private string _dwgTemplatePath;
        /// <summary>
        /// Backing store for the dictionary-held settings, keyed by property name through
        /// CallerMemberName; empty until the constructor assigns each property.
        /// </summary>
        private Dictionary<string, object> _noteSettings = new Dictionary<string, object>();
        /// <summary>
        /// False while the constructor runs, so SettingChanged publishes no uiDirtyEvent for values
        /// copied from the template; after it turns true, every setting change marks the template
        /// dirty.
        /// </summary>
        private bool _templateLoaded;

        public SettingsViewModel(IEventAggregator events, IWindowManager windowManager, Template template, Theme_e selectedTheme, VersaNoteLicenseInfo versaNoteLicenseInfo, BindableCollection<FieldItemModel> swCustomProps)
        {
            _events = events;
            // Subscribing on the UI thread is what routes UserConfirmedDeleteDwgTemplateEvent to
            // HandleAsync, so the bound TemplateList is changed from that thread.
            _events.SubscribeOnUIThread(this);
            _windowManager = windowManager;
            _selectedTheme = selectedTheme;
            _swCustomProps = swCustomProps;
            _licenseKey = VersaNoteLicenseManager.GetLicenseKeys().PurchKey;
            // The wrap state comes from the registry, not the template, and is written to the
            // field directly so the setter's registry write and WrapTextEvent do not run during
            // construction.
            _wrapNoteText = HelperMethods.GetBoolRegValue(HelperMethods.WRAP_TEXT_KEY);

            // A template without NoteSettings gets a new instance, so every property below takes
            // that type's defaults instead of failing on null.
            NoteSettings settings = template.NoteSettings ?? new NoteSettings();
            ShowHeaderText = settings.ShowHeaderText;
            HeaderText = settings.HeaderText;
            AllowModifyHeader = settings.AllowModifyHeader;
            // Assigned to the field rather than through AutoCapitalize, whose setter publishes
            // AutoCapsEvent and an ungated uiDirtyEvent that would mark a freshly loaded template
            // as changed.
            _autoCapitalize = settings.AutoCapitalize;
            AllowCustom = settings.AllowCustom;
            AllowLinks = settings.AllowLinks;
            KeepDeletedNotes = settings.KeepDeletedNotes;
            AllowEditGTol = settings.AllowEditGTol;
            // Several pairs differ in name, as here and at ForceAddNew, RemoveDeleted,
            // AllowDrawingsNotes, SheetFormatUpdatesMandatory and ShareUsageStats, so a rename on
            // either side must keep these pairings.
            AllowReordering = settings.AllowReording;
            AllowReposition = settings.AllowReposition;
            AllowDeselectDefault = settings.AllowDeselectDefault;
            AddNewToExistingDwg = settings.ForceAddNew;
            UpdateExistingStaticText = settings.UpdateExistingStaticText;
            PreserveNumbering = settings.PreserveNumbering;
            OmitPreservedNumbers = settings.OmitPreservedNumbers;
            ReplacementText = settings.ReplacementText;
            RemoveDeletedNotes = settings.RemoveDeleted;
            ClearDeletedFieldSelection = settings.ClearDeletedFieldSelection;
            ReverseOrder = settings.ReverseOrder;
            MultiColumn = settings.MultiColumn;
            AllowModelNotes = settings.AllowModelNotes;
            AllowDrawingNotes = settings.AllowDrawingsNotes;
            // Going through the property publishes EnableDisableIndent with the template's value
            // so the editor matches on load, while SettingChanged stays silent because
            // _templateLoaded is still false.
            EnableIndent = settings.EnableIndent;
            ContinueSequence = settings.ContinueSequence;
            EnableFlagNotes = settings.EnableFlagNotes;
            // Falls back to FlagNoteStyles[1], the "Flag" entry, when no style's FlagType equals
            // the stored FlagStyle; for example, a null or "Hexagon" FlagStyle selects "Flag". The
            // chosen object is always one of the array's own instances.
            SelectedFlagNoteStyle = FlagNoteStyles.FirstOrDefault(f => f.FlagType == settings.FlagStyle) ?? FlagNoteStyles[1];
            AllowRemoveFlag = settings.AllowRemoveFlag;
            LinkedAnns = settings.LinkedAnns;
            DefaultPrefixText = settings.DefaultPrefixText;
            DefaultSuffixText = settings.DefaultSuffixText;
            LaunchOnDwgCreation = settings.LaunchOnDwgCreation;
            ForceNoteInsertion = settings.ForceNoteInsertion;
            LockColumnWidths = settings.LockColumnWidths;
            AllowTableEdit = settings.AllowTableEdit;
            AllowMultiCategory = settings.AllowMultiCategory;
            LockRowHeights = settings.LockRowHeights;
            // Picks the custom property whose ItemText equals the stored VersionProperty; the
            // result is null when swCustomProps is null or nothing matches.
            SelectedVersionProp = swCustomProps?.FirstOrDefault(p => p.ItemText == settings.VersionProperty);
            EnableSheetFormatUpdates = settings.EnableSheetFormatUpdates;
            MandatoryUpdate = settings.SheetFormatUpdatesMandatory;
            CheckUpdates = settings.CheckUpdates;
            UsageStats = settings.ShareUsageStats;
            DisableToast = settings.DisableToast;

            // A null DwgTemplateInfo leaves TemplateList empty.
            if (settings.DwgTemplateInfo != null)
            {
                foreach (DwgTemplateInfo info in settings.DwgTemplateInfo)
                {
                    // Each stored sheet format is copied into a new TemplateInsertionInfo, with
                    // some fields renamed (EnableQR to QREnabled, QROnSheetFormat to
                    // AddQRToSheetFormat), so later edits change these copies and not the
                    // NoteSettings objects.
                    _templateList.Add(new TemplateInsertionInfo()
                    {
                        TemplatePath = info.TemplatePath,
                        anchored = info.Anchored,
                        anchorCorner = info.AnchorCorner,
                        xCoord = info.xCoord,
                        yCoord = info.yCoord,
                        xColumnOffset = info.xColumnOffset,
                        yColumnOffset = info.yColumnOffset,
                        maxWidth = info.maxWidth,
                        RowSpacing = info.RowSpacing,
                        QREnabled = info.EnableQR,
                        QRSize = info.QRSize,
                        QRxCoord = info.QRxCoord,
                        QRyCoord = info.QRyCoord,
                        AddQRToSheetFormat = info.QROnSheetFormat,
                        UseDefaultCategory = info.UseDefaultCategory,
                        DefaultCategoryID = info.DefaultCategoryID,
                        SheetFormatVersion = info.SheetFormatVersion
                    });
                }
            }
            // Sets the message and the two icons from the licence result passed in; the method is
            // public, so it can be called again later with a newer result.
            UpdateLicenseInfo(versaNoteLicenseInfo);

            // The commands are built without a can-execute predicate, so each is always enabled;
            // guards such as an empty path or no selection are checked inside the Execute methods.
            AddUpdateDwgTemplateCommand = new ViewModelCommand(ExecuteAddUpdateDwgTemplate);
            RemoveDwgTemplateCommand = new ViewModelCommand(ExecuteRemoveDwgTemplate);
            BrowseDwgTemplateCommand = new ViewModelCommand(ExecuteBrowseDwgTemplate);
            GetSwxTemplateCommand = new ViewModelCommand(ExecuteGetSwxTemplate);
            NewTemplateCommand = new ViewModelCommand(ExecuteNewTemplate);
            LoadTemplateCommand = new ViewModelCommand(ExecuteLoadTemplate);
            ActivateLicenseCommand = new ViewModelCommand(ExecuteActivateLicense);
            DeactivateLicenseCommand = new ViewModelCommand(ExecuteDeactivateLicense);
            RequestLeaseCommand = new ViewModelCommand(ExecuteRequestLease);
            ReleaseLeaseCommand = new ViewModelCommand(ExecuteReleaseLease);
            CheckForUpdatesCommand = new ViewModelCommand(ExecuteCheckForUpdates);
            SendDiagnosticsCommand = new ViewModelCommand(ExecuteSendDiagnostics);
            // Must stay the last step: any setting assigned after this line would publish
            // uiDirtyEvent during construction.
            _templateLoaded = true;
        }

        public ICommand AddUpdateDwgTemplateCommand { get; }
        public ICommand RemoveDwgTemplateCommand { get; }
        public ICommand BrowseDwgTemplateCommand { get; }
        public ICommand GetSwxTemplateCommand { get; }
        public ICommand NewTemplateCommand { get; }
        public ICommand LoadTemplateCommand { get; }
        public ICommand ActivateLicenseCommand { get; }
        public ICommand DeactivateLicenseCommand { get; }
        public ICommand RequestLeaseCommand { get; }
        public ICommand ReleaseLeaseCommand { get; }
        public ICommand CheckForUpdatesCommand { get; }
        public ICommand SendDiagnosticsCommand { get; }

        #region Template file and appearance

        /// <summary>
        /// The template file being edited. Setting it also sets the stored template path (saved
        /// with the settings once the template has loaded), which is what a load or save uses.
        /// </summary>
        public string NoteTemplatePath
        {
            get { return _noteTemplatePath; }
            set
            {
                _noteTemplatePath = value;
                // Only the in-memory application setting changes here; unlike SaveBackups, this
                // setter does not call Save().
                Properties.Settings.Default.StoredTemplatePath = value;
                OnPropertyChanged(nameof(NoteTemplatePath));
            }
        }

        public Theme_e[] ThemeList { get; } = (Theme_e[])Enum.GetValues(typeof(Theme_e));

        public Theme_e SelectedTheme
        {
            get { return _selectedTheme; }
            set
            {
                // The value kept and sent in ChangeThemeEvent is the one
                // HelperMethods.StoreAppearance returns for the theme's name, not necessarily the
                // argument.
                _selectedTheme = HelperMethods.StoreAppearance(value.ToString());
                _events.PublishOnUIThreadAsync(new ChangeThemeEvent(_selectedTheme));
                OnPropertyChanged(nameof(SelectedTheme));
            }
        }

        public bool SaveBackups
        {
            // There is no backing field: the value lives in the application settings, and each set
            // writes it to disk at once with Save().
            get { return Properties.Settings.Default.SaveBackups; }
            set
            {
                Properties.Settings.Default.SaveBackups = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(SaveBackups));
            }
        }

        public int SettingsTabIndex
        {
            get { return _settingsTabIndex; }
            set { _settingsTabIndex = value; OnPropertyChanged(nameof(SettingsTabIndex)); }
        }

        public bool ShowSpinner
        {
            get { return _showSpinner; }
            set { _showSpinner = value; OnPropertyChanged(nameof(ShowSpinner)); }
        }

        private void ExecuteNewTemplate(object obj)
        {
            // Only publishes ConfirmNewTemplateEvent; nothing in the template is changed here.
            _events.PublishOnUIThreadAsync(new ConfirmNewTemplateEvent());
        }

        private void ExecuteLoadTemplate(object obj)
        {
            // Publishes ConfirmSaveTemplateEvent and does nothing else; whatever follows is up to
            // that event's receivers.
            _events.PublishOnUIThreadAsync(new ConfirmSaveTemplateEvent());
        }

        #endregion

        #region Note settings

        /// <summary>
        /// The note, table, flag, update and advanced settings the template stores are kept here
        /// by property name. A user's change marks the template changed, as AutoCapitalize does;
        /// the values the constructor puts in from the template do not.
        /// </summary>
        private T GetSetting<T>([CallerMemberName] string name = null)
        {
            // The key is the calling property's name; for example, HeaderText's getter looks up
            // "HeaderText". A key not yet stored yields default(T), which is false for bool and
            // null for string or model types.
            return _noteSettings.TryGetValue(name, out object value) ? (T)value : default(T);
        }
        private void SetSetting(object value, [CallerMemberName] string name = null)
        {
            // Adds or replaces the entry under that name, then asks for a dirty notice.
            _noteSettings[name] = value;
            SettingChanged();
        }
        private void SettingChanged()
        {
            // Holds back dirty notices while the constructor fills values from the template; see
            // _templateLoaded.
            if (_templateLoaded)
            {
                _events.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }

        public bool AutoCapitalize
        {
            get { return _autoCapitalize; }
            set
            {
                _autoCapitalize = value;
                OnPropertyChanged(nameof(AutoCapitalize));
                // Both events go out on every set, even when the value is unchanged, and this
                // dirty notice ignores _templateLoaded, unlike SettingChanged.
                _events.PublishOnUIThreadAsync(new AutoCapsEvent());
                _events.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }

        /// <summary>
        /// Wrapping of the editor's note text; a per-user choice kept in the registry.
        /// </summary>
        public bool WrapNoteText
        {
            get { return _wrapNoteText; }
            set
            {
                _wrapNoteText = value;
                // Persisted per user at once; it is not a template setting, so no uiDirtyEvent is
                // sent.
                HelperMethods.SetRegValue(HelperMethods.WRAP_TEXT_KEY, value);
                OnPropertyChanged(nameof(WrapNoteText));
                _events.PublishOnUIThreadAsync(new WrapTextEvent());
            }
        }

        /// <summary>
        /// Each of these properties stores its value under its own name through CallerMemberName,
        /// so renaming one changes its dictionary key with it.
        /// </summary>
        public bool ShowHeaderText { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public string HeaderText { get { return GetSetting<string>(); } set { SetSetting(value); } }
        public bool AllowModifyHeader { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowCustom { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowLinks { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool KeepDeletedNotes { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowEditGTol { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowReordering { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowReposition { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowDeselectDefault { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AddNewToExistingDwg { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool UpdateExistingStaticText { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool PreserveNumbering { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool OmitPreservedNumbers { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public string ReplacementText { get { return GetSetting<string>(); } set { SetSetting(value); } }
        public bool RemoveDeletedNotes { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool ClearDeletedFieldSelection { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool ReverseOrder { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool MultiColumn { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowModelNotes { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowDrawingNotes { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        /// <summary>
        /// Shows or hides the editor's Sub-note boxes (also when the template loads).
        /// </summary>
        public bool EnableIndent
        {
            get { return _enableIndent; }
            set
            {
                _enableIndent = value;
                OnPropertyChanged(nameof(EnableIndent));
                // The new value is published on every set, including the constructor's; only
                // SettingChanged is held back during construction.
                _events.PublishOnUIThreadAsync(new EnableDisableIndent(value));
                SettingChanged();
            }
        }
        public bool ContinueSequence { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        /// <summary>
        /// Shows or hides the editor's Flag boxes (also when the template loads).
        /// </summary>
        public bool EnableFlagNotes
        {
            get { return _enableFlagNotes; }
            set
            {
                _enableFlagNotes = value;
                OnPropertyChanged(nameof(EnableFlagNotes));
                // Like EnableIndent, this publishes on every set and marks the template dirty only
                // after loading.
                _events.PublishOnUIThreadAsync(new EnableDisableFlagNotes(value));
                SettingChanged();
            }
        }
        /// <summary>
        /// A fixed set of four styles; the constructor's fallback relies on index 1 being "Flag".
        /// </summary>
        public FlagNoteStyleModel[] FlagNoteStyles { get; } =
        {
            new FlagNoteStyleModel() { FlagType = "Circle" },
            new FlagNoteStyleModel() { FlagType = "Flag" },
            new FlagNoteStyleModel() { FlagType = "Square" },
            new FlagNoteStyleModel() { FlagType = "Triangle" }
        };
        /// <summary>
        /// Stores the model instance itself; its FlagType is the value compared with
        /// NoteSettings.FlagStyle.
        /// </summary>
        public FlagNoteStyleModel SelectedFlagNoteStyle { get { return GetSetting<FlagNoteStyleModel>(); } set { SetSetting(value); } }
        public bool AllowRemoveFlag { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool LinkedAnns { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public string DefaultPrefixText { get { return GetSetting<string>(); } set { SetSetting(value); } }
        public string DefaultSuffixText { get { return GetSetting<string>(); } set { SetSetting(value); } }
        public bool LaunchOnDwgCreation { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool ForceNoteInsertion { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool LockColumnWidths { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowTableEdit { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool AllowMultiCategory { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool LockRowHeights { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        /// <summary>
        /// Holds the matching FieldItemModel from SwCustomProps, or null; the constructor matches
        /// on ItemText.
        /// </summary>
        public FieldItemModel SelectedVersionProp { get { return GetSetting<FieldItemModel>(); } set { SetSetting(value); } }
        public bool EnableSheetFormatUpdates { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool MandatoryUpdate { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool CheckUpdates { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool UsageStats { get { return GetSetting<bool>(); } set { SetSetting(value); } }
        public bool DisableToast { get { return GetSetting<bool>(); } set { SetSetting(value); } }

        /// <summary>
        /// Replacing the collection raises a notice but does not re-run the constructor's
        /// SelectedVersionProp match.
        /// </summary>
        public BindableCollection<FieldItemModel> SwCustomProps
        {
            get { return _swCustomProps; }
            set { _swCustomProps = value; OnPropertyChanged(nameof(SwCustomProps)); }
        }

        /// <summary>
        /// Null until assigned from outside; the constructor does not set it.
        /// </summary>
        public BindableCollection<CategoryModel> Categories
        {
            get { return _categories; }
            set { _categories = value; OnPropertyChanged(nameof(Categories)); }
        }

        /// <summary>
        /// True while categories are linked to a custom property (Categories tab).
        /// </summary>
        public bool LinkedCategoryEnabled
        {
            get { return _linkedCategoryEnabled; }
            set { _linkedCategoryEnabled = value; OnPropertyChanged(nameof(LinkedCategoryEnabled)); }
        }

        #endregion

        #region Drawing sheet formats

        /// <summary>
        /// Entries are changed in place by the add/update command, which is why that command calls
        /// TemplateList.Refresh.
        /// </summary>
        public BindableCollection<TemplateInsertionInfo> TemplateList
        {
            get { return _templateList; }
            set { _templateList = value; OnPropertyChanged(nameof(TemplateList)); }
        }

        /// <summary>
        /// AnchorCorner is kept as one of these names, as a string, not as a TableAnchorCorner_e
        /// value.
        /// </summary>
        public string[] AnchorCorners { get; } = Enum.GetNames(typeof(TableAnchorCorner_e));

        /// <summary>
        /// Selecting a sheet format loads its values into the edit fields.
        /// </summary>
        public int SelectedTemplateIndex
        {
            get { return _selectedTemplateIndex; }
            set
            {
                _selectedTemplateIndex = value;
                // An index outside 0..Count-1, including -1, loads a new TemplateInsertionInfo and
                // so clears the edit fields to a fresh instance's values; this is how setting -1
                // after an add or delete empties the form.
                TemplateInsertionInfo info = value > -1 && value < TemplateList.Count ? TemplateList[value] : new TemplateInsertionInfo();
                DwgTemplatePath = info.TemplatePath;
                XCoord = info.xCoord;
                YCoord = info.yCoord;
                XColumnOffset = info.xColumnOffset;
                YColumnOffset = info.yColumnOffset;
                MaxWidth = info.maxWidth;
                RowSpacing = info.RowSpacing;
                Anchored = info.anchored;
                AnchorCorner = info.anchorCorner;
                UseDefaultCategory = info.UseDefaultCategory;
                DefaultCategoryID = info.DefaultCategoryID;
                // The edit fields below are auto-properties that raise no notice of their own, so
                // Refresh, which signals every property as changed, is what updates their
                // bindings.
                Refresh();
            }
        }

        public string DwgTemplatePath
        {
            get { return _dwgTemplatePath; }
            set { _dwgTemplatePath = value; OnPropertyChanged(nameof(DwgTemplatePath)); }
        }
        /// <summary>
        /// Edit fields for the selected or new sheet format; because they raise no change notice,
        /// code that sets them must call Refresh, as SelectedTemplateIndex does.
        /// </summary>
        public double? XCoord { get; set; }
        public double? YCoord { get; set; }
        public double? XColumnOffset { get; set; }
        public double? YColumnOffset { get; set; }
        public double? MaxWidth { get; set; }
        public double? RowSpacing { get; set; }
        public bool Anchored { get; set; }
        public string AnchorCorner { get; set; }
        public bool UseDefaultCategory { get; set; }
        public string DefaultCategoryID { get; set; }

        /// <summary>
        /// Writes the edit fields into the selected sheet format, or adds a new one when none is
        /// selected and a path is given, then hands the list to the QR tab.
        /// </summary>
        private void ExecuteAddUpdateDwgTemplate(object obj)
        {
            TemplateInsertionInfo info;
            // An in-range selection is updated in place; otherwise a new entry is appended only if
            // a path has been given, else nothing changes and no event is sent.
            if (SelectedTemplateIndex > -1 && SelectedTemplateIndex < TemplateList.Count)
            {
                info = TemplateList[SelectedTemplateIndex];
            }
            else if (!string.IsNullOrEmpty(DwgTemplatePath))
            {
                // QR values start at 0 for a new entry; this command never writes QR values, so an
                // existing entry keeps its own.
                info = new TemplateInsertionInfo() { QRSize = 0, QRxCoord = 0, QRyCoord = 0 };
                TemplateList.Add(info);
            }
            else
            {
                return;
            }
            info.TemplatePath = DwgTemplatePath;
            info.xCoord = XCoord;
            info.yCoord = YCoord;
            info.xColumnOffset = XColumnOffset;
            info.yColumnOffset = YColumnOffset;
            // MaxWidth and RowSpacing store null as 0, while coordinates and offsets keep null;
            // for example, an empty MaxWidth is saved as 0 but an empty XCoord stays null.
            info.maxWidth = MaxWidth ?? 0;
            info.RowSpacing = RowSpacing ?? 0;
            info.anchored = Anchored;
            info.anchorCorner = AnchorCorner;
            info.UseDefaultCategory = UseDefaultCategory;
            info.DefaultCategoryID = DefaultCategoryID;
            // Needed because the entry was changed in place, so the collection itself raised no
            // change for it.
            TemplateList.Refresh();
            // Clears the selection and, through the setter, empties the edit fields for the next
            // entry.
            SelectedTemplateIndex = -1;
            // Notifies listeners that the template list changed, reports the new count (3 after
            // adding a third entry), and marks the template dirty.
            _events.PublishOnUIThreadAsync(new QRUpdateTemplateEvent(false));
            _events.PublishOnUIThreadAsync(new ModifyDrawingTemplates(TemplateList.Count));
            _events.PublishOnUIThreadAsync(new uiDirtyEvent());
        }

        private void ExecuteRemoveDwgTemplate(object obj)
        {
            // Only asks for confirmation; the removal happens in HandleAsync when
            // UserConfirmedDeleteDwgTemplateEvent arrives, and the upper bound is checked there.
            if (SelectedTemplateIndex > -1)
            {
                _events.PublishOnUIThreadAsync(new ConfirmDeleteEvent(ConfirmationType_e.DeleteDwgTemplate));
            }
        }

        private void ExecuteBrowseDwgTemplate(object obj)
        {
            // Fills only the edit field; the list changes when the add/update command runs.
            DwgTemplatePath = HelperMethods.BrowseTemplatePath(BrowseMode_e.DwgTemplate, "Sheet Format (*.slddrt)|*.slddrt", "Select drawing sheet format");
        }

        private void ExecuteGetSwxTemplate(object obj)
        {
            // As with browsing, only the edit field is set here.
            DwgTemplatePath = HelperMethods.GetSWxTemplate();
        }

        public Task HandleAsync(UserConfirmedDeleteDwgTemplateEvent message, CancellationToken cancellationToken)
        {
            // Uses the selection current when the confirmation arrives and re-checks both bounds,
            // so a -1 or stale index removes nothing.
            if (SelectedTemplateIndex > -1 && SelectedTemplateIndex < TemplateList.Count)
            {
                TemplateList.RemoveAt(SelectedTemplateIndex);
                // Resetting the index clears the edit fields that showed the removed entry.
                SelectedTemplateIndex = -1;
                _events.PublishOnUIThreadAsync(new QRUpdateTemplateEvent(false));
                _events.PublishOnUIThreadAsync(new ModifyDrawingTemplates(TemplateList.Count));
            }
            // The work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        #endregion

        #region Licence

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; OnPropertyChanged(nameof(LicenseKey)); }
        }
        public string LicenseMessage
        {
            get { return _licenseMessage; }
            set { _licenseMessage = value; OnPropertyChanged(nameof(LicenseMessage)); }
        }
        public Visibility ValidLicenseIcon
        {
            get { return _validLicenseIcon; }
            set { _validLicenseIcon = value; OnPropertyChanged(nameof(ValidLicenseIcon)); }
        }
        public Visibility InvalidLicenseIcon
        {
            get { return _invalidLicenseIcon; }
            set { _invalidLicenseIcon = value; OnPropertyChanged(nameof(InvalidLicenseIcon)); }
        }
        /// <summary>
        /// Fixed and floating licensing are the two choices of one option.
        /// </summary>
        public bool FixedLicense
        {
            get { return _fixedLicense; }
            // Each setter writes both fields and notifies both names, so the two options never
            // agree; for example, setting FixedLicense to false makes FloatingLicense true.
            set { _fixedLicense = value; _floatingLicense = !value; OnPropertyChanged(nameof(FixedLicense)); OnPropertyChanged(nameof(FloatingLicense)); }
        }
        public bool FloatingLicense
        {
            get { return _floatingLicense; }
            set { _floatingLicense = value; _fixedLicense = !value; OnPropertyChanged(nameof(FixedLicense)); OnPropertyChanged(nameof(FloatingLicense)); }
        }
        /// <summary>
        /// CustomerId and LicenseFilePath are plain properties that raise no change notice.
        /// </summary>
        public string CustomerId { get; set; }
        public string LicenseFilePath { get; set; }

        /// <summary>
        /// The admin's floating licence file, a per-user choice kept in the registry.
        /// </summary>
        public string AdminLicenseFilePath
        {
            get { return HelperMethods.GetRegValue(HelperMethods.ADMIN_KEY_PATH, true); }
            // A null value is stored as an empty string; the getter reads the registry on each
            // access, so no copy is cached.
            set { HelperMethods.SetRegValue(HelperMethods.ADMIN_KEY_PATH, value ?? "", true); OnPropertyChanged(nameof(AdminLicenseFilePath)); }
        }
        public bool PreferAdmin
        {
            // Read from and written to the registry on every access, with no backing field.
            get { return HelperMethods.GetBoolRegValue(HelperMethods.PREFER_ADMIN_KEY, true); }
            set { HelperMethods.SetRegValue(HelperMethods.PREFER_ADMIN_KEY, value, true); OnPropertyChanged(nameof(PreferAdmin)); }
        }

        private void ExecuteActivateLicense(object obj)
        {
            // Each licence command only publishes its event; this class does no licensing work
            // itself.
            _events.PublishOnUIThreadAsync(new ActivateLicenseEvent());
        }

        private void ExecuteDeactivateLicense(object obj)
        {
            _events.PublishOnUIThreadAsync(new DeactivateLicenseEvent());
        }

        private void ExecuteRequestLease(object obj)
        {
            _events.PublishOnUIThreadAsync(new RequestLeaseEvent());
        }

        private void ExecuteReleaseLease(object obj)
        {
            _events.PublishOnUIThreadAsync(new ReleaseLeaseEvent());
        }

        private void ExecuteCheckForUpdates(object obj)
        {
            HelperMethods.CheckForUpdates(_events, true);
        }

        private void ExecuteSendDiagnostics(object obj)
        {
            // Opens the diagnostics dialog with the current template path; the returned task is
            // not awaited.
            _windowManager.ShowDialogAsync(new DiagnosticInfoViewModel(_events, NoteTemplatePath));
        }

        /// <summary>
        /// Shows a licence check result: its message and the valid or invalid icon.
        /// </summary>
        public void UpdateLicenseInfo(VersaNoteLicenseInfo versaNoteLicenseInfo)
        {
            LicenseMessage = versaNoteLicenseInfo.ResponseMessage;
            // Both icons are set from the same flag, so exactly one is Visible; for example,
            // LicenseValid false gives ValidLicenseIcon Hidden and InvalidLicenseIcon Visible.
            ValidLicenseIcon = versaNoteLicenseInfo.LicenseValid ? Visibility.Visible : Visibility.Hidden;
            InvalidLicenseIcon = versaNoteLicenseInfo.LicenseValid ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion
    }
}
