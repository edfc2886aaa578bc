/*
 * Static helpers for the note template editor. They turn a stored Template, or the rows of an
 * Excel import table, into editor note models, and write those models back out as a template file
 * or a CSV export. Each note spreads over nine fixed slots, with text at even positions and
 * drop-down fields at odd ones. PopulateNoteXML writes that layout and PopulateNoteValues reads it
 * back. RefreshNoteModelVisibilities then works out which slots are shown, editable or cleared, so
 * it must run after values and categories are filled. Settings live in application settings and
 * the current user's registry.
 */
using DrawingNotes.Notes;
using DrawingNotesXML;
using ExceLTemplate;
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using NoteBuilder.ViewModels;
using Notification.Wpf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using Microsoft.Win32;
using VersaNoteLicense;
using Window = System.Windows.Window;
using Analytics;
using System.Collections.ObjectModel;
using CheckVersion;

namespace NoteBuilder
{
    /// <summary>
    /// Every member is static. Apart from the notification manager field, state lives in
    /// application settings, the registry and the models that callers pass in.
    /// </summary>
    public static class HelperMethods
    {
        public const string SAMPLE_ID = "9a9a9a9a";
        /// <summary>
        /// Paths to image resources inside the application, assigned to FieldItemModel.ImagePath.
        /// Of these three, only the system icon is used by the methods in this class, for link
        /// options and system properties.
        /// </summary>
        public const string DWGICONPATH = "/Views/Images/DwgIconSmall.png";
        public const string MODELICONPATH = "/Views/Images/PartIconSmall.png";
        public const string SYSTEMICONPATH = "/Views/Images/GearIconSmall.png";
        public const string VNT_PATH = "Template Path";
        /// <summary>
        /// The application name. CheckForUpdates passes it to the installed-version lookup and to
        /// the three usage counters.
        /// </summary>
        public const string APPNAME = "Versa Note";
        public const string RECENT_SYMBOLS = "Recent Symbols";
        public const string ADMIN_KEY_PATH = "AdminLicenseFile";
        public const string PREFER_ADMIN_KEY = "PreferAdmin";
        public const string SAVE_BACKUPS_KEY = "SaveBackups";
        public const string WRAP_TEXT_KEY = "WrapText";

        private const string UPDATEMESSAGECOUNTKEY = "UpdateDismissCount";
        /// <summary>
        /// Created once, when the class is first used, and then shared by every caller.
        /// </summary>
        private static readonly NotificationManager _notificationManager = new NotificationManager(null);

        /// <summary>
        /// Link entries come in two forms. The menu text is a prefix, a property name and ")", and
        /// the link code is a code prefix, the name and "&gt;". GetBomLinkCode and GetChildLinkCode
        /// turn the first form into the second.
        /// </summary>
        public const string ASSY_COMP_PROP_PREFIX = "Link Assy Child Property (";
        public const string ASSY_COMP_PROP_CODE_PREFIX = "<COMP:?/PROP:";
        public const string LINK_BOM_ITEM_PREFIX = "Linked BOM Item (";
        public const string LINK_BOM_ITEM_CODE_PREFIX = "<BOM_ITEM_#:";
        /// <summary>
        /// In the menu text this wildcard stands for any property. The code builders turn it into
        /// "?".
        /// </summary>
        public const string LINK_ANY = "*ANY*";
        public const string LINK_ITEM_SUFFIX = ")";
        public const string LINK_CODE_SUFFIX = ">";


        //**** BEGIN HELPER SYSTEM PROPERTIES ***
        //summary props
        public const string SW_SUMMARY_AUTHOR = "SW-Author(Author)";
        /// <summary>
        /// Each display string repeats the property name in the form "SW-Name(Name)".
        /// ReturnSystemProperties lists all eleven of these constants as System items, in
        /// declaration order.
        /// </summary>
        public const string SW_SUMMARY_COMMENT = "SW-Comments(Comments)";
        public const string SW_SUMMARY_CREATEDDATE = "SW-Created Date(Created Date)";
        public const string SW_SUMMARY_KEYWORDS = "SW-Keywords(Keywords)";
        public const string SW_SUMMARY_SAVEDBY = "SW-Last Saved By(Last Saved By)";
        public const string SW_SUMMARY_SAVEDATE = "SW-Last Saved Date(Last Saved Date)";
        public const string SW_SUMMARY_SUBJECT = "SW-Subject(Subject)";
        public const string SW_SUMMARY_TITLE = "SW-Title(Title)";
        //doc props
        public const string SW_DWGPATH = "SW-Folder Name(Folder Name)";
        public const string SW_DWGFILENAME = "SW-File Name(File Name)";
        public const string SW_TOTALSHEETS = "SW-Total Sheets(Total Sheets)";
        //**** END SYSTEM PROPERTIES ***

        //**** BEGIN HELPER SYSTEM PROPERTIES ***
        //summary props  
        public const string SW_SUMMARY_AUTHOR_QR = "Author: Bruce Wayne";
        /// <summary>
        /// Example values, one for each system property above. Each is named with the same stem
        /// plus _QR.
        /// </summary>
        public const string SW_SUMMARY_COMMENT_QR = "New Batarang concept design";
        public const string SW_SUMMARY_CREATEDDATE_QR = "1939-02-19";
        public const string SW_SUMMARY_KEYWORDS_QR = "Gotham, Dark Knight";
        public const string SW_SUMMARY_SAVEDBY_QR = "Alfred Pennyworth";
        public const string SW_SUMMARY_SAVEDATE_QR = "1979-02-19";
        public const string SW_SUMMARY_SUBJECT_QR = "Batarang Handle Drawing";
        public const string SW_SUMMARY_TITLE_QR = "Batarang Handle";
        //doc props       
        public const string SW_DWGPATH_QR = "C:\\BatVault\\Weapons";
        public const string SW_DWGFILENAME_QR = "Batarang_Handle.slddwg";
        public const string SW_TOTALSHEETS_QR = "Sheet Count: 1";
        //**** END SYSTEM PROPERTIES ***


        //**** BEGIN GTOL PROPERTIES ***
        public const string GTOL_ANGULARITY = "<GGTOL-ANGULAR>";
        /// <summary>
        /// Each GTol code is paired with an image resource. ReturnGTolItems lists all sixteen with
        /// display names, in an order that differs from the order declared here.
        /// </summary>
        public const string GTOL_ANGULARITY_IMAGE = "/Views/Images/GTol_Angularity.png";
        public const string GTOL_AXIS = "<GGTOL-AXIS>";
        public const string GTOL_AXIS_IMAGE = "/Views/Images/GTol_Axis.png";
        public const string GTOL_ROUNDNESS = "<GGTOL-CIRC>";
        public const string GTOL_ROUNDNESS_IMAGE = "/Views/Images/GTol_Roundness.png";
        public const string GTOL_CONCENTRICITY = "<GGTOL-CONC>";
        public const string GTOL_CONCENTRICITY_IMAGE = "/Views/Images/GTol_Concentricity.png";
        public const string GTOL_CYLINDRICITY = "<GGTOL-CYL>";
        public const string GTOL_CYLINDRICITY_IMAGE = "/Views/Images/GTol_Cylindricity.png";
        public const string GTOL_FLATNESS = "<GGTOL-FLAT>";
        public const string GTOL_FLATNESS_IMAGE = "/Views/Images/GTol_Flatness.png";
        public const string GTOL_LONG = "<GGTOL-LONG>";
        public const string GTOL_LONG_IMAGE = "/Views/Images/GTol_Long.png";
        public const string GTOL_LINEPROFILE = "<GGTOL-LPROF>";
        public const string GTOL_LINEPROFILE_IMAGE = "/Views/Images/GTol_ProfileLine.png";
        public const string GTOL_PARALELLISM = "<GGTOL-PARA>";
        public const string GTOL_PARALELLISM_IMAGE = "/Views/Images/GTol_Parallelism.png";
        public const string GTOL_PERPENDICULARITY = "<GGTOL-PERP>";
        public const string GTOL_PERPENDICULARITY_IMAGE = "/Views/Images/GTol_Perpendicularity.png";
        public const string GTOL_POSITION = "<GGTOL-POSI>";
        public const string GTOL_POSITION_IMAGE = "/Views/Images/GTol_Position.png";
        public const string GTOL_SURFPROFILE = "<GGTOL-SPROF>";
        public const string GTOL_SURFPROFILE_IMAGE = "/Views/Images/GTol_ProfileSurf.png";
        public const string GTOL_RUNOUT = "<GGTOL-SRUN>";
        public const string GTOL_RUNOUT_IMAGE = "/Views/Images/GTol_Runout.png";
        public const string GTOL_STRAIGHTNESS = "<GGTOL-STRAIGHT>";
        public const string GTOL_STRAIGHTNESS_IMAGE = "/Views/Images/GTol_Straightness.png";
        public const string GTOL_SYMMETRY = "<GGTOL-SYMMETRY>";
        public const string GTOL_SYMMETRY_IMAGE = "/Views/Images/GTol_Symmetry.png";
        public const string GTOL_TOTALRUNOUT = "<GGTOL-TRUN>";
        public const string GTOL_TOTALRUNOUT_IMAGE = "/Views/Images/GTol_TotalRunout.png";
        //**** END GTOL PROPERTIES ***


        //**** BEGIN SYMBOL PROPERTIES ***  
        public const string SYMBOL_INSP_BOX = "<INSP-IBN>";
        /// <summary>
        /// This code and the font-size code below hold an opening part and a closing part around
        /// the sample text XYZ. The others are single codes.
        /// </summary>
        public const string SYMBOL_INSP_OUTLINE = "<INSP>XYZ</INSP>";
        public const string SYMBOL_INSP_BOX_IMAGE = "/Views/Images/Inspection.png";
        public const string SYMBOL_INSP_BOX2 = "<INSP-IBP>";
        public const string SYMBOL_INSP_BOX2_IMAGE = "/Views/Images/Inspection2.png";
        public const string SYMBOL_CL = "<MOD-CL>";
        public const string SYMBOL_CL_IMAGE = "/Views/Images/Centerline.png";
        public const string SYMBO_DIA = "<MOD-DIAM>";
        public const string SYMBO_DIA_IMAGE = "/Views/Images/Diameter.png";
        public const string SYMBOL_FONTSIZE = "<FONTSIZE=75%>XYZ<FONTSIZE=100%>";
        public const string SYMBOL_FONTSIZE_IMAGE = "/Views/Images/FontSize.png";
        //**** END SYMBOL PROPERTIES ***  

