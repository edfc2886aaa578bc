/*
 * Keeps BOM-linked drawing notes in step with their bill of materials and manages the GTol
 * annotations that belong to notes. The BOM update reads the stored notes for the current sheet
 * from the xmlNotes dictionary, re-resolves each link's item number and cell text, rewrites the
 * note text, pushes each note to the drawing and serializes the result back into the dictionary.
 * GTols are tied to notes only by their annotation name, GTOLNAME followed by the note ID:
 * InsertGtol sets it, and the lookup, move, delete and selection-check methods find a GTol by that
 * name. Deletions set docHandler.suppressEvent around the select-and-delete.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ModelDoc = SolidWorks.Interop.sldworks.ModelDoc2;
using DrawingDoc = SolidWorks.Interop.sldworks.DrawingDoc;
using TableAnnotation = SolidWorks.Interop.sldworks.TableAnnotation;
using Sheet = SolidWorks.Interop.sldworks.Sheet;
using Structures;
using Microsoft.CSharp;
using Serilog;
using SolidWorksTools.File;


namespace DrawingNotes.Notes
{
    public static partial class SWxMethods
    {
        /// <summary>
        /// Returns true when at least one link in the current sheet's notes no longer resolves to a
        /// BOM item number. Any exception is logged and swallowed, so the result is whatever
        /// brokenLinks held at that point and xmlNotes may be left unwritten.
        /// </summary>
        public static bool UpdateBomLinksReturnTrueIfBroken(ModelDoc2 swDwg, ref Dictionary<string, string> xmlNotes, ILogger logger)
        {
            bool brokenLinks = false;

            try
            {
                //Get current sheet
                int sheetIndex = SWxMethods.GetCurrentSheetIndex(swDwg);

                //Get the DwgNotes xml for the active document
                var dwgNotes = SWxMethods.ReadXMLDwgNotes(swDwg, ref xmlNotes, logger);

                // These early returns leave xmlNotes untouched, because the write-back only runs
                // after the loop.
                if ((dwgNotes.SheetNotes) == null) return brokenLinks;

                //Get whatever notes are on the same sheet as our note
                DrawingNotesXML.SheetNotes sheetNotesToEdit = dwgNotes.SheetNotes
                    .FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);

                if (sheetNotesToEdit == null) return brokenLinks;
                if (sheetNotesToEdit.DwgNote == null) return brokenLinks;

                //Get the DwgNote within the SheetNotes with the same index as our note
                foreach (var dwgNote in sheetNotesToEdit.DwgNote)
                {
                    if (dwgNote.BomLinkItems == null) continue;
                    if (dwgNote.BomLinkItems.Length == 0) continue;

                    //Check the item number and text value to confirm they are accurate.
                    //Update if not.
                    int linkItemCounter = 0;
                    // Set when any link in this note comes back unresolved; it decides below
                    // whether the link array is pruned or kept whole.
                    bool unresolvedLinkItemRemoved = false;
                    var unbrokenLinkItems = new List<DrawingNotesXML.LinkItem>();
                    foreach (var linkItem in dwgNote.BomLinkItems)
                    {
                        // An empty result is what the code treats as an unresolvable link; any
                        // other differing value is a renumbered item.
                        var bomItemNum = GetBomCompItemNum(swDwg, linkItem.TableID, linkItem.ComponentPath);
                        if (bomItemNum != linkItem.ItemNum)
                        {
                            // Example: a link stored as item "3" whose lookup now returns "" gets
                            // ItemNum "?", marks the sheet as broken, and its number in the note
                            // text is replaced with "?".
                            if (bomItemNum == "")
                            {
                                unresolvedLinkItemRemoved = true;
                                brokenLinks = true;
                                bomItemNum = "?";
                                linkItem.ItemNum = bomItemNum;
                            }

                            //update the note text for instances of the broken link
                            dwgNote.TextSegment[0].SegmentValue = LinkMethods.UpdateNoteTextBomItemNum(dwgNote.TextSegment[0].SegmentValue,
                                dwgNote.BomLinkItems.ToList(), bomItemNum, linkItemCounter);
                            // Only the first text segment of the note is rewritten, using this
                            // link's position in the array, while the link's own DisplayText is
                            // rewritten with position 0.
                            linkItem.DisplayText = LinkMethods.UpdateNoteTextBomItemNum(linkItem.DisplayText,
                                dwgNote.BomLinkItems.ToList(), bomItemNum, 0);

                            //update the link item          
                            if (bomItemNum != "?")
                            {
                                // Links set to "?" were already given that ItemNum above and are
                                // not added to the unbroken list.
                                linkItem.ItemNum = bomItemNum;
                                unbrokenLinkItems.Add(linkItem);
                            }
                        }
                        else
                        {
                            // A link whose item number still matches is kept unchanged.
                            unbrokenLinkItems.Add(linkItem);
                        }
                        //Update the text value in the link item
                        dwgNote.BomLinkItems[linkItemCounter].DwgNoteText = GetBomCompItemValue(swDwg,
                            linkItem.TableID, linkItem.ComponentPath, linkItem.ColumnTitle);
                        // The counter is this link's index in BomLinkItems, used both for the
                        // DwgNoteText write and for the text update.
                        linkItemCounter++;
                    }
                    // With no unresolved link, the unbroken list replaces the array. Otherwise the
                    // full array, "?" links included, is kept so the broken references stay in the
                    // note.
                    if (!unresolvedLinkItemRemoved)
                    {
                        dwgNote.BomLinkItems = unbrokenLinkItems.ToArray();
                        UpdateBomNote(swDwg, dwgNote, unbrokenLinkItems);
                    }
                    else
                    {
                        UpdateBomNote(swDwg, dwgNote, dwgNote.BomLinkItems.ToList());
                    }
                }

                //Write the updated notes back to the dictionary.
                string sheetNotes = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(dwgNotes, sheetIndex);
                // The serialized notes go back into the ref dictionary; this is the only point
                // where xmlNotes is changed.
                WriteXMLDwgNotesToDictionary(swDwg, sheetNotes, ref xmlNotes);
            }
            catch (Exception ex)
            {
                // Log.CloseAndFlush flushes and closes Serilog's static logger after the error is
                // recorded.
                Utilities.EventLogger.LogError(logger, ex, "Error updating BOM links");
                Log.CloseAndFlush();
            }

            return brokenLinks;
        }

        /// <summary>
        /// Gets a list of all noteIDs for attached GTols on the current sheet.
        /// </summary>
        public static List<string> GetGTolNoteIDs(ModelDoc2 swDoc, DrawingNotesXML.AllDwgNotes existingDwgNotes, int sheetIndex)
        {
            DrawingNotesXML.SheetNotes sheetNotesToEdit = null;
            // Returns null when nothing is stored, when the document is not a drawing or when the
            // sheet has no entry. An empty list means the sheet exists but holds no notes.
            if (existingDwgNotes.SheetNotes == null) { return null; }
            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                sheetNotesToEdit = existingDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
            }

            if (sheetNotesToEdit == null) { return null; }

            if (sheetNotesToEdit.DwgNote == null) { return new List<string>(); }
            // NoteType is stored as a string here, so it is compared with the enum member's name.
            var gTolNotes = sheetNotesToEdit.DwgNote.Where(y => y.NoteType == DrawingNotesXML.NoteTypes_e.GTOL.ToString()).ToList();
            var gtolNoteIDs = gTolNotes.Select(x => x.NoteID).ToList();

            return gtolNoteIDs;
        }


        /// <summary>
        /// Same lookup over plain-text notes grouped into lists, with null returned for no data, a
        /// non-drawing or no list for the sheet.
        /// </summary>
        public static List<string> GetGTolNoteIDs(ModelDoc2 swDoc, List<List<PlainTextNote>> existingDwgNotes, int sheetIndex)
        {
            List<PlainTextNote> sheetNotesToEdit = null;
            if (existingDwgNotes == null) { return null; }
            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                // Picks the first list holding a note with this SheetNum. Lists holding no note
                // for the sheet are skipped.
                sheetNotesToEdit = existingDwgNotes.FirstOrDefault(x => x.Any(y => y.SheetNum == sheetIndex));
            }

            if (sheetNotesToEdit == null) { return null; }

            // Every GTOL note in the chosen list is returned, without checking each note's
            // SheetNum.
            var gTolNotes = sheetNotesToEdit.Where(y => y.NoteType == DrawingNotesXML.NoteTypes_e.GTOL).ToList();
            var gtolNoteIDs = gTolNotes.Select(x => x.NoteID).ToList();

            return gtolNoteIDs;
        }


        public static void InsertGtol(ModelDoc2 swDoc, GTolInfo gTolInfo, double xPos, double yPos, string noteID)
        {
            // If SolidWorks returns no Gtol, nothing is set and the method returns silently.
            Gtol swGtol = swDoc.InsertGtol();
            if (swGtol != null)
            {
                // Frame row 1 gets the symbol and then the tolerance and the three datums from
                // gTolInfo.
                swGtol.SetFrameSymbols2(1, "<IGTOL-SPROF>", false, "", false, "", "", "", "");
                swGtol.SetFrameValues2(1, gTolInfo.Tolerance.ToString(), "", gTolInfo.Datum1, gTolInfo.Datum2, gTolInfo.Datum3);
                Annotation ann = swGtol.GetAnnotation();
                if (ann != null)
                {
                    // The offsets are divided by 1000 to turn millimetres into the metres the
                    // SolidWorks API uses; an x offset of 25 moves the GTol 0.025 right of xPos.
                    ann.SetPosition(xPos + (gTolInfo.GTolxOffset / 1000d), yPos + (gTolInfo.GTolyOffset / 1000d), 0);
                    ann.SetLeader3(0, 1, false, false, false, false);
                    // This name is the only link between the GTol and its note; every lookup and
                    // deletion below matches on it.
                    ann.SetName(GTOLNAME + noteID);
                }
            }
        }

        public static void RemoveGtolFromDwg(ModelDoc2 swDoc, DocumentEventHandler docHandler, string noteID)
        {
            try
            {
                Gtol swGtol = GetGTol(swDoc, noteID);
                if (swGtol != null)
                {
                    Annotation ann = swGtol.GetAnnotation();
                    // Select with append false replaces the current selection, so DeleteSelection
                    // removes only this annotation, and the flag tells the document handler to
                    // ignore the delete this code causes.
                    docHandler.suppressEvent = true;
                    ann.Select(false);
                    swDoc.DeleteSelection(false);
                    docHandler.suppressEvent = false;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no GTol with the note's name exists, otherwise the array from
        /// GetPosition in metres.
        /// </summary>
        public static double[] GetGtolPosition(ModelDoc2 swDoc, DocumentEventHandler docHandler, string noteID)
        {
            double[] gTolPosition = null;

            Gtol swGtol = GetGTol(swDoc, noteID);
            if (swGtol != null)
            {
                Annotation ann = swGtol.GetAnnotation();
                gTolPosition = ann.GetPosition();
            }
            return gTolPosition;
        }

        /// <summary>
        /// Does nothing when no matching GTol is found; z is always set to 0.
        /// </summary>
        public static void SetGtolPosition(ModelDoc2 swDoc, DocumentEventHandler docHandler, string noteID, double xPosition, double yPosition)
        {
            Gtol swGtol = GetGTol(swDoc, noteID);
            if (swGtol != null)
            {
                Annotation ann = swGtol.GetAnnotation();
                ann.SetPosition(xPosition, yPosition, 0);
            }
        }

        /// <summary>
        /// Tries to get the gtol annotation associated with the note.
        /// </summary>
        /// <returns>
        /// The matching gtol, or null if no view holds one for the note.
        /// </returns>
        private static Gtol GetGTol(ModelDoc2 swDoc, string noteID)
        {
            try
            {
                // The cast throws for a document that is not a drawing, and the catch rethrows it.
                DrawingDoc swDwg = (DrawingDoc)swDoc;
                // Views are walked from GetFirstView through GetNextView until null, and the first
                // GTol whose name matches is returned.
                View vModelView = swDwg.GetFirstView();
                //Loop through the views
                while (vModelView != null)
                {
                    object[] gTols = vModelView.GetGTols();
                    if (gTols != null)
                    {
                        foreach (Gtol gTol in gTols)
                        {
                            Annotation ann = gTol.GetAnnotation();
                            if (ann != null)
                            {
                                if (ann.GetName() == GTOLNAME + noteID)
                                {
                                    return gTol;
                                }
                            }
                        }
                    }
                    vModelView = vModelView.GetNextView();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return null;
        }
        /// <summary>
        /// Works on annotations of the model itself rather than drawing views, and deletes every
        /// annotation carrying the note's GTol name, not only the first.
        /// </summary>
        public static void RemoveGtolFromModel(ModelDoc2 swDoc, DocumentEventHandler docHandler, string noteID)
        {
            try
            {
                Annotation[] anns = null;
                try
                {
                    //Get annotations not associated with a sketch
                    anns = swDoc.Extension.GetAnnotations();
                }
                catch (Exception ex)
                {
                    //do nothing if no model annotations exist
                }
                // A failed GetAnnotations call leaves anns null and the method returns quietly.
                if (anns == null) { return; }

                foreach (Annotation ann in anns)
                {
                    if (ann.GetName() == GTOLNAME + noteID)
                    {
                        docHandler.suppressEvent = true;
                        ann.Select(false);
                        swDoc.DeleteSelection(false);
                        docHandler.suppressEvent = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true, after showing a warning toast, as soon as a selected object is a GTol
        /// whose name contains GTOLNAME; deleteGTol only picks which message is shown.
        /// </summary>
        public static bool NotifyIfSelectOrDeleteVersaGTol(ModelDoc2 swDoc, bool deleteGTol)
        {
            try
            {
                SelectionMgr SelectionMgr = swDoc.SelectionManager;
                int selCount = SelectionMgr.GetSelectedObjectCount();
                // Selection indices run from 1 to the count, and mark -1 selects objects
                // regardless of mark.
                for (int i = 1; i <= selCount; i++)
                {
                    object _selObj = null;
                    try
                    {
                        _selObj = SelectionMgr.GetSelectedObject6(i, -1);
                    }
                    catch
                    {
                    }
                    if (_selObj != null)
                    {
                        Gtol gtol = null;
                        try
                        {
                            // Objects that are not GTols fail the cast, leave gtol null and are
                            // skipped.
                            gtol = (Gtol)_selObj;
                        }
                        catch (Exception ex)
                        {
                        }
                        if (gtol != null)
                        {
                            var ann = gtol.GetAnnotation();
                            if (ann != null)
                            {
                                // Contains rather than an exact match, so a GTol belonging to any
                                // note triggers the warning.
                                if (ann.GetName().Contains(GTOLNAME))
                                {
                                    if (!deleteGTol)
                                    {
                                        Utilities.HelperMethods.ShowToast("GTol Modification Not Permitted", "Modifications to the general profile tolerance have been disabled by your administrator.", Notifications.Wpf.NotificationType.Warning);
                                    }
                                    else
                                    {
                                        Utilities.HelperMethods.ShowToast("Delete GTol Not Permitted", "The general profile tolerance has been enabled by your administrator and cannot be deleted from this note.", Notifications.Wpf.NotificationType.Warning);
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return false;
        }
    }
}
