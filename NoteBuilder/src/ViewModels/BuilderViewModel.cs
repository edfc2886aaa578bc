/*
 * Drives the template editor's main window: it loads a template file, builds the editor,
 * categories, import, restore, settings and QR child view models from it, swaps them into
 * CurrentChildView as tabs change, and writes everything back through
 * HelperMethods.WriteToTemplate. Child view models reach it through the Caliburn.Micro event
 * aggregator, and its HandleAsync overloads refresh the other children or raise the shared flyout.
 * Destructive and save-related actions take two steps: a handler records _confirmationType and
 * shows a yes/no flyout, and ExecuteConfirmYes or ExecuteConfirmNo acts on it later. License
 * checks follow each template load and decide SaveButtonEnabled.
 */
using Analytics;
using CheckVersion;
using Caliburn.Micro;
using DrawingNotesXML;
using MahApps.Metro.Controls.Dialogs;
using Notification.Wpf;
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using NoteBuilder.Properties;
using NoteBuilder.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Enums;
using ControlzEx.Theming;
using VersaNoteLicense;
using Licenseing;
using ThinkSharp.FeatureTouring.Touring;
using System.Reflection;

namespace NoteBuilder.ViewModels
{
    /// <summary>
    /// Implements one IHandle&lt;T&gt; per event type it listens for. Caliburn.Micro routes each
    /// published message to the matching HandleAsync overload, on the UI thread because the
    /// constructor subscribes with SubscribeOnUIThread.
    /// </summary>
    public class BuilderViewModel : ViewModelBase,
                                    IHandle<EventModels.ChangeThemeEvent>,
                                    IHandle<EventModels.AutoCapsEvent>,
                                    IHandle<EventModels.AddModifyCategoryEvent>,
                                    IHandle<EventModels.ImportEvent>,
                                    IHandle<EventModels.RestoreEvent>,
                                    IHandle<EventModels.ConfirmNewTemplateEvent>,
                                    IHandle<EventModels.SettingsAddDwgTemplateEvent>,
                                    IHandle<EventModels.ConfirmDeleteEvent>,
                                    IHandle<EventModels.ConfirmSaveTemplateEvent>,
                                    IHandle<EventModels.uiDirtyEvent>,
                                    IHandle<EventModels.QRUpdateTemplateEvent>,
                                    IHandle<EventModels.ShowFlyoutEvent>,
                                    IHandle<EventModels.ConfirmDestroyEvent>,
                                    IHandle<EventModels.RefreshNotesEvent>,
                                    IHandle<EventModels.AddModifyPropsEvent>,
                                    IHandle<EventModels.ModifyDrawingTemplates>,
                                    IHandle<EventModels.WrapTextEvent>,
                                    IHandle<EventModels.ExcelFileOpenEvent>,
                                    IHandle<EventModels.NavigateTemplateEvent>,
                                    IHandle<EventModels.ShowToastEvent>,
                                    IHandle<EventModels.LinkCategory>,
                                    IHandle<EventModels.ActivateLicenseEvent>,
                                    IHandle<EventModels.DeactivateLicenseEvent>,
                                    IHandle<EventModels.RequestLeaseEvent>,
                                    IHandle<EventModels.ReleaseLeaseEvent>,
                                    IHandle<EventModels.ActivateNotesTab>,
                                    IHandle<EventModels.ExportNotesToCsv>
    {
        #region Private Members
        // Application name passed to the usage counters, the last-load-time store and the
        // installed-version lookup, so all of these calls share one name.
        private static string _applicationName = "Versa Note";
        // Handed to every child view model at construction and used here to publish delete
        // confirmations to the view models that own categories and drawing templates.
        public IEventAggregator _events;
        // Latest license result. It is replaced by CheckLicense (sometimes later, from a
        // background task), by DeactivateLicense and by the tier validation calls that take it by
        // ref, and it is handed to each child view model when that view model is built.
        private VersaNoteLicenseInfo _versaNoteLicenseInfo;
        // Stays false until the form-loaded command or any tab command runs. Until then
        // uiDirtyEvent messages are ignored, and the population pass runs the update check.
        private bool _formLoaded = false;
        // Marks unsaved changes. New-template and load-template requests only ask whether to save
        // when this is true and saving is allowed; a save or a discarding answer clears it.
        public bool _uiDirtyFlag { get; set; } = false;
        // Started when the instance is created and stopped at the end of PopulateEditorComplete,
        // so the stored load time covers construction, template parsing and child view model
        // setup.
        Stopwatch stopwatch = Stopwatch.StartNew();
        // Custom property list shared with the child view models. It is rebuilt from the
        // template's QR custom properties on each load and replaced by whichever tab last changed
        // it in the AddModifyPropsEvent handler.
        private BindableCollection<FieldItemModel> _swCustomProps = new BindableCollection<FieldItemModel>();
        // Static, so every instance shows toasts through one manager; each call here targets the
        // area named WindowArea.
        private static readonly NotificationManager _notificationManager = new NotificationManager();
        // Static; set by each constructor and passed on to the child view models that open windows
        // or dialogs.
        private static IWindowManager _windowManager;
        // Template currently being edited. LoadFromTemplate replaces it on every load, and the
        // save, license and restore code all read from whichever instance is current.
        private Template _template;
        private Theme_e _selectedTheme;
        // Passed to WriteToTemplate. This class only ever sets it to true: for a newly created
        // template and for a save that generates a new template ID.
        private bool _encrypt;
        // Records which yes/no question the open flyout is asking, so ExecuteConfirmYes and
        // ExecuteConfirmNo know which action to run.
        public ConfirmationType_e _confirmationType { get; set; }
        // Used for activation, deactivation, lease requests and releases, and for reading the
        // local license file.
        private VersaNoteLicenseManager _licenseManager;

        #endregion

        #region View Model Properties

        // The child view models are created in PopulateEditorComplete and stay null until that
        // runs. Members that dereference them therefore depend on the first population pass having
        // completed.
        public EditorViewModel EditorViewModel { get; set; }
        private CategoriesViewModel _categoriesViewModel { get; set; }
        private ImportViewModel _importViewModel { get; set; }
        // A second ImportViewModel in Restore mode that holds the recycle-bin notes. It is rebuilt
        // whenever notes are deleted, restored or destroyed.
        private ImportViewModel _restoreViewModel { get; set; }
        private SettingsViewModel _settingsViewModel { get; set; }
        private QRViewModel _qrViewModel { get; set; }
        // Bound from the view; each command wraps one of the Execute methods below.
        public ICommand ShowEditorViewCommand { get; }
        public ICommand ShowCategoriesViewCommand { get; }
        public ICommand ShowImportViewCommand { get; }
        public ICommand ShowRestoreViewCommand { get; }
        public ICommand ShowSettingsViewCommand { get; }
        public ICommand ShowQRViewCommand { get; }
        public ICommand WriteToTemplateCommand { get; }
        public ICommand ConfirmYesCommand { get; }
        public ICommand ConfirmNoCommand { get; }
        public ICommand FormLoadedCommand { get; }
        public ICommand OpenHelpCommand { get; }
        public ICommand CancelCloseCommandKey { get; }
        public ICommand DeleteCommandKey { get; }
        // Text for the help button, switched between a tour prompt and a user guide prompt
        // depending on which tours are complete.
        public string HelpToolTip { get; set; }
        #endregion
        // Shown for the editor tab and hidden whenever another tab is selected.
        private Visibility _loadingMessageVisible = Visibility.Visible;
        public Visibility LoadingMessageVisible
        {
            get { return _loadingMessageVisible; }
            set
            {
                _loadingMessageVisible = value;
                OnPropertyChanged("LoadingMessageVisible");
            }
        }
        // Content shown in the main area. Tab commands, the import merge, the refresh path and the
        // ActivateNotesTab handler swap the child view model here.
        private ViewModelBase _currentChildView;
        public ViewModelBase CurrentChildView
        {
            get
            {
                return _currentChildView;
            }
            set
            {
                _currentChildView = value;
                OnPropertyChanged("CurrentChildView");
            }
        }

        // Set alongside CurrentChildView when code switches to the editor or settings tab, so the
        // tab radio buttons match the view that is shown.
        private bool _editorRadioChecked = true;
        public bool EditorRadioChecked
        {
            get { return _editorRadioChecked; }
            set
            {
                _editorRadioChecked = value;
                OnPropertyChanged("EditorRadioChecked");
            }
        }
        private bool _settingsRadioChecked = false;
        public bool SettingsRadioChecked
        {
            get { return _settingsRadioChecked; }
            set
            {
                _settingsRadioChecked = value;
                OnPropertyChanged("SettingsRadioChecked");
            }
        }
        // The flyout properties below are normally set together by ShowFlyout rather than one at a
        // time.
        private string _flyoutMessage;
        public string FlyoutMessage
        {
            get { return _flyoutMessage; }
            set
            {
                _flyoutMessage = value;
                OnPropertyChanged("FlyoutMessage");
            }
        }
        private string _flyoutMessageDetails;
        public string FlyoutMessageDetails
        {
            get { return _flyoutMessageDetails; }
            set
            {
                _flyoutMessageDetails = value;
                OnPropertyChanged("FlyoutMessageDetails");
            }
        }
        private bool _NotificationFlyoutOpen;
        public bool NotificationFlyoutOpen
        {
            get { return _NotificationFlyoutOpen; }
            set
            {
                _NotificationFlyoutOpen = value;
                OnPropertyChanged("NotificationFlyoutOpen");
            }
        }
        private int _flyoutDuration;
        public int FlyoutDuration
        {
            get { return _flyoutDuration; }
            set
            {
                _flyoutDuration = value;
                OnPropertyChanged("FlyoutDuration");
            }
        }
        // Visible only while a yes/no question is pending. ExecuteConfirmYes and ExecuteConfirmNo
        // do nothing unless this is not Hidden and the flyout is open.
        private Visibility _showFlyoutConfirmation;
        public Visibility ShowFlyoutConfirmation
        {
            get { return _showFlyoutConfirmation; }
            set
            {
                _showFlyoutConfirmation = value;
                OnPropertyChanged("ShowFlyoutConfirmation");
            }
        }
        private bool _flyoutAutoClose;
        public bool FlyoutAutoClose
        {
            get { return _flyoutAutoClose; }
            set
            {
                _flyoutAutoClose = value;
                OnPropertyChanged("FlyoutAutoClose");
            }
        }
        private Visibility _flyoutShowCloseButton;
        public Visibility FlyoutShowCloseButton
        {
            get { return _flyoutShowCloseButton; }
            set
            {
                _flyoutShowCloseButton = value;
                OnPropertyChanged("FlyoutShowCloseButton");
            }
        }
        private Visibility _flyoutShowHelpIcon;
        public Visibility FlyoutShowHelpIcon
        {
            get { return _flyoutShowHelpIcon; }
            set
            {
                _flyoutShowHelpIcon = value;
                OnPropertyChanged("FlyoutShowHelpIcon");
            }
        }
        // Set to false while a yes/no question is pending; the Yes, No and cancel commands set it
        // back to true.
        private bool _controlsEnabled = true;
        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set
            {
                _controlsEnabled = value;
                OnPropertyChanged("ControlsEnabled");
            }
        }
        // Decided by the license checks. CheckLicense, DeactivateLicense, a lease release and the
        // tier validation after a template load can each turn it off.
        private bool _saveButtonEnabled;
        public bool SaveButtonEnabled
        {
            get { return _saveButtonEnabled; }
            set
            {
                _saveButtonEnabled = value;
                OnPropertyChanged("SaveButtonEnabled");
            }
        }

