/*
 * Adds, deletes and edits custom notes in the active SolidWorks drawing, lists a sheet's notes and
 * linked annotations, rebuilds note tables and relinks annotations to another note. Each method
 * reads the drawing's stored note XML through ThirdPartyStorage into one object holding every
 * sheet. It checks the 1-based sheet index, then works on that sheet's DwgNote array. The edit
 * methods serialize the whole object back into the shared xmlNotes dictionary and mark the edited
 * sheet and the sheets after it for update. Unless told not to, they then call RefreshNoteTables,
 * which rereads that dictionary, so the write must come first. Failures are reported through
 * Success and Message on result objects.
 */
using Analytics;
using CheckVersion;
using DrawingNotes.Models;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using Notification.Wpf.Helper;
using Notification.Wpf.Swx;
using Serilog;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VersaNote.Interop;
using Note = VersaNote.Interop.Note;

namespace DrawingNotes.Notes
{
    /// <summary>
    /// Holds no state of its own: the drawing, the app and the xmlNotes dictionary all come from
    /// the caller, and edits reach the drawing's notes only through that dictionary.
    /// </summary>
    public static class InteropApiMethods
    {
        /// <summary>
        /// Gives noteIndex -1 to append; any other value is an insert position, taken relative to
        /// the parent when parentId is set. subNote and linkNote are stored on the note as given.
        /// On success the result carries the new note's ID. If the refresh fails, the note is still
        /// saved in xmlNotes and NoteId is still set.
        /// </summary>
        internal static AddCustomNoteResult AddCustomNote(ISldWorks iSwApp, int sheetIndex, string noteText, int noteIndex,
                                        bool subNote, string parentId, bool linkNote, UpdateParams updateParams, 
                                        ref Dictionary<string, string> xmlNotes, ILogger logger, bool suppressTableRefresh, bool resetTablePosition)
        {
            ModelDoc2 swDwg = iSwApp.ActiveDoc;
            var result = new AddCustomNoteResult();

            if (swDwg == null)
            {
                result.Message = "No active document open in SolidWorks";
                result.Success = false;
                return result;
            }

            // Sheet indices are 1-based. With 3 sheets, 1 to 3 pass and 0 or 4 fail.
            if (sheetIndex > General.GetSheetCount(swDwg) || sheetIndex < 1)
            {
                result.Message = "Sheet index out of range";
                result.Success = false;
                return result;
            }

            // Reads the notes for every sheet, not just this one, because the whole set is
            // serialized back at the end.
            var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger, true, null);
            var sheetNotesXML = new List<SheetNotes>();
            SheetNotes sheetNotes = null;

            if (allNotes.SheetNotes != null)
            {
                // The other sheets are set aside and the target sheet is pulled out. It is added
                // back after editing, so it ends up last in the saved array.
                sheetNotesXML.AddRange(allNotes.SheetNotes.ToList());
                sheetNotes = allNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
                sheetNotesXML.Remove(sheetNotes);
            }

            if (sheetNotes == null)
            {
                // A sheet with no stored notes gets a new one-column header and an empty note
                // list, so the first note can be added to it.
                sheetNotes = new SheetNotes();
                sheetNotes.NoteHeader = new DwgNoteHeader();
                sheetNotes.NoteHeader.SheetIndex = sheetIndex;
                sheetNotes.NoteHeader.ColumnCount = 1;
                sheetNotes.DwgNote = new DwgNote[0];
            }

            //If note index specified, check that it's within range
            if (noteIndex > sheetNotes.DwgNote.Count())
            {
                // An index equal to the note count passes and means insert at the end. -1 also
                // passes.
                result.Message = "Note index out of range";
                result.Success = false;
                return result;
            }

            //Create the note
            var dwgNotes = sheetNotes.DwgNote.ToList();
            // Element 0 is the note number and element 1 the sub number. Both come from
            // GetNextNoteNum, or default to 1. with no sub number.
            var noteNums = new string[2];
            DwgNote note;

