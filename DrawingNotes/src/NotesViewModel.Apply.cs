/*
 * Turns the notes edited in the panel into stored note XML and drawn note tables for the selected
 * sheet or annotation view, and also clears, moves or copies them. ApplyNotesFromUI is the main
 * path: it works out the sheet number, builds a table row and an XML note for each note that
 * passes its filters, then either serializes the XML and returns it when _swDmDoc is set, or hands
 * both lists to WriteNotesToDwg when a SOLIDWORKS document is open. WriteNotesToDwg renumbers
 * continued sequences, redraws the tables, writes the XML into the document's stored notes and
 * refreshes linked flag annotations. Shared state includes _xmlNotes, which the reads and writes
 * here pass by reference, _initLastNoteNum as the baseline for counting new notes,
 * _annotationViewNotesLoaded, and _unusedNoteFlagIDs, which WriteNotesToDwg fills and
 * ApplyNotesFromUI then removes from the sheet. Pending standalone sheets carry negative indices,
 * produced by the two GetPendingIndex overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DrawingNotes
{
    public partial class NotesViewModel : ViewModelBase
    {
        #region Cleaner Methods

        /// <summary>
        /// Finds the stored note block for what is on screen. In a drawing it matches the current
        /// sheet index; otherwise it matches the name of the selected NoteSheetList entry. It
        /// returns the first match, or null when nothing is stored or nothing matches. Notes are
        /// re-read from storage on every call, so a call made after WriteNotesToDwg sees what was
        /// just written.
        /// </summary>
        private DrawingNotesXML.SheetNotes GetExistingSheetNotes()
        {
            SolidWorks.Interop.sldworks.ModelDoc2 swModel = _swDoc;

            var existingDwgNotes = DrawingNotes.SWxMethods.ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, null, true, _swDmDoc);
            var curSheetNum = DrawingNotes.SWxMethods.General.GetCurrentSheetIndex(swModel, null);
            // NoteSheetList is indexed with SelectedNoteSheetIndex even in a drawing, so the
            // selection must point at a real entry before this method is called.
            var annView = NoteSheetList[SelectedNoteSheetIndex].SheetName;

            if ((existingDwgNotes.SheetNotes != null))
            {
                foreach (var sheetNote in existingDwgNotes.SheetNotes)
                {
                    if (sheetNote != null)
                    {
                        //if active docis .drw and curSheetNum matches
                        if (DrawingNotes.SWxMethods.General.ActiveDocIsDwg(swModel))
                        {
                            if (sheetNote.NoteHeader.SheetIndex == curSheetNum)
                            {
                                return sheetNote;
                            }
                        }
                        //if active doc is .SLDDRW and annView matches
                        else
                        {
                            if (sheetNote.NoteHeader.AnnotationViewName == annView)
                            {
                                return sheetNote;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Cleans all tables on the current sheet or specified annotation view
        ///     If notes are present on the NotesViewModel, they will not be deleted
        /// </summary>
        /// <returns>A list of notes tables info before they were removed</returns>
        public List<DrawingNotes.SWxMethods.InsertedNoteTableProperties> CleaDwgNotesFromSheet(DocumentEventHandler docHandler)
        {
            // Starts empty and stays empty when no sheet is listed, so callers always receive a
            // list, never null.
            List<DrawingNotes.SWxMethods.InsertedNoteTableProperties> existingTableInfo = new List<DrawingNotes.SWxMethods.InsertedNoteTableProperties>();

            var existingDwgNotes = DrawingNotes.SWxMethods.ThirdPartyStorage.ReadXMLDwgNotes(_swDoc, ref _xmlNotes, null, true, _swDmDoc);
            // GTol note IDs are collected for the current sheet before the clear-mode write below,
            // so they reflect the notes as they were stored on entry.
            var gtolNoteIds = DrawingNotes.SWxMethods.GTol.GetGTolNoteIDs(_swDoc, existingDwgNotes, DrawingNotes.SWxMethods.General.GetCurrentSheetIndex(_swDoc, null));
            List<List<DrawingNotes.Notes.Structures.NoteTableSourceData>> noteTableSourceDataAllSheets = new List<List<DrawingNotes.Notes.Structures.NoteTableSourceData>>();
            // Runs WriteNotesToDwg in clear mode with no prior table info and empty source data.
            // The stored XML and flag annotations are therefore rewritten, and SetAnnViewIndexNums
            // is called, before the tables themselves are removed.
            WriteNotesToDwg(existingDwgNotes, new List<DrawingNotes.SWxMethods.InsertedNoteTableProperties>(), ref noteTableSourceDataAllSheets, true);

            if (NoteSheetList.Count > 0) //Sometimes the count is zero after switching to blank state, don't clean in these cases
            {
                // ClearDwgNotes removes the tables for the selected entry and returns their
                // properties; these become this method's result.
                existingTableInfo = DrawingNotes.SWxMethods.NoteTables.ClearDwgNotes(_swDoc, NoteSheetList[SelectedNoteSheetIndex].SheetName, _docHandler, ref _xmlNotes);
            }
            if (gtolNoteIds != null)
            {
                foreach (var gtolNote in gtolNoteIds)
                {
                    // GTol annotations are removed only when the document type is a drawing; for
                    // other types the collected IDs are left alone.
                    if (_swDoc.GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING)
                    {
                        DrawingNotes.SWxMethods.GTol.RemoveGtolFromDwg(_swDoc, docHandler, gtolNote);
                    }
                }
            }

            return existingTableInfo;
        }

        public void MoveOrCopyNotes(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, bool copyNotes)
        {
            // Row spacing is read from the template's note settings and passed into the move or
            // copy, so the destination tables use the same spacing.
            DrawingNotes.SWxMethods.SheetFormatTableParameters parms = HelperMethods.GetSheetFormatTableParametersFromTemplate(_swDoc, _template.NoteSettings);
            // Moves or copies the selected entry's notes onto SelectedMoveSheet in the swDoc
            // passed in, updating _xmlNotes. The returned table properties describe the
            // destination tables and feed the Apply at the end.
            var newTableInfo = DrawingNotes.SWxMethods.General.MoveOrCopyNotesToSheet(swDoc, NoteSheetList[SelectedNoteSheetIndex].SheetName, SelectedMoveSheet, parms.tableRowSpacing, _templatePath, childLinkDrawingView, _docHandler, ref _xmlNotes, _logger, _focusOnNotes, copyNotes, _template);
            // Points the loaded view and the selected entry at the destination, so the repopulate
            // below fills the panel from the sheet the notes went to and the next Apply clears and
            // writes the destination only.
            _annotationViewNotesLoaded = SelectedMoveSheet;
            // Setting the backing field directly means the SelectedNoteSheetIndex setter is not
            // run, while the raised change still updates bindings. FindIndex gives -1 when no
            // entry carries the destination name.
            _selectedNoteSheetIndex = NoteSheetList.ToList().FindIndex(x => x.SheetName == SelectedMoveSheet);
            OnPropertyChanged("SelectedNoteSheetIndex");
            // Reloads the panel from the destination, counts its selected notes and runs a full
            // Apply, so the destination's tables and XML are rebuilt from the panel.
            PopulateUIMethods(false, false);
            var numNotes = CountSelectedNotes(true);
            ApplyNotesFromUI(numNotes, newTableInfo);
        }
        #endregion

        #region General Methods

        /// <summary>
        /// Writes the panel's notes to the active sheet or annotation view. It first finds the
        /// sheet number. Outside clear mode it may shift continued note sequences. It then rebuilds
        /// the tables, serializes the XML into _xmlNotes and marks the document for saving. It
        /// stores material and finish data, activates the sheet and refreshes linked flag
        /// annotations. The last step leaves unused flag IDs in _unusedNoteFlagIDs.
        /// </summary>
        public void WriteNotesToDwg(DrawingNotesXML.AllDwgNotes existingDwgNotes, List<DrawingNotes.SWxMethods.InsertedNoteTableProperties> existingTableInfo, ref List<List<DrawingNotes.Notes.Structures.NoteTableSourceData>> noteTableSourceDataAllSheets, bool clearMode, DrawingNotesXML.DwgNote[] newDwgNotes = null)
        {
            SolidWorks.Interop.sldworks.ModelDoc2 swModel = _swDoc;
            var isDwg = DrawingNotes.SWxMethods.General.ActiveDocIsDwg(swModel);
            // annotationViewName stays empty in a drawing and when the list is empty. The
            // serializer and the flag update then receive an empty view name.
            string annotationViewName = "";
            if ((NoteSheetList.Count > 0) && (!isDwg))
            {
                // The view loaded last, which after a move or copy is the destination.
                annotationViewName = _annotationViewNotesLoaded ?? NoteSheetList[SelectedNoteSheetIndex].SheetName;
            }
            int sheetNum = 0;
            if (isDwg)
            {
                sheetNum = DrawingNotes.SWxMethods.General.GetCurrentSheetIndex(swModel, null);
            }
            else
            {
                // FirstOrDefault on the dictionary yields a default pair when the name is absent,
                // so sheetNum becomes 0 for an unknown view.
                sheetNum = annViewIndicies.FirstOrDefault(x => x.Key == annotationViewName).Value;
            }

            bool lockedNotes = LockedNotes;
            int numNewNotes = 0;
            int curSheetIndex = sheetNum;
            List<int> newNoteNums = null; // default initialized because of inner scope intialization when curSheetIndex > 0

            if (!clearMode)
            {
                // Holds the last note number found in this sheet's source list, not a sheet index.
                // It stays -1 when no list starts with this sheet's number.
                int curSheetIndexTemp = -1;
                foreach (List<DrawingNotes.Notes.Structures.NoteTableSourceData> list in noteTableSourceDataAllSheets)
                {
                    if (list.Count > 0 && list[0].SheetNum == curSheetIndex)
                    {
                        //find the last note number on the current sheet
                        string noteNum = list.LastOrDefault(x => (x.NoteNum != "")).NoteNum;
                        // Periods are stripped before the Int16 conversion, so a number written as
                        // "7." reads as 7. If several lists match, the last one wins.
                        curSheetIndexTemp = System.Convert.ToInt16(noteNum.Replace(".", ""));
                    }
                }
                // Renumbering needs a real sheet (index above 0) and a known starting count, and
                // then runs only if the last number changed or notes are locked. Example:
                // _initLastNoteNum 5 and a last number now of 8 give numNewNotes 3, which
                // IncrementContinuedSequenceNotes uses to shift continued sequences. Its returned
                // numbers later go to the flag update.
                if ((curSheetIndex > 0 && _initLastNoteNum > 0) && ((curSheetIndexTemp != _initLastNoteNum) || (lockedNotes == true)))
                {
                    numNewNotes = (curSheetIndexTemp - _initLastNoteNum);
                    newNoteNums = IncrementContinuedSequenceNotes(ref existingDwgNotes, ref noteTableSourceDataAllSheets, curSheetIndex, numNewNotes, lockedNotes);
                }
            }
            else
            {
                if (numNewNotes != 0)
                {
                    lockedNotes = true;
                    numNewNotes = numNewNotes * -1;
                    newNoteNums = IncrementContinuedSequenceNotes(ref existingDwgNotes, ref noteTableSourceDataAllSheets, curSheetIndex, numNewNotes, lockedNotes);
                }
                // Clear mode refreshes the annotation view index numbers instead of comparing note
                // numbers.
                SetAnnViewIndexNums();
            }
            var dwgPageTemplateParms = DrawingNotesXML.NoteDeserializer.ReadXMLTemplate(_templatePath, false);

            List<DrawingNotesXML.DwgCategory> categories = GetSelectedCategories();
            // The LockedNotes property, not the local copy, is what gets stored on the XML.
            existingDwgNotes.LockedNotes = LockedNotes;
            var tableRowSpacing = GetTableRowSpacing(existingDwgNotes);

            //update tables on sheet
            AddorUpdateNoteTables(swModel, curSheetIndex, isDwg ? NoteSheetList[SelectedNoteSheetIndex].SheetName : annotationViewName, existingTableInfo, tableRowSpacing, noteTableSourceDataAllSheets, existingDwgNotes, _docHandler, false);

            // Standardized note info for this sheet and any pending standalone block are stripped
            // from the in-memory notes before serialization, so neither is written back.
            existingDwgNotes = UpdateNoteTables.RemoveStandardizedNoteInfo(existingDwgNotes, sheetNum);
            existingDwgNotes = RemovePendingSheetData(existingDwgNotes);

            // Serialization merges the existing notes with newDwgNotes for sheetNum. The result
            // replaces the stored entry in _xmlNotes, and SetSaveFlag marks the document modified
            // so the change is kept on save.
            var noteData = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(existingDwgNotes, sheetNum, annotationViewName,
                _columnCount, ContinueSequence, ContinueFromAnnView, _templatePath, childLinkDrawingView, tableRowSpacing, dwgPageTemplateParms,
                categories.ToArray(), newDwgNotes, annViewIndicies);
            DrawingNotes.SWxMethods.ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swModel, noteData, ref _xmlNotes);
            swModel.SetSaveFlag();

            //Update material ID, source, and note number fields
            var noteDataTemp = DrawingNotes.SWxMethods.ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, _logger, true);
            // sheetNote is null when no block for sheetNum was stored, and it is passed on that
            // way.
            var sheetNote = noteDataTemp.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetNum);
            HelperMethods.StoreMaterialCoatingFinish(swModel, _template, sheetNote, _logger);

            // Moves the baseline by the count just applied, so the next Apply compares against the
            // new last number. In clear mode numNewNotes is 0 here and the baseline does not move.
            _initLastNoteNum += numNewNotes;

            // The notes' sheet or view is activated before the flag update, which works on the
            // sheet holding the notes.
            if (isDwg)
            {
                DrawingNotes.SWxMethods.General.ActivateSheet(swModel, sheetNum, null, false);
            }
            else
            {
                DrawingNotes.SWxMethods.General.ActivateSheet(swModel, annotationViewName, _focusOnNotes);
            }

            //Reference annotation is always on the sheet with the notes
            if (NoteSheetList.Count > 0)
            {
                // Re-reads storage so the flag annotations are built from the XML just written.
                // The returned IDs of flags no longer needed wait in _unusedNoteFlagIDs for
                // ApplyNotesFromUI to remove.
                var NotesData = DrawingNotes.SWxMethods.ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, null, true, _swDmDoc);
                _unusedNoteFlagIDs = DrawingNotes.SWxMethods.LinkedFlagAnns.UpdateLinkedFlagAnnotations(swModel, isDwg ? NoteSheetList[SelectedNoteSheetIndex].SheetName : annotationViewName, sheetNum,
                    NotesData, linkedAnns, enableFlagNotes, newNoteNums, annViewIndicies);
            }
            // In a drawing the sheet is activated again after the flag update.
            if (isDwg)
            {
                DrawingNotes.SWxMethods.General.ActivateSheet(swModel, sheetNum, null, false);
            }
        }

        /// <summary>
        /// Drops the note block of the selected pending standalone sheet from the notes about to be
        /// serialized. The notes are returned unchanged for any other selection.
        /// </summary>
        private DrawingNotesXML.AllDwgNotes RemovePendingSheetData(DrawingNotesXML.AllDwgNotes existingDwgNotes)
        {
            //get the pending index we're storing in the note header
            int pendingIndex = 0;

            // Only a selected name containing the pending prefix yields an index. GetPendingIndex
            // returns a negative number for it, so 0 means there is nothing to drop.
            if (NoteSheetList[SelectedNoteSheetIndex].SheetName.Contains(STANDALONE_PENDING_PREFIX))
            {
                pendingIndex = GetPendingIndex();
            }

            if (pendingIndex == 0)
            {
                return existingDwgNotes; //we're not saving any notes on this sheet, return without changing anything
            }
                
            //get the sheetNote
            var sheetNote = existingDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == pendingIndex);
            // The array is copied to a list to remove the block and then copied back. A missing
            // block gives null from FirstOrDefault, and removing null changes nothing unless the
            // array holds null entries.
            var sheetNotes = existingDwgNotes.SheetNotes.ToList();
            sheetNotes.Remove(sheetNote);
            existingDwgNotes.SheetNotes = sheetNotes.ToArray();

            return existingDwgNotes;
        }

        /// <summary>
        /// Pending sheets use negative indices so they never collide with real 1-based sheet
        /// numbers. A new standalone sheet takes one past the highest pending number, so a cleared
        /// block leaves no clash; for example, with pending sheets 1 and 2 it gets -3.
        /// </summary>
        public int GetPendingIndex()
        {
            // pendingCount ends as the highest pending number among all listed sheets, made
            // positive because the string overload returns negatives. With no pending sheets it
            // stays 0, so a new sheet gets -1.
            int pendingCount = 0;
            foreach(var sheet in NoteSheetList)
            {
                if (sheet.SheetName.Contains(STANDALONE_PENDING_PREFIX))
                {
                    pendingCount = System.Math.Max(pendingCount, -GetPendingIndex(sheet.SheetName));
                }
            }

            int pendingNum = 0;
            // STANDALONE_NEW is checked before the pending prefix. A selection matching neither
            // leaves pendingNum at 0, and the method returns 0.
            if (NoteSheetList[SelectedNoteSheetIndex].SheetName.Contains(STANDALONE_NEW))
            {
                pendingNum = pendingCount + 1;
            }
            else if (NoteSheetList[SelectedNoteSheetIndex].SheetName.Contains(STANDALONE_PENDING_PREFIX))
            {
                pendingNum = GetPendingIndex(NoteSheetList[SelectedNoteSheetIndex].SheetName);
            }

            // Abs and then negation give a negative result either way: a pending name already
            // returns -2 and stays -2, while a new sheet's 3 becomes -3.
            return System.Math.Abs(pendingNum) * -1;
        }

        /// <summary>
        /// Strips the pending prefix, asterisks and spaces, parses what is left as an Int16 and
        /// negates it. For example, the prefix followed by " 2*" leaves "2", which gives -2.
        /// Convert.ToInt16 throws FormatException if non-digits remain and OverflowException above
        /// 32767.
        /// </summary>
        public int GetPendingIndex(string sheetName)
        {
            sheetName = sheetName.Replace(STANDALONE_PENDING_PREFIX, "");
            sheetName = sheetName.Replace("*", "");
            sheetName = sheetName.Replace(" ", "");
            return System.Convert.ToInt16(sheetName) * -1;
        }

        /// <summary>
        /// Builds table rows and XML notes from the panel for the selected sheet. The result
        /// depends on the path taken: serialized XML when _swDmDoc is set, null when the flag
        /// flyout is shown, and an empty string otherwise.
        /// </summary>
        public string ApplyNotesFromUI(int noteCount, List<DrawingNotes.SWxMethods.InsertedNoteTableProperties> existingTableInfo)
        {
            // The dirty flag is cleared before any other work, so it is reset even if a later step
            // throws.
            uiDirtyFlag = false;
            //gather notes from UI
            List<DrawingNotes.Notes.Structures.NoteTableSourceData> noteTableSourceData = new List<DrawingNotes.Notes.Structures.NoteTableSourceData>();
            List<DrawingNotesXML.DwgNote> newDwgNotes = new List<DrawingNotesXML.DwgNote>();
            SolidWorks.Interop.sldworks.ModelDoc2 swModel = _swDoc;
            var isDwg = DrawingNotes.SWxMethods.General.ActiveDocIsDwg(swModel);

            // Positive numbers are real sheets, 0 is a model's stored view and negatives are
            // pending standalone sheets.
            int sheetNum = 1;
            if (_swDoc != null)
            {
                if (isDwg)
                {
                    sheetNum = DrawingNotes.SWxMethods.General.GetCurrentSheetIndex(swModel, null);
                }
                else
                {
                    string sheetText = NoteSheetList[SelectedNoteSheetIndex].SheetName;
                    // TryGetValue writes 0 when the name is missing, replacing the default of 1.
                    annViewIndicies.TryGetValue(sheetText, out sheetNum);
                }
            }
            else
            {
                var thisSheetName = NoteSheetList[SelectedNoteSheetIndex].SheetName;
                var sheetModel = NoteSheetList.FirstOrDefault(x => x.SheetName == thisSheetName);
                if (thisSheetName == STANDALONE_NEW || thisSheetName.Contains(STANDALONE_PENDING_PREFIX))
                {
                    // New and pending standalone sheets get a negative index from GetPendingIndex,
                    // for example -3.
                    sheetNum = GetPendingIndex();
                }
                else
                {
                    // Non-pending standalone sheets are numbered from their 1-based position in
                    // the list. A model's stored view is written as the add-in writes it: index 0
                    // under its view name.
                    sheetNum = int.TryParse(thisSheetName, out _) ? SelectedNoteSheetIndex + 1 : 0;
                }
            }

            // A note is kept only if it is not a deleted custom note (unless _keepDeletedNotes is
            // set), matches a selected category, and is checked, preserved, a deleted custom note
            // or a column break. Each kept note yields one table row for drawing and one DwgNote
            // for the XML.
            foreach (var note in Notes)
            {
                if (!note.IsDeletedCustom || _keepDeletedNotes)
                {
                    DrawingNotes.Notes.Structures.NoteTableSourceData table = new DrawingNotes.Notes.Structures.NoteTableSourceData();
                    if (note.CategoryMatch)
                    {
                        if (note.Checked == true || note.PreserveNumber == true || note.IsDeletedCustom == true|| note.NoteType == DrawingNotesXML.NoteTypes_e.NewColumn)
                        {

                            table.NoteType = note.NoteType;
                            table.ContTableHeaderText = note.ContTableHeaderText;
                            table.ContTableBorder = note.ContTableBorders;
                            table.ContTableHideNumColumn = note.ContTableHideNumColumn;
                            table.NoteID = note.NoteId;
                            table.Text = "";

                            // Nine slots: slot 0 and slots 2, 4, 6 and 8 hold static text, while
                            // slots 1, 3, 5 and 7 hold fields. Slots that are not filled stay
                            // null.
                            DrawingNotesXML.TextSegment[] seg = new DrawingNotesXML.TextSegment[9];
                            seg[0] = new DrawingNotesXML.TextSegment() { SegmentValue = System.Convert.ToString(note.Seg1Value), SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                            // Stays empty unless the note is a GTol note.
                            DrawingNotesXML.GTolInfo gtolData = new DrawingNotesXML.GTolInfo();
                            table.Text += seg[0].SegmentValue;
                            if (note.NoteType == DrawingNotesXML.NoteTypes_e.Custom)
                            {
                                // A custom note's row shows its drawing text instead of the
                                // segments, but seg[0] is still saved in the XML.
                                table.Text = note.CustomNoteDwgText;
                            }
                            else if (note.NoteType == DrawingNotesXML.NoteTypes_e.GTol)
                            {
                                // The table row gets the full GTol settings, including read-only
                                // and auto-scale. gtolData, which goes to the XML, carries only
                                // the tolerance, datums and offsets.
                                table.GTolInfo.Tolerance = note.Tolerance;
                                table.GTolInfo.Datum1 = note.Datum1;
                                table.GTolInfo.Datum2 = note.Datum2;
                                table.GTolInfo.Datum3 = note.Datum3;
                                table.GTolInfo.GTolReadOnly = !note.GTolEditable;
                                table.GTolInfo.GTolxOffset = note.GTolxOffset;
                                table.GTolInfo.GTolyOffset = note.GTolyOffset;
                                table.GTolInfo.AutoScale = note.GTolAutoScale;
                                table.GTolInfo.AutoScaleInfo = note.GTolAutoScaleInfo;
                                gtolData.Tolerance = note.Tolerance;
                                gtolData.Datum1 = note.Datum1;
                                gtolData.Datum2 = note.Datum2;
                                gtolData.Datum3 = note.Datum3;
                                gtolData.GTolxOffset = note.GTolxOffset;
                                gtolData.GTolyOffset = note.GTolyOffset;
                            }
                            else if (note.NoteType == DrawingNotesXML.NoteTypes_e.Standard)
                            {
                                // Link lists are rebuilt on every Apply, with one entry per field
                                // segment present, in field order.
                                note.BomLinks = new List<DrawingNotesXML.LinkItem>();
                                note.ChildPropLinks = new List<DrawingNotesXML.LinkItem>();

                                // A field slot is written when it has a value or is optional, so
                                // an empty optional field keeps its slot. The XML keeps the
                                // trimmed typed value, while the drawing text comes from
                                // GetDwgTextFromLinkInfo using the field's link info. Pieces are
                                // joined with single spaces.
                                if (note.Seg2Value != null || note.Seg2Optional)
                                {
                                    seg[1] = new DrawingNotesXML.TextSegment() { Editable = note.Seg2UserEdit, Optional = note.Seg2Optional, SegmentType = DrawingNotesXML.SegmentTypes_e.Field.ToString() };
                                    string segVal = note.Seg2Value;
                                    string dwgSegVal = note.Seg2Value;
                                    segVal = note.Seg2Value?.Trim();
                                    dwgSegVal = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(note.Seg2Value, note.Seg2BomLink, note.Seg2ChildPropLink);
                                    note.BomLinks.Add(note.Seg2BomLink);
                                    note.ChildPropLinks.Add(note.Seg2ChildPropLink);
                                    seg[1].SegmentValue = segVal;
                                    table.Text += " " + dwgSegVal;
                                }
                                if (note.Seg3Value != null)
                                {
                                    seg[2] = new DrawingNotesXML.TextSegment() { SegmentValue = note.Seg3Value.Trim(), SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    // Static segments store the trimmed value in the XML, but the
                                    // drawing text appends it untrimmed.
                                    table.Text += " " + note.Seg3Value;
                                }
                                if (note.Seg4Value != null || note.Seg4Optional)
                                {
                                    seg[3] = new DrawingNotesXML.TextSegment() { Editable = note.Seg4UserEdit, Optional = note.Seg4Optional, SegmentType = DrawingNotesXML.SegmentTypes_e.Field.ToString() };
                                    string segVal = note.Seg4Value;
                                    string dwgSegVal = note.Seg4Value;
                                    segVal = note.Seg4Value?.Trim();
                                    dwgSegVal = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(note.Seg4Value, note.Seg4BomLink, note.Seg4ChildPropLink);
                                    note.BomLinks.Add(note.Seg4BomLink);
                                    note.ChildPropLinks.Add(note.Seg4ChildPropLink);
                                    seg[3].SegmentValue = segVal;
                                    table.Text += " " + dwgSegVal;
                                    // When a field follows a missing static segment, an empty
                                    // static one fills the gap so slots keep alternating. For
                                    // example, Seg4 set with Seg3 null makes seg[2] an empty
                                    // static; slots 4 and 6 below are filled the same way.
                                    if (seg[2] == null)
                                    {
                                        seg[2] = new DrawingNotesXML.TextSegment() { SegmentValue = "", SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    }
                                }
                                if (note.Seg5Value != null)
                                {
                                    seg[4] = new DrawingNotesXML.TextSegment() { SegmentValue = note.Seg5Value.Trim(), SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    table.Text += " " + note.Seg5Value;
                                }
                                if (note.Seg6Value != null || note.Seg6Optional)
                                {
                                    seg[5] = new DrawingNotesXML.TextSegment() { Editable = note.Seg6UserEdit, Optional = note.Seg6Optional, SegmentType = DrawingNotesXML.SegmentTypes_e.Field.ToString() };
                                    string segVal = note.Seg6Value;
                                    string dwgSegVal = note.Seg6Value;
                                    segVal = note.Seg6Value?.Trim();
                                    dwgSegVal = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(note.Seg6Value, note.Seg6BomLink, note.Seg6ChildPropLink);
                                    note.BomLinks.Add(note.Seg6BomLink);
                                    note.ChildPropLinks.Add(note.Seg6ChildPropLink);
                                    seg[5].SegmentValue = segVal;
                                    table.Text += " " + dwgSegVal;
                                    if (seg[4] == null)
                                    {
                                        seg[4] = new DrawingNotesXML.TextSegment() { SegmentValue = "", SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    }
                                }
                                if (note.Seg7Value != null)
                                {
                                    seg[6] = new DrawingNotesXML.TextSegment() { SegmentValue = note.Seg7Value.Trim(), SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    table.Text += " " + note.Seg7Value;
                                }
                                if (note.Seg8Value != null || note.Seg8Optional)
                                {
                                    seg[7] = new DrawingNotesXML.TextSegment() { Editable = note.Seg8UserEdit, Optional = note.Seg8Optional, SegmentType = DrawingNotesXML.SegmentTypes_e.Field.ToString() };
                                    string segVal = note.Seg8Value;
                                    string dwgSegVal = note.Seg8Value;
                                    segVal = note.Seg8Value?.Trim();
                                    dwgSegVal = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(note.Seg8Value, note.Seg8BomLink, note.Seg8ChildPropLink);
                                    note.BomLinks.Add(note.Seg8BomLink);
                                    note.ChildPropLinks.Add(note.Seg8ChildPropLink);
                                    seg[7].SegmentValue = segVal;
                                    table.Text += " " + dwgSegVal;
                                    if (seg[6] == null)
                                    {
                                        seg[6] = new DrawingNotesXML.TextSegment() { SegmentValue = "", SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    }
                                }
                                if (note.Seg9Value != null)
                                {
                                    seg[8] = new DrawingNotesXML.TextSegment() { SegmentValue = note.Seg9Value.Trim(), SegmentType = DrawingNotesXML.SegmentTypes_e.Static.ToString() };
                                    table.Text += " " + note.Seg9Value;
                                }
                            }

                            // The XML copy of the note, carrying all nine segment slots, numbering
                            // and the flag, link and preserve state.
                            DrawingNotesXML.DwgNote newNote = new DrawingNotesXML.DwgNote();
                            newNote.NoteID = note.NoteId;
                            newNote.NoteType = note.NoteType.ToString();
                            newNote.ContTableHeaderText = note.ContTableHeaderText;
                            newNote.ContTableBorder = note.ContTableBorders;
                            newNote.ContTableHideNumColumn = note.ContTableHideNumColumn;
                            newNote.TextSegment = seg;
                            newNote.FlagNote = note.FlagNote;
                            newNote.IsDeletedCustom = note.IsDeletedCustom;
                            newNote.LinkNote = note.LinkNote;
                            newNote.NoteNum = note.NoteNum;
                            newNote.Preserved = note.PreserveNumber;
                            newNote.GTolInfo = gtolData;
                            newNote.SubNote = note.SubNote;
                            newNote.SubNum = note.SubNum;
                            if (note.IsDeletedCustom) //ignore link notes if deleted
                            {
                                newNote.LinkNote = false;
                            }                                

                            // The link lists are filtered against the text rebuilt from the final
                            // segments before being copied onto newNote.
                            var noteText = HelperMethods.BuildNoteTextFromSegments(newNote);

                            if (note.BomLinks != null)
                            {
                                note.BomLinks = DrawingNotes.Notes.LinkMethods.RemoveMissingBomLinksFromList(noteText, note.BomLinks);
                            }

                            if (note.BomLinks != null)
                            {
                                newNote.BomLinkItems = note.BomLinks.ToArray();
                            }

                            if (note.ChildPropLinks != null)
                            {
                                note.ChildPropLinks = DrawingNotes.Notes.LinkMethods.RemoveMissingChildLinksFromList(noteText, note.ChildPropLinks);
                            }

                            if (note.ChildPropLinks != null)
                            {
                                newNote.ChildPropLinks = note.ChildPropLinks.ToArray();
                            }

                            // A preserved note keeps its number, but its row text becomes
                            // _replacementText and its flag and link are cleared on the panel
                            // note. newNote already copied the earlier FlagNote and LinkNote, so
                            // the XML keeps those values.
                            if (note.PreserveNumber)
                            {
                                note.FlagNote = false;
                                note.LinkNote = false;
                                table.Text = _replacementText;
                            }
                            table.Flag = note.FlagNote;
                            table.FullNoteNum = note.FullNoteNum;
                            table.NoteNum = note.NoteNum;
                            table.SubNote = note.SubNote;
                            table.SubNum = note.SubNum;
                            table.Preserved = note.PreserveNumber;
                            // Every row carries sheetNum; WriteNotesToDwg finds this sheet's list
                            // by the first row's SheetNum.
                            table.SheetNum = sheetNum;
                            table.ColumnCount = _columnCount;

                            // Deleted custom notes go into the XML list but never into the table
                            // rows, so they are stored but not drawn.
                            newDwgNotes.Add(newNote);

                            if (!note.IsDeletedCustom)
                            {
                                noteTableSourceData.Add(table);
                            }
                        }
                    }
                }
            }
            // A column break left as the final row is removed, and the last XML note is removed
            // with it.
            if(noteTableSourceData.Count > 0)
            {
                if(noteTableSourceData[noteTableSourceData.Count - 1].NoteType == DrawingNotesXML.NoteTypes_e.NewColumn)
                {
                    noteTableSourceData.RemoveAt(noteTableSourceData.Count - 1);
                    newDwgNotes.RemoveAt(newDwgNotes.Count - 1);
                }
            }
                
            // Only the table rows are reversed; the XML notes keep panel order.
            if (reverseOrder)
            {
                noteTableSourceData.Reverse();
            }
            var existingDwgNote = DrawingNotes.SWxMethods.ThirdPartyStorage.ReadXMLDwgNotes(_swDoc, ref _xmlNotes, null, true, _swDmDoc);
            // Only this sheet's rows are wrapped, as the single list WriteNotesToDwg searches by
            // SheetNum.
            List<List<DrawingNotes.Notes.Structures.NoteTableSourceData>> noteTableSourceDataAllSheets = new List<List<DrawingNotes.Notes.Structures.NoteTableSourceData>>() { noteTableSourceData };

            //Is this an SolidWorks drawings instance?
            if (_swDmDoc != null)
            {
                string placeholder = sheetNum == 0 ? NoteSheetList[SelectedNoteSheetIndex].SheetName : "";
                List<DrawingNotesXML.DwgCategory> categories = GetSelectedCategories();
                var tableRowSpacing = GetTableRowSpacing(existingDwgNote);
                // When _swDmDoc is set, nothing is drawn: the XML is serialized (a view name only
                // for a model's stored view) and returned for the caller to store.
                var serializedXML = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(existingDwgNote, sheetNum, placeholder,
                    _columnCount, ContinueSequence, ContinueFromAnnView, _templatePath, childLinkDrawingView, tableRowSpacing, _template,
                    categories.ToArray(), newDwgNotes.ToArray(), annViewIndicies);
                // This path draws nothing, and the XML string is the only result.
                return serializedXML;
            }
            //This is a SOLIDWORKS instance
            else if (_swDoc != null)
            {
                // clearMode false allows renumbering. This call also refreshes _unusedNoteFlagIDs,
                // which is used below.
                WriteNotesToDwg(existingDwgNote, existingTableInfo, ref noteTableSourceDataAllSheets, false, newDwgNotes.ToArray());

                //Clear out deleted GTol notes
                if (_initGtolNotes != null)
                {
                    // Reads the notes as just written. Any GTol ID recorded at load that no longer
                    // has a matching note is removed from the drawing. The list is then cleared so
                    // a later Apply does not repeat the removals. sheetNotes must be non-null
                    // here.
                    var sheetNotes = GetExistingSheetNotes();
                    foreach (var noteID in _initGtolNotes)
                    {
                        var dwgNote = sheetNotes.DwgNote.FirstOrDefault(x => x.NoteID == noteID);
                        if (dwgNote == null)
                        {
                            if (swModel.GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING)
                            {
                                DrawingNotes.SWxMethods.GTol.RemoveGtolFromDwg(swModel, _docHandler, noteID);
                            }
                        }
                    }
                    _initGtolNotes.Clear();
                }
                var numNewFlagNotes = CountNewFlagNotesAdded();
                var linkOrFlagNoteIds = GetLinkOrFlagNoteIDs();
                if(_pmpPage != null)
                {
                    if(_unusedNoteFlagIDs != null)
                    {
                        if (_unusedNoteFlagIDs.Count > 0)
                        {
                            // Flag annotations left over from the write are removed from the
                            // selected sheet, and only while a property page is open.
                            DrawingNotes.SWxMethods.LinkedFlagAnns.RemoveFlagAnnotations(_swDoc, "", false, _unusedNoteFlagIDs, true, NoteSheetList[SelectedNoteSheetIndex].SheetName);
                        }
                    }
                    // Any count above -1 shows the linked-flag flyout and returns null, which
                    // skips the window-close handling below.
                    if (_pmpPage != null && numNewFlagNotes > -1)
                    {
                        ConfirmationType = DrawingNotes.Notes.Enums.ConfirmationType_e.AddLinked;
                        ShowFlyout(StandardMessages.AddNoteFlags(enableFlagNotes));
                        return null;
                    }
                }
            }
            // Reached after a drawing Apply without the flyout, or when no document is open.
            // xButton is cleared before the close request.
            if (_closeWindow)
            {
                xButton = false;
                OnRequestClose(this, new CloseWindowEvent(false));
            }
            return "";
        }
        #endregion
    }
}
