/*
 * Backs a tab that lists notes for selection. In Import mode the user browses to a .vnt or .vntbak
 * template or an .xlsx sheet; in Restore mode the notes passed to the constructor are listed. A
 * successful browse replaces ImportedNotes, ImportedCategories, the source template id and
 * TemplatePath, and a failed read shows a flyout and keeps them. The commands check or uncheck all
 * notes or publish events through the aggregator, so the actual merge, restore or destroy is done
 * by whoever handles those events.
 */
using Caliburn.Micro;
using DrawingNotesXML;
using Enums;
using ExceLTemplate;
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using VersaNoteLicense;

namespace NoteBuilder.ViewModels
{
    /// <summary>
    /// The Import tab (notes of another template or of an Excel import sheet) and, in Restore
    /// mode, the recycle bin. Checked notes are merged into the editor by the shell.
    /// </summary>
    public class ImportViewModel : ViewModelBase
    {
        private IEventAggregator _events;
        private DisplayMode_e _displayMode;
        private BindableCollection<INoteModel> _importedNotes;
        private BindableCollection<CategoryModel> _importedCategories = new BindableCollection<CategoryModel>();
        private List<Category> _existingCategories;
        private VersaNoteLicenseInfo _versaNoteLicenseInfo;
        private string _templatePath;
        /// <summary>
        /// Starts empty, so an import sent before any browse has read a template id has false as
        /// its first ImportEvent argument.
        /// </summary>
        private string _importedTemplateID = "";
        private CharacterCasing _characterCasing = CharacterCasing.Upper;

        public ImportViewModel(IEventAggregator events, DisplayMode_e displayMode, BindableCollection<INoteModel> notes, List<Category> existingCategories, Template template, VersaNoteLicenseInfo versaNoteLicenseInfo, string templatePath)
        {
            _events = events;
            _displayMode = displayMode;
            // A null notes list becomes an empty collection so that Any and foreach over
            // ImportedNotes do not throw.
            _importedNotes = notes ?? new BindableCollection<INoteModel>();
            _existingCategories = existingCategories;
            _versaNoteLicenseInfo = versaNoteLicenseInfo;
            _templatePath = templatePath;
            // Casing stays Upper when the template or its NoteSettings is null; only an explicit
            // AutoCapitalize of false gives Normal.
            if (template?.NoteSettings != null && !template.NoteSettings.AutoCapitalize)
            {
                _characterCasing = CharacterCasing.Normal;
            }
            if (template?.Category != null)
            {
                _importedCategories = HelperMethods.PopulateCategoryModel(template.Category);
            }

            BrowseTemplateCommand = new ViewModelCommand(ExecuteBrowseTemplate);
            BrowseExcelCommand = new ViewModelCommand(ExecuteBrowseExcel);
            ImportCommand = new ViewModelCommand(ExecuteImport);
            // Destroy only publishes a confirmation request; nothing is removed here.
            DestroyCommand = new ViewModelCommand(o => _events.PublishOnUIThreadAsync(new ConfirmDestroyEvent()));
            SelectAllCommand = new ViewModelCommand(o => SetAllChecked(true));
            SelectNoneCommand = new ViewModelCommand(o => SetAllChecked(false));
        }

        public ICommand BrowseTemplateCommand { get; }
        public ICommand BrowseExcelCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand DestroyCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand SelectNoneCommand { get; }

        /// <summary>
        /// The editor that imported notes join, so their later edits mark the template changed.
        /// </summary>
        public EditorViewModel EditorViewModel { get; set; }

        public bool RestoreMode
        {
            get { return _displayMode == DisplayMode_e.Restore; }
        }

        public string ImportButtonText
        {
            get { return RestoreMode ? "Restore" : "Import"; }
        }

        public BindableCollection<INoteModel> ImportedNotes
        {
            get { return _importedNotes; }
            set { _importedNotes = value; OnPropertyChanged(nameof(ImportedNotes)); }
        }

        public BindableCollection<CategoryModel> ImportedCategories
        {
            get { return _importedCategories; }
            set { _importedCategories = value; OnPropertyChanged(nameof(ImportedCategories)); }
        }

        public string TemplatePath
        {
            get { return _templatePath; }
            set { _templatePath = value; OnPropertyChanged(nameof(TemplatePath)); }
        }

        public CharacterCasing CharacterCasing
        {
            get { return _characterCasing; }
            set
            {
                _characterCasing = value;
                // Only notes already listed get the new casing; a later template browse passes the
                // current casing to ParseNotes, while Excel parsing takes no casing argument.
                foreach (INoteModel note in ImportedNotes)
                {
                    note.CharacterCasing = value;
                }
                OnPropertyChanged(nameof(CharacterCasing));
            }
        }