            if (parentId != "")
            {
                //Check that the parent note exists
                var parNote = sheetNotes.DwgNote.FirstOrDefault(x => x.NoteID == parentId);
                if (parNote == null)
                {
                    result.Message = "Parent note ID " + parentId + " not found";
                    result.Success = false;
                    return result;
                }

                //Check for multiple notes under a parent ID - auto-increment sub note number regardless of which note index is specified
                var parNoteIndex = dwgNotes.IndexOf(parNote);
                if (parNoteIndex < dwgNotes.Count)
                {
                    if (noteIndex == -1)
                    {
                        // Scans from the parent to the end and keeps the last note sharing the
                        // parent's NoteNum. The new note goes right after it and is numbered from
                        // it with the sub-number flag set. The scan does not stop at the first
                        // different number, so the last match anywhere below the parent wins.
                        // Example: a parent at 2 with NoteNum 3., and notes at 3 and 4 also
                        // numbered 3., gives noteIndex 5, numbered after the note at 4.
                        for (int i = parNoteIndex; i < dwgNotes.Count; i++)
                        {
                            if (dwgNotes[i].NoteNum == parNote.NoteNum)
                            {
                                noteIndex = i + 1;
                                noteNums = HelperMethods.GetNextNoteNum(dwgNotes[i], true);
                            }
                        }
                    }
                    else
                    {
                        // A given noteIndex counts from the parent, not from the top of the sheet.
                        // Example: parent at 3 and noteIndex 2 gives an insert at 5, numbered
                        // after the note at 4. A sum past the end of the list is out of range.
                        noteIndex += parNoteIndex;
                        if (noteIndex > dwgNotes.Count)
                        {
                            result.Message = "Note index out of range";
                            result.Success = false;
                            return result;
                        }
                        noteNums = HelperMethods.GetNextNoteNum(dwgNotes[noteIndex - 1], true);
                    }
                }
            }
            //Determine note num and sub num if parent ID not specified
            else if (noteIndex == -1)
            {
                // With no parent and no index, numbering follows the sheet's last note; the
                // first note on a sheet is 1.
                noteNums = dwgNotes.Count > 0 ? HelperMethods.GetNextNoteNum(dwgNotes.Last(), false) : new[] { "1.", null };
            }
            else
            {
                // noteIndex is the 0-based insert position, and the new note takes the number
                // after the note just before it; a note at the top is 1.
                noteNums = noteIndex > 0 ? HelperMethods.GetNextNoteNum(dwgNotes[noteIndex - 1], false) : new[] { "1.", null };
            }

            // Custom notes keep their text as a single segment. The type is stored as the enum
            // name string, which GetSheetNotes parses back.
            note = new DwgNote();
            note.NoteType = DrawingNotesXML.NoteTypes_e.Custom.ToString();
            note.NoteID = NoteSerializer.GenerateID();
            note.SubNote = subNote;
            note.TextSegment = new List<TextSegment>() { new TextSegment() { SegmentValue = noteText } }.ToArray();
            note.NoteNum = noteNums[0];
            note.SubNum = noteNums[1];
            note.LinkNote = linkNote;

            // Only the case with no parent and no index still holds -1 here. The parent branch
            // always sets an index, because its scan starts at the parent and so matches it.
            if (noteIndex == -1)
            {
                dwgNotes.Add(note);
            }
            else
            {
                dwgNotes.Insert(noteIndex, note);
            }

            //Update note header
            sheetNotes.DwgNote = dwgNotes.ToArray();
            // MaxNoteNum goes up on each add; the delete in this class does not lower it.
            sheetNotes.NoteHeader.MaxNoteNum++;

            //When a note is added, the note tables on the sheet and all sheets following need to be updated
            UpdateNoteTables.AddToUpdateSheets(swDwg, sheetIndex, ref allNotes);

            //Save data
            sheetNotesXML.Add(sheetNotes);
            // Rebuilds the sheet array from the other sheets plus the edited one. A sheet created
            // fresh above exists nowhere else, so this step is what puts it into the serialized
            // XML.
            allNotes.SheetNotes = sheetNotesXML.ToArray();
            var xmlNote = NoteSerializer.SerializeXMLDwgNotes(allNotes);
            // Writes into the in-memory dictionary that RefreshNoteTables rereads, so this must
            // come before the refresh.
            ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, xmlNote, ref xmlNotes);

            result.Success = true;
            result.Message = "Custom note successfully added";
            result.NoteId = note.NoteID;

