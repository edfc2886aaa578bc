/*
 * Brings a drawing's stored note tables in line with flags left in its XML note record by
 * migration, by other users or by the standalone desktop program. CheckCurrentDrawingForUpdates
 * reads one AllDwgNotes record and passes that same instance through the standalone, table-update,
 * migration and standardization checks in that order. Each check acts when its flag is set,
 * rebuilds tables on the affected sheets through AutoInsertTables or AutoUpdateTables, clears the
 * flag and writes the serialized record back into the shared xmlNotes dictionary. Toasts report
 * what changed, and some carry a click action that runs the work later. AutoRemoveAnnotations
 * deletes the legacy notes that migrated tables replace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using DrawingNotes.SWxMethods;
using SolidWorks.Interop.sldworks;
using DrawingNotesXML;
using DrawingNotes.Notes;
using Notification.Wpf;
using System.Windows.Threading;
using System.Windows.Interop;
using SolidWorks.Interop.swdocumentmgr;
using System.Windows;
using SolidWorks.Interop.swconst;
using DrawingNotes.Notes.Structures;
using Note = SolidWorks.Interop.sldworks.Note;
using GTolInfo = DrawingNotes.Notes.Structures.GTolInfo;
using System.Diagnostics;
using ThinkSharp.FeatureTour;

namespace DrawingNotes
{
    /// <summary>
    /// Stateless apart from CheckInProgress; every method receives the application, record and
    /// dictionary it works on as arguments.
    /// </summary>
    public static class UpdateNoteTables
    {
        /// <summary>
        /// Cleared at the end of CheckCurrentDrawingForUpdates; nothing in this class sets it to
        /// true, and the early returns there leave it unchanged.
        /// </summary>
        public static bool CheckInProgress { get; set; }

        /// <summary>
        /// The order is fixed: standalone insert first, then table updates, then migration, then
        /// (in a copy of a migrated drawing) the removal of notes flagged to be standardized. Each
        /// step reads and clears flags on the same allDwgNotes instance.
        /// </summary>
        public static void CheckCurrentDrawingForUpdates(
            UpdateParams updateParams,
            Dictionary<string, string> xmlNotes,
            DocumentEventHandler docHandler,
            string activeFilePath,
            Template template,
            Action openEditorAction = null)
        {
            // The document found by path is used to confirm it is open and to test read-only state
            // below; the note data and the later steps work on iSwApp.ActiveDoc.
            ModelDoc2 swDwg = updateParams.iSwApp.GetOpenDocument(activeFilePath);
            if (swDwg == null) { return; }

            if (updateParams.Template == null) { return; }

            // xmlNotes is passed by ref so the read can touch the dictionary; the returned
            // AllDwgNotes is the one instance every check below reads and mutates.
            AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(updateParams.iSwApp.ActiveDoc, ref xmlNotes, updateParams.Logger);

            var nVM = new NotesViewModel(updateParams.Logger, ref xmlNotes, updateParams.VersaNoteLicenseInfo, updateParams.AppName, updateParams.iSwApp, docHandler);

            // Header text, anchoring, flag style, ordering and locking options come from the
            // template and are read from nVM by the table insert and update calls.
            nVM.PopulateSettingsFields(updateParams.Template);

            CheckForStandaloneUpdate(updateParams.iSwApp, nVM, xmlNotes, updateParams.Logger, allDwgNotes, docHandler, template, openEditorAction);
            CheckForTableUpdates(updateParams.iSwApp, nVM, xmlNotes, updateParams.Logger, allDwgNotes, docHandler);

            // Migration and standardization change the drawing, so they run only on .slddrw files
            // (extension compared case-insensitively) that are open for writing; parts and
            // assemblies stop after the table update.
            if (activeFilePath.ToLower().EndsWith(".slddrw") && swDwg.IsOpenedReadOnly() == false)
            {
                CheckForMigrationUpdate(updateParams, nVM, xmlNotes, allDwgNotes, docHandler, template);
                CheckForNotesToBeStandardized(updateParams.iSwApp, updateParams, docHandler, ref xmlNotes, allDwgNotes);
            }

            // Reset only after all the checks have run.
            CheckInProgress = false;
        }

        private static void CheckForMigrationUpdate(
            UpdateParams updateParams, 
            NotesViewModel nVM,
            Dictionary<string, string> xmlNotes,
            AllDwgNotes allDwgNotes,
            DocumentEventHandler docHandler,
            Template template)
        {
            // This step runs once: the flag is cleared here when a table already exists, or inside
            // AutoInsertTables after the tables go in.
            if (allDwgNotes.AutoAddMigrationTables == true)
            {
                ModelDoc2 swDwg = updateParams.iSwApp.ActiveDoc;

                // An empty or null font name keeps the drawing's current general table font.
                if (allDwgNotes.DwgMigrateData.TableFontName != "" && allDwgNotes.DwgMigrateData.TableFontName != null)
                {
                    SWxMethods.NoteTables.UpdateGeneralTableFont(updateParams.iSwApp, allDwgNotes.DwgMigrateData.TableFontName,
                        allDwgNotes.DwgMigrateData.TableFontSize, allDwgNotes.DwgMigrateData.TableFontBold, updateParams.Logger);
                }

                // A table already on the drawing means migration was applied, so only the flag is
                // cleared and no PDF, toast or insert happens.
                if (SWxMethods.NoteTables.GetVersaTable(swDwg) != null)
                {
                    allDwgNotes.AutoAddMigrationTables = false;
                }
                else
                {
                    if (swDwg.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                    {
                        // A PDF snapshot of the drawing, taken before its annotations are
                        // replaced, gives the user something to compare against; its path is kept
                        // on updateParams and opened after the insert.
                        updateParams.MigrateExportPath = General.ExportAsPdf(updateParams.iSwApp, swDwg, updateParams.Logger);
                    }

                    HelperMethods.ShowToast("Notes Migrated",
                        $"Existing annotations have been migrated to Versa Note. Please review notes against PDF snapshot for accuracy.",
                        NotificationType.Information, false, true, null, nVM.disableToast);
                    // AutoInsertTables also deletes the legacy annotations listed in
                    // DwgMigrateData for each sheet and clears AutoAddMigrationTables, so the
                    // record serialized below no longer asks for migration.
                    AutoInsertTables(updateParams.iSwApp, nVM, xmlNotes, updateParams.Logger, allDwgNotes, docHandler, template);

                    var path = HelperMethods.GetRegValue("Template Path");
                    foreach (var sheetNote in allDwgNotes.SheetNotes)
                    {
                        // Every sheet header records the template path read from the registry at
                        // migration time.
                        sheetNote.NoteHeader.LastKnownTemplatePath = path;
                    }

                    // An empty path means no snapshot was made; the file is opened off the calling
                    // thread with its default program.
                    if (updateParams.MigrateExportPath != "")
                    {
                        Task.Run(() => Process.Start(updateParams.MigrateExportPath));
                    }

                    // The empty configuration name selects the document-level custom properties;
                    // DeleteAndAdd replaces any existing VN_Migrated value with "1".
                    var custProp = swDwg.Extension.CustomPropertyManager[""];
                    custProp.Add3("VN_Migrated", (int)swCustomInfoType_e.swCustomInfoText, "1", (int)swCustomPropertyAddOption_e.swCustomPropertyDeleteAndAdd);
                }

                // Written back in both branches so the cleared flag persists even when no tables
                // were inserted.
                string outXmlNotes = NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);
                ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, outXmlNotes, ref xmlNotes);
            }
        }

        private static void CheckForStandaloneUpdate(
            ISldWorks iSwApp, 
            NotesViewModel nVM,
            Dictionary<string, string> xmlNotes,
            ILogger logger,
            AllDwgNotes allDwgNotes,
            DocumentEventHandler docHandler,
            Template template,
            Action openEditorAction)
        {
            dynamic swDwg = iSwApp.ActiveDoc;
            if (allDwgNotes.AutoAddStandalone == true)
            {
                // A null SheetNotes or exactly one stored sheet note set counts as a single set.
                var multipleSheets = true;
                if (allDwgNotes.SheetNotes == null)
                {
                    multipleSheets = false;
                }
                else
                {
                    if (Enumerable.Count(allDwgNotes.SheetNotes) == 1)
                    {
                        multipleSheets = false;
                    }
                }

                var toastMessage = "A Versa Note Desktop user has added notes";
                // Automatic insertion needs exactly one drawing sheet and exactly one stored set;
                // that set is pinned to sheet 1 so the insert lands on the only sheet. Example: a
                // two-sheet drawing, or a record holding two sets, takes the else branch and only
                // shows a toast.
                if (General.GetSheetCount(swDwg) == 1 && multipleSheets == false && allDwgNotes.SheetNotes != null)
                {
                    allDwgNotes.SheetNotes[0].NoteHeader.SheetIndex = 1;

                    HelperMethods.ShowToast("Desktop Update",
                        $"{toastMessage}, which have been inserted automatically",
                        NotificationType.Success, false, true, null, nVM.disableToast);

                    AutoInsertTables(iSwApp, nVM, xmlNotes, logger, allDwgNotes, docHandler, template);
                }
                else
                {
                    // The result is true when the active sheet already has at least one stored
                    // note.
                    bool isCurrentSheetEmpty = CurrentSheetHasNotes(iSwApp, allDwgNotes);

                    // When the active sheet already has notes, the toast gets no click action and
                    // asks the user to move to a sheet without notes; otherwise clicking the toast
                    // runs openEditorAction.
                    if (isCurrentSheetEmpty)
                    {
                        openEditorAction = null;

                        toastMessage += ". To apply these notes, select a sheet without notes and open the Versa Note Editor.";   
                    }
                    else
                    {
                        toastMessage += ". Click here to add notes.";
                    }

                    HelperMethods.ShowToast("Desktop Update", $"{toastMessage}",
                        NotificationType.Information, false, true, openEditorAction, nVM.disableToast);
                }
            }
        }

        public static void CheckForNotesToBeStandardized(
            ISldWorks iSwApp, 
            UpdateParams updateParams, 
            DocumentEventHandler docHandler,
            ref Dictionary<string, string> xmlNotes,
            AllDwgNotes dwgNotes)
        {
            // Runs only for a record that carries the path of the drawing it was migrated from.
            if (dwgNotes.OriginalMigrateDwgPath == "" || dwgNotes.OriginalMigrateDwgPath == null) { return; }

            ModelDoc2 swDwg = iSwApp.ActiveDoc;
            DrawingDoc swDraw = (DrawingDoc)swDwg;
            var sheetNames = swDraw.GetSheetNames();

            // Removal happens only in a copy: in the migrated drawing itself (paths compared
            // case-insensitively) flagged notes stay. Clearing OriginalMigrateDwgPath below makes
            // this run once per copy.
            if (swDwg.GetPathName().ToLower() == dwgNotes.OriginalMigrateDwgPath.ToLower()) { return; }
            if (dwgNotes.SheetNotes == null) { return; }
            
            // Returning before the PDF export means no snapshot is made when nothing would be
            // removed.
            bool standardizeNotesExists = dwgNotes.SheetNotes.Any(x => x.DwgNote.Any(y => y.ToBeStandardized));
            if (!standardizeNotesExists) { return; }
            
            if (swDwg.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                // The PDF shows the drawing with the flagged notes still present and is opened
                // after the warning toast.
                updateParams.MigrateExportPath = General.ExportAsPdf(updateParams.iSwApp, swDwg, updateParams.Logger);
            }

            // Builds its own view model from the template settings so the final AutoUpdateTables
            // call has table options; the caller's instance is not used.
            var nVM = new NotesViewModel(updateParams.Logger, ref xmlNotes, updateParams.VersaNoteLicenseInfo, updateParams.AppName, updateParams.iSwApp, docHandler);
            nVM.PopulateSettingsFields(updateParams.Template);

            // sheetsAutoUpdated becomes AutoUpdateSheetNames, which decides the sheets
            // AutoUpdateTables rebuilds; _SheetNotes replaces dwgNotes.SheetNotes.
            var sheetsAutoUpdated = new List<string>();
            List<SheetNotes> _SheetNotes = new List<SheetNotes>();

            foreach (var sheetNote in dwgNotes.SheetNotes)
            {
                List<string> newNoteNums = new List<string>();
                var tbsNotes = sheetNote.DwgNote.Where(x => x.ToBeStandardized);
                if (tbsNotes != null)
                {
                    string sheetName = "Unknown Sheet";
                    // SheetIndex is 1-based and sheetNames 0-based. Example: with three sheets,
                    // index 3 gives 3 > 2 and sheetNames[2]; index 4 gives 3 > 3, false, and the
                    // name "Unknown Sheet".
                    if (sheetNames.Length > sheetNote.NoteHeader.SheetIndex - 1)
                    {
                        sheetName = sheetNames[sheetNote.NoteHeader.SheetIndex - 1];
                    }
                    sheetsAutoUpdated.Add(sheetName);

                    List<DwgNote> newDwgNoteList = new List<DwgNote>();
                    // Flagged notes contribute only their note number to the removal record; the
                    // other notes are kept in their original order.
                    foreach (var dwgNote in sheetNote.DwgNote)
                    {
                        if (dwgNote.ToBeStandardized)
                        {
                            newNoteNums.Add(dwgNote.NoteNum);
                        }
                        else
                        {
                            newDwgNoteList.Add(dwgNote);
                        }
                    }

                    // Kept notes are renumbered so the numbering has no gaps where flagged notes
                    // were taken out.
                    newDwgNoteList = UpdateNoteNums(newDwgNoteList);

                    List<RemovedNotesToBeStandardized> removedNotesToBeStandardized = new List<RemovedNotesToBeStandardized>();
                    // Appends one removal record per run to the header's existing list, tagged
                    // with the 1-based sheet index, so earlier records are kept;
                    // RemoveStandardizedNoteInfo takes one back out.
                    if (sheetNote.NoteHeader.RemovedNotesToBeStandardized == null)
                    {
                        removedNotesToBeStandardized = new List<RemovedNotesToBeStandardized>();
                    }
                    else
                    {
                        removedNotesToBeStandardized = sheetNote.NoteHeader.RemovedNotesToBeStandardized.ToList<RemovedNotesToBeStandardized>();
                    }

                    RemovedNotesToBeStandardized newRemovedNotes = new RemovedNotesToBeStandardized()
                    {
                        SheetNum = sheetNote.NoteHeader.SheetIndex,
                        NoteNums = newNoteNums.ToArray()
                    };
                    removedNotesToBeStandardized.Add(newRemovedNotes);
                    sheetNote.NoteHeader.RemovedNotesToBeStandardized = removedNotesToBeStandardized.ToArray();

                    // The new set reuses the same header object, so the removal record written to
                    // it above carries over.
                    var newSheetNote = new SheetNotes()
                    {
                        DwgNote = newDwgNoteList.ToArray<DwgNote>(),
                        NoteHeader = sheetNote.NoteHeader
                    };
                    _SheetNotes.Add(newSheetNote);
                }
            }

            dwgNotes.SheetNotes = _SheetNotes.ToArray();
            dwgNotes.AutoUpdateSheetNames = sheetsAutoUpdated.ToArray();
            // Cleared so later opens of this copy return at the first check.
            dwgNotes.OriginalMigrateDwgPath = "";
            var outXmlNotes = NoteSerializer.SerializeXMLDwgNotes(dwgNotes);
            // Writes the ActiveDoc entry in xmlNotes, the same dictionary AutoUpdateTables writes
            // to below.
            ThirdPartyStorage.WriteXMLDwgNotesToDictionary(iSwApp.ActiveDoc, outXmlNotes, ref xmlNotes);

            HelperMethods.ShowToast("Legacy Notes Removed",
                $"One or more migrated legacy notes were previously flagged to be standardized by your administrator and have been removed.\r\n\r\nOpen the Versa Note Editor for more details.",
                NotificationType.Warning, false, true, null, updateParams.Template.NoteSettings.DisableToast);

            if (updateParams.MigrateExportPath != "")
            {
                Task.Run(() => Process.Start(updateParams.MigrateExportPath));
            }

            // resetTablePosition is false, so rebuilt tables are not told to reset their position.
            AutoUpdateTables(iSwApp, nVM, xmlNotes, updateParams.Logger, dwgNotes, docHandler, false);
        }

        /// <summary>
        /// Renumbers a sheet's notes in list order, in place, and returns the same list. Main notes
        /// get "n." and an empty SubNum; a sub note takes the number of the main note before it and
        /// the next "m." SubNum. Revision notes get an empty NoteNum and move neither counter.
        /// Example: main, sub, sub, revision, main gives 1./"", 1./1., 1./2., ""/unchanged, 2./"".
        /// </summary>
        private static List<DwgNote> UpdateNoteNums(List<DwgNote> dwgNotesList)
        {
            var noteNumoncer = 1;
            var subNumCounter = 1;

            foreach (var dwgNote in dwgNotesList)
            {
                if (dwgNote.NoteType == NoteTypes_e.Revision.ToString())
                {
                    dwgNote.NoteNum = "";
                }
                else
                {
                    if (dwgNote.SubNote == false)
                    {
                        // A main note restarts sub numbering so its first sub note gets "1.".
                        subNumCounter = 1;
                        dwgNote.NoteNum = $"{noteNumoncer}.";
                        dwgNote.SubNum = "";
                    }
                    else
                    {
                        // The counter already points past the last main note, so stepping back
                        // here and forward again below leaves it unchanged across sub notes.
                        noteNumoncer--;
                        dwgNote.NoteNum = $"{noteNumoncer}.";
                        dwgNote.SubNum = $"{subNumCounter}.";
                        subNumCounter += 1;
                    }

                    noteNumoncer += 1;
                }
            }

            return dwgNotesList;
        }

        /// <summary>
        /// Deletes the first removal record whose SheetNum equals sheetNum from that sheet's header
        /// and keeps any others. A null SheetNotes, no set with that index, no records or no
        /// matching record each return the input unchanged. The instance is changed in place and
        /// returned.
        /// </summary>
        public static AllDwgNotes RemoveStandardizedNoteInfo(AllDwgNotes dwgNotes, int sheetNum)
        {
            if (dwgNotes.SheetNotes == null)
            {
                return dwgNotes;
            }

            var currentSheetNote = dwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetNum);
            if (currentSheetNote == null)
            {
                return dwgNotes;
            }

            if (currentSheetNote.NoteHeader.RemovedNotesToBeStandardized == null)
            {
                return dwgNotes;
            }

            // CheckForNotesToBeStandardized sets SheetNum to the header's sheet index, so this
            // lookup matches records made for the same sheet.
            var undoMethod = currentSheetNote.NoteHeader.RemovedNotesToBeStandardized.FirstOrDefault<RemovedNotesToBeStandardized>(x => x.SheetNum == sheetNum);
            if (undoMethod == null)
            {
                return dwgNotes;
            }

            List<RemovedNotesToBeStandardized> removedNotesToBeStandardized = currentSheetNote.NoteHeader.RemovedNotesToBeStandardized.ToList<RemovedNotesToBeStandardized>();
            // The list copy is edited and then stored back as a new array on the header.
            var undoIndex = removedNotesToBeStandardized.IndexOf(undoMethod);
            removedNotesToBeStandardized.RemoveAt(undoIndex);

            currentSheetNote.NoteHeader.RemovedNotesToBeStandardized = removedNotesToBeStandardized.ToArray();
            return dwgNotes;
        }

        /// <summary>
        /// True only when a stored set's SheetIndex equals the active sheet's index and that set
        /// holds at least one note; a null SheetNotes, no matching set or an empty note array gives
        /// false.
        /// </summary>
        private static bool CurrentSheetHasNotes(ISldWorks iSwApp, AllDwgNotes allDwgNotes)
        {
            if (allDwgNotes.SheetNotes == null) { return false; } 

            ModelDoc2 swDoc = iSwApp.ActiveDoc;
            // The active sheet index is read again for each stored set compared.
            var currentSheetNote = allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == General.GetCurrentSheetIndex(swDoc, null, ""));
            if (currentSheetNote == null) { return false; }

            if (Enumerable.Count(currentSheetNote.DwgNote) == 0) { return false; }

            return true;
        }

        /// <summary>
        /// With deferred updates off, tables are rebuilt at once; with them on, the rebuild becomes
        /// the toast's click action. The lambda captures allDwgNotes and xmlNotes, so a later click
        /// works on those objects as they are then, and the flags stay set until it runs.
        /// </summary>
        private static void CheckForTableUpdates(ISldWorks iSwApp, NotesViewModel nVM, Dictionary<string, string> xmlNotes, ILogger logger, AllDwgNotes allDwgNotes, DocumentEventHandler docHandler)
        {
            if (allDwgNotes.AutoUpdateTables == true)
            {
                if (allDwgNotes.AllowDeferredUpdate == false)
                {
                    HelperMethods.ShowToast("Notes Updated", $"One or more Versa Note annotations have been updated by another user.",
                        NotificationType.Success, false, true, null, nVM.disableToast);
                    AutoUpdateTables(iSwApp, nVM, xmlNotes, logger, allDwgNotes, docHandler);
                }
                else
                {
                    Action openEditorAction = new Action(() => AutoUpdateTables(iSwApp, nVM, xmlNotes, logger, allDwgNotes, docHandler));
                    HelperMethods.ShowToast("Note Update Pending", $"One or more Versa Note annotation updates are pending. Click here to apply the changes.",
                        NotificationType.Information, false, true, openEditorAction, nVM.disableToast);
                }
            }
        }

        /// <summary>
        /// Adds a sheet's name to the list AutoUpdateTables works through. A null list counts as
        /// empty and a name already present is not added twice; the array is always replaced, so
        /// AutoUpdateSheetNames is non-null afterwards.
        /// </summary>
        public static void AddToUpdateSheets(ModelDoc2 swDwg, int sheetIndex, ref AllDwgNotes dwgNotes)
        {
            var sheetName = General.GetSheetNameByIndex(swDwg, sheetIndex);
            List<string> sheetNames = (dwgNotes.AutoUpdateSheetNames ?? Array.Empty<string>()).ToList();
            if (!sheetNames.Contains(sheetName))
            {
                sheetNames.Add(sheetName);
            }

            dwgNotes.AutoUpdateSheetNames = sheetNames.ToArray();
        }

        /// <summary>
        /// Inserts a new note table on each stored sheet, then deletes that sheet's migrated legacy
        /// annotations. When every sheet is done, both AutoAdd flags are cleared, the record is
        /// written to xmlNotes and the first sheet in the list is activated. An exception is logged
        /// and ends the loop, leaving the flags set and xmlNotes not updated by this call.
        /// </summary>
        private static void AutoInsertTables(ISldWorks iSwApp, NotesViewModel nVM, Dictionary<string, string> xmlNotes, ILogger logger, AllDwgNotes allDwgNotes, DocumentEventHandler docHandler, Template template)
        {
            try
            {
                ModelDoc2 swDwg = iSwApp.ActiveDoc;
                var swDraw = (DrawingDoc)swDwg;

                var sheetNames = swDraw.GetSheetNames();
                string originalSheet = sheetNames[0];

                foreach (var sheetNote in allDwgNotes.SheetNotes)
                {
                    var sheetIndex = sheetNote.NoteHeader.SheetIndex;
                    // Table rows are built from the shared record for this sheet index; the record
                    // is passed by ref.
                    List<NoteTableSourceData> noteSource = HelperMethods.BuildTableNotes(ref allDwgNotes, swDwg, sheetIndex, false, 1);
                    SheetFormatTableParameters sheetFormatParams = HelperMethods.GetSheetFormatTableParametersFromTemplate(swDwg, template.NoteSettings);

                    // Sheet indexes are 1-based: index 2 activates sheetNames[1]. Activation comes
                    // first so the table lands on the sheet being processed.
                    General.ActivateSheet(swDwg, sheetNames[sheetIndex - 1], false);

                    NoteTables.InsertDwgNoteTable(iSwApp.ActiveDoc, noteSource,
                        new InsertedNoteTableProperties(),
                        sheetFormatParams.sheetFormatDefined,
                        nVM.HeaderText,
                        nVM.tableAnchored,
                        nVM.tableAnchorCorner,
                        sheetFormatParams.tableXcoord,
                        sheetFormatParams.tableYcoord,
                        sheetFormatParams.tableMaxWidth,
                        sheetFormatParams.tableRowSpacing,
                        nVM.enableFlagNotes,
                        nVM.FlagStyle,
                        nVM.reverseOrder,
                        nVM.lockColumnWidths,
                        nVM.lockRowHeights,
                        0,
                        sheetNames[sheetIndex - 1],
                        docHandler);

                    // AUTO REMOVE OLD ANNOTATION

                    if (allDwgNotes.DwgMigrateData != null)
                    {
                        // Runs while the processed sheet is active, since the removal walks the
                        // active sheet's views.
                        AutoRemoveAnnotations(iSwApp, sheetIndex, allDwgNotes.DwgMigrateData.SheetMigrateData);
                    }
                }

                allDwgNotes.AutoAddMigrationTables = false;
                allDwgNotes.AutoAddStandalone = false;
                var outXmlNotes = NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);
                ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, outXmlNotes, ref xmlNotes);

                swDraw.ActivateSheet(originalSheet);

            }
            catch (Exception e)
            {
                EventLogger.LogError(logger, e, $"An error occurred auto inserting note tables (post migration)");
            }
            finally
            {
                // Serilog's static logger is flushed and closed after every run, whether or not it
                // failed.
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Rebuilds note tables for each name in AutoUpdateSheetNames. In a drawing the name
        /// resolves to a 1-based index matched against each header's SheetIndex; elsewhere it is
        /// matched against AnnotationViewName. Existing tables on that sheet or view are always
        /// cleared, and new ones go in only when stored notes were found. Then the flags are
        /// cleared, the record is written back, the earlier sheet or view is reactivated and the
        /// document is marked changed.
        /// </summary>
        public static void AutoUpdateTables(ISldWorks iSwApp, NotesViewModel nVM, Dictionary<string, string> _xmlNotes, ILogger _logger, AllDwgNotes allDwgNotes, DocumentEventHandler docHandler, bool resetTablePosition = false)
        {
            try
            {
                ModelDoc2 swDwg = iSwApp.ActiveDoc;
                // Saved so the user's sheet or annotation view can be restored after the loop
                // activates others.
                var currentAnnotationView = General.GetCurrentAnnotationView(swDwg);

                // Update Tables on Selected Sheets
                foreach (var autoUpdateSheetName in allDwgNotes.AutoUpdateSheetNames)
                {
                    var aus = autoUpdateSheetName;
                    // Stays 0 outside drawings, where sets are matched by name.
                    var sheetIndex = 0;
                    if (swDwg.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                    {
                        sheetIndex = General.GetSheetIndexByName(swDwg, aus);
                        // The standalone program has no sheet names and lists a drawing's sheet by
                        // its stored number ("2"); a number that names no sheet is the sheet at it.
                        if (sheetIndex > General.GetSheetCount(swDwg) && int.TryParse(aus, out int sheetNum))
                        {
                            // Example: with three sheets and the entry "2", the index returned for
                            // the name exceeds 3, so sheetIndex becomes 2 and aus becomes sheet
                            // 2's real name, which the activate and clear calls below need.
                            sheetIndex = sheetNum;
                            aus = General.GetSheetNameByIndex(swDwg, sheetNum);
                        }
                    }


                    DwgNoteHeader selSheetDwgNoteHeader = null;
                    DwgNote[] dwgNotes = null;

                    // The first matching set is used; with no match both stay null and the sheet's
                    // tables are only cleared.
                    if (allDwgNotes.SheetNotes != null)
                    {
                        foreach (var sheetNote in allDwgNotes.SheetNotes)
                        {
                            if (swDwg.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                            {
                                if (sheetNote.NoteHeader.SheetIndex != sheetIndex)
                                {
                                    continue;
                                }

                                selSheetDwgNoteHeader = sheetNote.NoteHeader;
                                dwgNotes = sheetNote.DwgNote;
                                break;
                            }
                            else
                            {
                                if (sheetNote.NoteHeader.AnnotationViewName == aus)
                                {
                                    selSheetDwgNoteHeader = sheetNote.NoteHeader;
                                    dwgNotes = sheetNote.DwgNote;
                                    break;
                                }
                            }
                        }
                    }

                    // ACTIVATE SHEET
                    General.ActivateSheet(swDwg, aus, false);

                    // BUILD NOTES
                    // If no notes just clear notes
                    List<NoteTableSourceData> noteSource = new List<NoteTableSourceData>();

                    // dwgNotes and selSheetDwgNoteHeader are always set together, so the header is
                    // non-null in this branch.
                    if (dwgNotes != null)
                    {
                        foreach (var dwgNote in dwgNotes)
                        {
                            // Uses the private builder in this class, not the HelperMethods
                            // version that AutoInsertTables calls.
                            NoteTableSourceData source = BuildTableNotes(selSheetDwgNoteHeader, dwgNote);
                            noteSource.Add(source);
                        }

                        // All the sheet's notes go in as one source list; the existing tables are
                        // cleared first and their properties are passed to AddorUpdateNoteTables
                        // with the header's row spacing.
                        List<List<NoteTableSourceData>> allSource = new List<List<NoteTableSourceData>>() { noteSource };

                        // CLEAR EXISTING
                        List<InsertedNoteTableProperties> insertedTables = NoteTables.ClearDwgNotes(swDwg, aus, docHandler, ref _xmlNotes);

                        // INSERT NOTE TABLES
                        nVM.AddorUpdateNoteTables(swDwg, 0, aus, insertedTables, selSheetDwgNoteHeader.RowSpacing, allSource, allDwgNotes, docHandler, resetTablePosition);
                    }
                    else
                    {
                        // IF NO NOTES EXISTED CLEAR OUT NOTES
                        List<InsertedNoteTableProperties> insertedTables = NoteTables.ClearDwgNotes(swDwg, aus, docHandler, ref _xmlNotes);
                    }
                }

                // Reached only after every listed sheet is processed; an exception skips this,
                // leaving the flags set in memory and xmlNotes not written by this call.
                allDwgNotes.AutoUpdateTables = false;
                allDwgNotes.AutoUpdateSheetNames = null;
                var outXmlNotes = NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);
                ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, outXmlNotes, ref _xmlNotes);

                // Restores the sheet or view recorded before the loop; SetSaveFlag marks the
                // document as changed so the rebuilt tables get saved.
                General.ActivateSheet(swDwg, currentAnnotationView, false);
                swDwg.SetSaveFlag();
            }
            catch (Exception e)
            {
                EventLogger.LogError(_logger, e, $"An error occurred auto updating note tables (batch update)");
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Builds the display text and table fields for one note. Segment 0 is always used. For
        /// standard notes, odd segments 1, 3, 5 and 7 are link-resolved using link items 0, 1, 2 and 3,
        /// and even segments 2, 4, 6 and 8 are appended as plain text with a single space between
        /// segments.
        /// </summary>
        private static NoteTableSourceData BuildTableNotes(DwgNoteHeader header, DwgNote note)
        {
            // Segment 0 gets the full BOM and property link lists, while each odd segment below
            // gets one item. When BomLinkItems or ChildPropLinks is present it needs an entry for
            // every odd segment used, up to index 3 for segment 7. Example: non-null segments A,
            // B, C, D give resolved A, " ", resolved B, " ", C, " ", resolved D. A null segment is
            // skipped with its space, segments past 8 are ignored and other note types use segment
            // 0 only.
            NoteTableSourceData source = new NoteTableSourceData();

            List<LinkItem> bomLinkItems = null;
            if (note.BomLinkItems != null)
            {
                bomLinkItems = note.BomLinkItems.ToList();
            }

            List<LinkItem> propLinkItems = null;
            if (note.ChildPropLinks != null)
            {
                propLinkItems = note.ChildPropLinks.ToList();
            }

            // Text starts null, and += with a null string yields just the resolved text.
            source.Text += LinkMethods.GetDwgTextFromLinkInfo(note.TextSegment[0].SegmentValue, bomLinkItems, propLinkItems);

            if (note.NoteType == NoteTypes_e.Standard.ToString())
            {
                if (note.TextSegment.Length > 1)
                {
                    if (note.TextSegment[1] != null)
                    {
                        DrawingNotesXML.LinkItem bomLinkItem = null;
                        if (note.BomLinkItems != null)
                        {
                            bomLinkItem = note.BomLinkItems[0];
                        }

                        DrawingNotesXML.LinkItem propLinkItem = null;
                        if (note.ChildPropLinks != null)
                        {
                            propLinkItem = note.ChildPropLinks[0];
                        }

                        source.Text += " " + LinkMethods.GetDwgTextFromLinkInfo(note.TextSegment[1].SegmentValue, bomLinkItem, propLinkItem);
                    }
                }

                if (note.TextSegment.Length > 2)
                {
                    if (note.TextSegment[2] != null)
                    {
                        source.Text += " " + note.TextSegment[2].SegmentValue;
                    }
                }

                if (note.TextSegment.Length > 3)
                {
                    if (note.TextSegment[3] != null)
                    {
                        DrawingNotesXML.LinkItem bomLinkItem = null;
                        if (note.BomLinkItems != null)
                        {
                            bomLinkItem = note.BomLinkItems[1];
                        }

                        DrawingNotesXML.LinkItem propLinkItem = null;
                        if (note.ChildPropLinks != null)
                        {
                            propLinkItem = note.ChildPropLinks[1];
                        }

                        source.Text += " " + LinkMethods.GetDwgTextFromLinkInfo(note.TextSegment[3].SegmentValue, bomLinkItem, propLinkItem);
                    }
                }

                if (note.TextSegment.Length > 4)
                {
                    if (note.TextSegment[4] != null)
                    {
                        source.Text += " " + note.TextSegment[4].SegmentValue;
                    }
                }

                if (note.TextSegment.Length > 5)
                {
                    if (note.TextSegment[5] != null)
                    {
                        DrawingNotesXML.LinkItem bomLinkItem = null;
                        if (note.BomLinkItems != null)
                        {
                            bomLinkItem = note.BomLinkItems[2];
                        }

                        DrawingNotesXML.LinkItem propLinkItem = null;
                        if (note.ChildPropLinks != null)
                        {
                            propLinkItem = note.ChildPropLinks[2];
                        }

                        source.Text += " " + LinkMethods.GetDwgTextFromLinkInfo(note.TextSegment[5].SegmentValue, bomLinkItem, propLinkItem);
                    }
                }

                if (note.TextSegment.Length > 6)
                {
                    if (note.TextSegment[6] != null)
                    {
                        source.Text += " " + note.TextSegment[6].SegmentValue;
                    }
                }

                if (note.TextSegment.Length > 7)
                {
                    if (note.TextSegment[7] != null)
                    {
                        DrawingNotesXML.LinkItem bomLinkItem = null;
                        if (note.BomLinkItems != null)
                        {
                            bomLinkItem = note.BomLinkItems[3];
                        }

                        DrawingNotesXML.LinkItem propLinkItem = null;
                        if (note.ChildPropLinks != null)
                        {
                            propLinkItem = note.ChildPropLinks[3];
                        }

                        source.Text += " " + LinkMethods.GetDwgTextFromLinkInfo(note.TextSegment[7].SegmentValue, bomLinkItem, propLinkItem);
                    }
                }

                if (note.TextSegment.Length > 8)
                {
                    if (note.TextSegment[8] != null)
                    {
                        source.Text += " " + note.TextSegment[8].SegmentValue;
                    }
                }
            }

            source.NoteID = note.NoteID;
            source.ContTableHeaderText = note.ContTableHeaderText;
            source.ContTableBorder = note.ContTableBorder;
            source.ContTableHideNumColumn = note.ContTableHideNumColumn;
            source.Flag = note.FlagNote;
            source.NoteNum = note.NoteNum;
            source.SubNote = note.SubNote;
            source.SubNum = note.SubNum;
            // Joins the two parts: NoteNum "1." and SubNum "2." give "1.2."; a main note's empty
            // SubNum leaves "1.".
            source.FullNoteNum = note.NoteNum + note.SubNum;
            source.Preserved = note.Preserved;
            source.SheetNum = header.SheetIndex;
            source.ColumnCount = header.ColumnCount;

            // Parsing ignores case; a type name matching no enum member leaves noteType at the
            // enum's default value.
            Enum.TryParse(note.NoteType, true, out NoteTypes_e noteType);
            source.NoteType = noteType;

            // Only GTol notes copy note.GTolInfo, which such notes must carry; the copy also takes
            // the note's ID.
            if (noteType == NoteTypes_e.GTol)
            {
                GTolInfo gTolInfo = new GTolInfo()
                {
                    NoteID = note.NoteID,
                    Datum1 = note.GTolInfo.Datum1,
                    Datum2 = note.GTolInfo.Datum2,
                    Datum3 = note.GTolInfo.Datum3,
                    GTolxOffset = note.GTolInfo.GTolxOffset,
                    GTolyOffset = note.GTolInfo.GTolyOffset,
                    Tolerance = note.GTolInfo.Tolerance
                };

                source.GTolInfo = gTolInfo;
            }

            return source;
        }

        /// <summary>
        /// Deletes notes whose object ID appears in AnnotationIDsToRemove for any migrate entry
        /// with this sheetNum, walking the active sheet's views from GetFirstView and each view's
        /// notes in order. A null list does nothing.
        /// </summary>
        public static void AutoRemoveAnnotations(ISldWorks iSwApp, int sheetNum, SheetMigrateData[] sheetMigrateAnnotations)
        {
            if (sheetMigrateAnnotations == null) { return; }

            ModelDoc2 swDwg = iSwApp.ActiveDoc;
            DrawingDoc swDraw = (DrawingDoc)swDwg;

            Annotation tempAnnotation;
            Note currentNote;
            Note nextCurrentNote = null;
            View swView = swDraw.GetFirstView();

            if (swView != null)
            {
                do
                {
                    currentNote = swView.GetFirstNote();
                    if (currentNote != null)
                    {
                        do
                        {
                            tempAnnotation = (Annotation)currentNote.GetAnnotation();
                            // This object ID is the value compared against the stored
                            // AnnotationIDsToRemove entries.
                            int annotationId = swDwg.Extension.GetObjectId(tempAnnotation);

                            nextCurrentNote = null;
                            foreach (var nViewVN in sheetMigrateAnnotations)
                            {
                                if (nViewVN.SheetNum == sheetNum)
                                {
                                    if (nViewVN.AnnotationIDsToRemove != null)
                                    {
                                        foreach (int annotationRemoveId in nViewVN.AnnotationIDsToRemove)
                                        {
                                            if (annotationId == annotationRemoveId)
                                            {
                                                // Select(false) replaces any current selection so
                                                // EditDelete removes only this note; the next note
                                                // is fetched before the deletion so the walk can
                                                // continue after it.
                                                tempAnnotation.Select(false);
                                                nextCurrentNote = currentNote.GetNext();
                                                currentNote = null;
                                                swDwg.EditDelete();
                                            }
                                        }
                                    }
                                }
                            }

                            // With no deletion the walk advances from the current note. After
                            // deleting the last note in a view, currentNote is null here, the call
                            // throws, the empty catch swallows it and currentNote stays null,
                            // ending this view's loop.
                            if (nextCurrentNote == null)
                            {
                                try
                                {
                                    currentNote = currentNote.GetNext();
                                }
                                catch { }
                            }
                            else
                            {
                                currentNote = nextCurrentNote;
                            }

                        } while (currentNote != null);
                    }

                    // Moves on to the next view on the sheet until none remain.
                    swView = swView.GetNextView();
                } while (swView != null);
            }
        }
    }
}