        // Order matters here. LoadFromTemplate must run before the usage block reads
        // _template.NoteSettings, and it starts the background population that fills
        // EditorViewModel, so the CurrentChildView assignment below may still see null until
        // PopulateEditorComplete sets it again.
        public BuilderViewModel(IEventAggregator events, IWindowManager windowManager)
        {
            try
            {
                // Applies the stored theme at startup; the returned Theme_e value is later handed
                // to the settings view model.
                string theme = Settings.Default.SelectedTheme;
                _selectedTheme = HelperMethods.StoreAppearance(theme);
                _events = events;
                // Subscribes before any child view model exists, so events those view models
                // publish during construction already reach this instance.
                _events.SubscribeOnUIThread(this);
                _licenseManager = new VersaNoteLicenseManager("", false);
                _windowManager = windowManager;

                // update tour button tooltip
                if (TourStarter.GetTourCompleted("AdminNotesTour1C", false))
                {
                    HelpToolTip = "Open Versa Note User Guide";
                }
                else
                {
                    HelpToolTip = "Start/Continue Versa Note Tour";
                }

                LoadFromTemplate();

                ShowEditorViewCommand = new ViewModelCommand(ExecuteShowEditorViewCommand);
                ShowCategoriesViewCommand = new ViewModelCommand(ExecuteShowCategoriesViewCommand);
                ShowImportViewCommand = new ViewModelCommand(ExecuteShowImportViewCommand);
                ShowRestoreViewCommand = new ViewModelCommand(ExecuteShowRestoreViewCommand);
                ShowSettingsViewCommand = new ViewModelCommand(ExecuteShowSettingsViewCommand);
                ShowQRViewCommand = new ViewModelCommand(ExecuteShowQRViewCommand);
                WriteToTemplateCommand = new ViewModelCommand(ExecuteWriteToTemplate);
                ConfirmYesCommand = new ViewModelCommand(ExecuteConfirmYes);
                ConfirmNoCommand = new ViewModelCommand(ExecuteConfirmNo);
                FormLoadedCommand = new ViewModelCommand(ExecuteFormLoaded);
                OpenHelpCommand = new ViewModelCommand(ExecuteOpenHelp);
                CancelCloseCommandKey = new ViewModelCommand(ExecuteCancelCloseCommandKey);
                DeleteCommandKey = new ViewModelCommand(ExecuteDeleteCommandKey);

                CurrentChildView = EditorViewModel;

                //increment usage
                try
                {
                    // Usage counting and reporting are best effort. Any exception here is
                    // swallowed, so it cannot reach the outer catch and reset the stored template
                    // path.
                    UsageInfo.IncrementUsageCounter(UsageInfo.UsageType_e.Admin, _applicationName);


                    if(_template.NoteSettings.ShareUsageStats)
                    {
                        SendUsageAsync();
                    }
                }
                catch (Exception e) { }
            }
            catch (Exception e)
            {
                // A failure anywhere above clears the stored template path, so the next start
                // opens a new empty template instead of retrying the same file.
                MessageBox.Show(e.Message, "Versa Note Admin", MessageBoxButton.OK, MessageBoxImage.Error);
                Properties.Settings.Default.StoredTemplatePath = "";
                Properties.Settings.Default.Save();
            }
        }

        #region Init View Models

        // Called at the end of every LoadFromTemplate path, so each template load rebuilds all
        // child view models from scratch.
        private void InitViewModels()
        {
            EditorRadioChecked = true;
            // load editor viewmodel in background so the form launches faster than loading all 3 viewmodels at once
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(PopulateEditorAsync);
            bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(PopulateEditorComplete);
            bgWorker.RunWorkerAsync();
        }

        // Runs on a worker thread, and only the editor is built here. On the first load
        // _settingsViewModel is still null, so CheckLicense reads license settings from the
        // template and the registry instead. On later loads it still refers to the previous
        // settings view model.
        private void PopulateEditorAsync(object sender, DoWorkEventArgs e)
        {
            EditorViewModel = new EditorViewModel(_events, _template.Category, _template, _swCustomProps, _windowManager);
            CheckLicense(_settingsViewModel);

            // The update check runs only before the form-loaded or tab commands have run, so
            // template reloads later in the session do not repeat it.
            if(!_formLoaded)
            {
                HelperMethods.CheckForUpdates(_events);
            }
        }

        // Runs after the worker finishes, on the thread that started it. The remaining view models
        // are built in dependency order: settings first, because categories read its
        // AutoCapitalize and QR takes its template list, and categories before import and restore,
        // which need its category list.
        private void PopulateEditorComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            EditorViewModel.VersaNoteLicenseInfo = _versaNoteLicenseInfo;
            CurrentChildView = EditorViewModel;

            _settingsViewModel = new SettingsViewModel(_events, _windowManager, _template, _selectedTheme, _versaNoteLicenseInfo, _swCustomProps);
            _categoriesViewModel = new CategoriesViewModel(_events, _windowManager, _template.Category, _swCustomProps, _settingsViewModel.AutoCapitalize, _template.LinkedCategorySettings, _versaNoteLicenseInfo);
            EditorViewModel.UpdateNoteCategories(_categoriesViewModel.Categories);
            // One NotesColumns reference is shared by both ParseNotes calls, so the restore pass
            // starts from whatever column state the import pass left in it.
            NotesColumns noteCols = null;

            // The same template is parsed twice: once in Import mode for the import tab and once
            // in Restore mode for the recycle bin.
            BindableCollection<INoteModel> importNotes = HelperMethods.ParseNotes(EditorViewModel, _template, ref noteCols, DisplayMode_e.Import, CharacterCasing.Upper);
            _importViewModel = new ImportViewModel(_events, DisplayMode_e.Import, importNotes, _categoriesViewModel.GetCategoryList(), _template, _versaNoteLicenseInfo, "");
            _importViewModel.EditorViewModel = EditorViewModel;

            BindableCollection<INoteModel> recycleBinNotes = HelperMethods.ParseNotes(EditorViewModel, _template, ref noteCols, DisplayMode_e.Restore, CharacterCasing.Upper);
            _restoreViewModel = new ImportViewModel(_events, DisplayMode_e.Restore, recycleBinNotes, _categoriesViewModel.GetCategoryList(), _template, _versaNoteLicenseInfo, _settingsViewModel.NoteTemplatePath);

            // Read from the stored setting, which LoadFromTemplate updates to the resolved file
            // whenever it reads one, for example the full path of the sample template.
            string templatePath = Properties.Settings.Default.StoredTemplatePath;

            _qrViewModel = new QRViewModel(_template.QRSettings, _swCustomProps, _settingsViewModel.TemplateList, _versaNoteLicenseInfo, _windowManager, _events);

            _settingsViewModel.Categories = _categoriesViewModel.Categories;
            _settingsViewModel.NoteTemplatePath = templatePath;
            // The license mode comes from the template, and FloatingLicense is always the opposite
            // of FixedLicense.
            _settingsViewModel.FixedLicense = _template.FixedLicense;
            _settingsViewModel.FloatingLicense = !_template.FixedLicense;
            _settingsViewModel.CustomerId = _template.CustomerId;
            _settingsViewModel.LicenseFilePath = _template.LicenseFilePath;
            

            // Cleared after setup, so nothing done while populating counts as an unsaved change.
            _uiDirtyFlag = false;
            stopwatch.Stop();
            UsageInfo.StoreLastLoadTime(stopwatch.ElapsedMilliseconds.ToString(), _applicationName);