            //Update all subsequent note tables in the drawing
            var refreshResult = new RefreshNoteTablesResult();
            // With suppressTableRefresh the note is saved, but the tables stay as they were until
            // RefreshNoteTables is called.
            if (!suppressTableRefresh)
            {
                refreshResult = RefreshNoteTables(iSwApp, sheetIndex, updateParams, ref xmlNotes, resetTablePosition);
                if (!refreshResult.Success)
                {
                    // A refresh failure turns the result into a failure, although the note is
                    // already saved and NoteId is set.
                    result.Success = refreshResult.Success;
                    result.Message = refreshResult.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes one note by ID from the given sheet. The NoteNum and SubNum of the remaining
        /// notes are not changed by this method.
        /// </summary>
        internal static DeleteCustomNoteResult DeleteCustomNote(ISldWorks iSwApp, int sheetIndex, string noteId, UpdateParams updateParams,
                                                    ref Dictionary<string, string> xmlNotes, ILogger logger, bool suppressTableRefresh, bool resetTablePosition)
        {
            ModelDoc2 swDwg = iSwApp.ActiveDoc;
            var result = new DeleteCustomNoteResult();

            if (swDwg == null)
            {
                result.Message = "No active document open in SolidWorks";
                result.Success = false;
                return result;
            }

            if (sheetIndex > General.GetSheetCount(swDwg) || sheetIndex < 1)
            {
                result.Message = "Sheet index out of range";
                result.Success = false;
                return result;
            }

            var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger, true, null);
            // A sheet with no stored notes has no such note ID.
            var sheetNotes = allNotes.SheetNotes?.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);

            // The ID must be on the given sheet; an ID that exists only on another sheet still
            // gives not found.
            var note = sheetNotes?.DwgNote.FirstOrDefault(x => x.NoteID == noteId);
            if (note == null)
            {
                result.Message = "Custom note ID " + noteId + " not found";
                result.Success = false;
                return result;
            }
            //Delete the note
            var notes = sheetNotes.DwgNote.ToList();
            notes.Remove(note);
            // sheetNotes is the object held inside allNotes, so replacing its array is enough for
            // the serialized XML to include the deletion.
            sheetNotes.DwgNote = notes.ToArray();

            //When a note is deleted, the note tables on the sheet and all sheets following need to be updated
            UpdateNoteTables.AddToUpdateSheets(swDwg, sheetIndex, ref allNotes);

            //Save data
            var xmlNote = NoteSerializer.SerializeXMLDwgNotes(allNotes);
            ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, xmlNote, ref xmlNotes);

            //Refresh all subsequent note tables
            RefreshNoteTablesResult refreshResult = new RefreshNoteTablesResult();
            result.Success = true;
            result.Message = "Custom note successfully deleted";
            if (!suppressTableRefresh)
            {
                refreshResult = RefreshNoteTables(iSwApp, sheetIndex, updateParams, ref xmlNotes, resetTablePosition);
                // Deleting the last note on a sheet makes RefreshNoteTables report that the sheet
                // has no notes. The notes.Count > 0 test keeps that from turning a successful
                // delete into a failure.
                if (!refreshResult.Success && notes.Count > 0)
                {
                    result.Success = refreshResult.Success;
                    result.Message = refreshResult.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the drawing itself rather than the app. Returns the text and linked note ID of
        /// each annotation on the sheet that is flagged LinkedVersaNote.
        /// </summary>
        internal static GetLinkedAnnotationsResult GetLinkedAnnotationsOnSheet(ModelDoc2 swDwg, int sheetIndex,
                                                                       ref Dictionary<string, string> xmlNotes, ILogger logger)
        {
            var result = new GetLinkedAnnotationsResult();

            if (swDwg == null)
            {
                result.Message = "No active document open in SolidWorks";
                result.Success = false;
                return result;
            }

            if (sheetIndex > General.GetSheetCount(swDwg) || sheetIndex < 1)
            {
                result.Message = "Sheet index out of range";
                result.Success = false;
                return result;
            }

            var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger, true, null);

            // This tests for notes on any sheet, not this one. A drawing with no stored sheet
            // notes at all fails here, while a sheet that simply has no annotations succeeds below
            // with an empty array.
            if (allNotes.SheetNotes == null)
            {
                result.Message = "Sheet does not contain any notes";
                result.Success = false;
                return result;
            }

            var sheetAnnotations = allNotes.SheetAnnotations?.FirstOrDefault(x => x.SheetIndex == sheetIndex)?.AnnotationInfo;
            if (sheetAnnotations == null)
            {
                result.Success = true;
                result.LinkedAnnotations = new LinkedAnnotation[0];
                return result;
            }

            //Find all notes that have linked annotations
            var linkedNotes = sheetAnnotations.Where(x => x.LinkedVersaNote);
            var linkedAnnotations = new List<LinkedAnnotation>();

            foreach (var note in linkedNotes)
            {
                var anns = new LinkedAnnotation() { Text = note.LinkedAnnText, NoteId = note.LinkedNoteId };
                linkedAnnotations.Add(anns);
            }

            result.Success = true;
            result.LinkedAnnotations = linkedAnnotations.ToArray();
            return result;
        }

        /// <summary>
        /// Converts the sheet's stored notes into interop Note objects, keeping their stored order.
        /// </summary>
        internal static GetSheetNotesResult GetSheetNotes(ModelDoc2 swDwg, int sheetIndex,
                                                    ref Dictionary<string, string> xmlNotes, ILogger logger)
        {
            var result = new GetSheetNotesResult();

            if (swDwg == null)
            {
                result.Message = "No active document open in SolidWorks";
                result.Success = false;
                return result;
            }

            if (sheetIndex > General.GetSheetCount(swDwg) || sheetIndex < 1)
            {
                result.Message = "Sheet index out of range";
                result.Success = false;
                return result;
            }

            var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger, true, null);

            if (allNotes.SheetNotes == null)
            {
                result.Message = "Sheet does not contain any notes";
                result.Success = false;
                return result;
            }

            var sheetNotes = allNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
            // A sheet with no entry is a failure here, while an entry with an empty note list
            // succeeds with an empty array.
            if (sheetNotes == null)
            {
                result.Message = "Sheet does not contain any notes";
                result.Success = false;
                return result;
            }

            var notes = new List<Note>();
            foreach (var note in sheetNotes.DwgNote)
            {
                // NoteType is stored as an enum name and parsed by name into the interop enum.
                // Enum.Parse throws if the stored name is not a member of that enum, and nothing
                // in this method catches it. Text is joined from all of the note's segments.
                notes.Add(new Note() { Id = note.NoteID, Indented = note.SubNote, 
                                       NoteType = (VersaNote.Interop.NoteTypes_e)Enum.Parse(typeof(VersaNote.Interop.NoteTypes_e), note.NoteType),
                                       Text = HelperMethods.BuildNoteTextFromSegments(note)});
            }

            result.Success = true;
            result.Notes = notes.ToArray();
            return result;
        }

