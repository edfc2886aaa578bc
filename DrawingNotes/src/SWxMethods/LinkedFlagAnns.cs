/*
 * Keeps SolidWorks notes that act as flags or linked references to drawing notes in step with the
 * note list: it inserts them, renumbers them, reads and writes their data, counts them, and hides
 * or deletes them. A flag note is recognised by FLAGANNOTATIONNAME in its name, which is built as
 * the prefix plus "<noteID>;<annID>". Its TagName, when set, holds "noteNum;prefix;suffix";
 * GetLinkedAnnInfoFromTag parses both into a LinkedAnnInfo, and GetLinkedAnnText and
 * GetLinkedAnnTagName build text and tag back from those parts. Drawings are searched view by view
 * and note by note; other documents scan Extension.GetAnnotations and match the annotation view's
 * feature name. UpdateLinkedFlagAnnotations returns the flag IDs it found but did not update, and
 * that list suits the unusedNoteFlagIDs parameter of RemoveFlagAnnotations.
 */
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DrawingNotes.Notes;
using Note = SolidWorks.Interop.sldworks.Note;

namespace DrawingNotes.SWxMethods
{
    /// <summary>
    /// Static helpers only; it holds no state between calls, so every method works directly on the
    /// document it is given.
    /// </summary>
    public class LinkedFlagAnns
    {
        #region Consts

        /// <summary>
        /// The four style names are the only strings GetFlagNoteStyle maps to a balloon style; the
        /// match is exact and case-sensitive.
        /// </summary>
        public const string FLAG_STYLE_CIRCLE = "Circle";
        public const string FLAG_STYLE_FLAG = "Flag";
        public const string FLAG_STYLE_SQUARE = "Square";
        public const string FLAG_STYLE_TRIANGLE = "Triangle";
        /// <summary>
        /// Every flag or linked note's name starts with this prefix, followed by
        /// "&lt;noteID&gt;;&lt;annID&gt;", and every search here filters on it with Contains.
        /// </summary>
        public const string FLAGANNOTATIONNAME = "VersaNote_Flag_ID_";

        #endregion Consts

        #region Methods - Update