            // When the first intro tour step is done but the second is not, the editor's dialog
            // command runs so the tour can continue. ExecuteFormLoaded takes no action in that
            // state.
            if (TourStarter.GetTourCompleted("AdminNotesTour1A", true) && !TourStarter.GetTourCompleted("AdminNotesTour1B", true))
            {
                EditorViewModel.CmdOpenDialog.Execute(null);
            }
        }

        #endregion

        #region CategorieVM Commands
        // Clears the content first and sets the editor back from a worker thread. Bindings
        // therefore see two changes of value instead of one assignment of the same object.
        private void RefreshEditorViewModel()
        {
            CurrentChildView = null;
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(RefreshEditorAsync);
            bgWorker.RunWorkerAsync();
        }

        private void RefreshEditorAsync(object sender, DoWorkEventArgs e)
        {
            CurrentChildView = EditorViewModel;
        }
        #endregion

        // The editor tab shows the loading message. The other tab commands hide it and clear note
        // highlighting in the editor.
        private void ExecuteShowEditorViewCommand(object obj)
        {
            _formLoaded = true;
            LoadingMessageVisible = Visibility.Visible;
            CurrentChildView = EditorViewModel;
        }

        // Unlike the other tab commands, this one is public. It starts the categories tour the
        // first time the tab opens; otherwise it points the help tooltip at the user guide.
        public void ExecuteShowCategoriesViewCommand(object obj)
        {
            _formLoaded = true;
            EditorViewModel.ClearNoteHighlighting();
            LoadingMessageVisible = Visibility.Hidden;
            CurrentChildView = _categoriesViewModel;
            if (!TourStarter.GetTourCompleted("AdminCategoriesTour", true))
            {
                TourStarter.StartCategoriesTour(null);
                HelpToolTip = "Start Versa Note Tour";
            }
            else
            {
                HelpToolTip = "Open Versa Note User Guide";
            }
        }
        private void ExecuteShowImportViewCommand(object obj)
        {
            _formLoaded = true;
            EditorViewModel.ClearNoteHighlighting();
            LoadingMessageVisible = Visibility.Hidden;
            CurrentChildView = _importViewModel;

            if (!TourStarter.GetTourCompleted("AdminImportTour", true))
            {
                TourStarter.StartImportTour(null);
                HelpToolTip = "Start Versa Note Tour";
            }
            else
            {
                HelpToolTip = "Open Versa Note User Guide";
            }
        }
        // The restore and QR tabs have no tour, so the help tooltip keeps its current text.
        private void ExecuteShowRestoreViewCommand(object obj)
        {
            _formLoaded = true;
            EditorViewModel.ClearNoteHighlighting();
            LoadingMessageVisible = Visibility.Hidden;
            CurrentChildView = _restoreViewModel;
        }
        private void ExecuteShowSettingsViewCommand(object obj)
        {
            _formLoaded = true;
            EditorViewModel.ClearNoteHighlighting();
            LoadingMessageVisible = Visibility.Hidden;
            CurrentChildView = _settingsViewModel;

            if(!TourStarter.GetTourCompleted("AdminSettingsTour", true))
            {
                TourStarter.StartSettingsTour(null);
                HelpToolTip = "Start Versa Note Tour";
            }
            else
            {
                HelpToolTip = "Open Versa Note User Guide";
            }
        }
        private void ExecuteShowQRViewCommand(object obj)
        {
            _formLoaded = true;
            EditorViewModel.ClearNoteHighlighting();
            LoadingMessageVisible = Visibility.Hidden;
            CurrentChildView = _qrViewModel;
        }
        // Runs the action recorded in _confirmationType when the user answers yes. Every branch
        // counts as a change, so the dirty flag is set first; for NewTemplate, LoadTemplate and
        // CloseApp the save inside ExecuteWriteToTemplate clears it again.
        private void ExecuteConfirmYes(object obj)
        {
            _uiDirtyFlag = true;

            if (NotificationFlyoutOpen == true && ShowFlyoutConfirmation != Visibility.Hidden)
            {
                // A selected note with a first segment value or any second segment fields is
                // treated as having content. It is marked deleted, a restore-mode copy joins the
                // recycle bin and the restore view model is rebuilt. A note with neither is simply
                // removed from the list.
                if (_confirmationType == ConfirmationType_e.DeleteNote)
                {
                    if(EditorViewModel.Notes[EditorViewModel.SelectedIndex].Seg1Value != null && EditorViewModel.Notes[EditorViewModel.SelectedIndex].Seg1Value != "" ||
                       EditorViewModel.Notes[EditorViewModel.SelectedIndex].Seg2List.FieldList.Count > 0) //if note has been imported or has previously been saved, move immediately to recycle bin and refresh
                    {
                        if (EditorViewModel.SelectedIndex > -1)
                        {
                            EditorViewModel.Notes[EditorViewModel.SelectedIndex].IsDeleted = true;
                            EditorViewModel.Notes.Refresh();//force details pane to refresh
                        }

                        // The selected note is adjusted for restore display by
                        // RefreshNoteModelVisibilities before it is added to the recycle-bin list.
                        INoteModel noteCopy = EditorViewModel.Notes[EditorViewModel.SelectedIndex];
                        NotesColumns notesColumns = null;
                        HelperMethods.RefreshNoteModelVisibilities(ref noteCopy, ref notesColumns, DisplayMode_e.Restore, false);
                        _restoreViewModel.ImportedNotes.Add(noteCopy);
                        // Rebuilt rather than updated, so the restore tab gets the new list
                        // together with the current category list and template path.
                        _restoreViewModel = new ImportViewModel(_events, DisplayMode_e.Restore, _restoreViewModel.ImportedNotes, _categoriesViewModel.GetCategoryList(), _template, _versaNoteLicenseInfo, _settingsViewModel.NoteTemplatePath);
                    }
                    else //note has not been written to template and does not have any content, simply remove it from the list
                    {
                        EditorViewModel.Notes.RemoveAt(EditorViewModel.SelectedIndex);
                    }
                }

                else if (_confirmationType == ConfirmationType_e.DeleteCategory)
                {
                    // Category and drawing template deletions are only announced here through
                    // events; no list in this class changes for them.
                    _events.PublishOnUIThreadAsync(new DeleteEvent(ConfirmationType_e.DeleteCategory));
                }
                else if (_confirmationType == ConfirmationType_e.DeleteDwgTemplate)
                {
                    _events.PublishOnUIThreadAsync(new UserConfirmedDeleteDwgTemplateEvent());
                }
                else if (_confirmationType == ConfirmationType_e.DestroyNote)
                {
                    DestroyRecycleBinNotes();
                }
                else if (_confirmationType == ConfirmationType_e.NewTemplate)
                {
                    // Saves first, then clears the path in both the settings view model and the
                    // stored setting, so LoadFromTemplate takes its new-template branch.
                    ExecuteWriteToTemplate(null);
                    _settingsViewModel.NoteTemplatePath = "";
                    Settings.Default.StoredTemplatePath = "";
                    Settings.Default.Save();
                    LoadFromTemplate();
                }
                else if (_confirmationType == ConfirmationType_e.LoadTemplate)
                {
                    // Saves, then asks for a file; an empty path from the dialog leaves the
                    // current template loaded. After a load, the save button follows the tier
                    // check and stays off if contacting the license server throws.
                    ExecuteWriteToTemplate(null);
                    string path = HelperMethods.BrowseTemplatePath(BrowseMode_e.Open, "Versa Note Template (*.vnt)|*.vnt|Versa Note Template Backup Files (*.vntbak)|*.vntbak", "Select Note template file to load", _settingsViewModel.NoteTemplatePath);
                    if (path != "")
                    {
                        _settingsViewModel.NoteTemplatePath = path;
                        LoadFromTemplate(true);
                        bool validLicense = false;
                        try
                        {     
                            validLicense = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, true, ref _versaNoteLicenseInfo, false).Valid;
                        }
                        catch (Exception ex)
                        {
                            ShowFlyout("An error occurred attempting to contact the license server",false , 3000, false, ex.Message);
                        }
                        SaveButtonEnabled = validLicense;
                    }
                }
                else if (_confirmationType == ConfirmationType_e.CloseApp)
                {
                    // Saves the template and then asks the screen to close.
                    ExecuteWriteToTemplate(null);
                    TryCloseAsync(null);
                }

                // Reached after any answer to a pending question: re-enables the window and closes
                // the flyout.
                ControlsEnabled = true;
                NotificationFlyoutOpen = false;
            }
        }

        // Handles a no answer. Only LoadTemplate, NewTemplate and CloseApp have a no action; for
        // delete and destroy questions the flyout just closes and nothing is removed.
        private void ExecuteConfirmNo(object obj)
        {
            if (NotificationFlyoutOpen == true && ShowFlyoutConfirmation != Visibility.Hidden)
            {
                // Loads the chosen file without saving the current edits, then reruns the tier
                // check. An invalid result disables save and shows the reason in the flyout
                // details.
                if (_confirmationType == ConfirmationType_e.LoadTemplate)
                {
                    string path = HelperMethods.BrowseTemplatePath(BrowseMode_e.Open, "Versa Note Template (*.vnt)|*.vnt|Versa Note Template Backup Files (*.vntbak)|*.vntbak", "Select Note template file to load", _settingsViewModel.NoteTemplatePath);
                    if (path != "")
                    {
                        _settingsViewModel.NoteTemplatePath = path;
                        LoadFromTemplate(true);
                        try
                        {
                            LicenseTierandAdminStatus licenseTierandAdminStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, true, ref _versaNoteLicenseInfo, false);
                            SaveButtonEnabled = licenseTierandAdminStatus.Valid;
                            if(!licenseTierandAdminStatus.Valid)
                            {
                                ShowFlyout("Invalid Versa Note license. Save has been disabled.",
                                            false, 3000, false, licenseTierandAdminStatus.message);
                            }
                        }
                        catch (Exception ex)
                        {
                            ShowFlyout("An error occurred attempting to contact the license server",false , 3000, false, ex.Message);
                        }
                    }
                }
                else if (_confirmationType == ConfirmationType_e.NewTemplate)
                {
                    // Discards the edits and starts a new template. Custom properties are cleared
                    // because the new-template branch of LoadFromTemplate does not rebuild
                    // _swCustomProps.
                    _settingsViewModel.NoteTemplatePath = "";
                    Properties.Settings.Default.StoredTemplatePath = "";
                    Properties.Settings.Default.Save();
                    _swCustomProps.Clear();
                    LoadFromTemplate();
                }
                else if (_confirmationType == ConfirmationType_e.CloseApp)
                {
                    // Cleared before closing, so the discarded edits are no longer recorded as
                    // unsaved.
                    _uiDirtyFlag = false;
                    TryCloseAsync(null);
                }

                ControlsEnabled = true;
                NotificationFlyoutOpen = false;
            }
        }

        /// <summary>
        /// Handle initial forms loaded event
        /// Derived from https://stackoverflow.com/questions/1402244/how-to-handle-programmatically-loaded-event-in-wpf-and-not-the-visibility-change
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteFormLoaded(object obj)
        {
            // Marks the form as loaded so later uiDirtyEvent messages count, then resumes the
            // intro tour at the first unfinished step. Once all three steps are done, a usage
            // counter below 5 shows the setup assistant toast; for example, 4 shows it and 5 does
            // not.
            _formLoaded = true;
            _uiDirtyFlag = false;

            if (!TourStarter.GetTourCompleted("AdminNotesTour1A", true))
            {
                TourStarter.StartAdminTour(obj);
            }
            else if(!TourStarter.GetTourCompleted("AdminNotesTour1B", true))
            {
                    
            }
            else if (!TourStarter.GetTourCompleted("AdminNotesTour1C", true))
            {
                TourStarter.ContinueIntroTour(obj);
            }
            else if (UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.Admin, _applicationName) < 5)
            {
                TourStarter.ShowSetupAssistToast();
            }
        }

        // On the editor tab, help runs the first unfinished intro step or opens the guide. On the
        // categories, import and settings tabs it starts that tab's tour until the tour is
        // completed. In every other case it opens the user guide.
        private void ExecuteOpenHelp(object obj)
        {
            if (CurrentChildView == EditorViewModel)
            {
                // Editor Tab
                if (!TourStarter.GetTourCompleted("AdminNotesTour1A", false)) //no note or category selected
                {
                    TourStarter.StartAdminTour(obj);
                }
                else if (!TourStarter.GetTourCompleted("AdminNotesTour1C", false)) // no note selected
                {
                    TourStarter.ContinueIntroTour(obj);
                }
                else
                {
                    HelperMethods.OpenUserGuide();
                }
            }
            // show categories tab tour instead of categories tab user guide
            else if (CurrentChildView == _categoriesViewModel && !TourStarter.GetTourCompleted("AdminCategoriesTour", false))
            {
                TourStarter.StartCategoriesTour(null);
            }
            // show import tab tour instead of import tab user guide
            else if (CurrentChildView == _importViewModel && !TourStarter.GetTourCompleted("AdminImportTour", false))
            {
                TourStarter.StartImportTour(null);
            }
            // show settings tab tour instead of settings tab user guide
            else if (CurrentChildView == _settingsViewModel && !TourStarter.GetTourCompleted("AdminSettingsTour", false))
            {
                _settingsViewModel.SettingsTabIndex = 0; //set to General tab which is always visible
                TourStarter.StartSettingsTour(null);
            }
            else
            {
                HelperMethods.OpenUserGuide();
            }

        }

        // Abandons a pending question: closes the flyout and re-enables controls.
        // _confirmationType is left as it was, but the Yes and No commands ignore it while the
        // flyout is closed.
        private void ExecuteCancelCloseCommandKey(object obj)
        {
            ControlsEnabled = true;
            NotificationFlyoutOpen = false;
        }

        // Keyboard delete responds only on the editor and categories tabs, and only when something
        // is selected. It asks the same question as the ConfirmDeleteEvent handler, so
        // ExecuteConfirmYes carries out the delete.
        private void ExecuteDeleteCommandKey(object obj) 
        {
            if (_currentChildView == EditorViewModel)
            {
                if (EditorViewModel.SelectedIndex > -1)
                {
                    ControlsEnabled = false;
                    _confirmationType = ConfirmationType_e.DeleteNote;
                    ShowFlyout("Remove selected note?", true, 3000, true, "");
                }
            }
            else if (_currentChildView == _categoriesViewModel)
            {
                if (_categoriesViewModel.SelectedIndex > -1)
                {
                    ControlsEnabled = false;
                    _confirmationType = ConfirmationType_e.DeleteCategory;
                    // The confirmation text differs when the category is assigned to notes in the
                    // editor.
                    bool isAssigned = EditorViewModel.IsCategoryAssigned(_categoriesViewModel.Categories[_categoriesViewModel.SelectedIndex]);
                    ShowFlyout(StandardMessages.ConfirmDeleteCategoryMessage(isAssigned), true, 3000, true, "");
                }
            }
        }

        // The theme name is the enum value's name followed by the Steel accent; for example, a
        // value named Dark would give Dark.Steel.
        public Task HandleAsync(ChangeThemeEvent changeThemeEvent, CancellationToken cancellationToken)
        {
            ThemeManager.Current.ChangeTheme(System.Windows.Application.Current, changeThemeEvent.SelectedTheme.ToString() + ".Steel");
            return null;
        }

        // Merges the checked notes from the import tab into the editor. When the imported file
        // carried categories, the current template also takes over the imported template ID.
        // Afterwards the import list and path are cleared and the flyout reports the counts.
        public Task HandleAsync(ImportEvent importEvent, CancellationToken cancellationToken)
        {
            _uiDirtyFlag = true;
            LoadingMessageVisible = Visibility.Visible;

            if (importEvent.CategoriesFound)
            {
                EditorViewModel.CategoriesEnabled = true;
                _template.TemplateID = importEvent.ImportedTemplateID;
            }
            ImportData import = ImportCategoriesAndNotes(_importViewModel.ImportedCategories, _importViewModel.ImportedNotes, _versaNoteLicenseInfo);
            _importViewModel.TemplatePath = "";
            if (_importViewModel.ImportedNotes != null)
            {
                _importViewModel.ImportedNotes.Clear();
            }
            EditorViewModel.SelectedIndex = -1;
            FlyoutMessage = StandardMessages.ImportRestoreMessage("imported", import.noteSuccessCount, import.noteMatchCount - import.noteSuccessCount);
            ShowFlyout(FlyoutMessage,false, 4000, true, "");
            return null;
        }
        // Restores checked recycle-bin notes through the same merge. The restore view model is
        // rebuilt from the notes still marked deleted only when at least one note came back.
        // importMessage is set only when the note limit blocked a restore, and it then replaces
        // the count message.
        public Task HandleAsync(RestoreEvent message, CancellationToken cancellationToken)
        {
            _uiDirtyFlag = true;
            LoadingMessageVisible = Visibility.Visible;
            ImportData import = ImportCategoriesAndNotes(_restoreViewModel.ImportedCategories, _restoreViewModel.ImportedNotes, _versaNoteLicenseInfo);
            if (import.noteSuccessCount > 0)
            {
                if (_restoreViewModel.ImportedNotes != null)
                {
                    _restoreViewModel.ImportedNotes.Clear();
                }
                _restoreViewModel = new ImportViewModel(_events, DisplayMode_e.Restore, import.deletedNotes, _categoriesViewModel.GetCategoryList(), _template, _versaNoteLicenseInfo, _settingsViewModel.NoteTemplatePath);
            }
            if (import.importMessage != null)
            {
                ShowFlyout(import.importMessage,false, 3000, true, "");
            }
            else
            {
                EditorViewModel.SelectedIndex = -1;
                // Example: three checked recycle-bin notes that all match deleted editor notes
                // give noteMatchCount 3 and noteSuccessCount 3, so the message receives 3 and a
                // difference of 0.
                FlyoutMessage = StandardMessages.ImportRestoreMessage("restored", import.noteSuccessCount, import.noteMatchCount - import.noteSuccessCount);
                ShowFlyout(FlyoutMessage,false, 3000, true, "");
            }
            
            return null;
        }
        // Asks whether to save only when there are unsaved changes and saving is licensed.
        // Otherwise it resets straight away, clearing custom properties for the same reason as the
        // no answer.
        public Task HandleAsync(ConfirmNewTemplateEvent message, CancellationToken cancellationToken)
        {
            if (_uiDirtyFlag == true && SaveButtonEnabled == true)
            {
                _confirmationType = ConfirmationType_e.NewTemplate;
                ControlsEnabled = false;
                ShowFlyout("Would you like to save the changes to the template?",true, 3000, true, "");
            }
            else
            {
                _settingsViewModel.NoteTemplatePath = "";
                Settings.Default.StoredTemplatePath = "";
                Settings.Default.Save();
                _swCustomProps.Clear();
                LoadFromTemplate();
            }
            return null;
        }

        // The UpdateGTol case only copies AutoScaleInfo onto the stored category with the same ID.
        // Every other change pushes the categories to the editor filters, the note categories and
        // settings, then enables category controls in the editor only while at least one category
        // exists.
        public Task HandleAsync(AddModifyCategoryEvent categoryEvent, CancellationToken cancellationToken)
        {
            _uiDirtyFlag = true;
            if (categoryEvent.EventType == CategoryEventType_e.UpdateGTol)
            {
                CategoryModel originalCat = _categoriesViewModel.Categories.FirstOrDefault(x => x.CategoryID == categoryEvent.Category.CategoryID);
                originalCat.AutoScaleInfo = categoryEvent.Category.AutoScaleInfo;
            }
            else
            {
                EditorViewModel.UpdateFilterCategories(_categoriesViewModel.Categories);
                EditorViewModel.UpdateNoteCategories(_categoriesViewModel.Categories);
                _settingsViewModel.Categories = _categoriesViewModel.Categories; //refresh setting viewmodel categories
                EditorViewModel.Notes.Refresh();
                if (_categoriesViewModel.Categories.Count > 0)
                {
                    EditorViewModel.CategoriesEnabled = true;
                }
                else
                {
                    EditorViewModel.CategoriesEnabled = false;
                }
            }
            return null;
        }

        // Applies the settings tab's AutoCapitalize choice to the editor, categories and import
        // tabs; the restore tab is not updated here.
        public Task HandleAsync(AutoCapsEvent message, CancellationToken cancellationToken)
        {
            if( _settingsViewModel.AutoCapitalize == true)
            {
                EditorViewModel.CharacterCasing = CharacterCasing.Upper;
                _categoriesViewModel.CharacterCasing = CharacterCasing.Upper;
                _importViewModel.CharacterCasing = CharacterCasing.Upper;
            }
            else
            {
                EditorViewModel.CharacterCasing = CharacterCasing.Normal;
                _categoriesViewModel.CharacterCasing = CharacterCasing.Normal;
                _importViewModel.CharacterCasing = CharacterCasing.Normal;
            }

            EditorViewModel.UpdateNoteCapitalizationProperty();

            return null;
        }
        // Messages from the settings tab about drawing templates appear as a plain flyout that
        // closes itself.
        public Task HandleAsync(SettingsAddDwgTemplateEvent settingsDwgTemplateEvent, CancellationToken cancellationToken)
        {
            ShowFlyout(settingsDwgTemplateEvent.FlyoutMessage, false, 3000, true);
            return null;
        }
        // Entry point for delete questions raised by child view models. The type is stored and
        // controls are disabled before the flyout opens; the answer arrives through the Yes and No
        // commands.
        public Task HandleAsync(ConfirmDeleteEvent confirmDeleteEvent, CancellationToken cancellationToken)
        {
            _confirmationType = confirmDeleteEvent.ConfirmationType;
            ControlsEnabled = false;

            if(_confirmationType == ConfirmationType_e.DeleteNote)
            {
                ShowFlyout("Remove selected note?", true, 3000, true, "");
            }
            else if(_confirmationType == ConfirmationType_e.DeleteCategory)
            {
                bool isAssigned = EditorViewModel.IsCategoryAssigned(confirmDeleteEvent.Category);
                ShowFlyout(StandardMessages.ConfirmDeleteCategoryMessage(isAssigned), true, 3000, true);
            }
            else if (_confirmationType == ConfirmationType_e.DeleteDwgTemplate)
            {
                ShowFlyout("Remove selected drawing template?", true, 3000, true, "");
            }
            return null;
        }
        // A downloaded template loads at once, with no save question and no tier check. Otherwise
        // the flow matches the load-template question: ask when the template is dirty and saving
        // is licensed, or else browse, load and run the tier check directly.
        public Task HandleAsync(ConfirmSaveTemplateEvent confirmSaveEvent, CancellationToken cancellationToken)
        {
            //if downloading a cloud template, apply it immediately
            if (confirmSaveEvent.DownloadedTemplatePath != null && confirmSaveEvent.DownloadedTemplatePath != "")
            {
                _settingsViewModel.NoteTemplatePath = confirmSaveEvent.DownloadedTemplatePath;
                LoadFromTemplate(true);
                return null;
            }
            if (_uiDirtyFlag == true && SaveButtonEnabled == true)
            {
                _confirmationType = ConfirmationType_e.LoadTemplate;
                ControlsEnabled = false;
                ShowFlyout("Would you like to save the changes to the template?",true,3000,true);
            }
            else //load from the selected template
            {
                string path = HelperMethods.BrowseTemplatePath(BrowseMode_e.Open, "Versa Note Template (*.vnt)|*.vnt|Versa Note Template Backup Files (*.vntbak)|*.vntbak", "Select Note template file to load", _settingsViewModel.NoteTemplatePath);
                if (path != "")
                {
                    _settingsViewModel.NoteTemplatePath = path;
                    LoadFromTemplate(true);
                    LicenseTierandAdminStatus licenseTierandAdminStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, true, ref _versaNoteLicenseInfo, false);
                    SaveButtonEnabled = licenseTierandAdminStatus.Valid;
                    if(!licenseTierandAdminStatus.Valid)
                    {
                        ShowFlyout("Invalid Versa Note license. Save has been disabled.",
                                            false, 3000, false, licenseTierandAdminStatus.message);
                    }
                }
            }
            return null;
        }
        // Edits reported before the form-loaded or tab commands run are ignored, so populating the
        // view models does not mark the template dirty.
        public Task HandleAsync(uiDirtyEvent message, CancellationToken cancellationToken)
        {
            if (_formLoaded)
            {
                _uiDirtyFlag = true;
            }
            return null;
        }
        // Keeps the drawing template list identical in the QR and settings tabs; UpdateFromQR
        // tells which side changed, and that side's list is copied to the other.
        public Task HandleAsync(QRUpdateTemplateEvent qRUpdateTemplateEvent, CancellationToken cancellationToken)
        {
            if (qRUpdateTemplateEvent.UpdateFromQR == true)
            {
                _settingsViewModel.TemplateList = _qrViewModel.TemplateList; //QR VM data is being updates, refresh settings VM data
            }
            else
            {
                _qrViewModel.TemplateList = _settingsViewModel.TemplateList; //settings VM data is being updates, refresh QR VM data
            }

            return null;
        }

        // The details decide how the flyout closes. With no details it closes by itself; with
        // details it stays open and shows a close button and help icon.
        public Task HandleAsync(ShowFlyoutEvent showFlyoutEvent, CancellationToken cancellationToken)
        {
            ShowFlyout(showFlyoutEvent.FlyoutMessage, false, 3000, showFlyoutEvent.Details == "", showFlyoutEvent.Details);

            return null;
        }
        // Shows a toast on behalf of another view model; the click action supplied with the event
        // runs when the toast is clicked.
        public Task HandleAsync(ShowToastEvent showToastEvent, CancellationToken cancellationToken)
        {
            _notificationManager.Show(
                   new NotificationContent
                   {
                       Title = showToastEvent.Title,
                       Message = showToastEvent.Message,
                       Type = showToastEvent.NotificationType,
                   },
                   areaName: "WindowArea",
                   onClick: showToastEvent.OnClickAction);

            return Task.CompletedTask;
        }

        // Asks before permanently deleting checked recycle-bin notes; a yes answer runs
        // DestroyRecycleBinNotes.
        public Task HandleAsync(ConfirmDestroyEvent message, CancellationToken cancellationToken)
        {
            _confirmationType = ConfirmationType_e.DestroyNote;
            ControlsEnabled = false;

            ShowFlyout("Permenantly delete selected items?",true, 3000, true);

            return null;
        }
        public Task HandleAsync(RefreshNotesEvent message, CancellationToken cancellationToken)
        {
            RefreshEditorViewModel();
            return null;
        }
        // The tab that changed custom properties becomes the source: _swCustomProps is replaced by
        // its list and pushed to the other tabs. The QR list also holds system properties, so they
        // are stripped when QR is the source and put first again when another tab is.
        // GetQRSelections and SetQRSelections bracket each QR list replacement so its selections
        // carry over.
        public Task HandleAsync(AddModifyPropsEvent message, CancellationToken cancellationToken)
        {
            BindableCollection<FieldItemModel> sysCustomProps = HelperMethods.ReturnSystemProperties();

            if (message.SourceModel == AddModifyPropsEvent.SourceModel_e.QR)//refresh custom prop lists in editor and category tabs
            {
                // The QR source is the field list of the Text QR field.
                _swCustomProps = _qrViewModel.QRFields[(int)QRFields_e.Text].FieldList;
                EditorViewModel.SWCustomProps = HelperMethods.RemoveSystemPropertieFromCollection(_swCustomProps);
                _categoriesViewModel.SWCustomProps = HelperMethods.RemoveSystemPropertieFromCollection(_swCustomProps);
                _settingsViewModel.SwCustomProps = HelperMethods.RemoveSystemPropertieFromCollection(_swCustomProps);
            }
            else if (message.SourceModel == AddModifyPropsEvent.SourceModel_e.Editor)//refresh custom prop lists in category, settings and QR tabs
            {
                _swCustomProps = EditorViewModel.SWCustomProps;

                _categoriesViewModel.SWCustomProps = _swCustomProps;
                _settingsViewModel.SwCustomProps = _swCustomProps;
                _qrViewModel.GetQRSelections();
                _qrViewModel.SWCustomProps.Clear();
                _qrViewModel.SWCustomProps = sysCustomProps;
                _qrViewModel.SWCustomProps.AddRange(_swCustomProps);
                _qrViewModel.SetQRSelections();
            }
            else if (message.SourceModel == AddModifyPropsEvent.SourceModel_e.Categories)//refresh custom prop lists in editor, settings and QR tabs
            {
                _swCustomProps = _categoriesViewModel.SWCustomProps;
                EditorViewModel.SWCustomProps = _swCustomProps;
                _settingsViewModel.SwCustomProps = _swCustomProps;
                _qrViewModel.GetQRSelections();
                _qrViewModel.SWCustomProps.Clear();
                _qrViewModel.SWCustomProps = sysCustomProps;
                _qrViewModel.SWCustomProps.AddRange(_swCustomProps);
                _qrViewModel.SetQRSelections();
            }
            else if (message.SourceModel == AddModifyPropsEvent.SourceModel_e.Settings)
            {
                _swCustomProps = _settingsViewModel.SwCustomProps;
                EditorViewModel.SWCustomProps = _swCustomProps;
                _categoriesViewModel.SWCustomProps = _swCustomProps;
                _qrViewModel.GetQRSelections();
                _qrViewModel.SWCustomProps.Clear();
                _qrViewModel.SWCustomProps = sysCustomProps;
                _qrViewModel.SWCustomProps.AddRange(_swCustomProps);
                _qrViewModel.SetQRSelections();
            }

            return null;
        }

        // With zero drawing templates left, the QR tab's insert options are cleared and disabled,
        // its selection and path are reset and its help text is shown. Any other count only hides
        // the help text.
        public Task HandleAsync(ModifyDrawingTemplates message, CancellationToken cancellationToken)
        {
            //if all templates have been deleted, reset QR lists appropriately
            if(message.TemplateCount == 0)
            {
                _qrViewModel.ClearAndDisableInsertOptions();
                _qrViewModel.DwgTemplateHelpText = Visibility.Visible;
                _qrViewModel.DwgTemplatePath = "";
                _qrViewModel.SelectedTemplateIndex = -1;
            }
            else
            {
                _qrViewModel.DwgTemplateHelpText = Visibility.Hidden;
            }

            return null;
        }

        // Maps the settings tab's WrapNoteText flag onto the editor's text wrapping.
        public Task HandleAsync(WrapTextEvent message, CancellationToken cancellationToken)
        {
            if (_settingsViewModel.WrapNoteText == true)
            {
                EditorViewModel.NoteTextWrapping = TextWrapping.Wrap;
            }
            else
            {
                EditorViewModel.NoteTextWrapping = TextWrapping.NoWrap;
            }

            return null;
        }

        public Task HandleAsync(ExcelFileOpenEvent message, CancellationToken cancellationToken)
        {
            ShowFlyout("The selected file is open in Excel. Please close and try again.", false, 3000, true, "");
            return null;
        }

        // Opens the settings tab at tab index 2 and checks the settings radio button, so the tab
        // bar matches.
        public Task HandleAsync(NavigateTemplateEvent message, CancellationToken cancellationToken)
        {
            ExecuteShowSettingsViewCommand(null);
            SettingsRadioChecked = true;
            _settingsViewModel.SettingsTabIndex = 2;

            return null;
        }

        public Task HandleAsync(LinkCategory message, CancellationToken cancellationToken)
        {
            _settingsViewModel.LinkedCategoryEnabled = message.EnableLink;
            return null;
        }

        // ActivateLicense starts without being awaited, so the handler returns before activation
        // and the follow-up license check finish.
        public Task HandleAsync(EventModels.ActivateLicenseEvent message, CancellationToken cancellationToken)
        {
            ActivateLicense();
            return null;
        }
        // An empty or null key does nothing. After activation, CheckLicense reads the license
        // state again and updates the save button and the settings icons.
        public async Task ActivateLicense()
        {
            if(_settingsViewModel.LicenseKey == "" || _settingsViewModel.LicenseKey == null)
            {
                return;
            }
            await _licenseManager.ActivateLicense(_settingsViewModel.LicenseKey);
            CheckLicense(_settingsViewModel);
        }

        public Task HandleAsync(DeactivateLicenseEvent message, CancellationToken cancellationToken)
        {
            DeactivateLicense();
            return null;
        }
        // The response message appears in settings whatever the result, and the returned info
        // always replaces _versaNoteLicenseInfo. Only a successful deactivation hides the valid
        // icon and disables save; the invalid icon is shown only for fixed licenses.
        public async Task<VersaNoteLicenseInfo> DeactivateLicense()
        {
            VersaNoteLicenseInfo licenseInfo = await _licenseManager.DeactivateLicense(_settingsViewModel.LicenseKey);
            _settingsViewModel.LicenseMessage = licenseInfo.ResponseMessage;

            if (licenseInfo.ResponseSuccess) //license deactivated successfully, disable save button
            {
                _settingsViewModel.ValidLicenseIcon = Visibility.Hidden;

                if (_settingsViewModel.FixedLicense)
                {
                    _settingsViewModel.InvalidLicenseIcon = Visibility.Visible;
                }
                SaveButtonEnabled = false;
            }
            _versaNoteLicenseInfo = licenseInfo;

            return licenseInfo;
        }

        // A lease is requested by rerunning the full license check, which asks for a lease when
        // the floating settings have PreferAdmin set.
        public Task HandleAsync(EventModels.RequestLeaseEvent message, CancellationToken cancellationToken)
        {
            CheckLicense(_settingsViewModel);
            return null;
        }

        // Shows the settings spinner while the lease is released. A successful release disables
        // save; a failed one leaves save as it was.
        public async Task HandleAsync(ReleaseLeaseEvent message, CancellationToken cancellationToken)
        {
            if (_settingsViewModel != null)
            {
                _settingsViewModel.ShowSpinner = true;
            }
            var licenseInfo = await _licenseManager.ReleaseLeaseAsync(_versaNoteLicenseInfo);
            if (licenseInfo.success)//license released successfully, disable save button
            {
                SaveButtonEnabled = false;
            }
            if (_settingsViewModel != null)
            {
                _settingsViewModel.ShowSpinner = false;
            }
        }

        // Switches back to the editor tab and checks its radio button.
        public Task HandleAsync(EventModels.ActivateNotesTab message, CancellationToken cancellationToken)
        {
            LoadingMessageVisible = Visibility.Visible;
            CurrentChildView = EditorViewModel;
            EditorRadioChecked = true;

            return null;
        }
        // The flyout appears only when the export reports success.
        public Task HandleAsync(ExportNotesToCsv message, CancellationToken cancellationToken)
        {
            if (HelperMethods.ExportNotesToCsv(EditorViewModel.Notes))
            {
                ShowFlyout("Note Export to CSV Successful", false);
            }

            return null;
        }

        // Usage reports are best effort. A thrown exception leaves response null, and only a
        // successful HTTP status records the report date and deletes the stored error log.
        private async void SendUsageAsync()
        {
            string appVersion = VersionChecker.FindInstalledVersion(_applicationName);
            string userEmail = VersaNoteLicenseManager.GetUserEmail();
            HttpResponseMessage response = null;
            try
            {
                 response = await VersaNoteAnalytics.LogEventAsync(LogType_e.Usage,userEmail, appVersion);
            }
            catch(Exception e) { }

            if (response != null 
                && response.IsSuccessStatusCode)
            {
                UsageInfo.StoreLastUsageReportDate(_applicationName);
                UsageInfo.DeleteJSONerrorLog(_applicationName);
            }
        }
        // Works out the license state and the save button in stages. It takes its inputs from the
        // given settings view model, or from the template and registry when that is null. It then
        // validates a fixed license file or requests a floating lease, shows any server
        // notification as a toast, and maps an invalid result to a specific flyout or a valid one
        // to the tier and admin check. Any exception ends in an error toast.
        private async void CheckLicense(SettingsViewModel settingsViewModel)
        {
            try
            {
                // The defaults describe a fixed license with no floating inputs, and they stay
                // that way when the settings or the template say fixed.
                LicenseType_e licenseType = LicenseType_e.Fixed;
                string adminLicenseFilePath = "";
                string customerId = "";
                bool preferAdmin = false;

                // Uses the settings view model's values when one exists; on the first load it is
                // null and the template and registry are read instead.
                if (settingsViewModel != null)
                {
                    if (settingsViewModel.FloatingLicense)
                    {
                        licenseType = LicenseType_e.Floating;
                    }
                    customerId = settingsViewModel.CustomerId;
                    adminLicenseFilePath = settingsViewModel.AdminLicenseFilePath;
                    preferAdmin = settingsViewModel.PreferAdmin;
                }
                else
                {
                    if (_template.FixedLicense == false)
                    {
                        licenseType = LicenseType_e.Floating;
                    }
                    customerId = _template.CustomerId;
                    adminLicenseFilePath = HelperMethods.GetRegValue("AdminLicenseFile", true);
                    preferAdmin = HelperMethods.GetBoolRegValue("PreferAdmin", true);
                }

                // Keys are read once and reused by the fixed branch and by the invalid-license
                // messages at the end.
                LicenseKeys licenseKeys = VersaNoteLicenseManager.GetLicenseKeys();

                if (licenseType == LicenseType_e.Fixed)
                {
                    // The local license file is read first; the server is contacted only when a
                    // purchase key exists.
                    _versaNoteLicenseInfo = _licenseManager.GetLicenseFileInfo();

                    if (licenseKeys.PurchKey != null && licenseKeys.PurchKey != "")
                    {
                        // An invalid local file is replaced only by a successful online
                        // validation, awaited while the spinner shows. A valid local file is
                        // rechecked on a background task that does not block this method; if that
                        // result is valid, it later replaces _versaNoteLicenseInfo.
                        if (_versaNoteLicenseInfo.LicenseValid != true)
                        {
                            if (settingsViewModel != null)
                            {
                                settingsViewModel.ShowSpinner = true;
                            }
                            try
                            {
                                VersaNoteLicenseInfo purchasedLicenseInfo = await _licenseManager.ValidateLicenseKey(licenseKeys.PurchKey, licenseKeys.TrialKey, true);
                                if(purchasedLicenseInfo.ResponseSuccess)
                                {
                                    _versaNoteLicenseInfo = purchasedLicenseInfo;
                                }
                            }
                            catch
                            {

                            }
                            if (_settingsViewModel != null)
                            {
                                _settingsViewModel.ShowSpinner = false;
                            }
                        }
                        else //local file valid, check for updates silently every time EditorVM is populated
                        {
                            Task.Run(async () =>
                            {
                                try
                                {
                                    VersaNoteLicenseInfo purchasedLicenseInfo = await _licenseManager.ValidateLicenseKey(licenseKeys.PurchKey, licenseKeys.TrialKey, false);
                                    if(purchasedLicenseInfo.LicenseValid)
                                    {
                                        _versaNoteLicenseInfo = purchasedLicenseInfo;
                                    }
                                }
                                catch { }
                            });
                        }
                    }
                }
                else //admin floating
                {
                    // Floating licensing needs both a customer ID and an admin license file path;
                    // without them this branch leaves the license info as it was.
                    if (customerId != "" && customerId != null &&
                        adminLicenseFilePath != "" & adminLicenseFilePath != null)
                    {
                        // A missing file ends the method here, skipping the notification and save
                        // button updates below.
                        if(!File.Exists(adminLicenseFilePath))
                        {
                            ShowFlyout("License Error",false , 3000, false,
                                "Admin license file not found at specified path. Please check the path and try again.");

                            return;
                        }

                        if (preferAdmin)//request the lease if true, otherwise check fro a valid seat in case the admin loses connection
                        {
                            // The public key is loaded from the admin license file and sent with
                            // the lease request. The result then updates the settings and QR tabs
                            // when they exist.
                            string publicKey = VersaNoteLicenseManager.LoadPublicKey(adminLicenseFilePath);
                            if (settingsViewModel != null)
                            {
                                settingsViewModel.ShowSpinner = true;
                            }

                            VersaNoteLicenseInfo adminLicenseInfo = await _licenseManager.RequestLeaseAsync(customerId, publicKey, true);
                            _versaNoteLicenseInfo = adminLicenseInfo;

                            if (_settingsViewModel != null)
                            {
                                _settingsViewModel.UpdateLicenseInfo(_versaNoteLicenseInfo);
                                _settingsViewModel.ShowSpinner = false;
                            }
                            if(_qrViewModel != null)
                            {
                                _qrViewModel.UpdateLicenseInfo(_versaNoteLicenseInfo);
                            }
                        }
                    }
                }

                // A notification from the server becomes a toast whose type follows NotifyType,
                // with Information as the default. A click opens the destination only when it
                // parses as an absolute http or https URI; anything else is ignored. Toast errors
                // are swallowed so they cannot stop the checks that follow.
                if (_versaNoteLicenseInfo.NotifyMessage != "" && _versaNoteLicenseInfo.NotifyMessage != null)
                {
                    try
                    {
                        Action OnClickAction = new Action(() =>
                        {
                            if (_versaNoteLicenseInfo.NotifyClickDestination != "" && _versaNoteLicenseInfo.NotifyClickDestination != null)
                            {
                                Uri destination;
                                if (Uri.TryCreate(_versaNoteLicenseInfo.NotifyClickDestination, UriKind.Absolute, out destination)
                                    && (destination.Scheme == Uri.UriSchemeHttp || destination.Scheme == Uri.UriSchemeHttps))
                                {
                                    Process.Start(destination.AbsoluteUri);
                                }
                            }
                        });

                        NotificationType notificationType = NotificationType.Information;
                        if (_versaNoteLicenseInfo.NotifyType == NotifyType.Warning)
                        {
                            notificationType = NotificationType.Warning;
                        }
                        else if (_versaNoteLicenseInfo.NotifyType == NotifyType.Error)
                        {
                            notificationType = NotificationType.Error;
                        }

                        _notificationManager.Show(
                            new NotificationContent
                            {
                                Title = _versaNoteLicenseInfo.NotifyTitle,
                                Message = _versaNoteLicenseInfo.NotifyMessage,
                                Type = notificationType
                            },
                            areaName: "WindowArea",
                            onClick: OnClickAction);

                    }
                    catch (Exception e)
                    {

                    }
                }

                // Invalid licenses are explained by cause, in order: configured keys or floating
                // settings get the server message, then a broken installation, then a trial that
                // was never activated, and otherwise a generic license error. Save is disabled in
                // the first three cases; the last leaves it as it was.
                if (_versaNoteLicenseInfo.LicenseValid != true)
                {
                    if ((licenseKeys.PurchKey != null && licenseKeys.PurchKey != "") || (customerId != "" && adminLicenseFilePath != ""))
                    {
                        ShowFlyout("License Error", false, 3000, false, _versaNoteLicenseInfo.ResponseMessage);
                        SaveButtonEnabled = false;
                    }
                    else if (!HelperMethods.CheckForValidInstallation())
                    {
                        InstallErrorToast();
                        SaveButtonEnabled = false;
                    }
                    else if (VersaNoteLicenseManager.HasTrialBeenActivated(licenseKeys) == false)
                    {
                        _versaNoteLicenseInfo.ResponseMessage = "No active license found. To activate trial, open Versa Note in SolidWorks.";
                        ShowFlyout("No active license found. To activate trial, open Versa Note in SolidWorks.",false, 3000, false);
                        SaveButtonEnabled = false;
                    }
                    else
                    {
                        ShowFlyout("License Error",false, 3000, false, _versaNoteLicenseInfo.ResponseMessage);
                    }

                    // The license icons and message in settings describe fixed licenses only.
                    if (_settingsViewModel != null && licenseType == LicenseType_e.Fixed)
                    {
                        _settingsViewModel.ValidLicenseIcon = Visibility.Hidden;
                        _settingsViewModel.InvalidLicenseIcon = Visibility.Visible;
                        _settingsViewModel.LicenseMessage = _versaNoteLicenseInfo.ResponseMessage;
                    }
                }
                else
                {
                    if (_settingsViewModel != null && licenseType == LicenseType_e.Fixed)
                    {
                        _settingsViewModel.ValidLicenseIcon = Visibility.Visible;
                        _settingsViewModel.InvalidLicenseIcon = Visibility.Hidden;
                        _settingsViewModel.LicenseMessage = _versaNoteLicenseInfo.ResponseMessage;
                    }
                    SaveButtonEnabled = true;
                }

                if(SaveButtonEnabled == true)//else save button will never be enabled if template is licensed for Fixed
                {
                    try
                    {
                        // A usable license must still pass the tier and admin check against this
                        // template, which can turn save back off and show why.
                        LicenseTierandAdminStatus licenseTierandAdminStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, true, ref _versaNoteLicenseInfo, false);
                        SaveButtonEnabled = licenseTierandAdminStatus.Valid;
                        if (!licenseTierandAdminStatus.Valid)
                        {
                            ShowFlyout("Invalid Versa Note license. Save has been disabled.",
                                        false, 3000, false, licenseTierandAdminStatus.message);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowFlyout("An error occurred attempting to contact the license server", false, 3000, false, ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure above is reported as an error toast titled with the exception
                // message, with the inner exception's message as text when there is one.
                _notificationManager.Show(
                    new NotificationContent
                    {
                        Title = e.Message,
                        Message = e.InnerException?.Message,
                        Type = NotificationType.Error
                    },
                    areaName: "WindowArea");
            }
        }

        // Resolves the stored path, reads the template and always finishes by calling
        // InitViewModels. An empty path creates a new template marked for encryption. The sample
        // marker is redirected to Sample_Template.vnt beside the executing assembly. A missing
        // file falls back to a new template with a flyout and leaves the stored path unchanged. A
        // read-only file still loads, with a warning.
        private void LoadFromTemplate(bool showLoadSuccessMessage = false)
        {
            string templatePath = Properties.Settings.Default.StoredTemplatePath;
            // Cleared first, so no earlier template survives into the new load.
            _template = null;

            LoadingMessageVisible = Visibility.Visible;

            if (templatePath == "")//CREATE NEW TEMPLATE
            {
                _template = new Template();
                _template.TemplateID = NoteSerializer.GenerateID();
                _template.NoteSettings = new NoteSettings();
                _template.QRSettings = new QRSettings();
                _encrypt = true;
                InitViewModels();
                return;
            }
            else if (templatePath == "*LOAD_SAMPLE*")
            {
                templatePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Sample_Template.vnt";
            }
            else if (!File.Exists(templatePath))
            {
                templatePath = "";
                _template = new Template();
                _template.TemplateID = NoteSerializer.GenerateID();
                _template.NoteSettings = new NoteSettings();
                _template.QRSettings = new QRSettings();
                ShowFlyout("The specified template file could not be found",false, 3000, true);
                InitViewModels();
                return;
            }

            // The resolved path is saved before reading, so a sample load stores the full path of
            // the sample file.
            Properties.Settings.Default.StoredTemplatePath = templatePath;
            Properties.Settings.Default.Save();
            FileInfo tempFileInfo = new FileInfo(templatePath);
            if (tempFileInfo.IsReadOnly)
            {
                ShowFlyout("The specified template file is read-only.",false, 3000, true);
            }
  
            try
            {
                _template = NoteDeserializer.ReadXMLTemplate(templatePath);

                _swCustomProps = new BindableCollection<FieldItemModel>();
                // Each QR custom property becomes a field item; ModelProp picks the icon and
                // tooltip for a model property versus a drawing property.
                if (_template.QRSettings.QRCustomProp != null)
                {
                    foreach (QRCustomProp prop in _template.QRSettings.QRCustomProp)
                    {
                        string imagePath;
                        string toolTip;
                        if (prop.ModelProp == false)
                        {
                            imagePath = "/Views/Images/DwgIconSmall.png";
                            toolTip = "Drawing Custom Property";
                        }
                        else
                        {
                            imagePath = "/Views/Images/PartIconSmall.png";
                            toolTip = "Model Custom Property";
                        }

                        _swCustomProps.Add(new FieldItemModel { ItemText = prop.PropName, ItemType = Enums.FieldItemType_e.Custom, ModelProp = prop.ModelProp, IncludePropertyName = prop.IncludePropertyName, ImagePath = imagePath, IconToolTipText = toolTip });
                    }
                }

                if (_template.TemplateID == "9a9a9a9a") //new user, using sample template. Start chained tours on first note element.
                {
                    TourStarter.SampleTemplate = true;
                }

                if (showLoadSuccessMessage == true)
                {
                    ShowFlyout(StandardMessages.TemplateSaveLoadMessage(templatePath, "loaded"), false, 3000, true, "");
                }
            }
            catch (Exception e)
            {
                // A read failure shows the error and continues with a new empty template, so
                // InitViewModels below still has a template to work with.
                MessageBox.Show(e.Message, "Note Builder", MessageBoxButton.OK, MessageBoxImage.Error);
                _template = new Template();
                _template.TemplateID = NoteSerializer.GenerateID();
                _template.NoteSettings = new NoteSettings();
                _template.QRSettings = new QRSettings();
            }
            InitViewModels();
        }

        // Saves the editor, categories, settings and QR state to a template file, after first
        // applying pending drawing template edits from settings and QR. It asks for a file when no
        // path is set, when the current file is read-only (starting the dialog at that file), or
        // when a path is set and the template carries the fixed ID checked below. In that last
        // case a new ID is generated, the template is marked for encryption and the path is stored
        // in the registry. A cancelled dialog aborts with a flyout.
        public void ExecuteWriteToTemplate(object obj)
        {
            try
            {
                UsageInfo.IncrementUsageCounter(UsageInfo.UsageType_e.Admin, _applicationName);

                //save destinations for QR IMG, txt and csv from Settings VM
                //add them to the QR_Image viewmodel
                _settingsViewModel.AddUpdateDwgTemplateCommand.Execute(obj);

                _qrViewModel.UpdateDwgTemplateCommand.Execute(obj);

                _uiDirtyFlag = false;

               bool newTemplateCreated = false;
               bool templateSaveAsNew = false;
               string readOnlyPath = "";
               string generatedTemplateID = ""; //empty means no new template is being created

                if (_settingsViewModel.NoteTemplatePath != null && _settingsViewModel.NoteTemplatePath != "")
                {
                    FileInfo tempFileInfo = new FileInfo(_settingsViewModel.NoteTemplatePath);
                    if (tempFileInfo.IsReadOnly)
                    {
                        readOnlyPath = _settingsViewModel.NoteTemplatePath;
                        templateSaveAsNew = true;
                    }

                    //A new note-based template is being created in Admin App but has not been saved yet, and is not read-only
                    if (_template.TemplateID.ToLower() == "9a9a9a9a")
                    {
                        generatedTemplateID = NoteSerializer.GenerateID();
                        templateSaveAsNew = true;
                        _encrypt = true;
                        newTemplateCreated = true;
                    }
                }
                else
                {
                    templateSaveAsNew = true;
                }

                //if user hasn't written tempalte before, is creating a brand new template, or chose to write to a new file
                if (templateSaveAsNew == true)
                {
                    string path = HelperMethods.BrowseTemplatePath(BrowseMode_e.Save, "Versa Note Template (*.vnt)|*.vnt", "Specify Versa Note template file name and save location", readOnlyPath);
                    if (path != "")
                    {
                        _settingsViewModel.NoteTemplatePath = path; //dont save settings until after successful validation

                        if (generatedTemplateID != "")
                        {
                            _template.TemplateID = generatedTemplateID;//dont save changes until after successful validation

                            //save new template as default
                            HelperMethods.SetRegValue("Template Path", path);
                        }
                    }
                    else
                    {
                        ShowFlyout("Template save aborted!",false , 3000 ,true, "");
                        return;
                    }
                }

                if (_settingsViewModel.NoteTemplatePath != "")
                {
                    int duration = 3000;
                    List<string> symbolList = HelperMethods.GetSymbolList(EditorViewModel.SymbolLibrary);
                    // The message from WriteToTemplate is extended when categories exist and at
                    // least one note without a category is highlighted: the selection is cleared
                    // and the flyout stays 4000 ms instead of 3000.
                    string message = HelperMethods.WriteToTemplate(_template.TemplateID, EditorViewModel.Notes, symbolList, _categoriesViewModel, _settingsViewModel, _qrViewModel, Properties.Settings.Default.StoredTemplatePath, _versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier,  _encrypt, _template.Migrated, Settings.Default.SaveBackups);
                    EditorViewModel.RefreshList(true, true);
                    if (_categoriesViewModel.Categories.Count > 0)
                    {
                        if (EditorViewModel.HighlightNoCategoryAssigned() > 0) //empty category found, clear selection so user can see highlight more clearly
                        {
                            EditorViewModel.SelectedIndex = -1;
                            message += " At least one note has no category assigned";
                            duration = 4000;
                        }
                    }

                    ShowFlyout(message,false, duration, true);
                    
                    // The setup assistant toast follows only saves that generated a new template
                    // ID.
                    if (newTemplateCreated == true)
                    {
                        TourStarter.ShowSetupAssistToast();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Note Builder", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        // Result of a merge. noteSuccessCount counts notes added or brought back; noteMatchCount
        // counts checked notes that matched an existing note while under the limit; deletedNotes
        // holds incoming notes still marked deleted; importMessage is set only when the note limit
        // was hit.
        struct ImportData
        {
            public int noteSuccessCount;
            public int noteMatchCount;
            public BindableCollection<INoteModel> deletedNotes;
            public string importMessage;
        }

        // Merges checked incoming notes into the editor by NoteId and adds any newly referenced
        // categories. A matching note that is in the recycle bin is brought back; one that is not
        // is only counted as a match. A note with no match is appended as new. A null notes
        // collection returns an empty result.
        private ImportData ImportCategoriesAndNotes(ObservableCollection<CategoryModel> categories, ObservableCollection<INoteModel> notes, VersaNoteLicenseInfo versaNoteLicenseInfo)
        {
            ImportData import = new ImportData();
            EditorViewModel.SelectedCategoryID = "1"; //default to No Category
            List<CategoryModel> importCategories = new List<CategoryModel>();

            if (notes == null)//no notes found in template
            {
                return import;
            }

            //get Purchased license status before merging
            bool isPersonal = false;
            // The note limit is applied only when the tier is Personal. When it applies and the
            // editor already holds noteLimit notes, a matched note is not restored and only a
            // message is set.
            int noteLimit = versaNoteLicenseInfo.PurchasedLicenseInfo.NoteLimit;

            if(versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Personal)
            {
                isPersonal = true;
            }

            // Example: checked notes A and B, where A matches a deleted editor note and B is new,
            // give noteMatchCount 1 and noteSuccessCount 2; A is undeleted and B is appended.
            foreach (INoteModel noteCopy in notes)//merge notes
            {
                if (noteCopy.IsChecked)
                {
                    bool foundMatch = false;
                    //if note already exists
                    foreach (INoteModel originalNote in EditorViewModel.Notes)
                    {
                        if (originalNote.NoteId == noteCopy.NoteId)
                        {
                            foundMatch = true;

                            if(EditorViewModel.Notes.Count >= noteLimit && isPersonal == true)
                            {
                                import.importMessage = "You have reached the maximum note limit for your license.";
                            }

                            else
                            {
                                import.noteMatchCount++;
                                if (originalNote.IsDeleted)//originalNote has been deleted
                                {
                                    originalNote.IsDeleted = false;//move it out of recycle bin
                                    originalNote.NewItem = true;//ensure it is recolored
                                    import.noteSuccessCount++;
                                    noteCopy.IsDeleted = false;//prevent copy from being moved to the recycle bin list
                                    break;
                                }
                            }
                        }
                    }

                    if (foundMatch == false) //originalNote is not present in list of notes
                    {
                        noteCopy.IsDeleted = false;
                        noteCopy.NewItem = true;
                        EditorViewModel.Notes.Add(noteCopy);
                        noteCopy.IsDeleted = false;
                        import.noteSuccessCount++;
                        GetImportedCategories(noteCopy, ref importCategories);
                    }
                }
            }

            import.deletedNotes = new BindableCollection<INoteModel>();
            // Unchecked recycle-bin notes keep their deleted flag and so stay in this list;
            // restored copies had the flag cleared above.
            foreach (INoteModel noteCopy in notes)
            {
                if (noteCopy.IsDeleted == true)
                {
                    import.deletedNotes.Add(noteCopy);
                }
            }

            // Categories from new notes are added only when no existing category has the same ID.
            foreach (CategoryModel categoryCopy in importCategories)//merge categories
            {
                bool foundMatch = false; //reset for each item in categories list

                foreach (CategoryModel originalCategory in _categoriesViewModel.Categories)
                {
                    if (originalCategory.CategoryID == categoryCopy.CategoryID)
                    {
                        foundMatch = true;
                    }
                }
                if (foundMatch == false)
                {
                    _categoriesViewModel.Categories.Add(categoryCopy);
                }

            }

            //if template is empty, switch to editor tab
            if (import.noteSuccessCount > 0)
            {
                CurrentChildView = EditorViewModel;
                EditorRadioChecked = true;
            }
            // Editor filters, note categories and settings are refreshed even when nothing was
            // merged.
            EditorViewModel.UpdateFilterCategories(_categoriesViewModel.Categories);
            EditorViewModel.UpdateNoteCategories(_categoriesViewModel.Categories);
            _settingsViewModel.Categories = _categoriesViewModel.Categories;
            EditorViewModel.RefreshList(false, false);

            return import;
        }

        // Works in two passes. Checked recycle-bin notes are removed from the editor by NoteId and
        // their IDs recorded; then the recycle-bin list is walked backwards, so RemoveAt does not
        // shift entries still to be checked. A checked note with no editor match stays in the
        // recycle bin.
        private void DestroyRecycleBinNotes()
        {
            BindableCollection<INoteModel> recycleBinNotes = _restoreViewModel.ImportedNotes;
            List<string> destroyedNoteIDs = new List<string>();

            for (int i = 0; i < recycleBinNotes.Count; i++)
            {
                if (recycleBinNotes[i].IsChecked)
                {
                    for (int k = 0; k < EditorViewModel.Notes.Count; k++)
                    {
                        if (EditorViewModel.Notes[k].NoteId == recycleBinNotes[i].NoteId)
                        {
                            EditorViewModel.Notes.RemoveAt(k);
                            destroyedNoteIDs.Add(recycleBinNotes[i].NoteId);
                            break;
                        }
                    }
                }
            }
            for (int k = recycleBinNotes.Count - 1; k >= 0; k--)
            {
                if (destroyedNoteIDs.Contains(recycleBinNotes[k].NoteId))
                {
                    recycleBinNotes.RemoveAt(k);
                }
            }
            // The restore view model is rebuilt around the trimmed list.
            _restoreViewModel = new ImportViewModel(_events, DisplayMode_e.Restore, recycleBinNotes, _categoriesViewModel.GetCategoryList(), _template, _versaNoteLicenseInfo, _settingsViewModel.NoteTemplatePath);
        }

        //compare importNote.Categories against existing importCategories and return the full list
        private void GetImportedCategories(INoteModel importNote, ref List<CategoryModel> importCategories)
        {
            // Notes without categories add nothing. A category is collected only when it is
            // assigned and not already in the list by ID, so notes that share a category add it
            // once.
            if (importNote.Categories != null)
            {
                foreach (CategoryModel imptCategory in importNote.Categories)
                {
                    bool foundMatch = false;
                    foreach (CategoryModel originalCategory in importCategories)
                    {
                        if (originalCategory.CategoryID == imptCategory.CategoryID)
                        {
                            foundMatch = true;
                        }
                    }

                    if (!foundMatch && imptCategory.IsAssigned == true) //masterCategoriesList does not contain the assigned category
                    {
                        importCategories.Add(imptCategory);
                    }

                }
            }
        }

        // Single entry point for the flyout. A non-empty details string shows the help icon, and
        // autoClose false shows the close button. A yes/no question forces auto close off and
        // shows the confirmation buttons; for example, a question with yesNoconfirmation true,
        // autoClose true and empty details hides the close button and help icon, then turns auto
        // close off and shows Yes and No.
        public void ShowFlyout(string flyoutMessage, bool yesNoconfirmation, int flyoutDuration = 3000, bool autoClose = true, string details = "")
        {
            Visibility showCloseButton = Visibility.Hidden;
            if (autoClose == false)
            {
                showCloseButton = Visibility.Visible;
            }

            Visibility helpIcon = Visibility.Hidden;
            if(details != "")
            {
                helpIcon = Visibility.Visible;
            }

            FlyoutMessage = flyoutMessage;
            FlyoutDuration = flyoutDuration;
            FlyoutAutoClose = autoClose;
            FlyoutShowCloseButton = showCloseButton;
            FlyoutShowHelpIcon = helpIcon;
            FlyoutMessageDetails = details;

            ShowFlyoutConfirmation = Visibility.Hidden;
            if (yesNoconfirmation == true)
            {
                FlyoutAutoClose = false;
                ShowFlyoutConfirmation = Visibility.Visible;
            }
            NotificationFlyoutOpen = true;
        }


        // An error toast that stays up for up to one hour; clicking it opens the repair steps page
        // in the default browser.
        private void InstallErrorToast()
        {
            Action OnClickAction = new Action(() =>
            {
                Process.Start("https://support.example/versa-note-manual-registration/");
            });

            _notificationManager.Show(
                new NotificationContent
                {
                    Title = "Installation Error",
                    Message = "An error occurred during Versa Note installation. Click here to view repair steps.",
                    Type = NotificationType.Error
                },
                expirationTime: new TimeSpan(1, 0, 0),
                areaName: "WindowArea",
                onClick: OnClickAction);
        }

        // Only a real close does anything beyond the base call. Floating licenses release their
        // lease on a background task that is not awaited and swallows errors, so closing does not
        // wait on the license server.
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            if (close == false) { return; }

            if (_template.FixedLicense == false)
            {
                Task.Run(async () =>
                {
                    //to prevent floating licenses from sitting open until the lease times out, pass negaitve response to the controller asking it to release the lease
                    try
                    {
                        await _licenseManager.ReleaseLeaseAsync(_versaNoteLicenseInfo);
                    }
                    catch { }
                });
            }
        }

    }
}