        /// <summary>
        /// Rebuilds note tables on the sheet and the sheets after it from what xmlNotes holds right
        /// now, so any edit must already be written to the dictionary. Any exception inside the try
        /// becomes a failed result carrying its message.
        /// </summary>
        internal static RefreshNoteTablesResult RefreshNoteTables(ISldWorks iSwApp, int sheetIndex, UpdateParams updateParams,
                                                      ref Dictionary<string, string> xmlNotes, bool resetTablePosition = false)
        {
            var result = new RefreshNoteTablesResult();

            ModelDoc2 swDwg = iSwApp.ActiveDoc;

            if (swDwg == null)
            {
                result.Message = "No active document open in SolidWorks";
                result.Success = false;
                return result;
            }

            if (sheetIndex > General.GetSheetCount(swDwg) || sheetIndex < 1)
            {
                result.Message = "Sheet index out of range";
                result.Success = false;
                return result;
            }

            try
            {
                var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, updateParams.Logger, true, null);
                // If the drawing has no SheetNotes array, FirstOrDefault throws
                // ArgumentNullException, which the catch below reports as a failure.
                var sheetNotes = allNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);

                //Check that sheet has notes to prevent unneeded work
                if (sheetNotes == null || (sheetNotes != null && sheetNotes.DwgNote.Count() == 0))
                {
                    result.Message = "Sheet does not contain any notes";
                    result.Success = false;
                    return result;
                }

                //Populate the UI lists with notes
                NotesViewModel notesVM = new NotesViewModel(updateParams.Logger, ref xmlNotes, updateParams.VersaNoteLicenseInfo, updateParams.AppName,
                                            updateParams.iSwApp, updateParams.DocHandler);
                // The view model is loaded with UI data and the template's settings before
                // AutoUpdateTables uses it to build the tables.
                notesVM.PopulateUIMethods(true);
                notesVM.PopulateSettingsFields(updateParams.Template);

                //After a note is added or deleted, the subsequent note tables amd the one on the sheet being updated need to be updated
                UpdateNoteTables.AddToUpdateSheets(swDwg, sheetIndex, ref allNotes);