        /// <summary>
        /// Lists the live notes of another template file.
        /// </summary>
        private void ExecuteBrowseTemplate(object obj)
        {
            string path = HelperMethods.BrowseTemplatePath(BrowseMode_e.DwgTemplate, "Versa Note Template (*.vnt)|*.vnt|Versa Note Template Backup Files (*.vntbak)|*.vntbak", "Select Note template to import from");
            // An empty path returns with the current list, categories and path left unchanged.
            if (path == "")
            {
                return;
            }
            try
            {
                Template template = NoteDeserializer.ReadXMLTemplate(path);
                // ParseNotes takes the columns by ref, so a null local is passed and whatever
                // comes back is discarded.
                NotesColumns notesColumns = null;
                // If the read or the parse throws, the catch shows a flyout and the earlier notes,
                // categories, id and path stay in place.
                ImportedNotes = HelperMethods.ParseNotes(EditorViewModel, template, ref notesColumns, DisplayMode_e.Import, CharacterCasing);
                ImportedCategories = template.Category != null ? HelperMethods.PopulateCategoryModel(template.Category) : new BindableCollection<CategoryModel>();
                _importedTemplateID = template.TemplateID;
                TemplatePath = path;
            }
            catch (Exception e)
            {
                _events.PublishOnUIThreadAsync(new ShowFlyoutEvent("The selected template could not be read.", e.Message));
            }
        }

        /// <summary>
        /// Lists the notes of an Excel import sheet (first worksheet; a second worksheet holds
        /// the categories of a migrated template).
        /// </summary>
        private void ExecuteBrowseExcel(object obj)
        {
            string path = HelperMethods.BrowseTemplatePath(BrowseMode_e.DwgTemplate, "Excel Workbook (*.xlsx)|*.xlsx", "Select Excel note import file");
            if (path == "")
            {
                return;
            }
            try
            {
                DataTable notesTable = ExcelTemplate.ReadWorksheet(path, 0);
                // Worksheet 0 holds the notes and worksheet 1 the categories; both tables go to
                // ParseNotesFromExcel, which also returns the source template id.
                DataTable categoryTable = ExcelTemplate.ReadWorksheet(path, 1);
                // A null table or one with no rows shows a flyout and keeps the previous list.
                if (notesTable == null || notesTable.Rows.Count == 0)
                {
                    _events.PublishOnUIThreadAsync(new ShowFlyoutEvent("The selected file contains no notes.", ""));
                    return;
                }
                ImportedNotes = HelperMethods.ParseNotesFromExcel(notesTable, _existingCategories, out string templateID, out bool migrateData, categoryTable);
                BindableCollection<CategoryModel> categories = new BindableCollection<CategoryModel>();
                // Collects categories from the parsed notes and keeps the first of each
                // CategoryID: notes with categories A,B and B,C give A, B, C. Notes whose
                // Categories is null are skipped.
                foreach (INoteModel note in ImportedNotes.Where(n => n.Categories != null))
                {
                    categories.AddRange(note.Categories.Where(c => !categories.Any(x => x.CategoryID == c.CategoryID)));
                }
                ImportedCategories = categories;
                _importedTemplateID = templateID;
                TemplatePath = path;
            }
            catch (IOException)
            {
                _events.PublishOnUIThreadAsync(new ExcelFileOpenEvent());
            }
            catch (Exception e)
            {
                _events.PublishOnUIThreadAsync(new ShowFlyoutEvent("The selected file could not be read.", e.Message));
            }
        }

        private void ExecuteImport(object obj)
        {
            // With nothing checked, the command returns without publishing an event or showing a
            // message.
            if (!ImportedNotes.Any(n => n.IsChecked))
            {
                return;
            }
            if (RestoreMode)
            {
                _events.PublishOnUIThreadAsync(new RestoreEvent());
            }
            else
            {
                // The first argument is true only when categories are listed and a template id is
                // known; an Excel sheet with categories but an empty id gives false along with
                // that empty id.
                _events.PublishOnUIThreadAsync(new ImportEvent(ImportedCategories.Count > 0 && !string.IsNullOrEmpty(_importedTemplateID), _importedTemplateID));
            }
        }

        /// <summary>
        /// Works on the current ImportedNotes only, so checks made before a new browse are lost
        /// when the list is replaced.
        /// </summary>
        private void SetAllChecked(bool isChecked)
        {
            foreach (INoteModel note in ImportedNotes)
            {
                note.IsChecked = isChecked;
            }
        }
    }
}
