/*
 * Backs the main window of a desktop tool that reads and writes drawing notes stored in SolidWorks
 * files. Opening a file goes through the SolidWorks Document Manager: OpenSwDocument reads the
 * file into a new NotesViewModel, which the window binds to, then closes the document handle once
 * notes and preview are in memory. Saving and clearing open the file again through a
 * VersaNoteAPI.VersaNote instance, write the notes XML, and reload the file the same way. An
 * action that would lose unsaved edits sets _confirmationType and shows a yes/no flyout, and the
 * Yes, No and cancel handlers finish the deferred action by that type. The license check run when
 * the form loads decides whether saving is enabled.
 */
using DrawingNotes;
using DrawingNotesXML;
using MahApps.Metro.Controls;
using Notification.Wpf;
using Serilog;
using StandAlone.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VersaNoteAPI;
using VersaNoteLicense;
using static StandAlone.AppSettings;
using static StandAlone.HelperMethods;

namespace StandAlone
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed to every Document Manager open in this class: the read in OpenSwDocument and the
        /// writes in ClearNotes and ExecuteSaveNotes.
        /// </summary>
        private const string DocMgrLicenseKey = "YOUR_SWDOCMGR_LICENSE_KEY";

        /// <summary>
        /// License result read across the class. It is set by CheckLicense, by activation and
        /// deactivation, and possibly later by the background revalidation in CheckLicense. It is
        /// handed to each new NotesViewModel and, for a template without a fixed license, released
        /// when the window closes.
        /// </summary>
        public VersaNoteLicenseInfo _versaNoteLicenseInfo;
        /// <summary>
        /// Read once in the constructor from TemplatePath. Its license file path, fixed-license
        /// flag, customer id and template id feed license setup and every write.
        /// </summary>
        public Template _template;
        /// <summary>
        /// Tier and admin result from CheckLicense. For writable files, OpenSwDocument copies its
        /// Valid flag into SaveButtonEnabled.
        /// </summary>
        private LicenseTierandAdminStatus _licenseTierandAdminStatus;
        /// <summary>
        /// Document Manager handle from the last load. It is closed at the end of a successful
        /// load, and again, if still set, at the start of the next OpenSwDocument.
        /// </summary>
        private SolidWorks.Interop.swdocumentmgr.SwDMDocument19 _swDmDoc;
        private ILogger _logger;
        /// <summary>
        /// Notes XML shared by reference with each NotesViewModel and with the sheet-removal call
        /// in ClearNotes.
        /// </summary>
        private Dictionary<string, string> _xmlNotes;
        /// <summary>
        /// Names the deferred action a yes/no flyout stands for. It is set just before each prompt
        /// and read by ExecuteConfirmYes, ExecuteConfirmNo and ExecuteCancelCloseCommandKey.
        /// </summary>
        private ConfirmationType_e _confirmationType;
        /// <summary>
        /// False until the form has loaded, and briefly false again around index resets. While it
        /// is false, the sheet index and tour setters only store their values.
        /// </summary>
        private bool _formLoaded;
        /// <summary>
        /// Marks changes made through this class's own commands. GetUiDirtyStatus combines it with
        /// the notes model's flag.
        /// </summary>
        private bool _uiDirtyFlag;
        /// <summary>
        /// Holds the index from before the last assignment to SelectedNoteSheetIndex; cancelling a
        /// sheet-switch prompt puts it back.
        /// </summary>
        private int _prevSelectedSheetIndex;
        private VersaNoteLicenseManager _licenseManager;
        private string _selectedAppearance;
        private ObservableCollection<string> _appearances;
        private string _licenseKey;
        private string _swFilePath;
        /// <summary>
        /// Path of the file currently shown. It is kept apart from SwFilePath so a pending save can
        /// still target it after a recent-item pick has already changed SwFilePath.
        /// </summary>
        private string _loadedFilePath;
        private RecentItem _selectedRecent;
        private int _selectedNoteSheetIndex;
        private string _templatePath;
        private string _flyoutMessage;
        private string _flyoutMessageDetails;
        private bool _NotificationFlyoutOpen;
        private int _flyoutDuration;
        private Visibility _showFlyoutConfirmation;
        private bool _flyoutAutoClose;
        private Visibility _flyoutShowCloseButton;
        private Visibility _flyoutShowHelpIcon;
        private bool _settingsFlyoutOpen;
        private bool _controlsEnabled = true;
        private bool _noteControlsEnabled = false;
        private bool _saveButtonEnabled;
        private string _licenseMessage;
        private Visibility _validLicenseIcon = Visibility.Hidden;
        private Visibility _invalidLicenseIcon = Visibility.Hidden;
        private bool _enableTour;
        private bool _previewImageLoaded;
        private Image _previewImage;
        private bool _fixedLicense;
        public string DocMgrKeyTip { get; set; } = "Click here for information about requesting a SolidWorks Document Manager Key.";
        public string EnableTourTip { get; set; } = "Restart the Versa Note Desktop guided tour";

        private ObservableCollection<RecentItem> _recentDocuments = new ObservableCollection<RecentItem>();
        /// <summary>
        /// Reads settings, recent files, the template and the license setup, in that order. The
        /// template read must come before the license manager, which takes its license file path
        /// (unless the admin preference overrides it) and the fixed-license flag from the template.
        /// </summary>
        public MainViewModel()
        {
            // A missing registry value falls back to the sample template next to the executable,
            // handed to the notes model through the add-in's stored setting it falls back to.
            TemplatePath = AppSettings.GetRegValue("Template Path");
            if (string.IsNullOrEmpty(TemplatePath))
            {
                TemplatePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Sample_Template.vnt";
                DrawingNotes.Settings.Default.StoredTemplatePath = TemplatePath;
            }

            // Settings
            Appearances = new ObservableCollection<string>() { "Light", "Dark" };
           
            SelectedAppearance = Properties.Settings.Default.SelectedTheme;

            // Load recent files
            var recent = Properties.Settings.Default.RecentDocuments.Split(new string[] { ";" }, StringSplitOptions.None).ToList();
            // The first entry is added with no FilePath assigned, ahead of the stored paths.
            RecentDocuments.Add(new RecentItem());
            foreach (var item in recent)
            {
                // Empty segments are skipped, so a stored "a;;b;" yields entries for a and b only.
                if (item != "")
                {
                    // Each preview comes from the PNG cache named after the file; if no cache file
                    // exists, the preview is null.
                    RecentDocuments.Add(new RecentItem() { FilePath = item, PreviewImage = LoadPreviewImage(item) });
                }
            }

            // Licensing
            var licenseKeys = VersaNoteLicenseManager.GetLicenseKeys();
            // Assigning through LicenseKey also writes the key back via SetLicenseKey whenever it
            // is not null.
            LicenseKey = licenseKeys.PurchKey;

            // When the template file cannot be read, _template stays unset, and the license setup
            // below reads from it.
            if (TemplatePath != null && TemplatePath != "")
            {
                _template = NoteDeserializer.ReadXMLTemplate(TemplatePath);
            }
           
            // When PreferAdmin reads true, the license file named by the AdminLicenseFile registry
            // value replaces the template's. The same flag is passed to the license manager.
            var preferAdmin = LicenseSettings.GetBoolRegValue("PreferAdmin", true);
            var licenseFilePath = _template.LicenseFilePath;
            if (preferAdmin) licenseFilePath = LicenseSettings.GetRegValue("AdminLicenseFile", true);

            _licenseManager = new VersaNoteLicenseManager(licenseFilePath, preferAdmin);

            // Other
            _logger = Log.Logger;
            // Created once here and passed by reference to each NotesViewModel, so every load
            // works on this one dictionary.
            _xmlNotes = new Dictionary<string, string>();
            FixedLicense = _template.FixedLicense;

            // Get tour status
            if(Tour.TourStarter.GetFullTourCompleted(true))
            {
                // The tour option starts checked only while the full tour is not completed.
                // _formLoaded is still false here, so the EnableTour setter only stores the value
                // and starts nothing.
                EnableTour = false;
            } else
            {
                EnableTour = true;
            }

            if(Tour.TourStarter.GetFullTourCompleted(false))
            {
                // HelpToolTip has no change notification. It is set only here, from the full-tour
                // state read with false instead of true.
                HelpToolTip = "Open Versa Note User Guide";
            } else
            {
                HelpToolTip = "Start Versa Note Desktop Tour";
            }

            // Commands
            ActivateLicenseCommand = new ViewModelCommand(ExecuteActivateLicense);
            DeactivateLicenseCommand = new ViewModelCommand(ExecuteDeactivateLicense);
            BrowseTemplateCommand = new ViewModelCommand(ExecuteBrowseTemplate);
            OpenSwDocumentCommand = new ViewModelCommand(ExecuteOpenSwDocument);
            FormLoadedCommand = new ViewModelCommand(ExecuteFormLoaded);
            AddNoteCommand = new ViewModelCommand(ExecuteAddNote);
            MoveUpCommand = new ViewModelCommand(ExecuteMoveUp);
            MoveDnCommand = new ViewModelCommand(ExecuteMoveDn);
            ConfirmYesCommand = new ViewModelCommand(ExecuteConfirmYes);
            ConfirmNoCommand = new ViewModelCommand(ExecuteConfirmNo);
            CancelCloseCommandKey = new ViewModelCommand(ExecuteCancelCloseCommandKey);
            DeleteCommandKey = new ViewModelCommand(ExecuteDeleteCommandKey);
            SaveNotesCommand = new ViewModelCommand(ExecuteSaveNotes);
            ClearNotesCommand = new ViewModelCommand(ExecuteClearNoteData);
            OpenHelpCommand = new ViewModelCommand(ExecuteOpenHelp);
        }
        public ICommand ActivateLicenseCommand { get; }
        public ICommand DeactivateLicenseCommand { get; }
        public ICommand BrowseTemplateCommand { get; }
        public ICommand OpenSwDocumentCommand { get; }
        public ICommand FormLoadedCommand { get; }
        public ICommand AddNoteCommand { get; }
        public ICommand MoveUpCommand { get; }
        public ICommand MoveDnCommand { get; }
        public ICommand ConfirmYesCommand { get; }
        public ICommand ConfirmNoCommand { get; }
        public ICommand CancelCloseCommandKey { get; }
        public ICommand DeleteCommandKey { get; }
        public ICommand SaveNotesCommand { get; }
        public ICommand ClearNotesCommand { get; }
        public ICommand OpenHelpCommand { get; }
        

        /// <summary>
        /// Replaced by each successful OpenSwDocument. The change notification lets the window's
        /// bindings move to the new model.
        /// </summary>
        public NotesViewModel NotesVM
        {
            get => _notesVM;
            set
            {
                _notesVM = value;
                base.OnPropertyChanged("NotesVM");
            }
        }
        /// <summary>
        /// Holds the theme name without raising a change notification. The constructor fills it
        /// from the saved setting.
        /// </summary>
        public string SelectedAppearance
        {
            get 
            { 
                return _selectedAppearance; 
            }
            set
            {                
                _selectedAppearance = value;
            }
        }
        public ObservableCollection<string> Appearances
        {
            get { return _appearances; }
            set { _appearances = value; }
        }
        /// <summary>
        /// Every non-null assignment, including the one in the constructor, writes the key through
        /// SetLicenseKey before notifying.
        /// </summary>
        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                if(_licenseKey != null)
                {
                    VersaNoteLicenseManager.SetLicenseKey(false, _licenseKey);
                }

                base.OnPropertyChanged("LicenseKey");
            }
        }
        public string SwFilePath
        {
            get { return _swFilePath; }
            set
            {
                _swFilePath = value;
                base.OnPropertyChanged("SwFilePath");
            }
        }

        public ObservableCollection<RecentItem> RecentDocuments
        {
            get { return _recentDocuments; }
            set
            {
                _recentDocuments = value;
                // The trim runs only when a whole collection is assigned, and removes one item
                // from the end; a 12-item collection is kept with 11. Items added later with Add
                // are not trimmed here.
                if (_recentDocuments.Count > 10)
                {
                    _recentDocuments.RemoveAt(_recentDocuments.Count - 1);
                }
                base.OnPropertyChanged("RecentDocuments");
            }
        }

        public RecentItem SelectedRecent
        {
            get { return _selectedRecent; }
            set
            {
                _selectedRecent = value;
                // A null or empty path, such as the first entry or an item already opened this
                // way, only updates the selection.
                if (_selectedRecent.FilePath != "" && _selectedRecent.FilePath != null)
                {
                    SwFilePath = _selectedRecent.FilePath;
                    // Don't browse for file, load the selected recent file
                    OpenSwDocument(false);
                    // Once blanked, the item no longer matches the duplicate check in
                    // OpenSwDocument. When the list is next saved, the item is written as an empty
                    // segment, which the constructor skips.
                    _selectedRecent.FilePath = "";
                }
                base.OnPropertyChanged("SelectedRecent");
            }
        }
        public int SelectedNoteSheetIndex
        {
            get { return _selectedNoteSheetIndex; }
            set
            {
                // Read through the getter before the new value is stored, so it holds the index
                // the user is leaving.
                _prevSelectedSheetIndex = SelectedNoteSheetIndex;
                _selectedNoteSheetIndex = value;
                
                // While _formLoaded is false (the reload after save, the cancel that puts the old
                // index back) only the index is set, without the prompt or repopulate.
                if(_formLoaded && NotesVM.NotesLoaded)
                {
                    if(GetUiDirtyStatus())
                    {
                        _confirmationType = ConfirmationType_e.SwitchSheets;
                        ShowFlyout("Would you like to apply changes?", true);
                        // Returning here skips the change notification, while
                        // _selectedNoteSheetIndex already holds the new value. Yes and No then
                        // apply the value held there to the notes model; cancel reassigns
                        // _prevSelectedSheetIndex.
                        return;
                    } else
                    {
                        NotesVM.SelectedCategoryID = null;
                        NotesVM.SelectedNoteSheetIndex = value;
                        // With no unsaved changes, the notes model takes the new sheet at once and
                        // rebuilds its UI from it.
                        NotesVM.PopulateUIMethods();
                    }                  
                }
                base.OnPropertyChanged("SelectedNoteSheetIndex");
            }
        }
        public string TemplatePath
        {
            get { return _templatePath; }
            set
            {
                _templatePath = value;
                base.OnPropertyChanged("TemplatePath");
            }
        }
        public string FlyoutMessage
        {
            get { return _flyoutMessage; }
            set
            {
                _flyoutMessage = value;
                base.OnPropertyChanged("FlyoutMessage");
            }
        }
        public string FlyoutMessageDetails
        {
            get { return _flyoutMessageDetails; }
            set
            {
                _flyoutMessageDetails = value;
                base.OnPropertyChanged("FlyoutMessageDetails");
            }
        }
        public bool NotificationFlyoutOpen
        {
            get { return _NotificationFlyoutOpen; }
            set
            {
                _NotificationFlyoutOpen = value;
                OnPropertyChanged("NotificationFlyoutOpen");
            }
        }
        public int FlyoutDuration
        {
            get { return _flyoutDuration; }
            set
            {
                _flyoutDuration = value;
                base.OnPropertyChanged("FlyoutDuration");
            }
        }
        public Visibility ShowFlyoutConfirmation
        {
            get { return _showFlyoutConfirmation; }
            set
            {
                _showFlyoutConfirmation = value;
                base.OnPropertyChanged("ShowFlyoutConfirmation");
            }
        }
        public bool FlyoutAutoClose
        {
            get { return _flyoutAutoClose; }
            set
            {
                _flyoutAutoClose = value;
                base.OnPropertyChanged("FlyoutAutoClose");
            }
        }
        public Visibility FlyoutShowCloseButton
        {
            get { return _flyoutShowCloseButton; }
            set
            {
                _flyoutShowCloseButton = value;
                base.OnPropertyChanged("FlyoutShowCloseButton");
            }
        }
        public Visibility FlyoutShowHelpIcon
        {
            get { return _flyoutShowHelpIcon; }
            set
            {
                _flyoutShowHelpIcon = value;
                base.OnPropertyChanged("FlyoutShowHelpIcon");
            }
        }
        public bool SettingsFlyoutOpen
        {
            get { return _settingsFlyoutOpen; }
            set
            {
                _settingsFlyoutOpen = value;
                base.OnPropertyChanged("SettingsFlyoutOpen");
            }
        }
        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set
            {
                _controlsEnabled = value;
                base.OnPropertyChanged("ControlsEnabled");
            }
        }
        public bool NoteControlsEnabled
        {
            get { return _noteControlsEnabled; }
            set
            {
                _noteControlsEnabled = value;
                base.OnPropertyChanged("NoteControlsEnabled");
            }
        }
        public bool SaveButtonEnabled
        {
            get { return _saveButtonEnabled; }
            set
            {
                _saveButtonEnabled = value;
                base.OnPropertyChanged("SaveButtonEnabled");
            }
        }
        public string LicenseMessage
        {
            get { return _licenseMessage; }
            set
            {
                _licenseMessage = value;
                base.OnPropertyChanged("LicenseMessage");
            }
        }
        public Visibility ValidLicenseIcon
        {
            get { return _validLicenseIcon; }
            set
            {
                _validLicenseIcon = value;
                base.OnPropertyChanged("ValidLicenseIcon");
            }
        }
        public Visibility InvalidLicenseIcon
        {
            get { return _invalidLicenseIcon; }
            set
            {
                _invalidLicenseIcon = value;
                base.OnPropertyChanged("InvalidLicenseIcon");
            }
        }

        public string HelpToolTip { get; set; }

        public bool EnableTour
        {
            get { return _enableTour; }
            set
            {
                _enableTour = value;
                if (_formLoaded)
                {
                    // Once the form has loaded, checking the option resets the tour and starts the
                    // introduction, and unchecking it marks every step dismissed. Before that, the
                    // value is only stored.
                    if (_enableTour)
                    {
                        Tour.TourStarter.ResetTour();
                        Tour.TourStarter.StartIntroduction();
                    } else
                    {
                        Tour.TourStarter.SetAllDismissed();
                    }                  
                }
                base.OnPropertyChanged("EnableTour");
            }
        }
        public bool PreviewImageLoaded
        {
            get { return _previewImageLoaded; }
            set
            {
                _previewImageLoaded= value;
                base.OnPropertyChanged("PreviewImageLoaded");
            }
        }
        public Image PreviewImage
        {
            get { return _previewImage; }
            set
            {
                _previewImage = value;
                base.OnPropertyChanged("PreviewImage");
            }
        }
        public bool FixedLicense
        {
            get { return _fixedLicense; }
            set { _fixedLicense = value; }
        }
        /// <summary>
        /// Saves the chosen template path to the registry and then rechecks the license tier. An
        /// empty or null result from the file dialog changes nothing.
        /// </summary>
        private void ExecuteBrowseTemplate(object obj)
        {
            var filePath = DrawingNotes.HelperMethods.BrowseTemplatePath();
            if (filePath != null && filePath != "")
            {
                AppSettings.SetRegValue("Template Path", filePath);
                TemplatePath = filePath;
                SettingsFlyoutOpen = false;
                // The check runs against the template object held in _template. Its result decides
                // SaveButtonEnabled directly.
                LicenseTierandAdminStatus licenseTierandAdminStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, false, ref _versaNoteLicenseInfo);
                SaveButtonEnabled = licenseTierandAdminStatus.Valid;
                if (!licenseTierandAdminStatus.Valid)
                {
                    // A failed check shows a flyout that stays open, with the reason as its
                    // details.
                    ShowFlyout("Invalid Versa Note license", false, 3000, false, licenseTierandAdminStatus.message);
                }
            }
        }
        private void ExecuteAddNote(object obj)
        {
            if (NotesVM == null) return;     

            // Set on this class's own flag so GetUiDirtyStatus reports the edit whatever the notes
            // model's flag says. Move up and move down below do the same.
            _uiDirtyFlag = true;
            NotesVM.ExecuteAddNoteCommand(obj);
        }

        private void ExecuteMoveUp(object obj)
        {
            if (NotesVM == null) return;

            _uiDirtyFlag = true;
            NotesVM.ExecuteMoveUp(obj);
        }

        private void ExecuteMoveDn(object obj)
        {
            if (NotesVM == null) return;

            _uiDirtyFlag = true;
            NotesVM.ExecuteMoveDn(obj);
        }

        private async void ExecuteActivateLicense(object obj)
        {
            VersaNoteLicenseInfo licenseInfo;
            licenseInfo = await _licenseManager.ActivateLicense(LicenseKey);
            // The icons and the Save button change only when the server reports success. The
            // returned info replaces _versaNoteLicenseInfo in either case.
            if (licenseInfo.ResponseSuccess)
            {
                ValidLicenseIcon = Visibility.Visible;
                InvalidLicenseIcon = Visibility.Hidden;
                SaveButtonEnabled = true;
            }
            _versaNoteLicenseInfo = licenseInfo;
        }

        private async void ExecuteDeactivateLicense(object obj)
        {
            VersaNoteLicenseInfo licenseInfo;
            licenseInfo = await _licenseManager.DeactivateLicense(LicenseKey);
            // A successful deactivation hides the valid icon and disables saving. As with
            // activation, the returned info is stored whatever the outcome.
            if (licenseInfo.ResponseSuccess)
            {
                ValidLicenseIcon = Visibility.Hidden;
                InvalidLicenseIcon = Visibility.Visible;
                SaveButtonEnabled = false;
            }
            _versaNoteLicenseInfo = licenseInfo;
        }

        private void ExecuteFormLoaded(object obj)
        {
            // Check tour status and start
            CheckLicense();
            if(!Tour.TourStarter.GetTourCompleted("DesktopIntro1", true))
            {
                Tour.TourStarter.StartIntroduction();
            }
            // From here on the tour on/off box and the sheet list act on each change.
            _formLoaded = true;
        }

        private void ExecuteConfirmYes(object obj)
        {
            // Closes the flyout and re-enables the controls that the yes/no prompt disabled,
            // before the deferred action runs.
            ControlsEnabled = true;
            NotificationFlyoutOpen = false;

            if(_confirmationType == ConfirmationType_e.ClearNotes)
            {
                ClearNotes();
                ClearUiDirtyFlag();
            }
            else if(_confirmationType == ConfirmationType_e.DeleteNote)
            {
                // Marks the removal as an unsaved change. The note is removed at SelectedIndex,
                // which ExecuteDeleteCommandKey checked was above -1 before prompting.
                _uiDirtyFlag = true;
                if (NotesVM != null)
                {
                    NotesVM.Notes.RemoveAt(NotesVM.SelectedIndex);
                    NotesVM.CustomNoteText = "";
                    // Clears the custom text and renumbers the remaining notes after the removal.
                    NotesVM.UpdateNoteNums();
                }
            }
            else if(_confirmationType == ConfirmationType_e.SaveChanges)
            {
                // Saves the notes to the file still loaded, as the sheet-switch Yes does, then
                // browses for the file to open.
                ExecuteSaveNotes(null);
                // ExecuteOpenSwDocument cleared the dirty flags before prompting, so this
                // browse-and-open does not prompt a second time.
                OpenSwDocument(true, false);
                ClearUiDirtyFlag();
            }
            else if (_confirmationType == ConfirmationType_e.SaveChangesLoadRecent)
            {
                // SelectedRecent has already put the new path into SwFilePath, so the notes are
                // saved to the file still loaded before the new path is put back and opened.
                var recentPath = SwFilePath;
                SwFilePath = _loadedFilePath;
                ExecuteSaveNotes(null);
                SwFilePath = recentPath;
                // The flags are cleared before the open because OpenSwDocument with loadAfterSave
                // false prompts again while anything is still dirty. That would be the case if the
                // save returned early on one of its checks.
                ClearUiDirtyFlag();
                OpenSwDocument(false, false);
                ClearUiDirtyFlag();
            }
            else if(_confirmationType == ConfirmationType_e.SwitchSheets)
            {
                ExecuteSaveNotes(null);
                // Saves, then applies the index held in _selectedNoteSheetIndex at this point to
                // the notes model and rebuilds its UI.
                NotesVM.SelectedNoteSheetIndex = _selectedNoteSheetIndex;
                NotesVM.PopulateUIMethods();
                ClearUiDirtyFlag();
            }
        }

        private void ExecuteConfirmNo(object obj)
        {
            // No continues each deferred action without saving. Dirty flags are cleared where the
            // next step would otherwise prompt again or report stale changes.
            ControlsEnabled = true;
            NotificationFlyoutOpen = false;

            if (_confirmationType == ConfirmationType_e.ClearNotes)
            {
                ClearUiDirtyFlag();
            }
            if (_confirmationType == ConfirmationType_e.DeleteNote)
            {
                ClearUiDirtyFlag();
            }
            else if (_confirmationType == ConfirmationType_e.SaveChanges)
            {
                // The flags were already cleared by ExecuteOpenSwDocument before the prompt, so
                // this browse-and-open proceeds without another prompt.
                OpenSwDocument(true, false);
            }
            else if (_confirmationType == ConfirmationType_e.SaveChangesLoadRecent)
            {
                // Cleared first because this prompt came straight from OpenSwDocument, which left
                // the flags set; without this, the open below would prompt again.
                ClearUiDirtyFlag();
                OpenSwDocument(false, false);
            }
            else if (_confirmationType == ConfirmationType_e.SwitchSheets)
            {
                // Applies the newly chosen sheet and drops the unsaved edits from the old one.
                NotesVM.SelectedNoteSheetIndex = _selectedNoteSheetIndex;
                NotesVM.PopulateUIMethods();
                ClearUiDirtyFlag();
            }
        }

        private void ExecuteCancelCloseCommandKey(object obj)
        {
            ControlsEnabled = true;
            NotificationFlyoutOpen = false;

            if (_confirmationType == ConfirmationType_e.SwitchSheets)
            {
                // This reassigns the previous index through the property setter. _formLoaded is
                // false only for the length of that assignment, so the setter does not prompt
                // again.
                _formLoaded = false;
                SelectedNoteSheetIndex = _prevSelectedSheetIndex;
                _formLoaded = true;
            }
        }

        private void ExecuteDeleteCommandKey(object obj)
        {
            if (NotesVM == null) return;

            // Prompts only while a note is selected; index -1 means no selection, and the key then
            // does nothing.
            if (NotesVM.SelectedIndex > -1)
            {
                ControlsEnabled = false;
                _confirmationType = ConfirmationType_e.DeleteNote;
                ShowFlyout("Delete the selected note?", true);
            }
        }

        /// <summary>
        /// Opens a new file from the toolbar. It refuses without a template path, and prompts to
        /// save when the UI is dirty.
        /// </summary>
        private void ExecuteOpenSwDocument(object obj)
        {
            // Open SW file
            if (TemplatePath == null || TemplatePath == "")
            {
                ShowToast("No Versa Note Template", "A Versa Note template (.vnt) file has not been specified. Select a template file in settings to proceed.", NotificationType.Error, null);
                return;
            }

            if (GetUiDirtyStatus())
            {
                _confirmationType = ConfirmationType_e.SaveChanges;
                ShowFlyout("Would you like to save your changes?", true);
            }
            else
            {
                OpenSwDocument();
            }
            // Cleared even after prompting, so that the later Yes or No call to
            // OpenSwDocument(true, false) does not find the UI dirty and prompt again.
            ClearUiDirtyFlag();
        }

        /// <summary>
        /// With browseForNewFile false, the path already in SwFilePath is used. loadAfterSave true
        /// skips the dirty prompt and the success toast; the reloads after save and clear use it.
        /// </summary>
        public void OpenSwDocument(bool browseForNewFile=true, bool loadAfterSave=false)
        {            
            // The previous handle is closed before the dirty check, so it is closed even when the
            // call then stops to prompt.
            _swDmDoc?.CloseDoc();

            if(GetUiDirtyStatus() && loadAfterSave == false)
            {
                // Prompt user to save notes if dirty
                if(browseForNewFile == true)
                {
                    // The prompt type records whether the deferred open should browse, or load the
                    // path a recent-item pick already put in SwFilePath.
                    _confirmationType = ConfirmationType_e.SaveChanges;
                }
                else
                {
                    _confirmationType = ConfirmationType_e.SaveChangesLoadRecent;
                }
                ShowFlyout("Would you like to save your changes?", true);
                return;
            }

            if (!Tour.TourStarter.TourInProgress)
            {
                // Starts the second tour part only when no tour is running, the first part is
                // completed and the second is not.
                if (Tour.TourStarter.GetTourCompleted("DesktopIntro1", true))
                {
                    if(!Tour.TourStarter.GetTourCompleted("DesktopIntro2", true))
                    {
                        Tour.TourStarter.StartTour2();
                    }               
                }
            }

            if (browseForNewFile == true)
            {
                SwFilePath = HelperMethods.BrowseFile("SolidWorks Drawing|*.slddrw|SolidWorks Part|*.sldprt|SolidWorks Assembly|*.sldasm", "Select SolidWorks file");
                // Any dialog result that is not a rooted path ends the call with SwFilePath
                // emptied and nothing loaded.
                if(!Path.IsPathRooted(SwFilePath))
                {
                    SwFilePath = "";
                    return;
                }
            }

            // Add to recent documents settings
            if(RecentDocuments.FirstOrDefault(x=>x.FilePath == SwFilePath) == null)
            {
                RecentDocuments.Add(new RecentItem() { FilePath = SwFilePath, PreviewImage = LoadPreviewImage(SwFilePath) });
                // Paths are joined with ";", the character the constructor splits on, so
                // "C:\a.slddrw" and "C:\b.sldprt" are stored as "C:\a.slddrw;C:\b.sldprt".
                var recentDocumentsList = RecentDocuments.Where(x=>x.FilePath != null).Select(x => x.FilePath).ToList();
                var recentDocumentsString = string.Join(";", recentDocumentsList);
                Properties.Settings.Default.RecentDocuments = recentDocumentsString;
                Properties.Settings.Default.Save();
            }

            FileInfo fileInfo = new FileInfo(SwFilePath);
            if (fileInfo.IsReadOnly == true)
            {
                // A read-only file loads with saving disabled, whatever the license state.
                ShowToast("Read-Only File", "The selected SolidWorks file is read-only, notes opened in view-only mode", NotificationType.Success, null);
                SaveButtonEnabled = false;
            } else
            {
                // For a writable file, the Save button follows the tier and admin check made by
                // CheckLicense.
                SaveButtonEnabled = _licenseTierandAdminStatus.Valid;
            }

            // The file is opened for writing only when it is not read-only.
            _swDmDoc = OpenInDocMgr(DocMgrLicenseKey, SwFilePath, !fileInfo.IsReadOnly, out SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError nRetVal);

            if (nRetVal == SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
            {
                // A new notes model is built for each load. It receives _xmlNotes by reference,
                // the current license info and the open Document Manager handle.
                NotesVM = new NotesViewModel(_logger, ref _xmlNotes, _versaNoteLicenseInfo, "Versa Note", null, null, null, false, false, _swDmDoc);
                _loadedFilePath = SwFilePath;
                // The notes model's own messages, from its load or later, show in this window's
                // flyout.
                NotesVM.PropertyChanged += (s, e) => ShowNotesFlyout();
                // Called once directly to pass on any message the model raised while it was being
                // built, before the handler above was attached.
                ShowNotesFlyout();
                // The template path is taken from the loaded notes model, replacing the one shown
                // from settings; the registry value is not changed.
                TemplatePath = NotesVM.TemplatePath;

                // Clear the dirty flag after loading VM
                ClearUiDirtyFlag();

                // Set index will populate UI
                SelectedNoteSheetIndex = NotesVM.NoteSheetList.Count - 1;
                // Must run before CloseDoc below, because the preview is read from the still-open
                // handle.
                LoadPreviewImage();
                // NotesLoaded is set only after the index assignment above. That assignment
                // reaches the setter's prompt and repopulate branch only if the new model already
                // reports loaded; every later sheet change does reach it.
                NotesVM.NotesLoaded = true;
                // Notes and preview are now in memory, so the handle is closed. Saves and clears
                // open the file again through VersaNote.
                _swDmDoc.CloseDoc();

                // Reloads after a save or clear, and loads during a running tour, show no success
                // toast.
                if (!loadAfterSave && !Tour.TourStarter.TourInProgress)
                {
                    HelperMethods.ShowToast("Successfully Loaded File",
                    "To add notes, select a category or enter custom notes in the textbox. " +
                    "To modify or add to existing sheet notes, select a drawing sheet from the list above.",
                    NotificationType.Success, null, true);
                }
            }
            else
            {
                // On failure, the Document Manager error value is shown by its enum name, and
                // NotesVM keeps the previous model.
                ShowToast("File Open Error", nRetVal.ToString(), NotificationType.Error, null);
            }
            ClearUiDirtyFlag();
        }

        /// <summary>
        /// Returns the cached PNG preview for a file, or null when the cache has none. It is used
        /// for recent items, whose documents are not open.
        /// </summary>
        private Image LoadPreviewImage(string swFilePath)
        {
            var imagePath = GetImagePath(swFilePath);
            if (File.Exists(imagePath))
            {
                return new System.Drawing.Bitmap(imagePath);
            }
            return null;
        }

        /// <summary>
        /// Reads the PNG preview from the open document, shows it, copies it to the matching recent
        /// item and writes it to the cache. Nothing changes if the preview call reports an error.
        /// </summary>
        private void LoadPreviewImage()
        {
           PictureDispConverter converter = new PictureDispConverter();

            SolidWorks.Interop.swdocumentmgr.SwDmPreviewError retval;
            var pic = _swDmDoc.GetPreviewPNGBitmap(out retval);
           
           if (retval == SolidWorks.Interop.swdocumentmgr.SwDmPreviewError.swDmPreviewErrorNone)
            {
                PreviewImageLoaded = true;
                PreviewImage = PictureDispConverter.Convert(pic);
                // Update the recent document preview image
                var item = RecentDocuments.Where(x => x.FilePath != null).FirstOrDefault(x => x.FilePath.Contains(SwFilePath));
                if (item != null)
                {
                    item.PreviewImage = PreviewImage;
                }

                // Save preview image to AppData directory
                var savePath = GetImagePath();
                // An existing cache file is left as it is, so a later preview for the same file
                // name does not replace it.
                if (!File.Exists(savePath))
                {
                    var imageSaveDir = Path.GetDirectoryName(savePath);
                    if (!Directory.Exists(imageSaveDir))
                    {
                        Directory.CreateDirectory(imageSaveDir);
                    }

                    // An exception from the save is caught and ignored; the preview still shows,
                    // but no cache file is written.
                    using (var bitmap = new System.Drawing.Bitmap(PreviewImage))
                    {
                        try
                        {
                            bitmap.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);
                        }catch(Exception ex)
                        {

                        }
         
                    }
                }
                
            }
        }

        /// <summary>
        /// An empty argument means the current SwFilePath. Only the file name without its extension
        /// is kept, so "C:\Work\Bracket.slddrw" and "D:\Old\Bracket.sldprt" both map to the same
        /// Bracket.png under the application data folder.
        /// </summary>
        private string GetImagePath(string filePath = "")
        {
            if(filePath == "")
            {
                filePath = SwFilePath;
            }

            var saveDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fabrikam Labs", Assembly.GetExecutingAssembly().GetName().Name);

            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var savePath = Path.Combine(saveDir, fileName) + ".png";

            return savePath;
        }

        /// <summary>
        /// Removes the pending notes of the selected sheet by opening the file through VersaNote,
        /// writing the reduced notes XML back and saving. It then reloads the file without
        /// prompting.
        /// </summary>
        private void ClearNotes()
        {
            SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError openErr = default;
            var versaNote = new VersaNoteAPI.VersaNote(DocMgrLicenseKey, SwFilePath, out openErr, true);

            if (openErr == SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
            {
                // Initialization
                var sheetName = NotesVM.NoteSheetList[NotesVM.SelectedNoteSheetIndex].SheetName;
                // The sheet's display name is turned back into its pending index for the removal
                // call below.
                int sheetIndex = NotesVM.GetPendingIndex(sheetName);

                // Clear notes
                var xmlString = DrawingNotes.SWxMethods.ThirdPartyStorage.RemoveSheetNotes(null, sheetIndex, "", ref _xmlNotes, false, null, (SolidWorks.Interop.swdocumentmgr.ISwDMDocument19)_swDmDoc);
                // The XML returned with that sheet's notes removed is written back with
                // createPending false and an empty sheet name.
                versaNote.AddDwgNotes(_template.TemplateID, TemplatePath, xmlString, false, "");

                // Close and save SW file (SwFilePath)
                versaNote.CloseDoc(true);
                // Drops the notes model's in-memory data before the reload builds a new model from
                // the saved file.
                NotesVM.RemoveDataFromMemory();

                // Load file
                OpenSwDocument(false, true);

                ShowToast("Cleared Note Data", "Note data has been removed", NotificationType.Warning, null);
            }
            else
            {
                ShowToast("File Open Error", openErr.ToString(), NotificationType.Error, null);
            }
        }

        private void ExecuteClearNoteData(object obj)
        {
            if (NotesVM == null) return;

            // Sheets whose name does not contain the pending prefix are refused with a flyout that
            // stays open; only pending sheets reach the confirmation.
            if (!NotesVM.NoteSheetList[NotesVM.SelectedNoteSheetIndex].SheetName.Contains(NotesVM.STANDALONE_PENDING_PREFIX))
            {
                ShowFlyout("Only pending sheet data can be cleared", false, 3000, false, "Existing notes must be removed from the Versa Note Editor in SolidWorks");
            }
            else
            {
                _confirmationType = ConfirmationType_e.ClearNotes;
                ShowFlyout("Remove pending notes?", true);
            }
        }
        private void ExecuteSaveNotes(object obj)
        {
            // Refused as the Save button is, so no prompt's Yes saves past a refused license.
            if (NotesVM == null || !SaveButtonEnabled) return;

            NotesVM.ClearNoteHighlighting();

            // Check if any field values are "-" (not populated)
            if (NotesVM.CountUnpopulatedNoteFieldSelections() > 0)
            {
                // Deselects the current note when any field still shows "-", and stops before the
                // file is opened.
                NotesVM.SelectedIndex = -1;
                ShowFlyout("One or more field values have not been populated", false, 3000, true);
                return;
            }

            // Check if at least one note is selected
            var selectedNoteCount = NotesVM.CountSelectedNotes();
            if (selectedNoteCount == 0)
            {
                // Stops with a short flyout when no note is selected, since there is nothing to
                // write.
                ShowFlyout("At least one note must be selected", false, 3000, true);
                return;
            }

            // Save selected note data to file
            SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError openErr = default;
            // Opened as its own VersaNote instance, apart from the Document Manager handle closed
            // after loading.
            var versaNote = new VersaNoteAPI.VersaNote(DocMgrLicenseKey, SwFilePath, out openErr, true);

            if (openErr == SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
            {
                // Builds the notes XML from the UI, given the count of selected notes just
                // checked.
                var notesXml = NotesVM.ApplyNotesFromUI(selectedNoteCount, null);

                string sheetName = "";
                bool createPending = false;
                // Example: with the "new" entry selected, or a sheet flagged PendingNotes, the
                // notes go to a pending sheet and sheetName stays "". With an existing sheet named
                // "Sheet2", createPending stays false and the notes target "Sheet2".
                if (NotesVM.NoteSheetList[NotesVM.SelectedNoteSheetIndex].SheetName == NotesVM.STANDALONE_NEW || NotesVM.NoteSheetList[NotesVM.SelectedNoteSheetIndex].PendingNotes)
                {
                    createPending = true;
                }
                else
                {
                    sheetName = NotesVM.NoteSheetList[NotesVM.SelectedNoteSheetIndex].SheetName;
                }
                {
                    versaNote.AddDwgNotes(_template.TemplateID, TemplatePath, notesXml, createPending, sheetName);
                }

                // Close and save SW file (SwFilePath)
                versaNote.CloseDoc(true);
                // Clears the notes model's data so the reload below starts from what was just
                // written.
                NotesVM.RemoveDataFromMemory();

                // Reload file
                _formLoaded = false;
                // Resetting with _formLoaded false stores -1 without a prompt or repopulate. The
                // reload then selects the last sheet.
                SelectedNoteSheetIndex =  -1;
                _formLoaded = true;
                // Reloads the same path with loadAfterSave true, so no dirty prompt and no success
                // toast.
                OpenSwDocument(false, true);

                ShowToast("Saved Note Data", "Note data was successfully saved to the file. Notes be added when a SolidWorks user opens the file.", NotificationType.Warning, null);              
            }
            else
            {
                ShowToast("File Open Error", openErr.ToString(), NotificationType.Error, null);
            }
        }

        private void ExecuteOpenHelp(object obj)
        {
            // Help steps through the tour: the first part if it is not completed, then the second
            // part, and only after both does it open the user guide in the browser.
            if (!Tour.TourStarter.GetTourCompleted("DesktopIntro1", false))
            {
                Tour.TourStarter.StartIntroduction();
            }
            else
            {

                if (!Tour.TourStarter.GetTourCompleted("DesktopIntro2", false))
                {
                    Tour.TourStarter.StartTour2();
                }
                else
                {
                    Process.Start("https://docs.example/versa-note-user-guide/");
                }
            }
       
        }

        public void OnWindowClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only a template without a fixed license holds a lease. The release runs in the
            // background without being awaited; any exception is caught and ignored, and the close
            // is not cancelled.
            if (!_template.FixedLicense)
            {
                // Release concurrent license lease
                Task.Run(async () =>
                {
                    try
                    {
                        await _licenseManager.ReleaseLeaseAsync(_versaNoteLicenseInfo);
                    }
                    catch
                    {
                        
                    }
                });               
            }
        }

        /// <summary>
        /// Decides the license state once, when the form loads. A fixed license is read from the
        /// license file, with a server check as a fallback or as a background recheck; otherwise a
        /// lease is requested. The result then sets the icons, the message and whether saving is
        /// allowed, and a tier and admin check can still disable saving.
        /// </summary>
        private async void CheckLicense()
        {
            var licenseKeys = VersaNoteLicenseManager.GetLicenseKeys();

            if (_template.FixedLicense)
            {
                // Use file license if fixed
                _versaNoteLicenseInfo = _licenseManager.GetLicenseFileInfo();

                // If invalid, check server for purchased floating license
                if (!_versaNoteLicenseInfo.LicenseValid)
                {
                    try
                    {
                        // An invalid file license falls back to a server check of the stored
                        // purchase and trial keys. The server result is adopted only when the
                        // response succeeds.
                        var licenseInfo = await _licenseManager.ValidateLicenseKey(licenseKeys.PurchKey, licenseKeys.TrialKey, true);
                        if (licenseInfo.ResponseSuccess)
                        {
                            _versaNoteLicenseInfo = licenseInfo;
                        }
                    }catch
                    {

                    }
                }
                else
                {                    
                    // Fixed license is good
                    Task.Run(async () =>
                    {
                        // Runs in the background, not awaited. A valid server result may replace
                        // _versaNoteLicenseInfo after the checks below have already used the file
                        // license.
                        try
                        {
                            var licenseInfo = await _licenseManager.ValidateLicenseKey(licenseKeys.PurchKey, licenseKeys.TrialKey, false);
                            if (licenseInfo.LicenseValid)
                            {
                                _versaNoteLicenseInfo = licenseInfo;
                            }
                        }
                        catch
                        {

                        }
                    });
                }

            }
            else
            {
                // Without a fixed license, a lease for the template's customer is requested, and
                // its result becomes the license info.
                VersaNoteLicenseInfo _licenseInfo = await _licenseManager.RequestLeaseAsync(_template.CustomerId, _licenseManager.PublicKey, _licenseManager.PreferAdmin);
                _versaNoteLicenseInfo = _licenseInfo;
            }

            if (!_versaNoteLicenseInfo.LicenseValid)
            {
                // With a purchase key stored, an invalid license disables saving and shows the
                // server's message.
                if(licenseKeys.PurchKey != null && licenseKeys.PurchKey != "")
                {                 
                    ShowFlyout("License Error", false, 3000, false, _versaNoteLicenseInfo.ResponseMessage);
                    SaveButtonEnabled = false;
                }
                else if(VersaNoteLicenseManager.HasTrialBeenActivated(licenseKeys) == false)
                {
                    // The message is stored on the license info so that LicenseMessage below shows
                    // the same text.
                    _versaNoteLicenseInfo.ResponseMessage = "No active license found. To activate trial, open Versa Note in SolidWorks.";
                    ShowFlyout("No active license found. To activate trial, open Versa Note in SolidWorks.", false, 3000, false);
                    SaveButtonEnabled = false;
                }
                else
                {
                    // This branch shows the error but leaves SaveButtonEnabled as it was.
                    ShowFlyout("License Error", false, 3000, false, _versaNoteLicenseInfo.ResponseMessage);
                }
                

                ValidLicenseIcon = Visibility.Hidden;
                InvalidLicenseIcon = Visibility.Visible;
                LicenseMessage = _versaNoteLicenseInfo.ResponseMessage;
            }
            else
            {
                ValidLicenseIcon = Visibility.Visible;
                InvalidLicenseIcon = Visibility.Hidden;
                LicenseMessage = _versaNoteLicenseInfo.ResponseMessage;
                SaveButtonEnabled = true;
            }

            // Runs only if saving is still enabled; its result has the final say over the Save
            // button.
            if (SaveButtonEnabled)
            {
                try
                {
                    // Validate tier and admin status, returns a valid status based on protection
                    _licenseTierandAdminStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, false, ref _versaNoteLicenseInfo, true);
                    SaveButtonEnabled = _licenseTierandAdminStatus.Valid;
                    if (!_licenseTierandAdminStatus.Valid)
                    {
                        ShowFlyout("Invalid Versa Note license. Save has been disabled.", false, 3000, false, _licenseTierandAdminStatus.message);
                    }
                }
                catch (Exception ex)
                {
                    // If the check throws, the flyout shows the exception text and the Save button
                    // keeps the state set above.
                    ShowFlyout("An error occurred attempting to contact the license server", false, 3000, false, ex.Message);
                }
            }

            // Show a toast message
            ShowLicenseResponseMessageToast();
        }
        /// <summary>
        /// Combines both dirty flags; the notes model's flag counts only once its notes are loaded.
        /// Example: _uiDirtyFlag false, with a loaded model whose uiDirtyFlag is true, gives true;
        /// with the model not loaded, it gives false.
        /// </summary>
        private bool GetUiDirtyStatus()
        {
            bool status = _uiDirtyFlag;
            if(NotesVM != null)
            {
                if(NotesVM.NotesLoaded)
                {
                    if(NotesVM.uiDirtyFlag)
                    {
                        status = NotesVM.uiDirtyFlag;
                    }
                }
            }
            return status;
        }
        /// <summary>
        /// Clears both dirty flags; the notes model's flag only when a model exists.
        /// </summary>
        private void ClearUiDirtyFlag()
        {
            _uiDirtyFlag = false;
            
            if (NotesVM != null)
            {
                NotesVM.uiDirtyFlag = false;
            }           
        }
        /// <summary>
        /// Shows the server's notify message as a toast when one is present. With no notify
        /// message, an invalid license with no key entered gets a toast asking for one.
        /// </summary>
        private void ShowLicenseResponseMessageToast()
        {
            // Check for notify message
            if (_versaNoteLicenseInfo.NotifyMessage != "" && _versaNoteLicenseInfo.NotifyMessage != null)
            {
                Action clickAction = null;
                NotificationType notificationType = NotificationType.Success;

                // Warning maps to a plain notification, Error to an error, and any other type
                // to success.
                if (_versaNoteLicenseInfo.NotifyType == NotifyType.Warning)
                {
                    notificationType = NotificationType.Notification;
                }
                else if (_versaNoteLicenseInfo.NotifyType == NotifyType.Error)
                {
                    notificationType = NotificationType.Error;
                }

                if (_versaNoteLicenseInfo.NotifyClickDestination != null && _versaNoteLicenseInfo.NotifyClickDestination != "")
                {
                    // A click opens the destination through the shell; without a destination, the
                    // toast has no click action.
                    clickAction = new Action(() =>
                    {
                        Process.Start(new System.Diagnostics.ProcessStartInfo(_versaNoteLicenseInfo.NotifyClickDestination)
                        { UseShellExecute = true });
                    });
                }

                ShowToast(_versaNoteLicenseInfo.NotifyTitle, _versaNoteLicenseInfo.NotifyMessage, notificationType, clickAction);
            }
            else
            {
                if (!_versaNoteLicenseInfo.LicenseValid)
                {
                    if (LicenseKey == null || LicenseKey == "")
                    {
                        HelperMethods.ShowToast("No License Key", "A Versa Note License key must be provided in the Settings tab to use Versa Note", NotificationType.Error, null, true);
                    }
                }
            }
        }
        /// <summary>
        /// Passes a message the notes model opened to this window's flyout once, as a plain
        /// message.
        /// </summary>
        private void ShowNotesFlyout()
        {
            if (NotesVM.NotificationFlyoutOpen)
            {
                // The model's flag is cleared before the flyout is shown. If this assignment
                // raises PropertyChanged, the handler calls back in, finds the flag false and does
                // nothing.
                NotesVM.NotificationFlyoutOpen = false;
                ShowFlyout(NotesVM.FlyoutMessage, false, NotesVM.FlyoutDuration, NotesVM.FlyoutAutoClose, NotesVM.FlyoutMessageDetails);
            }
        }
        /// <summary>
        /// Example: ShowFlyout("Saved", false) shows a message that closes itself after 3000 ms,
        /// with no close button and no help icon. Passing autoClose false shows the close button,
        /// and any details other than "" show the help icon.
        /// </summary>
        private void ShowFlyout(string flyoutMessage, bool yesNoconfirmation, int flyoutDuration=3000, bool autoClose = true, string details="")
        {
            Visibility closeButtonVisibility = Visibility.Hidden;
            if(autoClose == false)
            {
                closeButtonVisibility = Visibility.Visible;
            }
            Visibility helpIconVisibility = Visibility.Hidden;
            if (details != "")
            {
                helpIconVisibility = Visibility.Visible;
            }

            FlyoutMessage = flyoutMessage;
            FlyoutDuration = flyoutDuration;
            FlyoutAutoClose = autoClose;
            FlyoutShowCloseButton = closeButtonVisibility;
            FlyoutShowHelpIcon = helpIconVisibility;
            FlyoutMessageDetails = details;
            ShowFlyoutConfirmation = Visibility.Hidden;
            // A yes/no prompt disables the window's controls, keeps the flyout open and shows the
            // confirm buttons. The close button stays as autoClose set it, so a prompt with the
            // default autoClose shows none.
            if (yesNoconfirmation)
            {
                ControlsEnabled = false;
                FlyoutAutoClose = false;
                ShowFlyoutConfirmation = Visibility.Visible;
            }
            NotificationFlyoutOpen = true;
        }
    }
}