                // AutoUpdateTables gets the dictionary by value, together with the allNotes object
                // that was marked just above.
                UpdateNoteTables.AutoUpdateTables(iSwApp, notesVM, xmlNotes, updateParams.Logger, allNotes, updateParams.DocHandler, resetTablePosition);

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Copies NoteNum and SubNum from the view models onto the stored notes with the same ID,
        /// changing the DwgNote objects in place. Models with no matching ID are skipped.
        /// </summary>
        private static void UpdateNoteNums(ObservableCollection<NoteModel> notes, ref SheetNotes sheetNotes)
        {
            foreach (NoteModel note in notes)
            {
                var swNote = sheetNotes.DwgNote.FirstOrDefault(x => x.NoteID == note.NoteId);
                if (swNote != null)
                {
                    swNote.NoteNum = note.NoteNum;
                    swNote.SubNum = note.SubNum;
                }
            }
        }

        /// <summary>
        /// Only the first text segment is replaced, so a note with several segments keeps the rest.
        /// The two flags flip the current values rather than set them: two calls passing true
        /// restore the original state.
        /// </summary>
        internal static UpdatedCustomNoteResult UpdateCustomNote(ISldWorks iSwApp, int sheetIndex, string noteId, 
                                                         string newNoteText, bool toggleSubNote, bool toggleLinkNote,
                                                         UpdateParams updateParams, ref Dictionary<string, string> xmlNotes,
                                                         ILogger logger, bool suppressTableRefresh, bool resetTablePosition)
        {
            ModelDoc2 swDwg = iSwApp.ActiveDoc;
            var result = new UpdatedCustomNoteResult();

            if (swDwg == null)
            {
                result.Message = "No active document open in SolidWorks";
                result.Success = false;
                return result;
            }

            if (sheetIndex > General.GetSheetCount(swDwg) || sheetIndex < 1)
            {
                result.Message = "Sheet index out of range";
                result.Success = false;
                return result;
            }

            var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger, true, null);
            var sheetNotes = allNotes.SheetNotes?.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);

            var note = sheetNotes?.DwgNote.FirstOrDefault(x => x.NoteID == noteId);
            if (note == null)
            {
                result.Message = "Custom note ID " + noteId + " not found";
                result.Success = false;
                return result;
            }
            //Update the note
            note.TextSegment[0].SegmentValue = newNoteText;
            if (toggleLinkNote)
            {
                note.LinkNote = !note.LinkNote;
            }
            if (toggleSubNote)
            {
                note.SubNote = !note.SubNote;
            }

            //When a note is updated, the note tables on the sheet and all sheets following need to be updated
            UpdateNoteTables.AddToUpdateSheets(swDwg, sheetIndex, ref allNotes);

            //Save data
            var xmlNote = NoteSerializer.SerializeXMLDwgNotes(allNotes);
            ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, xmlNote, ref xmlNotes);

            //Refresh all subsequent note tables
            RefreshNoteTablesResult refreshResult = new RefreshNoteTablesResult();
            result.Success = true;
            result.Message = "Custom note successfully updated";
            if (!suppressTableRefresh)
            {
                refreshResult = RefreshNoteTables(iSwApp, sheetIndex, updateParams, ref xmlNotes, resetTablePosition);
                // As in AddCustomNote, a refresh failure is reported even though the edit is
                // already saved.
                if (!refreshResult.Success)
                {
                    result.Success = refreshResult.Success;
                    result.Message = refreshResult.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Repoints annotations linked to prevNoteId at newNoteId, passing the new note's display
        /// number built as NoteNum followed by SubNum. A null SubNum adds nothing, because string
        /// concatenation treats null as empty.
        /// </summary>
        internal static UpdatedLinkedAnnotationResult UpdateLinkedAnnotations(ModelDoc2 swDwg, string prevNoteId, string newNoteId,
                                                ref Dictionary<string, string> xmlNotes, ILogger logger)
        {
            var result = new UpdatedLinkedAnnotationResult();

            var allNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger, true, null);
            // The sheet is the one currently shown in the drawing, not a parameter, so newNoteId
            // must be on that sheet.
            var sheetIndex = General.GetCurrentSheetIndex(swDwg, null, "");
            var sheetNotes = allNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);

            if (sheetNotes == null)
            {
                result.Message = "Sheet notes not found";
                result.Success = false;
                return result;
            }

            var note = sheetNotes.DwgNote.FirstOrDefault(x => x.NoteID == newNoteId);
            if (note == null)
            {
                result.Message = "Note Id " + newNoteId + " not found";
                result.Success = false;
                return result;
            }

            // Stored notes are only read here; this method writes nothing back to xmlNotes.
            LinkedFlagAnns.UpdateLinkedAnnotations(swDwg, prevNoteId, newNoteId, note.NoteNum + note.SubNum);

            result.Success = true;
            return result;
        }

    }
}