        /// <summary>
        /// Rewrites the text of flag and linked notes on the current sheet and on the extra sheets
        /// chosen below, then returns the IDs of flag notes that no drawing note claimed. Those
        /// notes are left for the caller to remove.
        /// </summary>
        public static List<string> UpdateLinkedFlagAnnotations(ModelDoc2 swDoc, string currentSheetName, int currentSheetNum, AllDwgNotes allDwgNotes, bool linkedAnns, bool flagNotes, List<int> noteIncrementSheets, Dictionary<string, int> annViewIndicies)
        {
            // This list is filled before the early return below, so the sheets holding linked
            // annotations are looked up even when nothing is updated.
            var sheetsWithSheetAnnotations = new List<int>();
            if (allDwgNotes.SheetAnnotations != null)
            {
                // A sheet counts when at least one of its annotation entries is marked
                // LinkedVersaNote.
                var sheetsWithAnns = allDwgNotes.SheetAnnotations.Where(x => x.AnnotationInfo.Any(y => y.LinkedVersaNote == true)).ToList();
                // The current sheet is excluded here because it always starts the list of sheets
                // to visit.
                sheetsWithSheetAnnotations = sheetsWithAnns.Where(x => x.SheetIndex != currentSheetNum).Select(x => x.SheetIndex).Distinct().ToList();
            }

            var updatedNoteFlagIDs = new List<string>();
            // With both modes off nothing is touched, and the empty list means no note will be
            // flagged for removal.
            if (linkedAnns == false && flagNotes == false)
            {
                return updatedNoteFlagIDs;
            }

            var allNoteFlagIDs = new List<string>();
            var sheetNums = new List<int>();
            sheetNums.Add(currentSheetNum);

            int activeSheetNum = sheetNums[0];
            // Explicit increment sheets take priority. For example, a current sheet of 2 with
            // noteIncrementSheets [3, 5] visits [2, 3, 5]. If the list is null or empty, the
            // sheets holding linked annotations are visited after sheet 2 instead.
            if (noteIncrementSheets != null)
            {
                if (noteIncrementSheets.Count > 0)
                {
                    sheetNums.AddRange(noteIncrementSheets);
                }
                else
                {
                    sheetNums.AddRange(sheetsWithSheetAnnotations);
                }
            }
            else
            {
                sheetNums.AddRange(sheetsWithSheetAnnotations);
            }

            Note swNote = null;
            foreach (int sheetNum in sheetNums)
            {
                // The notes are scanned once per SheetNotes entry, so the same flag ID can be
                // added to allNoteFlagIDs several times; Except below removes those repeats.
                foreach (SheetNotes dwgNote in allDwgNotes.SheetNotes)
                {
                    if (General.ActiveDocIsDwg(swDoc))
                    {
                        int sheetNumToReturn = 0;
                        // Another sheet is activated only for the scan, and the sheet that was
                        // active is restored afterwards, so the user is returned to the sheet they
                        // were on.
                        if (sheetNum != activeSheetNum)
                        {
                            sheetNumToReturn = activeSheetNum;
                            General.ActivateSheet(swDoc, sheetNum);
                        }

                        var swDwg = (DrawingDoc)swDoc;
                        View swView = swDwg.GetFirstView();
                        if (swView != null)
                        {
                            do
                            {
                                swNote = swView.GetFirstNote();
                                if (swNote != null)
                                {
                                    do
                                    {
                                        string name = swNote.GetName();
                                        // Only notes carrying the flag prefix are passed on;
                                        // ordinary notes in each view are skipped.
                                        if (name.Contains(FLAGANNOTATIONNAME))
                                        {
                                            UpdateLinkedAnnotation(swNote, ref allNoteFlagIDs, ref updatedNoteFlagIDs, dwgNote, flagNotes);
                                        }

                                        swNote = swNote.GetNext();
                                    } while (swNote != null);
                                }

                                swView = swView.GetNextView();
                            } while (swView != null);
                        }

                        if (sheetNumToReturn > 0)
                        {
                            General.ActivateSheet(swDoc, sheetNumToReturn);
                        }
                    }
                    else
                    {
                        // Outside drawings, a "sheet" is an annotation view, and flag notes are
                        // matched by the feature name of the view they sit in.
                        string annotationViewName = "";
                        // Sheet 0 stands for the current annotation view, and only SheetNotes
                        // whose header names that view are processed for it.
                        if (sheetNum == 0)
                        {
                            annotationViewName = currentSheetName;
                            if (dwgNote.NoteHeader.AnnotationViewName != currentSheetName)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // The view name is found by reverse lookup on the dictionary value. If
                            // no entry has that value, the default pair gives a null key, and then
                            // no view name matches.
                            annotationViewName = annViewIndicies.FirstOrDefault(x => x.Value == sheetNum).Key;
                        }

                        var swAnns = swDoc.Extension.GetAnnotations();
                        if (swAnns != null)
                        {
                            foreach (object swAnn in swAnns)
                            {
                                var currAnn = (Annotation)swAnn;
                                // GetAnnotations returns every kind of annotation, so only note
                                // annotations are cast to Note.
                                if (currAnn.GetType() == (int)swAnnotationType_e.swNote)
                                {
                                    swNote = currAnn.GetSpecificAnnotation();
                                    var swAnnView = currAnn.AnnotationView;
                                    var swAnnViewFeat = (Feature)swAnnView;

                                    string name = swNote.GetName();
                                    if (name.Contains(FLAGANNOTATIONNAME) && swAnnViewFeat.Name == annotationViewName)
                                    {
                                        UpdateLinkedAnnotation(swNote, ref allNoteFlagIDs, ref updatedNoteFlagIDs, dwgNote, flagNotes);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // IDs seen minus IDs updated, as a distinct set. For example, seen {A, B, A, B} with
            // updated {A} gives {B}.
            var noteIDsToRemove = allNoteFlagIDs.Except(updatedNoteFlagIDs).ToList();
            return noteIDsToRemove;
        }

        /// <summary>
        /// Records this flag's ID as seen, then rewrites its text from every drawing note whose
        /// NoteID appears in the flag's name. Preserved notes, notes marked IsDeletedCustom, and
        /// notes that are neither flag nor link notes are skipped.
        /// </summary>
        private static void UpdateLinkedAnnotation(Note swNote, ref List<string> allNoteFlagIDs, ref List<string> updatedNoteFlagIDs, SheetNotes dwgNote, bool flagNotes)
        {
            // Prefix and suffix come from the flag's existing tag, so a renumber keeps the wording
            // around the number.
            LinkedAnnInfo linkedAnnInfo = GetLinkedAnnInfoFromTag(swNote.GetName(), swNote.GetText(), swNote.TagName);
            allNoteFlagIDs.Add(linkedAnnInfo.noteID);
            if (dwgNote.DwgNote != null)
            {
                foreach (DwgNote item in dwgNote.DwgNote)
                {
                    if (item != null)
                    {
                        if (item.Preserved == false)
                        {
                            if (item.FlagNote || item.LinkNote)
                            {
                                string name = swNote.GetName();
                                if (name.Contains(item.NoteID) && item.IsDeletedCustom == false)
                                {
                                    string noteText = "";
                                    // Flag mode joins the number and sub-number directly, with no
                                    // prefix or suffix. For example, NoteNum "3" and SubNum "a"
                                    // give "3a". The tag is left as it is.
                                    if (flagNotes)
                                    {
                                        noteText = item.NoteNum + item.SubNum;
                                    }
                                    else
                                    {
                                        string noteNum = HelperMethods.GetFullNoteNum(item.NoteNum, item.SubNum);
                                        noteText = GetLinkedAnnText(noteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                                        // The tag is rewritten together with the text so that a
                                        // later parse of this note sees the new number.
                                        swNote.TagName = GetLinkedAnnTagName(noteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                                    }

                                    swNote.SetText(noteText);
                                    // The drawing note's ID is stored, not the flag's. The
                                    // difference against allNoteFlagIDs therefore works only
                                    // because a flag's ID equals its drawing note's ID.
                                    updatedNoteFlagIDs.Add(item.NoteID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every flag note of a drawing from one note ID to another: it renames the note,
        /// rebuilds its text from newNoteNum, and rebuilds its tag. The cast means it is only for
        /// drawing documents.
        /// </summary>
        public static void UpdateLinkedAnnotations(ModelDoc2 swDwg, string prevNoteId, string newNoteId, string newNoteNum)
        {
            var swDrawing = (DrawingDoc)swDwg;
            View swView = swDrawing.GetFirstView();
            Note swNote = null;
            if (swView != null)
            {
                do
                {
                    swNote = swView.GetFirstNote();
                    if (swNote != null)
                    {
                        do
                        {
                            string name = swNote.GetName();

                            if (name.Contains(FLAGANNOTATIONNAME) && name.Contains(prevNoteId))
                            {
                                // Replace changes every occurrence of prevNoteId in the name, so
                                // the annID part after ";" changes too if it contains the same
                                // substring.
                                string newName = name.Replace(prevNoteId, newNoteId);
                                swNote.SetName(newName);

                                // The renamed name is parsed. With an empty tag the prefix and
                                // suffix stay null, so the new text is just the number.
                                LinkedAnnInfo linkedAnnInfo = GetLinkedAnnInfoFromTag(newName, swNote.GetText(), swNote.TagName);
                                string newText = GetLinkedAnnText(newNoteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                                swNote.SetText(newText);
                                // Notes without a tag keep it empty, so that balloon-style flags
                                // stay without a tag.
                                if (swNote.TagName != "")
                                {
                                    swNote.TagName = GetLinkedAnnTagName(newNoteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                                }
                            }

                            swNote = swNote.GetNext();
                        } while (swNote != null);
                    }

                    swView = swView.GetNextView();
                } while (swView != null);
            }
        }

        #endregion Methods - Update

        #region Methods - Remove

        /// <summary>
        /// Deletes or hides flag notes that match any of the criteria checked in
        /// RemoveFlagAnnotation. Drawings are walked across every view; other documents are limited
        /// to flags in annotationViewName, and with the default "" no view name is expected to
        /// match.
        /// </summary>
        public static void RemoveFlagAnnotations(ModelDoc2 swDoc, string noteNumToRemove = "", bool removeAll = false, List<string> unusedNoteFlagIDs = null, bool keepUnused = false, string annotationViewName = "", List<string> pmpSessionIds = null)
        {
            Note swNote = null;
            Note swNextNote = null;
            if (General.ActiveDocIsDwg(swDoc))
            {
                var swDrawing = (DrawingDoc)swDoc;
                View swView = swDrawing.GetFirstView();
                swView = swDrawing.GetFirstView();
                if (swView != null)
                {
                    do
                    {
                        swNote = swView.GetFirstNote();
                        if (swNote != null)
                        {
                            do
                            {
                                // This is reset for each note, so a non-null value afterwards
                                // means this note was just deleted.
                                swNextNote = null;
                                string name = swNote.GetName();
                                if (name.Contains(FLAGANNOTATIONNAME))
                                {
                                    RemoveFlagAnnotation(swNote, swDoc, noteNumToRemove, unusedNoteFlagIDs, pmpSessionIds, removeAll, keepUnused, ref swNextNote);
                                }

                                // After a delete the current note is gone, so the next note is the
                                // one fetched before deleting; otherwise GetNext is called, and
                                // a failure there ends the walk of this view.
                                if (swNextNote == null)
                                {
                                    try
                                    {
                                        swNote = swNote.GetNext();
                                    }
                                    catch
                                    {
                                        swNote = null;
                                    }
                                }
                                else
                                {
                                    swNote = swNextNote;
                                }
                            } while (swNote != null);
                        }

                        swView = swView.GetNextView();
                    } while (swView != null);
                }
            }
            else
            {
                // GetAnnotations returns an array taken before any deletion, so the loop goes on
                // after a delete without the next-note handoff used for drawings.
                var swAnns = swDoc.Extension.GetAnnotations();
                if (swAnns != null)
                {
                    foreach (object swAnn in swAnns)
                    {
                        var currAnn = (Annotation)swAnn;
                        if (currAnn.GetType() == (int)swAnnotationType_e.swNote)
                        {
                            swNote = currAnn.GetSpecificAnnotation();
                            var swAnnView = currAnn.AnnotationView;
                            var swAnnViewFeat = (Feature)swAnnView;

                            string name = swNote.GetName();
                            if (name.Contains(FLAGANNOTATIONNAME) && swAnnViewFeat.Name == annotationViewName)
                            {
                                RemoveFlagAnnotation(swNote, swDoc, noteNumToRemove, unusedNoteFlagIDs, pmpSessionIds, removeAll, keepUnused, ref swNextNote);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The criteria are OR-ed: the flag ID is in unusedNoteFlagIDs, any session ID contains the
        /// flag ID, removeAll is set, or the parsed note number equals noteNumToRemove. Any one of
        /// them marks the note.
        /// </summary>
        private static void RemoveFlagAnnotation(Note swNote, ModelDoc2 swDoc, string noteNumToRemove, List<string> unusedNoteFlagIDs, List<string> pmpSessionIds, bool removeAll, bool keepUnused, ref Note swNextNote)
        {
            bool delete = false;
            LinkedAnnInfo linkedAnnInfo = GetLinkedAnnInfoFromTag(swNote.GetName(), swNote.GetText(), swNote.TagName);
            if (unusedNoteFlagIDs != null)
            {
                if (unusedNoteFlagIDs.Contains(linkedAnnInfo.noteID))
                {
                    delete = true;
                }
            }

            if (pmpSessionIds != null)
            {
                // This is a substring test in the direction session ID contains flag ID, so one
                // session entry can match several flags whose IDs it contains.
                var noteID = pmpSessionIds.FirstOrDefault(x => x.Contains(linkedAnnInfo.noteID));
                if (noteID != null)
                {
                    delete = true;
                }
            }

            if (removeAll)
            {
                delete = true;
            }

            // The parsed number has been through AddTrailingDot, so noteNumToRemove must be given
            // in that same form to match.
            if (linkedAnnInfo.noteNum == noteNumToRemove)
            {
                delete = true;
            }

            if (delete)
            {
                Annotation noteAnn = swNote.GetAnnotation();
                if (keepUnused == false)
                {
                    // The note is selected without appending, so that EditDelete removes it alone.
                    // The following note is fetched before the delete because the deleted note can
                    // no longer be asked for GetNext.
                    noteAnn.Select(false);
                    swNextNote = swNote.GetNext();
                    swNote = null;
                    swDoc.EditDelete();
                }
                else
                {
                    // With keepUnused the note stays in the document, its Visible property is set
                    // to 3, and the view is redrawn to show the change.
                    noteAnn.Visible = 3;
                    swDoc.GraphicsRedraw2();
                }
            }
        }

        /// <summary>
        /// Counts flag notes whose name contains noteID. This is a substring match, so an ID that
        /// is part of a longer ID also counts those notes. For documents other than drawings, notes
        /// in every annotation view are counted.
        /// </summary>
        public static int CountNoteLinkOrFlagAnnotations(ModelDoc2 swDoc, string noteID)
        {
            int count = 0;
            Note swNote = null;
            if (General.ActiveDocIsDwg(swDoc))
            {
                var swDrawing = (DrawingDoc)swDoc;
                View swView = swDrawing.GetFirstView();
                swView = swDrawing.GetFirstView();
                if (swView != null)
                {
                    do
                    {
                        swNote = swView.GetFirstNote();
                        if (swNote != null)
                        {
                            do
                            {
                                string name = swNote.GetName();
                                if (name.Contains(FLAGANNOTATIONNAME) && name.Contains(noteID))
                                {
                                    count += 1;
                                }

                                swNote = swNote.GetNext();
                            } while (swNote != null);
                        }

                        swView = swView.GetNextView();
                    } while (swView != null);
                }
            }
            else
            {
                var swAnns = swDoc.Extension.GetAnnotations();
                if (swAnns != null)
                {
                    foreach (object swAnn in swAnns)
                    {
                        var currAnn = (Annotation)swAnn;
                        if (currAnn.GetType() == (int)swAnnotationType_e.swNote)
                        {
                            swNote = currAnn.GetSpecificAnnotation();
                            var swAnnView = currAnn.AnnotationView;
                            var swAnnViewFeat = (Feature)swAnnView;

                            string name = swNote.GetName();
                            if (name.Contains(FLAGANNOTATIONNAME) && name.Contains(noteID))
                            {
                                count += 1;
                            }
                        }
                    }
                }
            }

            return count;
        }

        #endregion Methods - Remove

        #region Methods - Flag Notes

        /// <summary>
        /// Collects the checked, category-matching notes for the flag picker and opens it.
        /// flagNotesEnabled decides whether flag notes or link notes are offered, never both.
        /// </summary>
        public static void ShowFlagPMP(ObservableCollection<Models.NoteModel> Notes, int newFlagIndex, FlagNotePMP flagNotePMP, bool flagNotesEnabled, string annotationViewName = "")
        {
            var flagNotes = new List<Models.NoteModel>();
            foreach (Models.NoteModel noteHeader in Notes)
            {
                if (noteHeader != null)
                {
                    if (noteHeader.CategoryMatch == true && noteHeader.Checked == true)
                    {
                        if (noteHeader.FlagNote == true && flagNotesEnabled != false)
                        {
                            // NoteText on the shared NoteModel is overwritten with the shortened
                            // display text, so the caller's collection shows the change as well.
                            noteHeader.NoteText = ReturnFlagNotePMPDisplayText(noteHeader);
                            flagNotes.Add(noteHeader);
                        }
                        else if (noteHeader.LinkNote == true && flagNotesEnabled == false)
                        {
                            noteHeader.NoteText = ReturnFlagNotePMPDisplayText(noteHeader);
                            flagNotes.Add(noteHeader);
                        }
                    }
                }
            }

            flagNotePMP.SetFlagNotes(flagNotes, newFlagIndex, annotationViewName);
            flagNotePMP.Show();
        }

        /// <summary>
        /// Builds a label of at most 40 characters plus "..." from the first non-empty segment. For
        /// example, a 50-character Seg1 gives its first 40 characters and "...", and Seg1 "Torque"
        /// with a non-empty Seg2 gives "Torque...".
        /// </summary>
        private static string ReturnFlagNotePMPDisplayText(Models.NoteModel note)
        {
            string noteHeaderString = "";
            int maxLength = 40;

            noteHeaderString = note.Seg1Value;

            if (noteHeaderString != "")
            {
                if (noteHeaderString.Length > maxLength)
                {
                    noteHeaderString = noteHeaderString.Substring(0, maxLength) + "...";
                }
                else
                {
                    if (note.Seg2Value != "" && note.Seg2Value != null)
                    {
                        noteHeaderString += "...";
                    }
                }
            }
            else
            {
                // If Seg1 is empty, Seg2 is used, and a non-empty Seg3 or Seg4 is shown only by
                // the trailing "...".
                noteHeaderString = note.Seg2Value;
                if (noteHeaderString.Length > maxLength)
                {
                    noteHeaderString = noteHeaderString.Substring(0, maxLength) + "...";
                }
                else
                {
                    if (note.Seg3Value != "" && note.Seg3Value != null)
                    {
                        noteHeaderString += "...";
                    }
                    else if (note.Seg4Value != "" && note.Seg4Value != null)
                    {
                        noteHeaderString += "...";
                    }
                }
            }

            return noteHeaderString;
        }

        /// <summary>
        /// Inserts a new note showing noteNum, names it as a flag for flagNoteID, and returns that
        /// name so the caller can find the note later. The name is unique through the generated
        /// annID.
        /// </summary>
        public static string InsertNoteFlagAnnotation(ModelDoc2 swDoc, swBalloonStyle_e flagStyle, string noteNum, string flagNoteID, string annotationViewName = "", bool omitBalloon = false, string notePrefix = "", string noteSuffix = "")
        {
            string annID = NoteSerializer.GenerateID();
            string annotationName = FLAGANNOTATIONNAME + flagNoteID + ";" + annID;

            // The note starts with noteNum as its text. In balloon mode that text stays, and the
            // tag is never set, so a later parse reads the number from the text.
            Note swNewNote = swDoc.InsertNote(noteNum);
            swNewNote.SetName(annotationName);
            Annotation swNewNoteAnn = swNewNote.GetAnnotation();

            if (omitBalloon == false)
            {
                swNewNote.SetBalloon((int)flagStyle, 2);
            }
            else
            {
                // Without a balloon, the prefix and suffix are written into both the text and the
                // tag, and GetLinkedAnnInfoFromTag can later split them back out.
                swNewNote.SetText(GetLinkedAnnText(noteNum, notePrefix, noteSuffix));
                swNewNote.TagName = GetLinkedAnnTagName(noteNum, notePrefix, noteSuffix);
            }

            Annotation annotation = swNewNote.GetAnnotation();

            if (annotation != null)
            {
                annotation.SetLeader3((int)swLeaderStyle_e.swBENT, 0, true, false, false, false);

                // With a view name, the note is moved into the annotation view whose feature has
                // that name. With no match it stays where InsertNote placed it.
                if (annotationViewName != "")
                {
                    object[] annViews = swDoc.Extension.AnnotationViews;
                    string[] annViewNames = General.GetAnnotationViewList(swDoc);

                    foreach (var annView in annViews)
                    {
                        var currView = (AnnotationView)annView;
                        var feat = (Feature)currView;
                        if (feat.Name == annotationViewName)
                        {
                            var anns = new Annotation[] { annotation };
                            currView.MoveAnnotations(anns);
                            break;
                        }
                    }
                }

                var annPos = annotation.GetPosition();
                if (annPos != null)
                {
                    // The note is shifted by 0.025 along each axis (+x, +y, −z) from where it was
                    // inserted.
                    annotation.SetPosition2(annPos[0] + 0.025, annPos[1] + 0.025, annPos[2] - 0.025);
                }
            }

            return annotationName;
        }

        /// <summary>
        /// Unknown, empty or differently cased style names fall through to swBS_None.
        /// </summary>
        public static swBalloonStyle_e GetFlagNoteStyle(string flagStyle)
        {
            swBalloonStyle_e flagNoteStyle = swBalloonStyle_e.swBS_None;
            switch (flagStyle)
            {
                case FLAG_STYLE_CIRCLE:
                    flagNoteStyle = swBalloonStyle_e.swBS_Circular;
                    break;

                case FLAG_STYLE_FLAG:
                    flagNoteStyle = swBalloonStyle_e.swBS_FlagTriangle;
                    break;

                case FLAG_STYLE_SQUARE:
                    flagNoteStyle = swBalloonStyle_e.swBS_Square;
                    break;

                case FLAG_STYLE_TRIANGLE:
                    flagNoteStyle = swBalloonStyle_e.swBS_Triangle;
                    break;
            }

            return flagNoteStyle;
        }

        /// <summary>
        /// The name gives the note ID: the text before the first ";" with the prefix removed. The
        /// tag gives noteNum, prefix and suffix. For example, name "…Flag_ID_N7;X1" with tag
        /// "3;SEE;NOTE" gives noteID "N7", noteNum "3" passed through AddTrailingDot, prefix "SEE"
        /// and suffix "NOTE".
        /// </summary>
        public static LinkedAnnInfo GetLinkedAnnInfoFromTag(string noteName, string noteText, string tagInfo)
        {
            LinkedAnnInfo result = new LinkedAnnInfo();
            string[] tags = tagInfo.Split(new string[] { ";" }, StringSplitOptions.None);
            string[] names = noteName.Split(new string[] { ";" }, StringSplitOptions.None);
            result.annIDwithHash = noteName;
            result.noteID = names[0].Replace(FLAGANNOTATIONNAME, "");
            result.noteNum = tags[0];
            // Notes with an empty tag, such as balloon flags, take their number from the displayed
            // text instead.
            if(tagInfo == "")
            {
                result.noteNum = noteText;
            }
            result.noteNum = HelperMethods.AddTrailingDot(result.noteNum);
            // A tag with fewer parts leaves prefix and suffix unset, and later builders treat a
            // null part as absent.
            if (tags.Length > 1)
            {
                result.prefix = tags[1];
            }
            if (tags.Length > 2)
            {
                result.suffix = tags[2];
            }
            result.fullText = noteText;
            return result;
        }
        /// <summary>
        /// Joins prefix, number and suffix with single spaces, trimming prefix and suffix. Only
        /// null leaves a part out; an empty string still adds its space. For example, "SEE", "3"
        /// and "NOTE" give "SEE 3 NOTE", and prefix "" with suffix null gives " 3".
        /// </summary>
        public static string GetLinkedAnnText(string noteNum, string prefixText, string suffixText)
        {
            if (prefixText != "" || prefixText != null || suffixText != "" || suffixText != null)
            {
                // RemoveTrailingDot is applied to noteNum before it is joined.
                noteNum = HelperMethods.RemoveTrailingDot(noteNum);
            }

            string noteText = "";
            if (prefixText != null)
            {
                noteText = noteText + prefixText.Trim() + " ";
            }

            noteText += noteNum;
            if (suffixText != null)
            {
                noteText = noteText + " " + suffixText.Trim();
            }

            return noteText;
        }

        /// <summary>
        /// Gives "noteNum;prefix;suffix", the layout GetLinkedAnnInfoFromTag splits. For example,
        /// "3", "SEE" and "NOTE" give "3;SEE;NOTE", and null parts become empty fields.
        /// </summary>
        private static string GetLinkedAnnTagName(string noteNum, string prefixText, string suffixText)
        {
            if (prefixText != "" || prefixText != null || suffixText != "" || suffixText != null)
            {
                noteNum = HelperMethods.RemoveTrailingDot(noteNum);
            }

            return noteNum + ";" + prefixText + ";" + suffixText;
        }

        #endregion Methods - Flag Notes

        #region Methods - Selection

        public static int GetSelectedItemCount(ModelDoc2 swDoc)
        {
            SelectionMgr swSelMgr = swDoc.SelectionManager;
            int count = swSelMgr.GetSelectedObjectCount();
            return count;
        }

        /// <summary>
        /// Returns an empty LinkedAnnInfo unless exactly one object is selected, that object is a
        /// Note, and its name has the flag prefix.
        /// </summary>
        public static LinkedAnnInfo GetSelectedLinkedAnnInfo(ModelDoc2 swDoc)
        {
            SelectionMgr swSelMgr = swDoc.SelectionManager;
            int count = swSelMgr.GetSelectedObjectCount();
            LinkedAnnInfo result = new LinkedAnnInfo();
            if (count != 1)
            {
                return result;
            }
            object swObj = null;
            try
            {
                // Selection indexes start at 1, and -1 asks for the object regardless of selection
                // mark. Any COM failure is swallowed and handled as "nothing selected".
                swObj = swSelMgr.GetSelectedObject6(1, -1);
            }
            catch
            {
            }

            if (swObj == null)
            {
                return result;
            }

            Note swNote = null;
            try
            {
                // A failed cast is swallowed, so a selected non-note leaves swNote null and the
                // empty result is returned.
                swNote = (Note)swObj;
            }
            catch
            {
            }

            if (swNote != null)
            {
                string name = swNote.GetName();
                if (name.Contains(FLAGANNOTATIONNAME))
                {
                    result = GetLinkedAnnInfoFromTag(name, swNote.GetText(), swNote.TagName);
                }
            }

            return result;
        }

        #endregion Methods - Selection

        #region Methods - Edit

        /// <summary>
        /// Looks up the drawing flag whose full name equals annIDwithHash and returns its parsed
        /// info at the first match. If none matches, an empty LinkedAnnInfo is returned.
        /// </summary>
        public static LinkedAnnInfo GetLinkedAnnInfoByID(ModelDoc2 swDoc, string annIDwithHash)
        {
            LinkedAnnInfo result = new LinkedAnnInfo();
            var swDrawing = (DrawingDoc)swDoc;
            View swView = swDrawing.GetFirstView();
            Note swNote = null;
            if (swView != null)
            {
                do
                {
                    swNote = swView.GetFirstNote();
                    if (swNote != null)
                    {
                        do
                        {
                            string name = swNote.GetName();
                            if (name.Contains(FLAGANNOTATIONNAME) && name == annIDwithHash)
                            {
                                LinkedAnnInfo linkedAnnInfo = GetLinkedAnnInfoFromTag(name, swNote.GetText(), swNote.TagName);
                                return linkedAnnInfo;
                            }

                            swNote = swNote.GetNext();
                        } while (swNote != null);
                    }

                    swView = swView.GetNextView();
                } while (swView != null);
            }

            return result;
        }

        /// <summary>
        /// Writes fullText as the text as given and rebuilds the tag from noteNum, prefix and
        /// suffix. The text is not rebuilt from the parts, so the caller must keep fullText
        /// consistent with them. Every note with that exact name is updated.
        /// </summary>
        public static void SetDwgLinkedAnnInfoByID(ModelDoc2 swDoc, LinkedAnnInfo linkedAnnInfo)
        {
            var swDrawing = (DrawingDoc)swDoc;
            View swView = swDrawing.GetFirstView();
            Note swNote = null;
            if (swView != null)
            {
                do
                {
                    swNote = swView.GetFirstNote();
                    if (swNote != null)
                    {
                        do
                        {
                            string name = swNote.GetName();
                            if (name.Contains(FLAGANNOTATIONNAME) && name == linkedAnnInfo.annIDwithHash)
                            {
                                swNote.SetText(linkedAnnInfo.fullText);
                                swNote.TagName = GetLinkedAnnTagName(linkedAnnInfo.noteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                            }

                            swNote = swNote.GetNext();
                        } while (swNote != null);
                    }

                    swView = swView.GetNextView();
                } while (swView != null);
            }
        }

        /// <summary>
        /// The same write as SetDwgLinkedAnnInfoByID, but for non-drawing documents. It scans all
        /// note annotations regardless of annotation view, since the exact name is enough to
        /// identify the note.
        /// </summary>
        public static void SetModelLinkedAnnInfoByID(ModelDoc2 swDoc, LinkedAnnInfo linkedAnnInfo)
        {
            Note swNote = null;
            var swAnns = swDoc.Extension.GetAnnotations();
            if (swAnns != null)
            {
                foreach (object swAnn in swAnns)
                {
                    var currAnn = (Annotation)swAnn;
                    if (currAnn.GetType() == (int)swAnnotationType_e.swNote)
                    {
                        swNote = currAnn.GetSpecificAnnotation();
                        string name = swNote.GetName();
                        if (name.Contains(FLAGANNOTATIONNAME) && name == linkedAnnInfo.annIDwithHash)
                        {
                            swNote.SetText(linkedAnnInfo.fullText);
                            swNote.TagName = GetLinkedAnnTagName(linkedAnnInfo.noteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                        }
                    }
                }
            }
        }

        #endregion Methods - Edit
    }
}