        #region HELPER METHODS
        public static string BrowseFolder()
        {
            // The dialog result is not checked. A cancelled dialog leaves SelectedPath empty,
            // which is not rooted, so the method returns "".
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowDialog();

            if (Path.IsPathRooted(dialog.SelectedPath))
            {
                return dialog.SelectedPath;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Open and DwgTemplate use an open dialog, while Save and Unknown use a save dialog. A
        /// cancelled or relative result gives "".
        /// </summary>
        public static string BrowseTemplatePath(Enums.BrowseMode_e browseMode, string filterText, string titleText, string initPath = "")
        {
            // Stays "" when browseMode matches neither branch, and the rooted-path test below
            // keeps it that way.
            String outPath = "";
            if (browseMode == Enums.BrowseMode_e.Open || browseMode == Enums.BrowseMode_e.DwgTemplate)
            {
                var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = filterText;
                dialog.Title = titleText;
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes, so later relative paths are not affected by the user's browsing.
                dialog.RestoreDirectory = true;
                // initPath is used as a starting folder only for the open dialog. The save branch
                // below takes just its file name.
                if (initPath != "")
                {
                    dialog.InitialDirectory = initPath;
                }

                dialog.ShowDialog();
                // A cancelled open dialog leaves FileName as "", which fails the rooted test
                // below.
                outPath = dialog.FileName;
            }
            else if (browseMode == Enums.BrowseMode_e.Save || browseMode == Enums.BrowseMode_e.Unknown)
            {
                var dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.Filter = filterText;
                dialog.Title = titleText;
                dialog.RestoreDirectory = true;

                var saveName = "";
                if (initPath != "")
                {
                    // Only the file name of initPath is used, so the save dialog does not open in
                    // that folder.
                    saveName = new FileInfo(initPath).Name;
                }
                // Preselects the suggested name. ExportNotesToCsv relies on this to offer a
                // timestamped file name.
                dialog.FileName = saveName;

                dialog.ShowDialog();
                outPath = dialog.FileName;
            }

            // A relative or empty path from either dialog is treated as a cancel, and "" is
            // returned.
            if (Path.IsPathRooted(outPath))
            {
                // Only normal open and save paths are remembered as the stored template path.
                // Drawing-template picks and exports are not.
                if (browseMode != Enums.BrowseMode_e.DwgTemplate && browseMode != Enums.BrowseMode_e.Unknown)
                {
                    // Saving right away persists the path even if the caller later fails to write
                    // the file.
                    Properties.Settings.Default.StoredTemplatePath = outPath;
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                outPath = "";
            }

            return outPath;
        }

        /// <summary>
        /// Runs fire-and-forget. Every failure, including network errors, is swallowed, so no check
        /// ever reaches the user as an error.
        /// </summary>
        public static async void CheckForUpdates(IEventAggregator events, bool manualCheck = false)
        {
            try
            {
                // The installed version is read first. The awaited lookup below is the only
                // network call, and its failures end up in the catch at the bottom, because an
                // async void method cannot pass exceptions to its caller.
                var currentVersion = VersionChecker.FindInstalledVersion(APPNAME);
                var latestVersion = await VersionChecker.GetLatestVersion();

                // Example of the combined counter: 3 template loads, 1 macro launch and 1 editor
                // launch add up to 5, which shows a prompt. A total of 6 does not, unless the
                // check is manual.
                int useCount = Analytics.UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.TemplateLoaded, APPNAME);
                useCount += Analytics.UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.MacroLaunch, APPNAME);
                useCount += Analytics.UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.EditorLaunch, APPNAME);

                // An empty latest version means the lookup failed. Nothing is shown, even for a
                // manual check.
                if (latestVersion != "")
                {
                    // Patch numbers are ignored, so a patch-only release never triggers a prompt.
                    if (VersionChecker.GetVersionWithoutPatch(currentVersion) < VersionChecker.GetVersionWithoutPatch(latestVersion))
                    {
                        // Automatic prompts appear only when the combined count of template loads,
                        // macro launches and editor launches is a multiple of 5 (0, 5, 10 and so
                        // on). A manual check always reports.
                        if (useCount % 5 == 0 || manualCheck)
                        {
                            // Runs only if the toast handler invokes it. It opens the release
                            // notes page through the shell.
                            Action updateAction = () =>
                            {
                                Process.Start("https://vendor.example/versa-note-release-notes");
                            };
                            // The event is published on the UI thread so that the toast can be
                            // created from this background continuation. updateAction travels with
                            // the event.
                            events.PublishOnUIThreadAsync(new ShowToastEvent("Versa Note Update Available", NotificationType.Information, "A new version of Versa Note is available! Click for more information.", updateAction));
                        }
                    }
                    else
                    {
                        // When no newer version is found, only a manual check tells the user.
                        // Automatic checks stay silent.
                        if (manualCheck)
                        {
                           events.PublishOnUIThreadAsync(new ShowToastEvent("Versa Note is up to date", NotificationType.Information));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        public static bool CheckForValidInstallation()
        {
            // Installation is detected only by this CLSID key in the 64-bit HKCR view.
            var myRegKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64).OpenSubKey("CLSID" + "\\" + "{BB75C0FD-3720-45E5-8B80-2ACB34900F7E}", false);

            // OpenSubKey returns null when the key is absent. The opened key is used only for this
            // null test.
            if (myRegKey == null) //not installed
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: "Linked BOM Item (*ANY*)" gives "&lt;BOM_ITEM_#:?&gt;", and "Linked BOM Item
        /// (ITEM NO.)" gives "&lt;BOM_ITEM_#:ITEM NO.&gt;".
        /// </summary>
        public static string GetBomLinkCode(string linkMenuText)
        {
            // The code is built as prefix, then the name or "?", then ">". The literal ">" below
            // equals LINK_CODE_SUFFIX.
            string linkCode;
            linkCode = LINK_BOM_ITEM_CODE_PREFIX;
            //SW-BOM Property(PART NO.)
            string propName = GetPropNameFromLinkText(linkMenuText);
            // The wildcard is matched exactly after the prefix is stripped. So only the exact
            // "*ANY*" entry that AddLinkOptionsToSwPropertyList builds becomes "?".
            if (propName == LINK_ANY)
            {
                linkCode += "?";
            }
            else
            {
                linkCode += propName;
            }
            linkCode += ">";
            return linkCode;
        }

        /// <summary>
        /// Example: "Link Assy Child Property (*ANY*)" gives "&lt;COMP:?/PROP:?&gt;".
        /// </summary>
        public static string GetChildLinkCode(string linkMenuText)
        {
            // The component part of the assembly code is already "?" in the prefix constant. Only
            // the property part changes.
            string linkCode;
            linkCode = ASSY_COMP_PROP_CODE_PREFIX;
            //SW-BOM Property(PART NO.)
            string propName = GetPropNameFromLinkText(linkMenuText);
            // Example with a named property: "Link Assy Child Property (PART NUMBER)" gives
            // "<COMP:?/PROP:PART NUMBER>".
            if (propName == LINK_ANY)
            {
                linkCode += "?";
            }
            else
            {
                linkCode += propName;
            }
            linkCode += ">";
            return linkCode;
        }

        /// <summary>
        /// Strips the menu prefix and the closing character. Example: "Linked BOM Item (PART
        /// NUMBER)" gives "PART NUMBER". The input must end with the one-character suffix.
        /// </summary>
        public static string GetPropNameFromLinkText(string linkMenuText)
        {
            string propName = linkMenuText;
            // Both prefixes are removed wherever they occur, so one method serves BOM and assembly
            // menu text. Text that has neither prefix only loses its last character.
            propName = propName.Replace(ASSY_COMP_PROP_PREFIX, "");
            propName = propName.Replace(LINK_BOM_ITEM_PREFIX, "");
            // An empty string at this point makes Substring throw ArgumentOutOfRangeException,
            // because the length argument becomes -1.
            propName = propName.Substring(0, propName.Length - 1);
            return propName;
        }

        /// <summary>
        /// Order of the list: BOM links (any, item number, part number, then one per model
        /// property), then assembly links (any, then one per model property), then the original
        /// properties. Only ModelProp entries get link variants.
        /// </summary>
        public static BindableCollection<FieldItemModel> AddLinkOptionsToSwPropertyList(BindableCollection<FieldItemModel> swCustomProps)
        {
            BindableCollection<FieldItemModel> combinedList = new BindableCollection<FieldItemModel>();
            // The three fixed BOM entries carry the "System Property" tooltip. The per-property
            // BOM and assembly entries added in the loops get no tooltip.
            combinedList.Add(new FieldItemModel() { ItemText = LINK_BOM_ITEM_PREFIX + LINK_ANY + LINK_ITEM_SUFFIX,ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            combinedList.Add(new FieldItemModel() { ItemText = LINK_BOM_ITEM_PREFIX + "ITEM NO." + LINK_ITEM_SUFFIX, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            combinedList.Add(new FieldItemModel() { ItemText = LINK_BOM_ITEM_PREFIX + "PART NUMBER" + LINK_ITEM_SUFFIX, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });

            // The list is walked twice so that every BOM variant comes before the assembly block.
            // Example: properties A (model) and B (not model) give BOM ANY, ITEM NO., PART NUMBER,
            // BOM A, Assy ANY, Assy A, A, B, which is eight entries.
            foreach (FieldItemModel fim in swCustomProps)
            {
                if (fim.ModelProp)
                {
                    FieldItemModel bitem = new FieldItemModel()
                    {
                        ImagePath = HelperMethods.SYSTEMICONPATH,
                        ItemText = LINK_BOM_ITEM_PREFIX + fim.ItemText + LINK_ITEM_SUFFIX,
                        ItemType = Enums.FieldItemType_e.System
                    };
                    combinedList.Add(bitem);
                }
            }
            combinedList.Add(new FieldItemModel() { ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "Assembly Component Property", ItemText = ASSY_COMP_PROP_PREFIX + LINK_ANY + LINK_ITEM_SUFFIX, ItemType = Enums.FieldItemType_e.System });
            foreach (FieldItemModel fim in swCustomProps)
            {
                if (fim.ModelProp)
                {
                    FieldItemModel citem = new FieldItemModel()
                    {
                        ImagePath = HelperMethods.SYSTEMICONPATH,
                        ItemText = ASSY_COMP_PROP_PREFIX + fim.ItemText + LINK_ITEM_SUFFIX,
                        ItemType = Enums.FieldItemType_e.System
                    };
                    combinedList.Add(citem);
                }
            }
            // Every original entry is appended at the end, including those that are not model
            // properties and so got no link variants.
            combinedList.AddRange(swCustomProps);
            return combinedList;
        }

        public static void OpenUserGuide()
        {
            string link = "https://vendor.example/versa-note-user-guide/";
            // There is no error handling here, so a failure to start the browser reaches the
            // caller.
            Process.Start(link);
        }

        /// <summary>
        /// Any selection other than "Dark" is stored as Light.
        /// </summary>
        public static Enums.Theme_e StoreAppearance(string selectedAppearance)
        {
            Enums.Theme_e appearance = Enums.Theme_e.Light;
            // The comparison is ordinal and case-sensitive, so "dark" in lower case is stored as
            // Light.
            if (selectedAppearance == Enums.Theme_e.Dark.ToString())
            {
                appearance = Enums.Theme_e.Dark;
            }

            // The choice is persisted right away, and the resolved theme is returned for the
            // caller to apply.
            Properties.Settings.Default.SelectedTheme = appearance.ToString();
            Properties.Settings.Default.Save();

            return appearance;
        }
        #endregion

        #region STATIC DATA HANDLERS
        /// <summary>
        /// Turns template notes into editor models. Normal mode shows all notes, Import shows only
        /// live notes and Restore shows only deleted ones. A null template or note list gives an
        /// empty collection.
        /// </summary>
        public static BindableCollection<INoteModel> ParseNotes(EditorViewModel editorVM, Template template, ref NotesColumns notesColumns, Enums.DisplayMode_e displayMode, CharacterCasing characterCasing = CharacterCasing.Upper)
        {
            // The collection is returned empty, never null, so callers can bind it directly.
            BindableCollection<INoteModel> importedNotes = new BindableCollection<INoteModel>();

            if (template == null)
            {
                return importedNotes; //probably just a macro launch
            }
            if (template.Note == null)
            {
                return importedNotes; //no notes to display
            }

            foreach (Note note in template.Note)
            {
                // Example: a deleted note appears in Normal and Restore modes and is skipped in
                // Import mode. A live note appears in Normal and Import modes.
                if ((displayMode == Enums.DisplayMode_e.Normal)
                    || (displayMode == Enums.DisplayMode_e.Import && !note.Deleted)
                    || (displayMode == Enums.DisplayMode_e.Restore && note.Deleted)) //exclude deleted notes in import mode
                {
                    // Each model keeps a reference to the editor view model passed in.
                    // ParseNotesFromExcel builds its models with null instead.
                    INoteModel newNote = new EditorNoteModel(editorVM);
                    newNote.NoteId = note.NoteID;
                    newNote.DefaultNote = note.DefaultNote;
                    newNote.FlagNote = note.FlagNote;
                    newNote.SubNote = note.SubNote;
                    newNote.IsDeleted = note.Deleted;
                    // The stored ID array is attached as it is. PopulateCategories below only
                    // reads it to decide which checkboxes are ticked.
                    newNote.CategoryIDs = note.CategoryIDs;
                    newNote.CharacterCasing = characterCasing;
                    // The GTol fields are read only when the type says GeoTol and the info block
                    // exists. A GeoTol note without the block loads as plain text.
                    if (note.NoteType == NoteTypes_e.GTol.ToString() && note.GTolInfo != null)
                    {
                        newNote.GTolVis = Visibility.Visible;
                        newNote.Tolerance = note.GTolInfo.Tolerance.ToString();
                        newNote.Datum1 = note.GTolInfo.Datum1;
                        newNote.Datum2 = note.GTolInfo.Datum2;
                        newNote.Datum3 = note.GTolInfo.Datum3;
                        newNote.GTolxOffset = note.GTolInfo.GTolxOffset.ToString();
                        newNote.GTolyOffset = note.GTolInfo.GTolyOffset.ToString();
                    }
                    // The stored slots are read back in order. PopulateNoteValues then maps them
                    // onto the nine editor slots.
                    List<TextSegment> textSegments = NoteDeserializer.GetTextSegmentListFromNote(note);
                    // A template without categories leaves the note's Categories as the model's
                    // default. In that case the count refresh at the end of
                    // RefreshNoteModelVisibilities is skipped when Categories is null.
                    if (template.Category != null)
                    {
                        PopulateCategories(template.Category, note.CategoryIDs, ref newNote, characterCasing);
                    }
                    // Values must be filled before the visibility pass, because that pass decides
                    // what is shown from the field lists and flags set here.
                    PopulateNoteValues(textSegments, ref newNote, characterCasing);
                    // notesColumns is shared across all notes through ref. A column opened by any
                    // one note stays open for the whole grid.
                    RefreshNoteModelVisibilities(ref newNote, ref notesColumns, displayMode, false);
                    importedNotes.Add(newNote);
                }
            }
            return importedNotes;
        }

        /// <summary>
        /// Row 0 of the sheet is a header. Its first cell may read "label: id", and the text after
        /// the first colon becomes the template ID. Notes are read from row 1 onward.
        /// </summary>
        public static BindableCollection<INoteModel> ParseNotesFromExcel(DataTable excelData, List<Category> existingCategoryNames, out string templateID, out bool migrateData, DataTable categoryTable = null)
        {
            BindableCollection<INoteModel> importedNotes = new BindableCollection<INoteModel>();
            List<Category> updatedCategories = new List<Category>();
            Category[] newCategories = null;
            // migrateData reports to the caller whether a separate category sheet was used. That
            // sheet's stored IDs take the place of names matched against existing categories.
            if (categoryTable == null)
            {
                migrateData = false;
                // Names found in the note rows are matched against the existing categories,
                // ignoring case, to reuse their IDs. Unknown names get fresh IDs.
                newCategories = ExcelTemplate.GetCategories(excelData, existingCategoryNames);
            }
            else
            {
                migrateData = true;
                newCategories = ExcelTemplate.GetCategories(categoryTable);
            }

            //migrate any categories found in the notes cells
            List<string> catIds = new List<string>();
            // The full list of IDs is collected once and shared by every note as its starting
            // CategoryIDs.
            foreach (Category cat in newCategories)
            {
                catIds.Add(cat.CategoryID);
            }
            string[] categoryIds = catIds.ToArray();

            // Example: a first cell of "Template: ab12" gives the ID "ab12". "A:B:C" gives "B",
            // because only the part after the first colon and before the next one is kept.
            var firstCell = excelData.Rows[0].ItemArray[0].ToString();
            if (firstCell.Contains(":"))
            {
                templateID = firstCell.Split(':')[1].Trim();
            }
            else
            {
                templateID = "";
            }

            bool firstRow = true;
            // The header row is skipped with a flag rather than by index, so the loop walks every
            // row of the table exactly once.
            foreach (DataRow row in excelData.Rows)
            {
                if (!firstRow)
                {
                    // Models from Excel are built without an editor view model.
                    INoteModel newNote = new EditorNoteModel(null);

                    string noteID = "";
                    var noteTypeString = "";
                    // Column 11 holds a stored note ID and column 12 holds the note type. The type
                    // is read only when an ID is present. Rows without an ID get a new generated
                    // ID.
                    if (row.ItemArray.Length > 11)
                    {
                        // ReadWorksheet fills missing cells with "", so a short or blank ID cell
                        // reads as "" here and not as null.
                        if (row.ItemArray[11].ToString() != "")
                        {
                            noteID = row.ItemArray[11].ToString();
                            if (row.ItemArray.Length > 12)
                            {
                                noteTypeString = row.ItemArray[12].ToString();
                            }
                        }
                    }
                    if (noteID == "")
                    {
                        // Rows without a stored ID, such as those from a CSV export, which writes
                        // no ID column, get a fresh ID on each import.
                        noteID = NoteSerializer.GenerateID();
                    }
                    newNote.NoteId = noteID;

                    newNote.CharacterCasing = CharacterCasing.Upper;

                    // Every imported note starts out with all category IDs. PopulateCategories
                    // then marks as assigned only the categories found in that row.
                    newNote.CategoryIDs = categoryIds;

                    // With no stored type, every imported note is Standard. A GTol note starts
                    // with an empty tolerance and keeps the model's default datums and offsets.
                    if (noteTypeString == NoteTypes_e.GTol.ToString())
                    {
                        newNote.GTolVis = Visibility.Visible;
                        newNote.Tolerance = "";
                    }

                    // Matches the row's category cell against newCategories by name, ignoring
                    // case, or by exact ID. It also splits the segment columns into text and field
                    // segments.
                    ExcelTemplate.NoteImportData noteImportData = ExcelTemplate.GetTextSegmentListFromDataRow(row, newCategories);
                    // A row with no filled segment cell is dropped before its categories are
                    // applied, so it leaves no trace in the result.
                    if (noteImportData.segmentList.Count != 0)
                    {
                        //micro-migration
                        if (categoryIds.Count() > 0)
                        {
                            int i = 0;
                            // The array is one longer than the category count. Unused entries stay
                            // null. Example: three categories and a row naming two gives [id1,
                            // id3, null, null].
                            string[] newIds = new string[categoryIds.Count() + 1];

                            foreach (Category cat in noteImportData.categoryList)
                            {
                                newIds[i] = cat.CategoryID;
                                i++;
                            }

                            // Every category gets a checkbox, because the full list is passed.
                            // Only the row's own categories are ticked.
                            PopulateCategories(newCategories, newIds, ref newNote, CharacterCasing.Upper);
                        }
                        // Rows that produce no text segments are dropped instead of becoming empty
                        // notes.
                        if (noteImportData.segmentList.Count > 0) //only import a note if there's at least one segment to show
                        {
                            // A throwaway columns object. In Import mode the visibility pass never
                            // sets column flags, so nothing is lost.
                            NotesColumns blankColumns = new NotesColumns();
                            // The first segment from an Excel row is always a text segment,
                            // possibly empty. So the field-first shift in PopulateNoteValues never
                            // applies to imported rows.
                            PopulateNoteValues(noteImportData.segmentList, ref newNote, CharacterCasing.Upper);
                            RefreshNoteModelVisibilities(ref newNote, ref blankColumns, Enums.DisplayMode_e.Import, false);
                            importedNotes.Add(newNote);
                        }
                    }
                }
                else
                {
                    firstRow = false;
                }
            }

            return importedNotes;
        }

        /// <summary>
        /// Builds one checkbox per template category. It ticks those whose ID appears in
        /// assignedCategoryIDs, and each duplicate ID in that list adds to the count again.
        /// </summary>
        private static void PopulateCategories(Category[] categories, string[] assignedCategoryIDs, ref INoteModel noteModel, CharacterCasing characterCasing)
        {
            // A fresh collection is built on each call and replaces the note's previous
            // checkboxes.
            BindableCollection<CategoryModel> categoryCheckBoxes = new BindableCollection<CategoryModel>();
            int catCount = 0;
            foreach (Category templateCategory in categories)
            {
                CategoryModel newCategoryCheckBox = new CategoryModel();
                newCategoryCheckBox.CategoryID = templateCategory.CategoryID;
                newCategoryCheckBox.CategoryName = templateCategory.CategoryName;
                // Copies each category's tolerance rows into models the editor can bind to. A
                // category without rows gets null.
                newCategoryCheckBox.AutoScaleInfo = GetAutoScaleInfo(templateCategory);
                if (characterCasing == CharacterCasing.Upper)
                {
                    // Only the display name is upper-cased. Matching uses IDs, so the case change
                    // cannot affect which boxes are ticked.
                    newCategoryCheckBox.CategoryName = newCategoryCheckBox.CategoryName.ToUpper();
                }
                // A null ID list ticks nothing and gives a count of "0".
                if (assignedCategoryIDs != null)
                {
                    foreach (string assignedId in assignedCategoryIDs)
                    {
                        if (templateCategory.CategoryID == assignedId)
                        {
                            newCategoryCheckBox.IsAssigned = true;
                            // A count inflated by duplicate IDs is replaced when
                            // RefreshNoteModelVisibilities recounts the ticked boxes through
                            // UpdateCategoryCount.
                            catCount++;
                        }
                    }
                }

                categoryCheckBoxes.Add(newCategoryCheckBox);
            }
            noteModel.Categories = categoryCheckBoxes;
            noteModel.CategoryCount = catCount.ToString();
        }

        /// <summary>
        /// Maps the stored segment list onto the nine fixed editor slots. Even slots 0, 2, 4, 6 and
        /// 8 hold text and odd slots hold fields. i walks the slots and j walks the list. j moves
        /// on only when a segment is used, so a list shorter than nine stops the loop early.
        /// </summary>
        private static void PopulateNoteValues(List<TextSegment> textSegments, ref INoteModel noteModel, CharacterCasing characterCasing)
        {
            int typeOffset = 0;
            int j = 0;

            // Set before the null test, so a note with no stored segments is still marked as
            // matching.
            noteModel.CategoryMatch = true;
            if (textSegments == null)
                return;
            // Example without offset: a list of [Text "DRILL", Field, Text "THRU"] fills
            // Seg1Value, Seg2List and Seg3Value. The loop then breaks when j reaches 3.
            for (int i = 0; i <= 9; i++)
            {
                TextSegment segment = null;
                // j counts the segments consumed. Once every segment is used, the remaining slots
                // keep their model defaults.
                if (j >= textSegments.Count)
                {
                    break;
                }
                segment = textSegments[j];
                // With no offset, a null segment met at an odd i is passed over without moving j.
                // The even text cases also leave j in place on null, so every later pass sees the
                // same null and no further slot is filled.
                if (segment == null && i % 2 != 0)
                {
                    //don't break, the first 5 are all the correct ones because we know how they're stored, but the next are scrambled
                }
                else
                {
                    // When the first stored segment is a field, every slot shifts by one. Example:
                    // a list of [Field, Text] fills slot 1 (Seg2List) from item 0. On the next
                    // pass, i=1 plus the offset gives slot 2, which takes item 1 as Seg3Value.
                    if (i == 0)
                    {
                        if (segment.SegmentType == SegmentTypes_e.Field.ToString())
                        {
                            typeOffset = 1;
                        }
                    }
                    // With an offset of 1, slots 0 to 8 are reached through i = 0 to 8. That is
                    // why i runs to 9.
                    switch (i + typeOffset)
                    {
                        case 0:
                            noteModel.Seg1Value = segment.SegmentValue;
                            j++;
                            // Text is upper-cased only in Upper mode. Values containing "$PRP"
                            // keep their case, so property references stay intact. This check is
                            // case-sensitive, unlike the one in BuildFieldList.
                            if (!(noteModel.Seg1Value == null) && !noteModel.Seg1Value.Contains("$PRP") && characterCasing == CharacterCasing.Upper)
                            {
                                // Example: "see drawing" becomes "SEE DRAWING", while "see
                                // $PRP:material" is left as written.
                                noteModel.Seg1Value = noteModel.Seg1Value.ToUpper();
                            }
                            break;
                        case 1:
                            j++;

                            // The field's items, with casing applied, become the drop-down list. A
                            // segment without FieldItem gives an empty list, not null.
                            noteModel.Seg2List = BuildFieldList(segment, characterCasing);
                            // Optional and Editable are copied too. RefreshNoteModelVisibilities
                            // counts a field as present when either flag is set, even if the list
                            // is empty.
                            noteModel.Seg2Optional = segment.Optional;
                            noteModel.Seg2UserEdit = segment.Editable;

                            break;
                        case 2:
                            // A text slot that meets a null or non-text segment is left empty and
                            // j stays put. The same segment is then tried against the next field
                            // slot.
                            if (segment == null)
                                break;

                            if (segment.SegmentType != SegmentTypes_e.Static.ToString())
                            {
                                break;
                            }

                            j++;
                            noteModel.Seg3Value = segment.SegmentValue;
                            if (!(noteModel.Seg3Value == null) && !noteModel.Seg3Value.Contains("$PRP") && characterCasing == CharacterCasing.Upper)
                            {
                                noteModel.Seg3Value = noteModel.Seg3Value.ToUpper();
                            }
                            break;
                        case 3:
                            j++;

                            noteModel.Seg4List = BuildFieldList(segment, characterCasing);
                            noteModel.Seg4Optional = segment.Optional;
                            noteModel.Seg4UserEdit = segment.Editable;

                            break;
                        case 4:
                            if (segment == null)
                                break;

                            if (segment.SegmentType != SegmentTypes_e.Static.ToString())
                            {
                                break;
                            }

                            j++;
                            noteModel.Seg5Value = segment.SegmentValue;
                            if (!(noteModel.Seg5Value == null) && !noteModel.Seg5Value.Contains("$PRP") && characterCasing == CharacterCasing.Upper)
                            {
                                noteModel.Seg5Value = noteModel.Seg5Value.ToUpper();
                            }
                            break;
                        case 5:
                            j++;

                            noteModel.Seg6List = BuildFieldList(segment, characterCasing);

                            noteModel.Seg6Optional = segment.Optional;
                            noteModel.Seg6UserEdit = segment.Editable;

                            break;
                        case 6:
                            if (segment == null)
                                break;

                            if (segment.SegmentType != SegmentTypes_e.Static.ToString())
                            {
                                break;
                            }

                            j++;
                            noteModel.Seg7Value = segment.SegmentValue;
                            if (!(noteModel.Seg7Value == null) && !noteModel.Seg7Value.Contains("$PRP") && characterCasing == CharacterCasing.Upper)
                            {
                                noteModel.Seg7Value = noteModel.Seg7Value.ToUpper();
                            }
                            break;
                        case 7:
                            j++;

                            noteModel.Seg8List = BuildFieldList(segment, characterCasing);

                            noteModel.Seg8Optional = segment.Optional;
                            noteModel.Seg8UserEdit = segment.Editable;

                            break;
                        case 8:
                            // Unlike the other text slots, the last one checks only for null. Any
                            // remaining segment is read into Seg9Value, whatever its type.
                            if (segment != null)
                            {
                                j++;
                                noteModel.Seg9Value = segment.SegmentValue;
                                if (!(noteModel.Seg9Value == null) && !noteModel.Seg9Value.Contains("$PRP") && characterCasing == CharacterCasing.Upper)
                                {
                                    noteModel.Seg9Value = noteModel.Seg9Value.ToUpper();
                                }
                            }

                            break;

                    }
                }
            }
        }


        /// <summary>
        /// Builds the drop-down list for one field segment. A null FieldItem array gives an empty
        /// list, not null.
        /// </summary>
        private static QRFieldModel BuildFieldList(TextSegment textSegment, CharacterCasing characterCasing)
        {
            QRFieldModel fieldList = new QRFieldModel();
            // A field with no item array gives an empty QRFieldModel, which the visibility tests
            // read as a Count of 0.
            if (textSegment.FieldItem != null)
            {
                for (var i = 0; i < textSegment.FieldItem.Length; i++)
                {
                    var valueString = textSegment.FieldItem[i].ItemValue;
                    // Here the "$prp" test ignores case, so "$PRP" and "$Prp" both keep their
                    // original casing.
                    if (characterCasing == CharacterCasing.Upper && !valueString.ToLower().Contains("$prp"))
                    {
                        valueString = valueString.ToUpper();
                    }
                    // Every stored item is treated as a Custom entry. The list order follows the
                    // stored array, so ItemIndex is not read here.
                    fieldList.FieldList.Add(new FieldItemModel() { ItemText = valueString, ItemType = Enums.FieldItemType_e.Custom, IsDefault = textSegment.FieldItem[i].Default });
                }
            }
            return fieldList;
        }

        /// <summary>
        /// Works out which segment columns and buttons are shown. Each field slot counts as present
        /// when it has items, is optional, or is user-editable. A later field is shown only when
        /// every earlier one is present.
        /// </summary>
        public static NotesColumns RefreshNoteModelVisibilities(ref INoteModel noteModel, ref NotesColumns notesColumns, Enums.DisplayMode_e displayMode, bool clearNewImportColours)
        {
            // Passing true clears the NewItem and NoCategories flags, which are not touched
            // otherwise.
            if (clearNewImportColours)
            {
                noteModel.NewItem = false;
                noteModel.NoCategories = false;
            }

            // Only cases 0, 1, 3, 5 and 7 do any work, one for each field slot. The text slots are
            // handled inside those cases.
            for (int j = 0; j < 9; j++)
            {

                // Cases run in order 0, 1, 3, 5, 7, and later cases can overwrite flags set by
                // earlier ones. Example: case 1 enables the Seg4 button, and case 3 then hides it
                // once field 4 is present.
                switch (j)
                {
                    case 0:
                        // The case-0 defaults apply only in Normal mode. Import and Restore views
                        // start with segment 2 collapsed.
                        if (displayMode != Enums.DisplayMode_e.Normal)
                            break;

                        // GTol notes in Normal mode do not get the first field and its expand
                        // button switched on here.
                        if (noteModel.GTolVis != Visibility.Visible)
                        {
                            noteModel.Seg2Vis = Visibility.Visible;
                            noteModel.Seg4ButtonVis = Visibility.Visible;
                        }
                        break;
                    case 1:
                        // Presence test. Example: an empty Seg2List with Seg2Optional true still
                        // counts as present and opens text slot 3 for editing.
                        if (noteModel.Seg2List.FieldList.Count > 0 || noteModel.Seg2Optional || noteModel.Seg2UserEdit)
                        {
                            noteModel.Seg2Vis = Visibility.Visible;
                            if (displayMode == Enums.DisplayMode_e.Normal)
                            {
                                // The shared column visibilities are only ever switched on here,
                                // never off. One note with a field is enough to keep the column
                                // open for the whole grid.
                                notesColumns.Col3Vis = Visibility.Visible;
                                notesColumns.Col4Vis = Visibility.Visible;

                                noteModel.Seg3ReadOnly = false;
                                noteModel.Seg4ButtonEnabled = true;
                                noteModel.ShowSeg4Tip = "Expand to show next drop-down field";
                            }
                        }
                        else
                        {
                            // When a field is missing, every later field is hidden and its buttons
                            // are disabled. Every later text slot becomes read-only and its value
                            // is cleared. This is what stops orphaned text from being saved after
                            // a field has been removed.
                            if (displayMode != Enums.DisplayMode_e.Normal)
                            {
                                // In Normal mode Seg2Vis is left as case 0 set it, so an empty
                                // first field stays visible and can be filled in.
                                noteModel.Seg2Vis = Visibility.Hidden;
                            }
                            noteModel.Seg4Vis = Visibility.Hidden;
                            noteModel.Seg6Vis = Visibility.Hidden;
                            noteModel.Seg8Vis = Visibility.Hidden;
                            noteModel.Seg6ButtonVis = Visibility.Hidden;
                            noteModel.Seg8ButtonVis = Visibility.Hidden;
                            noteModel.Seg9ButtonVis = Visibility.Hidden;
                            noteModel.ShowSeg4Tip = "Add items to the field list (left) to enable next field";

                            noteModel.Seg4ButtonEnabled = false;
                            noteModel.Seg6ButtonEnabled = false;
                            noteModel.Seg8ButtonEnabled = false;

                            noteModel.Seg3ReadOnly = true;
                            noteModel.Seg5ReadOnly = true;
                            noteModel.Seg7ReadOnly = true;
                            noteModel.Seg9ReadOnly = true;

                            noteModel.Seg3Value = null;
                            noteModel.Seg5Value = null;
                            noteModel.Seg7Value = null;
                            noteModel.Seg9Value = null;
                        }
                        break;
                    // The earlier presence tests are repeated at each depth, so one missing field
                    // hides every later slot, whatever the later fields hold.
                    case 3:
                        if (noteModel.Seg2List.FieldList.Count > 0 || noteModel.Seg2Optional || noteModel.Seg2UserEdit)
                        {
                            if (noteModel.Seg4List.FieldList.Count > 0 || noteModel.Seg4Optional || noteModel.Seg4UserEdit)
                            {
                                noteModel.Seg4Vis = Visibility.Visible;
                                if (displayMode == Enums.DisplayMode_e.Normal)
                                {
                                    notesColumns.Col5Vis = Visibility.Visible;
                                    notesColumns.Col6Vis = Visibility.Visible;


                                    noteModel.Seg5ReadOnly = false;

                                    // Once field 4 is present, its expand button is hidden, and
                                    // the button for field 6 takes over as the way to open the
                                    // next field.
                                    noteModel.Seg4ButtonVis = Visibility.Hidden;
                                    noteModel.Seg6ButtonVis = Visibility.Visible;

                                    noteModel.Seg6ButtonEnabled = true;
                                    noteModel.ShowSeg6Tip = "Expand to show next drop-down field";
                                }
                            }
                            else
                            {
                                noteModel.Seg4Vis = Visibility.Hidden;
                                noteModel.Seg6Vis = Visibility.Hidden;
                                noteModel.Seg8Vis = Visibility.Hidden;
                                noteModel.Seg6ButtonVis = Visibility.Hidden;
                                noteModel.Seg8ButtonVis = Visibility.Hidden;
                                noteModel.Seg9ButtonVis = Visibility.Hidden;
                                noteModel.ShowSeg6Tip = "Add items to the field list (left) to enable next field";
                                noteModel.Seg6ButtonEnabled = false;
                                noteModel.Seg8ButtonEnabled = false;
                                noteModel.Seg5ReadOnly = true;
                                noteModel.Seg7ReadOnly = true;
                                noteModel.Seg9ReadOnly = true;

                                noteModel.Seg5Value = null;
                                noteModel.Seg7Value = null;
                                noteModel.Seg9Value = null;
                            }
                        }
                        else
                        {
                            noteModel.Seg4Vis = Visibility.Hidden;
                            noteModel.Seg6Vis = Visibility.Hidden;
                            noteModel.Seg8Vis = Visibility.Hidden;
                            noteModel.Seg6ButtonVis = Visibility.Hidden;
                            noteModel.Seg8ButtonVis = Visibility.Hidden;
                            noteModel.Seg9ButtonVis = Visibility.Hidden;
                            noteModel.ShowSeg6Tip = "Add items to the field list (left) to enable next field";
                            noteModel.Seg6ButtonEnabled = false;
                            noteModel.Seg8ButtonEnabled = false;
                            noteModel.Seg5ReadOnly = true;
                            noteModel.Seg7ReadOnly = true;
                            noteModel.Seg9ReadOnly = true;

                            noteModel.Seg5Value = null;
                            noteModel.Seg7Value = null;
                            noteModel.Seg9Value = null;
                        }
                        break;
                    case 5:
                        if (noteModel.Seg2List.FieldList.Count > 0 || noteModel.Seg2Optional || noteModel.Seg2UserEdit)
                        {
                            if (noteModel.Seg4List.FieldList.Count > 0 || noteModel.Seg4Optional || noteModel.Seg4UserEdit)
                            {
                                if (noteModel.Seg6List.FieldList.Count > 0 || noteModel.Seg6Optional || noteModel.Seg6UserEdit)
                                {
                                    noteModel.Seg6Vis = Visibility.Visible;
                                    if (displayMode == Enums.DisplayMode_e.Normal)
                                    {
                                        notesColumns.Col7Vis = Visibility.Visible;
                                        notesColumns.Col8Vis = Visibility.Visible;

                                        noteModel.Seg7ReadOnly = false;

                                        noteModel.Seg6ButtonVis = Visibility.Hidden;
                                        noteModel.Seg8ButtonVis = Visibility.Visible;

                                        noteModel.Seg8ButtonEnabled = true;
                                        noteModel.ShowSeg8Tip = "Expand to show next drop-down field";
                                    }
                                }
                                else
                                {
                                    noteModel.Seg6Vis = Visibility.Hidden;
                                    noteModel.Seg8Vis = Visibility.Hidden;
                                    noteModel.ShowSeg8Tip = "Add items to the field list (left) to enable next field";
                                    noteModel.Seg8ButtonEnabled = false;
                                    noteModel.Seg9ButtonVis = Visibility.Hidden;
                                    noteModel.Seg7ReadOnly = true;
                                    noteModel.Seg9ReadOnly = true;

                                    noteModel.Seg7Value = null;
                                    noteModel.Seg9Value = null;
                                }
                            }
                            else
                            {
                                noteModel.Seg6Vis = Visibility.Hidden;
                                noteModel.Seg8Vis = Visibility.Hidden;
                                noteModel.ShowSeg8Tip = "Add items to the field list (left) to enable next field";
                                noteModel.Seg8ButtonEnabled = false;
                                noteModel.Seg9ButtonVis = Visibility.Hidden;
                                noteModel.Seg7ReadOnly = true;
                                noteModel.Seg9ReadOnly = true;

                                noteModel.Seg7Value = null;
                                noteModel.Seg9Value = null;
                            }
                        }
                        else
                        {
                            noteModel.Seg6Vis = Visibility.Hidden;
                            noteModel.Seg8Vis = Visibility.Hidden;
                            noteModel.ShowSeg8Tip = "Add items to the field list (left) to enable next field";
                            noteModel.Seg8ButtonEnabled = false;
                            noteModel.Seg9ButtonVis = Visibility.Hidden;
                            noteModel.Seg7ReadOnly = true;
                            noteModel.Seg9ReadOnly = true;

                            noteModel.Seg7Value = null;
                            noteModel.Seg9Value = null;
                        }
                        break;
                    case 7:
                        if (noteModel.Seg2List.FieldList.Count > 0 || noteModel.Seg2Optional || noteModel.Seg2UserEdit)
                        {
                            if (noteModel.Seg4List.FieldList.Count > 0 || noteModel.Seg4Optional || noteModel.Seg4UserEdit)
                            {
                                if (noteModel.Seg6List.FieldList.Count > 0 || noteModel.Seg6Optional || noteModel.Seg6UserEdit)
                                {
                                    if (noteModel.Seg8List.FieldList.Count > 0 || noteModel.Seg8Optional || noteModel.Seg8UserEdit)
                                    {
                                        noteModel.Seg8Vis = Visibility.Visible;
                                        if (displayMode == Enums.DisplayMode_e.Normal)
                                        {
                                            // Example in Normal mode: with fields 2, 4, 6 and 8
                                            // all present, every column from 3 to 9 ends up
                                            // visible and Seg9 becomes editable.
                                            notesColumns.Col8Vis = Visibility.Visible;
                                            notesColumns.Col9Vis = Visibility.Visible;
                                            noteModel.Seg8ButtonVis = Visibility.Hidden;
                                            noteModel.Seg9ReadOnly = false;

                                            noteModel.Seg9ButtonVis = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        // The last field slot has no later fields to hide, so only
                                        // slot 9 is hidden, locked and cleared.
                                        noteModel.Seg8Vis = Visibility.Hidden;
                                        noteModel.Seg9ButtonVis = Visibility.Hidden;
                                        noteModel.Seg9ReadOnly = true;
                                        noteModel.Seg9Value = null;
                                    }
                                }
                                else
                                {
                                    noteModel.Seg8Vis = Visibility.Hidden;
                                    noteModel.Seg9ButtonVis = Visibility.Hidden;
                                    noteModel.Seg9ReadOnly = true;
                                    noteModel.Seg9Value = null;
                                }
                            }
                            else
                            {
                                noteModel.Seg8Vis = Visibility.Hidden;
                                noteModel.Seg9ButtonVis = Visibility.Hidden;
                                noteModel.Seg9ReadOnly = true;
                                noteModel.Seg9Value = null;
                            }

                        }
                        else
                        {
                            noteModel.Seg8Vis = Visibility.Hidden;
                            noteModel.Seg9ButtonVis = Visibility.Hidden;
                            noteModel.Seg9ReadOnly = true;
                            noteModel.Seg9Value = null;
                        }
                        break;
                }
            }

            // The category count is refreshed last, because callers may have changed IsAssigned
            // since the categories were built.
            if (noteModel.Categories != null)
            {
                // The new count equals the number of ticked boxes, with each box counted once,
                // whatever the assigned ID list held.
                UpdateCategoryCount(ref noteModel);
            }
            return notesColumns;
        }

        /// <summary>
        /// Counts checkboxes, not IDs. This is the count shown after any refresh, replacing the one
        /// from PopulateCategories.
        /// </summary>
        private static void UpdateCategoryCount(ref INoteModel noteModel)
        {
            var count = 0;
            foreach (CategoryModel catModel in noteModel.Categories)
            {
                if (catModel.IsAssigned)
                {
                    count++;
                }
            }
            noteModel.CategoryCount = count.ToString();
        }

        /// <summary>
        /// Older templates stored the link value only in LinkToPropVal2. When Val1 is empty, Val2
        /// is moved into Val1 and Val2 is left unset.
        /// </summary>
        public static BindableCollection<CategoryModel> PopulateCategoryModel(Category[] templateCategories)
        {
            // Unlike PopulateCategories, the default flag and link values are copied as well, and
            // names keep their stored case.
            BindableCollection<CategoryModel> categoryCheckBoxes = new BindableCollection<CategoryModel>();
            foreach (Category templateCategory in templateCategories)
            {
                CategoryModel newCategoryCheckBox = new CategoryModel();
                newCategoryCheckBox.CategoryName = templateCategory.CategoryName;
                newCategoryCheckBox.CategoryID = templateCategory.CategoryID;
                // Convert.ToBoolean reads "True" and "False" ignoring case and treats null as
                // false. Any other text throws FormatException. WriteToTemplate stores
                // bool.ToString, so a saved file reads back cleanly.
                newCategoryCheckBox.IsDefault = Convert.ToBoolean(templateCategory.Default);
                newCategoryCheckBox.LinkToPropVal1 = templateCategory.LinkToPropVal1;
                newCategoryCheckBox.AutoScaleInfo = GetAutoScaleInfo(templateCategory);
                // Only "" counts as empty here. A null LinkToPropVal1 takes the else branch, and
                // both values are copied as they are.
                if (newCategoryCheckBox.LinkToPropVal1 == "") //old template, deserialized as >0.1.13
                {
                    newCategoryCheckBox.LinkToPropVal1 = templateCategory.LinkToPropVal2;
                }
                else
                {
                    newCategoryCheckBox.LinkToPropVal2 = templateCategory.LinkToPropVal2;
                }
                categoryCheckBoxes.Add(newCategoryCheckBox);
            }
            return categoryCheckBoxes;
        }

        /// <summary>
        /// Saves the editor state as a template file. Returns a message for the user rather than
        /// throwing when there is nothing to save or no path. Other errors are rethrown.
        /// </summary>
        public static string WriteToTemplate(string templateID, ObservableCollection<INoteModel> noteModels, List<string> symbolLibrary, CategoriesViewModel categoriesVM, SettingsViewModel settingsVM, QRViewModel qrSettingsVM, string templatePath, PurchasedLicenseTier licenseTier, bool encrypt, bool migrated, bool saveBackups)
        {
            string exitMessage = "";
            try
            {
                // Counts live notes only. Deleted notes still go into the file through
                // PopulateNoteXML.
                int numberSaved = 0;
                foreach (INoteModel note in noteModels)
                {
                    if (!note.IsDeleted)
                    {
                        numberSaved++;
                    }
                }
                // Notes marked deleted do not count. A template made only of deleted notes is
                // refused, although deleted notes are still written when at least one live note
                // exists.
                if (numberSaved == 0)
                {
                    return "The editor does not contain any drawing notes, template has not been saved.";
                }

                // A backup file (.vntbak) is never overwritten. The user is asked to save it as
                // .vnt, with the dialog prefilled with the renamed file. The path must be at least
                // six characters long for the suffix check.
                if (templatePath != "" && templatePath.Substring(templatePath.Length - 6, 6).ToLower() == "vntbak")
                {
                    // Every occurrence of "vntbak" in the path is replaced. Example:
                    // "notes.vntbak" becomes "notes.vnt", and only that file name is passed to the
                    // save dialog.
                    var newName = templatePath.Replace("vntbak", "vnt");
                    templatePath = HelperMethods.BrowseTemplatePath(Enums.BrowseMode_e.Save, "Versa Note Template (*.vnt)|*.vnt", "Specify Versa Note template file name and save location", newName);
                }

                if (templatePath == "")
                {
                    // Reached for a new template or when the backup dialog above was cancelled. In
                    // both cases the user picks a path.
                    templatePath = HelperMethods.BrowseTemplatePath(Enums.BrowseMode_e.Save, "Versa Note Template (*.vnt)|*.vnt", "Specify Versa Note template file name and save location");
                }
                // Both dialogs return "" when cancelled, and that ends the save.
                if (templatePath == "")
                {
                    return "No template path was specified, template has not been saved.";
                }


                // The notes are converted first. Any error in that conversion leaves no file
                // written.
                Note[] newNotes = PopulateNoteXML(noteModels);

                // The array is sized to the category count and filled in the same order, so every
                // slot is set.
                Category[] newCategories = new Category[categoriesVM.Categories.Count];
                //Category Name
                //Category ID
                //Default
                int i = 0;
                foreach (CategoryModel cat in categoriesVM.Categories)
                {
                    newCategories[i] = new Category();

                    newCategories[i].CategoryName = cat.CategoryName;
                    newCategories[i].CategoryID = cat.CategoryID;
                    // Stored as "True" or "False" through bool.ToString, which
                    // PopulateCategoryModel turns back with Convert.ToBoolean.
                    newCategories[i].Default = cat.IsDefault.ToString();
                    newCategories[i].LinkToPropVal1 = cat.LinkToPropVal1;
                    newCategories[i].LinkToPropVal2 = cat.LinkToPropVal2;
                    // A category without tolerance rows is written with null, while an empty row
                    // list is written as an empty array.
                    newCategories[i].AutoScaleInfo = GetAutoScaleInfo(cat);
                    i++;
                }

                NoteSettings newSettings = new NoteSettings();

                newSettings.ShowHeaderText = settingsVM.ShowHeaderText;
                newSettings.HeaderText = settingsVM.HeaderText;
                newSettings.AllowModifyHeader = settingsVM.AllowModifyHeader;
                newSettings.AutoCapitalize = settingsVM.AutoCapitalize;

                newSettings.AllowCustom = settingsVM.AllowCustom;
                newSettings.AllowLinks = settingsVM.AllowLinks;
                newSettings.KeepDeletedNotes = settingsVM.KeepDeletedNotes;
                newSettings.AllowEditGTol = settingsVM.AllowEditGTol;
                // Several stored setting names differ from the view-model names, such as
                // AllowReording, ForceAddNew and RemoveDeleted. The pairing is set by these
                // assignments, not by matching names.
                newSettings.AllowReording = settingsVM.AllowReordering;

                newSettings.AllowReposition = settingsVM.AllowReposition;

                newSettings.AllowDeselectDefault = settingsVM.AllowDeselectDefault;
                newSettings.ForceAddNew = settingsVM.AddNewToExistingDwg;
                newSettings.UpdateExistingStaticText = settingsVM.UpdateExistingStaticText;
                newSettings.PreserveNumbering = settingsVM.PreserveNumbering;
                newSettings.OmitPreservedNumbers = settingsVM.OmitPreservedNumbers;
                newSettings.ReplacementText = settingsVM.ReplacementText;
                newSettings.RemoveDeleted = settingsVM.RemoveDeletedNotes;
                newSettings.ClearDeletedFieldSelection = settingsVM.ClearDeletedFieldSelection;
                newSettings.ReverseOrder = settingsVM.ReverseOrder;
                newSettings.MultiColumn = settingsVM.MultiColumn;
                newSettings.AllowModelNotes = settingsVM.AllowModelNotes;
                newSettings.AllowDrawingsNotes = settingsVM.AllowDrawingNotes;
                newSettings.EnableIndent = settingsVM.EnableIndent;

                newSettings.ContinueSequence = settingsVM.ContinueSequence;
                newSettings.EnableFlagNotes = settingsVM.EnableFlagNotes;
                // SelectedFlagNoteStyle is dereferenced without a check, so a flag style must be
                // selected before saving.
                newSettings.FlagStyle = settingsVM.SelectedFlagNoteStyle.FlagType;
                newSettings.AllowRemoveFlag = settingsVM.AllowRemoveFlag;
                newSettings.LinkedAnns = settingsVM.LinkedAnns;

                newSettings.DefaultPrefixText = settingsVM.DefaultPrefixText;
                newSettings.DefaultSuffixText = settingsVM.DefaultSuffixText;
                newSettings.LaunchOnDwgCreation = settingsVM.LaunchOnDwgCreation;
                newSettings.ForceNoteInsertion = settingsVM.ForceNoteInsertion;
                newSettings.LockColumnWidths = settingsVM.LockColumnWidths;

                newSettings.AllowTableEdit = settingsVM.AllowTableEdit;
                newSettings.AllowMultiCategory = settingsVM.AllowMultiCategory;
                newSettings.LockRowHeights = settingsVM.LockRowHeights;
                // With no version property selected, "" is stored.
                newSettings.VersionProperty = settingsVM.SelectedVersionProp?.ItemText ?? "";
                newSettings.EnableSheetFormatUpdates = settingsVM.EnableSheetFormatUpdates;
                newSettings.SheetFormatUpdatesMandatory = settingsVM.MandatoryUpdate;

                newSettings.CheckUpdates = settingsVM.CheckUpdates;
                newSettings.ShareUsageStats = settingsVM.UsageStats;
                newSettings.DisableToast = settingsVM.DisableToast;

                QRSettings newQRSettings = new QRSettings();
                newQRSettings.QRSeparator = qrSettingsVM.QRSeparator;

                // Two passes size the array exactly. Example: a first list of [System, Custom A,
                // Custom B] gives an array of two, holding A and B in that order.
                int customCount = 0;
                // Only Custom items from the first QR list are stored as custom properties. System
                // entries are rebuilt from ReturnSystemProperties when loading.
                foreach (FieldItemModel item in qrSettingsVM.QRFields[0].FieldList)
                {
                    if (item.ItemType == Enums.FieldItemType_e.Custom)
                    {
                        customCount++;
                    }
                }
                newQRSettings.QRCustomProp = new QRCustomProp[customCount];
                int j = 0;
                foreach (FieldItemModel item in qrSettingsVM.QRFields[0].FieldList)
                {
                    if (item.ItemType == Enums.FieldItemType_e.Custom)
                    {
                        newQRSettings.QRCustomProp[j] = new QRCustomProp();
                        newQRSettings.QRCustomProp[j].PropName = item.ItemText;
                        newQRSettings.QRCustomProp[j].IncludePropertyName = item.IncludePropertyName;
                        newQRSettings.QRCustomProp[j].ModelProp = item.ModelProp;
                        j++;
                    }
                }
                // There are always five QR selection slots. Each unselected slot (index -1) stays
                // null, and FieldIndex records which slot an entry came from.
                newQRSettings.QRFieldSelection = new QRFieldSelection[5];
                // Selected indexes point into the full first list, system entries included.
                // Example: QR2SelectedIndex 0 stores the first list item's text with FieldIndex 1.
                if (qrSettingsVM.QR1SelectedIndex > -1)
                {
                    newQRSettings.QRFieldSelection[0] = new QRFieldSelection();
                    newQRSettings.QRFieldSelection[0].FieldValue = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR1SelectedIndex].ItemText;
                    newQRSettings.QRFieldSelection[0].FieldIndex = 0;
                    newQRSettings.QRFieldSelection[0].ModelProp = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR1SelectedIndex].ModelProp;
                }
                if (qrSettingsVM.QR2SelectedIndex > -1)
                {
                    newQRSettings.QRFieldSelection[1] = new QRFieldSelection();
                    newQRSettings.QRFieldSelection[1].FieldValue = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR2SelectedIndex].ItemText;
                    newQRSettings.QRFieldSelection[1].FieldIndex = 1;
                    newQRSettings.QRFieldSelection[1].ModelProp = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR2SelectedIndex].ModelProp;
                }
                if (qrSettingsVM.QR3SelectedIndex > -1)
                {
                    newQRSettings.QRFieldSelection[2] = new QRFieldSelection();
                    newQRSettings.QRFieldSelection[2].FieldValue = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR3SelectedIndex].ItemText;
                    newQRSettings.QRFieldSelection[2].FieldIndex = 2;
                    newQRSettings.QRFieldSelection[2].ModelProp = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR3SelectedIndex].ModelProp;
                }
                if (qrSettingsVM.QR4SelectedIndex > -1)
                {
                    newQRSettings.QRFieldSelection[3] = new QRFieldSelection();
                    newQRSettings.QRFieldSelection[3].FieldValue = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR4SelectedIndex].ItemText;
                    newQRSettings.QRFieldSelection[3].FieldIndex = 3;
                    newQRSettings.QRFieldSelection[3].ModelProp = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR4SelectedIndex].ModelProp;
                }
                if (qrSettingsVM.QR5SelectedIndex > -1)
                {
                    newQRSettings.QRFieldSelection[4] = new QRFieldSelection();
                    newQRSettings.QRFieldSelection[4].FieldValue = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR5SelectedIndex].ItemText;
                    newQRSettings.QRFieldSelection[4].FieldIndex = 4;
                    newQRSettings.QRFieldSelection[4].ModelProp = qrSettingsVM.QRFields[0].FieldList[qrSettingsVM.QR5SelectedIndex].ModelProp;
                }

                // With no drawing templates, DwgTemplateInfo keeps the NoteSettings default and is
                // not set to an empty array.
                if (settingsVM.TemplateList.Count > 0)
                {
                    DwgTemplateInfo[] templateInfo = new DwgTemplateInfo[settingsVM.TemplateList.Count];
                    int t = 0;
                    foreach (TemplateInsertionInfo tfow in settingsVM.TemplateList)
                    {
                        templateInfo[t] = new DwgTemplateInfo();
                        templateInfo[t].TemplatePath = tfow.TemplatePath;
                        templateInfo[t].Anchored = tfow.anchored;
                        templateInfo[t].AnchorCorner = tfow.anchorCorner;
                        // Coordinates and column offsets are written only in pairs. If either
                        // value of a pair is null, both keep the serializer defaults.
                        if (tfow.xCoord != null && tfow.yCoord != null)
                        {
                            templateInfo[t].xCoord = (double)tfow.xCoord;
                            templateInfo[t].yCoord = (double)tfow.yCoord;
                        }

                        if (tfow.xColumnOffset != null && tfow.yColumnOffset != null)
                        {
                            templateInfo[t].xColumnOffset = (double)tfow.xColumnOffset;
                            templateInfo[t].yColumnOffset = (double)tfow.yColumnOffset;
                        }

                        templateInfo[t].maxWidth = (double)tfow.maxWidth;
                        templateInfo[t].RowSpacing = (double)tfow.RowSpacing;

                        templateInfo[t].EnableQR = tfow.QREnabled;
                        templateInfo[t].QRSize = (double)tfow.QRSize;
                        templateInfo[t].QRxCoord = (double)tfow.QRxCoord;
                        templateInfo[t].QRyCoord = (double)tfow.QRyCoord;
                        templateInfo[t].QROnSheetFormat = tfow.AddQRToSheetFormat;

                        templateInfo[t].UseDefaultCategory = tfow.UseDefaultCategory;
                        templateInfo[t].DefaultCategoryID = tfow.DefaultCategoryID;
                        templateInfo[t].SheetFormatVersion = tfow.SheetFormatVersion;

                        t++;
                    }
                    newSettings.DwgTemplateInfo = templateInfo;
                }
                // The marker values are opaque strings. This default applies to every tier other
                // than the two tested below.
                string xml = "qf17p86";
                string keyString = "";

                // The tier decides the marker stored in TemlateXID. Only Personal also writes
                // the purchase key into LockLicense.
                if (licenseTier == PurchasedLicenseTier.Enterprise)
                {
                    xml = "n69ff0";
                }
                if (licenseTier == PurchasedLicenseTier.Personal)
                {
                    xml = "bt78y94";
                    // The purchase key comes from the license manager at save time, not from the
                    // view models.
                    keyString = VersaNoteLicenseManager.GetLicenseKeys().PurchKey;
                }

                Template newTemplate = new Template();
                newTemplate.TemplateID = templateID;
                newTemplate.TemlateXID = xml;
                newTemplate.LockLicense = keyString;
                newTemplate.FixedLicense = settingsVM.FixedLicense;
                newTemplate.CustomerId = settingsVM.CustomerId;
                newTemplate.LicenseFilePath = settingsVM.LicenseFilePath;
                // Callers pass in whether the notes came through a separate category sheet.
                // ParseNotesFromExcel reports this through migrateData.
                newTemplate.Migrated = migrated;


                newTemplate.LinkedCategorySettings = new LinkedCategorySettings();
                // With no link property selected, linking is stored as off, whatever the
                // LinkToProp flag says.
                if (categoriesVM.SelectedLinkProp == null)
                {
                    newTemplate.LinkedCategorySettings.LinkCategoryToProp = false;
                    newTemplate.LinkedCategorySettings.LinkedCategoryPropName = "";
                    newTemplate.LinkedCategorySettings.ModelProp = false;
                }
                else
                {
                    newTemplate.LinkedCategorySettings.LinkCategoryToProp = categoriesVM.LinkToProp;
                    newTemplate.LinkedCategorySettings.LinkedCategoryPropName = categoriesVM.SelectedLinkProp.ItemText;
                    newTemplate.LinkedCategorySettings.ModelProp = categoriesVM.SelectedLinkProp.ModelProp;
                }
                newTemplate.NoteSettings = newSettings;
                newTemplate.QRSettings = newQRSettings;
                newTemplate.Category = newCategories;
                newTemplate.SymbolLibrary = symbolLibrary.ToArray();
                newTemplate.Note = newNotes;

                // The path, the encryption choice and the backup choice all go to the serializer,
                // which writes the file.
                NoteSerializer.SerializeXMLTemplate(newTemplate, templatePath, encrypt, saveBackups);

                if (exitMessage == "")
                {
                    // exitMessage is still "" at this point, so a successful save always returns
                    // the standard saved message.
                    exitMessage = StandardMessages.TemplateSaveLoadMessage(templatePath, "saved");
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

            return exitMessage;
        }

        /// <summary>
        /// Writes each editor note as nine fixed TextSegment slots: text at even indexes and fields
        /// at odd ones. Slots after the last used field stay null, so positions always mean the
        /// same thing on reload.
        /// </summary>
        private static Note[] PopulateNoteXML(ObservableCollection<INoteModel> notesVM)
        {
            // The array is sized to all notes, deleted ones included, and filled in editor order
            // through i.
            Note[] noteArray = new Note[notesVM.Count];

            int i = 0;
            foreach (INoteModel note in notesVM)
            {
                Note newNote = new Note();
                newNote.DefaultNote = note.DefaultNote;
                newNote.FlagNote = note.FlagNote;
                newNote.SubNote = note.SubNote;
                newNote.Deleted = note.IsDeleted;
                newNote.NoteID = note.NoteId;
                // Standard by default. The GTol block below changes the type only for notes whose
                // GTol panel is visible.
                newNote.NoteType = NoteTypes_e.Standard.ToString();

                // With null Categories the note's CategoryIDs is left unset. With no ticked boxes
                // it becomes an empty array.
                if (note.Categories != null)
                {
                    List<string> noteCategories = new List<string>();
                    foreach (CategoryModel category in note.Categories)
                    {
                        if (category.IsAssigned)
                        {
                            noteCategories.Add(category.CategoryID);
                        }
                    }
                    string[] noteCategoryIds = noteCategories.ToArray();

                    newNote.CategoryIDs = noteCategoryIds;
                }

                TextSegment[] textSegments = new TextSegment[9];
                // The array is attached to the note before any early exit, so every written note
                // carries all nine slots, null or not.
                newNote.TextSegment = textSegments; //make sure everything gets initialized regardless of return state

                if (note.Seg1Value != null && note.Seg1Value != "")
                {
                    textSegments[0] = new TextSegment();
                    // Every occurrence of the editor placeholder is removed from the text, not
                    // only a value that consists of the placeholder alone.
                    textSegments[0].SegmentValue = note.Seg1Value.Replace(EditorViewModel.NOTE_PLACEHOLDER, "");
                    textSegments[0].SegmentType = SegmentTypes_e.Static.ToString();
                }
                // The GTol block is filled before the content test below, so a GTol note with no
                // text and no first field is still left out.
                if (note.GTolVis == Visibility.Visible)
                {
                    newNote.GTolInfo = new GTolInfo();
                    newNote.NoteType = NoteTypes_e.GTol.ToString();
                    newNote.GTolInfo.Tolerance = note.Tolerance;
                    newNote.GTolInfo.Datum1 = note.Datum1;
                    newNote.GTolInfo.Datum2 = note.Datum2;
                    newNote.GTolInfo.Datum3 = note.Datum3;
                    newNote.GTolInfo.GTolxOffset = Convert.ToDouble(note.GTolxOffset);
                    newNote.GTolInfo.GTolyOffset = Convert.ToDouble(note.GTolyOffset);
                }


                // A note that has only placeholder or empty text and no first field fails this
                // test. It is never stored in noteArray and i does not advance for it.
                if (note.Seg1Value != null && note.Seg1Value != "" && note.Seg1Value != EditorViewModel.NOTE_PLACEHOLDER
                    || note.Seg2List.FieldList.Count != 0 || note.Seg2UserEdit || note.Seg2Optional)
                {

                    if (note.Seg2List.FieldList.Count > 0 || note.Seg2UserEdit || note.Seg2Optional)
                    {
                        textSegments[1] = new TextSegment();
                        textSegments[1].Optional = note.Seg2Optional;
                        textSegments[1].FieldItem = BuildFieldItems(note.Seg2List.FieldList);
                        textSegments[1].Editable = note.Seg2UserEdit;
                        textSegments[1].SegmentType = SegmentTypes_e.Field.ToString();
                        // A field needs a text slot before it, even if that slot is empty.
                        // Otherwise the reader would treat the field as the first segment and
                        // shift every slot by one.
                        if (textSegments[0] == null)
                        {
                            textSegments[0] = new TextSegment();
                        }
                    }
                    else
                    {
                        // There is no further field, so the note ends here. The later text slots
                        // are not written, even if they hold values.
                        newNote.TextSegment = textSegments;
                        noteArray[i] = newNote;
                        i++;
                        continue;
                    }

                    // A text slot is created after every field that is present, so the next field
                    // always lands on an odd index.
                    textSegments[2] = new TextSegment() { SegmentType = SegmentTypes_e.Static.ToString() };
                    if (note.Seg3Value != null && note.Seg3Value != "")
                    {
                        textSegments[2].SegmentValue = note.Seg3Value.Replace(EditorViewModel.NOTE_PLACEHOLDER, "");
                    }

                    // Example: Seg1 "DRILL", two Seg2 items, Seg3 "THRU" and an empty Seg4 give
                    // slots [Text DRILL, Field(2), Text THRU, null, null ...]. The note is then
                    // stored, and the Seg5 to Seg9 values are dropped.
                    if (note.Seg4List.FieldList.Count > 0 || note.Seg4UserEdit || note.Seg4Optional)
                    {
                        textSegments[3] = new TextSegment();
                        textSegments[3].Optional = note.Seg4Optional;
                        textSegments[3].FieldItem = BuildFieldItems(note.Seg4List.FieldList);
                        textSegments[3].Editable = note.Seg4UserEdit;
                        textSegments[3].SegmentType = SegmentTypes_e.Field.ToString();
                        if (textSegments[2] == null)
                        {
                            textSegments[2] = new TextSegment();
                        }
                    }
                    else
                    {
                        newNote.TextSegment = textSegments;
                        noteArray[i] = newNote;
                        i++;
                        continue;
                    }

                    // A text slot is written only after field 4 is present, and it holds an empty
                    // segment when Seg5 has no value.
                    textSegments[4] = new TextSegment() { SegmentType = SegmentTypes_e.Static.ToString() };
                    if (note.Seg5Value != null && note.Seg5Value != "")
                    {
                        textSegments[4].SegmentValue = note.Seg5Value.Replace(EditorViewModel.NOTE_PLACEHOLDER, "");
                    }

                    if (note.Seg6List.FieldList.Count > 0 || note.Seg6UserEdit || note.Seg6Optional)
                    {
                        textSegments[5] = new TextSegment();
                        textSegments[5].Optional = note.Seg6Optional;
                        textSegments[5].FieldItem = BuildFieldItems(note.Seg6List.FieldList);
                        textSegments[5].Editable = note.Seg6UserEdit;
                        textSegments[5].SegmentType = SegmentTypes_e.Field.ToString();
                        if (textSegments[4] == null)
                        {
                            textSegments[4] = new TextSegment();
                        }
                    }
                    else
                    {
                        newNote.TextSegment = textSegments;
                        noteArray[i] = newNote;
                        i++;
                        continue;
                    }


                    textSegments[6] = new TextSegment() { SegmentType = SegmentTypes_e.Static.ToString() };
                    if (note.Seg7Value != null && note.Seg7Value != "")
                    {
                        textSegments[6].SegmentValue = note.Seg7Value.Replace(EditorViewModel.NOTE_PLACEHOLDER, "");
                    }

                    if (note.Seg8List.FieldList.Count > 0 || note.Seg8UserEdit || note.Seg8Optional)
                    {
                        textSegments[7] = new TextSegment();
                        textSegments[7].Optional = note.Seg8Optional;
                        textSegments[7].FieldItem = BuildFieldItems(note.Seg8List.FieldList);
                        textSegments[7].Editable = note.Seg8UserEdit;
                        textSegments[7].SegmentType = SegmentTypes_e.Field.ToString();
                        if (textSegments[6] == null)
                        {
                            textSegments[6] = new TextSegment();
                        }
                    }
                    else
                    {
                        newNote.TextSegment = textSegments;
                        noteArray[i] = newNote;
                        i++;
                        continue;
                    }

                    // The last text slot is reached only when all four fields are present. This is
                    // the one path that fills all nine slots.
                    textSegments[8] = new TextSegment() { SegmentType = SegmentTypes_e.Static.ToString() };
                    if (note.Seg9Value != null && note.Seg9Value != "")
                    {
                        textSegments[8].SegmentValue = note.Seg9Value.Replace(EditorViewModel.NOTE_PLACEHOLDER, "");
                    }

                    newNote.TextSegment = textSegments;
                    noteArray[i] = newNote;
                    i++;
                }
            }


            return noteArray;
        }

        /// <summary>
        /// Item text is trimmed before saving. Items holding a BOM or assembly link code are never
        /// saved as default, whatever the editor shows.
        /// </summary>
        private static FieldItem[] BuildFieldItems(ObservableCollection<FieldItemModel> textSegment)
        {
            // One stored item per editor item, in list order, with ItemIndex counting from 0.
            FieldItem[] fieldItems = new FieldItem[textSegment.Count];
            int j = 0;
            foreach (FieldItemModel item in textSegment)
            {
                FieldItem newItem = new FieldItem();
                var valueText = item.ItemText; //trim any leading or trailing spaces
                // Example: "  6 mm " is stored as "6 mm".
                newItem.ItemValue = valueText.Trim();
                newItem.ItemIndex = j;

                // The test looks for the code form. Example: "<BOM_ITEM_#:?>" is never stored as
                // default, while menu text such as "Linked BOM Item (PART NUMBER)" is not matched.
                if (newItem.ItemValue.Contains(ASSY_COMP_PROP_CODE_PREFIX) || newItem.ItemValue.Contains(LINK_BOM_ITEM_CODE_PREFIX))
                {
                    newItem.Default = false;
                }
                else
                {
                    newItem.Default = item.IsDefault;
                }
                fieldItems[j] = newItem;
                j++;
            }
            return fieldItems;
        }

        private static DrawingNotesXML.AutoScaleInfo[] GetAutoScaleInfo(CategoryModel categoryModel)
        {
            List<DrawingNotesXML.AutoScaleInfo> infoList = new List<DrawingNotesXML.AutoScaleInfo>();
            // A null row list gives null, not an empty array, so "no rows" and "empty rows" stay
            // different in the file.
            if (categoryModel.AutoScaleInfo == null)
            {
                return null;
            }

            foreach (TolTableModel tableLine in categoryModel.AutoScaleInfo)
            {
                infoList.Add(new DrawingNotesXML.AutoScaleInfo() { Tolerance = tableLine.Tolerance, From = tableLine.From, To = tableLine.To });
            }

            return infoList.ToArray();
        }

        private static BindableCollection<TolTableModel> GetAutoScaleInfo(DrawingNotesXML.Category templateCategory)
        {
            BindableCollection<TolTableModel> infoList = new BindableCollection<TolTableModel>();
            // Mirrors the writer above. Stored null comes back as null, and an empty array comes
            // back as an empty collection.
            if (templateCategory.AutoScaleInfo == null)
            {
                return null;
            }

            foreach (DrawingNotesXML.AutoScaleInfo autoInfo in templateCategory.AutoScaleInfo)
            {
                infoList.Add(new TolTableModel(null) { Tolerance = autoInfo.Tolerance, From = autoInfo.From, To = autoInfo.To });
            }

            return infoList;
        }

        /// <summary>
        /// Attaches to the first process named "sldworks" that is found. With several sessions
        /// running, any one of them may be picked, and the others are never tried even if that one
        /// returns null.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SldWorks GetSWxInstance()
        {
            SolidWorks.Interop.sldworks.SldWorks swInstance = null;

            // Every running process is listed. ProcessName has no ".exe" suffix, so it can be
            // compared with the bare name.
            Process[] swProcesses = Process.GetProcesses();

            foreach (Process proc in swProcesses)
            {
                if (proc.ProcessName.ToLower() == "sldworks")
                {
                    // GetSwAppFromProcess gives null when the process has no matching table entry.
                    // The cast passes that null on.
                    swInstance = (SolidWorks.Interop.sldworks.SldWorks)GetSwAppFromProcess(proc.Id);
                    break;
                }
            }

            return swInstance;
        }

        public static string GetNoteDataFromSWx()
        {
            SolidWorks.Interop.sldworks.SldWorks swInstance = GetSWxInstance();
            if (swInstance == null)
            {
                return "";
            }
            // ActiveDoc is null when no document is open. The reader below then returns "".
            return ReadXMLDwgNotesFromStorage((SolidWorks.Interop.sldworks.ModelDoc2)swInstance.ActiveDoc);
        }

        /// <summary>
        /// Reads the raw stream stored under "VersaNoteXML_" in the document's third-party storage
        /// and decodes it as UTF-8. Returns "" when there is no document or no stream. Any COM
        /// failure is swallowed and also gives "".
        /// </summary>
        private static string ReadXMLDwgNotesFromStorage(SolidWorks.Interop.sldworks.ModelDoc2 swDwg)
        {
            string xmlData = "";
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream swStream;
                if (swDwg != null)
                {
                    // false opens the existing storage for reading rather than for writing.
                    swStream = swDwg.IGet3rdPartyStorage("VersaNoteXML_", false);
                }
                else
                {
                    return "";
                }
                if (swStream == null)
                {
                    // The storage is released even when the stream is missing, because the get
                    // call has already been made.
                    swDwg.IRelease3rdPartyStorage("VersaNoteXML_");
                    return "";
                }

                System.Runtime.InteropServices.ComTypes.STATSTG pstatstg;
                // Flag 1 asks Stat not to return the stream name. Only cbSize is needed here, to
                // size the buffer.
                swStream.Stat(out pstatstg, 1);
                // cbSize is the stream length in bytes, so the whole stream is read in one call.
                byte[] streamContents = new byte[pstatstg.cbSize];
                var offset = 0;
                // The third argument is the pointer for the count of bytes read. Passing zero
                // means the count is not returned.
                swStream.Read(streamContents, streamContents.Length, (IntPtr)offset);
                // The bytes are decoded as UTF-8 with no check for a byte-order mark, so one would
                // stay at the start of the string.
                xmlData = System.Text.Encoding.UTF8.GetString(streamContents);

                // The storage is released and the stream's COM object is freed before forcing a
                // collection, so no runtime callable wrapper keeps the document's storage open.
                swDwg.IRelease3rdPartyStorage("VersaNoteXML_");
                System.Runtime.InteropServices.Marshal.ReleaseComObject(swStream);
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

            }
            catch (Exception)
            {
            }
            return xmlData;
        }

        public static string GetSWxTemplate()
        {
            SolidWorks.Interop.sldworks.SldWorks swInstance = GetSWxInstance();
            if (swInstance == null)
            {
                return "";
            }

            // ActiveDoc is the document in the active window, which may be a part, an assembly or
            // a drawing.
            SolidWorks.Interop.sldworks.ModelDoc2 swDwgDoc = (SolidWorks.Interop.sldworks.ModelDoc2)swInstance.ActiveDoc;
            if (swDwgDoc == null)
            {
                return "";
            }
            // Only drawings have sheets, so part and assembly documents give "" here.
            if (swDwgDoc.GetType() != (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING)
            {
                return "";
            }

            // The sheet is used late-bound, so GetTemplateName is resolved at run time and its
            // result is cast to string.
            dynamic swDwgShet = ((SolidWorks.Interop.sldworks.DrawingDoc)swDwgDoc).GetCurrentSheet();
            string templatePath = swDwgShet.GetTemplateName();
            return templatePath;
        }

        /// <summary>
        /// Looks up the session's application object in the COM Running Object Table. It matches
        /// the display name "SolidWorks_PID_&lt;pid&gt;" without regard to case. Returns null when
        /// no entry matches.
        /// </summary>
        private static SolidWorks.Interop.sldworks.ISldWorks GetSwAppFromProcess(int processId)
        {
            // Example: process 4242 is looked up under "SolidWorks_PID_4242".
            string monikerName = "SolidWorks_PID_" + processId.ToString();
            System.Runtime.InteropServices.ComTypes.IBindCtx bindctx = null;
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot = null;
            System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnumerator = null;

            try
            {
                // The bind context is used both to reach the table and to ask monikers for their
                // display names.
                CreateBindCtx(0, out bindctx);
                bindctx.GetRunningObjectTable(out rot);
                rot.EnumRunning(out monikerEnumerator);

                System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                // Fetches one moniker at a time. Next returns 0 (S_OK) while items remain, so the
                // loop ends at the end of the table.
                while (monikerEnumerator.Next(1, monikers, IntPtr.Zero) == 0)
                {
                    // Next filled the one-element array, so its first element is the moniker just
                    // fetched.
                    System.Runtime.InteropServices.ComTypes.IMoniker curMoniker = monikers.First();
                    string name = null;

                    if (curMoniker != null)
                    {
                        try
                        {
                            // Some table entries refuse access to their display name. Those
                            // entries keep a null name and are skipped instead of stopping the
                            // search.
                            curMoniker.GetDisplayName(bindctx, null, out name);
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }

                    // A moniker whose name could not be read has a null name, and string.Equals
                    // returns false for it.
                    if (string.Equals(monikerName, name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        object app;
                        rot.GetObject(curMoniker, out app);
                        // The as cast gives null when the object does not implement ISldWorks.
                        // Returning from inside the try still runs the finally block.
                        return app as SolidWorks.Interop.sldworks.ISldWorks;
                    }
                }
            }
            finally
            {
                // The enumerator, table and bind context are released on every exit, whether the
                // match was found, missed or failed.
                if (monikerEnumerator != null)
                {
                    Marshal.ReleaseComObject(monikerEnumerator);
                }

                if (rot != null)
                {
                    Marshal.ReleaseComObject(rot);
                }

                if (bindctx != null)
                {
                    Marshal.ReleaseComObject(bindctx);
                }
            }

            return null;
        }

        /// <summary>
        /// The reserved argument must be 0.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);


        public static BindableCollection<FieldItemModel> ReturnSystemProperties()
        {
            // A fresh list is built on each call. WriteToTemplate skips these entries because they
            // are not Custom.
            BindableCollection<FieldItemModel> list = new BindableCollection<FieldItemModel>();
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_AUTHOR, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_COMMENT, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_CREATEDDATE, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_KEYWORDS, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_SAVEDBY, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_SAVEDATE, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_SUBJECT, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_SUMMARY_TITLE, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_DWGPATH, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_DWGFILENAME, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            list.Add(new FieldItemModel() { ItemText = SW_TOTALSHEETS, ItemType = Enums.FieldItemType_e.System, ImagePath = HelperMethods.SYSTEMICONPATH, IconToolTipText = "System Property" });
            return list;
        }

        public static BindableCollection<FieldItemModel> RemoveSystemPropertieFromCollection(BindableCollection<FieldItemModel> collection)
        {
            // Only Custom items survive, and the same instances are kept. System, GTol and symbol
            // entries are all dropped.
            BindableCollection<FieldItemModel> tempCollection = new BindableCollection<FieldItemModel>();
            foreach (FieldItemModel item in collection)
            {
                if (item.ItemType == Enums.FieldItemType_e.Custom)
                {
                    tempCollection.Add(item);
                }
            }
            return tempCollection;
        }

        public static BindableCollection<FieldItemModel> ReturnGTolItems()
        {
            // A fresh list of all sixteen GTol codes, with display names and images, typed as
            // GTol.
            BindableCollection<FieldItemModel> list = new BindableCollection<FieldItemModel>();
            list.Add(new FieldItemModel() { DisplayName = "Angularity", ItemText = GTOL_ANGULARITY, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_ANGULARITY_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Axis", ItemText = GTOL_AXIS, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_AXIS_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Concentricity", ItemText = GTOL_CONCENTRICITY, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_CONCENTRICITY_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Cylindricity", ItemText = GTOL_CYLINDRICITY, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_CYLINDRICITY_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Flatness", ItemText = GTOL_FLATNESS, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_FLATNESS_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Profile of a Line", ItemText = GTOL_LINEPROFILE, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_LINEPROFILE_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Profile of a Surface", ItemText = GTOL_SURFPROFILE, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_SURFPROFILE_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Longitudinal Section Profile", ItemText = GTOL_LONG, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_LONG_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Parallelism", ItemText = GTOL_PARALELLISM, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_PARALELLISM_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Perpendicularity", ItemText = GTOL_PERPENDICULARITY, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_PERPENDICULARITY_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Position", ItemText = GTOL_POSITION, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_POSITION_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Roundness", ItemText = GTOL_ROUNDNESS, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_ROUNDNESS_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Straightness", ItemText = GTOL_STRAIGHTNESS, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_STRAIGHTNESS_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Symmetry", ItemText = GTOL_SYMMETRY, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_SYMMETRY_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Runout", ItemText = GTOL_RUNOUT, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_RUNOUT_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Total Runout", ItemText = GTOL_TOTALRUNOUT, ItemType = Enums.FieldItemType_e.GTol, ImagePath = GTOL_TOTALRUNOUT_IMAGE });
            return list;
        }

        public static BindableCollection<FieldItemModel> ReturnSymbolItems()
        {
            // The inspection outline code reuses the inspection box image, because no separate
            // image exists among the constants.
            BindableCollection<FieldItemModel> list = new BindableCollection<FieldItemModel>();         
            list.Add(new FieldItemModel() { DisplayName = "Centerline Symbol", ItemText = SYMBOL_CL, ItemType = Enums.FieldItemType_e.Symbols, ImagePath = SYMBOL_CL_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Diameter Symbol", ItemText = SYMBO_DIA, ItemType = Enums.FieldItemType_e.Symbols, ImagePath = SYMBO_DIA_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Inspection Box", ItemText = SYMBOL_INSP_BOX, ItemType = Enums.FieldItemType_e.Symbols, ImagePath = SYMBOL_INSP_BOX_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Inspection Box w/ Text", ItemText = SYMBOL_INSP_BOX2, ItemType = Enums.FieldItemType_e.Symbols, ImagePath = SYMBOL_INSP_BOX2_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Inspection border control code", ItemText = SYMBOL_INSP_OUTLINE, ItemType = Enums.FieldItemType_e.Symbols, ImagePath = SYMBOL_INSP_BOX_IMAGE });
            list.Add(new FieldItemModel() { DisplayName = "Font size control code", ItemText = SYMBOL_FONTSIZE, ItemType = Enums.FieldItemType_e.Symbols, ImagePath = SYMBOL_FONTSIZE_IMAGE });
            return list;
        }

        public static BindableCollection<FieldItemModel> ReturnCharacterLibrary(Template template)
        {
            // template must not be null. Library entries get no ItemType and no image, and the
            // text shown is the symbol itself.
            BindableCollection<FieldItemModel> list = new BindableCollection<FieldItemModel>();
            if (template.SymbolLibrary != null)
            {
                foreach (string item in template.SymbolLibrary)
                {
                    list.Add(new FieldItemModel() { DisplayName = item, ItemText = item });
                }
            }
            return list;
        }

        public static bool ListContainsLinkItem(BindableCollection<FieldItemModel> fieldList)
        {
            // Matches the code prefixes, so it finds entries built with GetBomLinkCode or
            // GetChildLinkCode but not the menu text they came from.
            foreach (var item in fieldList)
            {
                if (item.ItemText.Contains(ASSY_COMP_PROP_CODE_PREFIX) || item.ItemText.Contains(LINK_BOM_ITEM_CODE_PREFIX))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps values that contain commas in quotes. Values without commas are written as they
        /// are. Null passes through and becomes an empty CSV cell.
        /// </summary>
        private static string AddCommaEscape(string segmentText)
        {
            // Example: "A, B" becomes "\"A, B\"", which keeps it in one CSV column.
            if (segmentText == null)
            {
                return null;
            }
            //Check for commas & surround with quotes
            if (segmentText.Contains(","))
            {
                segmentText = "\"" + segmentText + "\"";
            }
            return segmentText;
        }

        /// <summary>
        /// Writes one row per note, in editor order, numbered from 1. Field items are joined with
        /// ';'. Any file error is rethrown to the caller.
        /// </summary>
        public static bool ExportNotesToCsv(BindableCollection<INoteModel> notes)
        {
            try
            {
                // The filter text and the suggested name feed BrowseTemplatePath in Unknown mode.
                // That mode opens a save dialog and does not overwrite the stored template path.
                string text = "Note Export (*.csv) | *.csv";
                string titleText = "Export Versa Note Template Notes";
                string initPath = "VersaNoteExport_";
                DateTime theDate = DateTime.Now;
                // The suggested name is the prefix plus a timestamp from the current local time
                // and ".csv". Only its file name reaches the dialog.
                string outPath = HelperMethods.BrowseTemplatePath(Enums.BrowseMode_e.Unknown, text, titleText, initPath + theDate.ToString("yyyyMMddhhmmss") + ".csv");
                if (outPath == "")
                {
                    return false;
                }
                // StreamWriter overwrites any existing file and writes UTF-8 without a byte-order
                // mark.
                StreamWriter sw = new StreamWriter(outPath);
                // The eleven header columns follow the layout ExcelTemplate reads. No note ID or
                // type columns are written, so a re-import gives every note a new ID.
                string headerText = "Note";
                headerText += ",Categories";
                headerText += ",Segment 1";
                headerText += ",Field 1";
                headerText += ",Segment 2";
                headerText += ",Field 2";
                headerText += ",Segment 3";
                headerText += ",Field 3";
                headerText += ",Segment 4";
                headerText += ",Field 4";
                headerText += ",Segment 5";
                sw.WriteLine(headerText);
                // An empty line follows the header, so data starts on the third line of the file.
                sw.WriteLine("");

                // Numbering restarts at 1 on every export and follows editor order, so deleted
                // notes in the list are numbered too.
                var rowCount = 1;
                foreach (INoteModel note in notes)
                {
                    var lineText = rowCount.ToString();
                    lineText += "," + GetCategories(note.Categories);
                    lineText += "," + AddCommaEscape(note.Seg1Value);
                    // Field items are joined with ';', the separator ExcelTemplate splits on when
                    // the file comes back through Excel.
                    lineText += "," + GetFieldItems(note.Seg2List.FieldList);
                    lineText += "," + AddCommaEscape(note.Seg3Value);
                    lineText += "," + GetFieldItems(note.Seg4List.FieldList);
                    lineText += "," + AddCommaEscape(note.Seg5Value);
                    lineText += "," + GetFieldItems(note.Seg6List.FieldList);
                    lineText += "," + AddCommaEscape(note.Seg7Value);
                    lineText += "," + GetFieldItems(note.Seg8List.FieldList);
                    lineText += "," + AddCommaEscape(note.Seg9Value);
                    sw.WriteLine(lineText);
                    rowCount++;
                }

                // Close flushes the buffered text, so the file is complete only after this call.
                sw.Close();

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only assigned categories are listed, joined with ';' with no trailing separator. Null
        /// categories give "".
        /// </summary>
        private static string GetCategories(BindableCollection<CategoryModel> categories)
        {
            if (categories == null)
            {
                return "";
            }

            string text = "";
            foreach (CategoryModel cat in categories)
            {
                if (cat.IsAssigned)
                {
                    // Example: ticked categories "A, B" and "C" give "\"A, B\";C". Each name is
                    // quoted on its own, not the whole cell.
                    text += AddCommaEscape(cat.CategoryName) + ";";
                }
            }
            if (text.Length > 0)
            {
                // Removes the separator after the last name.
                text = text.Substring(0, text.Length - 1);
            }

            return text;
        }

        private static string GetFieldItems(BindableCollection<FieldItemModel> fieldItems)
        {
            if (fieldItems == null)
            {
                return "";
            }

            string text = "";
            foreach (FieldItemModel item in fieldItems)
            {
                // A null ItemText joins as an empty entry, because string concatenation treats
                // null as "". Example: ["M6", "M8"] gives "M6;M8".
                text += item.ItemText + ";";
            }
            if (text.Length > 0)
            {
                text = text.Substring(0, text.Length - 1);
            }

            return text;
        }


        /// <summary>
        /// Recent-symbol rows are skipped. Empty and null symbols are left out.
        /// </summary>
        public static BindableCollection<FieldItemModel> ConvertSymbolTileModelsToFieldItemModels(ObservableCollection<SymbolTileModel> symbolTileModels)
        {
            BindableCollection<FieldItemModel> symbolList = new BindableCollection<FieldItemModel>();
            foreach (SymbolTileModel symbolRow in symbolTileModels)
            {
                // Rows marked Recent are left out, so only library rows make up the result, up to
                // five symbols per row in slot order.
                if (!symbolRow.Recent)
                {
                    if (symbolRow.Symbol1 != "" && symbolRow.Symbol1 != null)
                    {
                        symbolList.Add(new FieldItemModel() { ItemText = symbolRow.Symbol1 });
                    }
                    if (symbolRow.Symbol2 != "" && symbolRow.Symbol2 != null)
                    {
                        symbolList.Add(new FieldItemModel() { ItemText = symbolRow.Symbol2 });
                    }
                    if (symbolRow.Symbol3 != "" && symbolRow.Symbol3 != null)
                    {
                        symbolList.Add(new FieldItemModel() { ItemText = symbolRow.Symbol3 });
                    }
                    if (symbolRow.Symbol4 != "" && symbolRow.Symbol4 != null)
                    {
                        symbolList.Add(new FieldItemModel() { ItemText = symbolRow.Symbol4 });
                    }
                    if (symbolRow.Symbol5 != "" && symbolRow.Symbol5 != null)
                    {
                        symbolList.Add(new FieldItemModel() { ItemText = symbolRow.Symbol5 });
                    }
                }
            }
            return symbolList;
        }

        /// <summary>
        /// Recent rows are skipped. Only "" is filtered here, so null symbols are kept.
        /// </summary>
        public static List<string> GetSymbolList(ObservableCollection<SymbolTileModel> symbolTileRows)
        {
            List<string> symbolList = new List<string>();
            foreach (SymbolTileModel symbolRow in symbolTileRows)
            {
                if (!symbolRow.Recent)
                {
                    if (symbolRow.Symbol1 != "")
                    {
                        symbolList.Add(symbolRow.Symbol1);
                    }
                    if (symbolRow.Symbol2 != "")
                    {
                        symbolList.Add(symbolRow.Symbol2);
                    }
                    if (symbolRow.Symbol3 != "")
                    {
                        symbolList.Add(symbolRow.Symbol3);
                    }
                    if (symbolRow.Symbol4 != "")
                    {
                        symbolList.Add(symbolRow.Symbol4);
                    }
                    if (symbolRow.Symbol5 != "")
                    {
                        symbolList.Add(symbolRow.Symbol5);
                    }
                }
            }

            return symbolList;
        }

        public static string[] GetSymbolList(ObservableCollection<FieldItemModel> fieldItemModels)
        {
            // Every ItemText is copied in order, including empty and null values.
            List<string> symbolList = new List<string>();
            foreach (FieldItemModel item in fieldItemModels)
            {
                symbolList.Add(item.ItemText);
            }
            return symbolList.ToArray();
        }


        /// <summary>
        /// Reads from HKCU in the 64-bit view, under the Admin subkey when admin is set. A missing
        /// key, a missing value or any error gives "".
        /// </summary>
        public static string GetRegValue(string regKey, bool admin = false)
        {
            string regValue = "";
            try
            {
                // The 64-bit view is used even from a 32-bit process, so every method here reads
                // and writes the same registry location.
                RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                // The application's subkey. When admin is set, reads and writes go to its Admin
                // child instead.
                string subKey = "SOFTWARE\\DordaFen\\Versa Note";

                if (admin)
                {
                    subKey += "\\" + "Admin";
                }

                // OpenSubKey opens the key read-only and gives null when the key is missing.
                registryKey = registryKey.OpenSubKey(subKey);
                if (registryKey != null)
                {
                    // A value stored as a DWORD, such as a flag written by the bool SetRegValue,
                    // fails the string cast. The error is caught and the result is "".
                    regValue = (String)registryKey.GetValue(regKey) ?? "";
                }
            }
            catch (Exception)
            {

            }
            return regValue;
        }

        /// <summary>
        /// A missing value converts to false. Any read or conversion error also gives false.
        /// </summary>
        public static bool GetBoolRegValue(string regKey, bool admin = false)
        {
            bool regValue = false;
            try
            {
                RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                string subKey = "SOFTWARE\\DordaFen\\Versa Note";

                if (admin)
                {
                    subKey += "\\" + "Admin";
                }

                registryKey = registryKey.OpenSubKey(subKey);
                if (registryKey != null)
                {
                    // Convert.ToBoolean reads a DWORD of 1 as true and 0 as false, a null value as
                    // false, and "True" or "False" text as stored. Text such as "1" throws, and
                    // that is caught as false.
                    regValue = Convert.ToBoolean(registryKey.GetValue(regKey));
                }
            }
            catch (Exception)
            {

            }
            return regValue;
        }

        /// <summary>
        /// Creates the subkey if it is missing and stores the flag as a DWORD. Write errors are
        /// ignored.
        /// </summary>
        public static void SetRegValue(string regKey, bool regValue, bool admin = false)
        {
            try
            {
                RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                string subKey = "SOFTWARE\\DordaFen\\Versa Note";

                if (admin)
                {
                    subKey += "\\" + "Admin";
                }

                // CreateSubKey opens the key for writing, or creates it when it is missing. With
                // the DWord kind, true is stored as 1 and false as 0.
                registryKey.CreateSubKey(subKey).SetValue(regKey, regValue, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Creates the subkey if it is missing and stores a string. Write errors are ignored.
        /// </summary>
        public static void SetRegValue(string regKey, string regValue, bool admin = false)
        {
            try
            {
                RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                string subKey = "SOFTWARE\\DordaFen\\Versa Note";

                if (admin)
                {
                    subKey += "\\" + "Admin";
                }

                // Strings are stored as REG_SZ values that GetRegValue can read back.
                registryKey.CreateSubKey(subKey).SetValue(regKey, regValue, RegistryValueKind.String);
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
