/*
 * Builds a text payload from drawing summary fields and custom properties, renders it as a QR code
 * PNG in the temp folder, and blocks deletion of the QR image feature. It also renumbers and
 * removes flag and linked note annotations. GetQRString calls GetFieldValue once per selected
 * field, then hands the result to GenerateQR. UpdateLinkedFlagAnnotations walks notes either by
 * drawing views (activating other sheets) or by annotation view name, and delegates each flag note
 * to UpdateLinkedAnnotation. RemoveFlagAnnotations walks the same way and passes each match to
 * RemoveFlagAnnotation.
 */
using DrawingNotesXML;
using HelperY2023;
using MahApps.Metro.Controls.Dialogs;
using Notifications.Wpf;
using QRCoder;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.MessageBox;

namespace DrawingNotes.Notes
{
    public static partial class SWxMethods
    {
        /// <summary>
        /// The separator sets how fields are joined. With one character it goes between fields, so
        /// "|" gives "A|B". With two or more, only the first and last characters are used, each
        /// field is wrapped in them, and middle characters are ignored: "[]" gives a leading "["
        /// and a joiner "][" and a closing "]", so "[A][B]". An empty separator concatenates fields
        /// directly.
        /// </summary>
        private static string GetQRString(ModelDoc2 swDwg, QRSettings qrSettings, string qrSeparator)
        {
            var qrFieldSelections = qrSettings.QRFieldSelection;
            var qrCustomProp = qrSettings.QRCustomProp;

            var qrString = "";
            string appendSeparator = "";
            if (qrSeparator.Length == 1)
            {
                appendSeparator = qrSeparator;
            }
            else if (qrSeparator.Length > 1)
            {
                var start = qrSeparator.Substring(0, 1);
                qrString = start;
                var end = qrSeparator.Substring(qrSeparator.Length - 1, 1);
                appendSeparator = end + start;
            }


            foreach (var qrFieldSelection in qrFieldSelections)
            {
                if (qrFieldSelection != null)
                {
                    // The joiner is added whenever FieldIndex is above zero, not by position in
                    // the list, so a list whose first entry has a non-zero index starts with a
                    // joiner.
                    if (qrFieldSelection.FieldIndex > 0)
                    {
                        qrString += appendSeparator;
                    }

                    if (qrCustomProp != null)
                    {
                        // Only the first custom property whose name equals the field and has
                        // IncludePropertyName set adds a "Name: " prefix; later matches are
                        // skipped by the break.
                        foreach (var field in qrCustomProp)
                        {
                            if (field.PropName == qrFieldSelection.FieldValue && field.IncludePropertyName)
                            {
                                qrString += field.PropName + ": ";
                                break;
                            }
                        }
                    }
                    qrString += GetFieldValue(swDwg, qrFieldSelection);
                }
            }
            if (qrSeparator.Length > 1)
            {
                qrString += qrSeparator.Substring(qrSeparator.Length - 1, 1);
            }

            // "⤶" in any value or separator marks a line break in the encoded text.
            qrString = qrString.Replace("⤶", Environment.NewLine);

            // This fallback is reached only with a separator of at most one character, because a
            // longer separator always leaves its opening and closing characters in the string.
            if (qrString == "")
            {
                qrString = "No Properties Found";
            }
            return qrString;
        }

        /// <summary>
        /// Fixed "SW-…" names read summary info, the file path or the sheet count. Some values get
        /// a label, such as "Created: ". Any other name is looked up as a custom property, either
        /// on the drawing itself or on the first referenced model when ModelProp is set. Every
        /// failure, including the DrawingDoc cast at the top when the document is not a drawing, is
        /// swallowed, and the result stays "".
        /// </summary>
        private static string GetFieldValue(ModelDoc2 swDwg, QRFieldSelection QRfield)
        {
            string val = "";
            try
            {
                var drawingDoc = (DrawingDoc)swDwg;
                if (QRfield.FieldValue == "SW-Author(Author)")
                {
                    val = (string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoAuthor);
                }
                else if (QRfield.FieldValue == "SW-Comments(Comments)")
                {
                    val = (string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoComment);
                }
                else if (QRfield.FieldValue == "SW-Created Date(Created Date)")
                {
                    val = "Created: " + ((string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoCreateDate2));
                }
                else if (QRfield.FieldValue == "SW-Keywords(Keywords)")
                {
                    val = (string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoKeywords);
                }
                else if (QRfield.FieldValue == "SW-Subject(Subject)")
                {
                    val = (string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoSubject);
                }
                else if (QRfield.FieldValue == "SW-Last Saved By(Last Saved By)")
                {
                    val = "Last Saved By: " + ((string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoSavedBy));
                }
                else if (QRfield.FieldValue == "SW-Last Saved Date(Last Saved Date)")
                {
                    val = "Last Saved: " + (string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoSaveDate2);
                }
                else if (QRfield.FieldValue == "SW-Title(Title)")
                {
                    val = (string)swDwg.get_SummaryInfo((int)swSummInfoField_e.swSumInfoTitle);
                }
                else if (QRfield.FieldValue == "SW-Folder Name(Folder Name)")
                {
                    val = Path.GetDirectoryName(swDwg.GetPathName());
                }
                else if (QRfield.FieldValue == "SW-File Name(File Name)")
                {
                    val = Path.GetFileName(swDwg.GetPathName());
                }
                else if (QRfield.FieldValue == "SW-Total Sheets(Total Sheets)")
                {
                    val = $"Sheet Count: {drawingDoc.GetSheetCount()}";
                }
                else
                {
                    if (!QRfield.ModelProp)
                    {
                        try
                        {
                            // The empty configuration name selects the file-level custom
                            // properties rather than a configuration's.
                            var cmPropmgr = swDwg.Extension.CustomPropertyManager[""];
                            // Get returns the stored property text, so an expression is returned
                            // as written rather than evaluated.
                            val = cmPropmgr.Get(QRfield.FieldValue);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        // The walk starts at the sheet view, which references no model, so it
                        // moves on through the views until one has a ReferencedDocument. If none
                        // has one, firstPartDoc stays null and the value remains "".
                        var view = drawingDoc.GetFirstView();
                        ModelDoc2? firstPartDoc = null;
                        do
                        {
                            if (view != null)
                            {
                                firstPartDoc = view.ReferencedDocument;
                            }

                            view = view?.GetNextView();

                        } while (view != null && firstPartDoc == null); // Process all views until part view is found or view not found.

                        if (firstPartDoc != null)
                        {
                            var cmPropmgr = firstPartDoc.Extension.CustomPropertyManager[""];
                            // Get2 returns both the raw and the resolved text; only the resolved
                            // one is kept, so linked or equation values appear as their evaluated
                            // results.
                            cmPropmgr.Get2(QRfield.FieldValue, out var valOut, out var resolvedVal);
                            val = resolvedVal;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // ignored
            }

            return val;
        }

        private static string GenerateQR(string qrString, Serilog.ILogger logger)
        {
            var qrGenerator = new QRCodeGenerator();
            // Error correction level Q lets the code survive some damage at the cost of a denser
            // symbol; GetGraphic(4) draws each module as a 4-pixel square.
            var qrCodeData = qrGenerator.CreateQrCode(qrString, QRCodeGenerator.ECCLevel.Q);
            var qrCode = new QRCoder.QRCode(qrCodeData);
            var img = qrCode.GetGraphic(4);
            // The name is unique only to the second and uses a 12-hour clock. FileMode.CreateNew
            // refuses an existing file, and because the stream is opened before the try, that
            // exception goes to the caller instead of returning "".
            var imgPath = Path.GetTempPath() + "QR" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + ".png";
            using FileStream file = new FileStream(imgPath, FileMode.CreateNew);
            try
            {
                // On a save error the failure is logged, the static Serilog logger is flushed and
                // closed, and "" is returned in place of a path. The using declaration closes the
                // stream when the method exits.
                img.Save(file, ImageFormat.Png);
            }
            catch (Exception e)
            {
                logger.Error(e, "An error occurred");
                Serilog.Log.CloseAndFlush();
                return "";
            }
            return imgPath;
        }

        /// <summary>
        /// Selection indices in SelectionMgr are 1-based, hence the loop from 1 to the count. Mark
        /// -1 accepts a selection of any mark.
        /// </summary>
        public static bool NotifyIfDeleteVersaQR(ModelDoc2 swDoc, bool enableQR)
        {
            try
            {
                var swSelMgr = (SelectionMgr)swDoc.SelectionManager;
                var selectedCount = swSelMgr.GetSelectedObjectCount();
                for (int numSel = 1; numSel <= selectedCount; numSel++)
                {
                    object? selectObj = null;
                    try
                    {
                        selectObj = swSelMgr.GetSelectedObject6(numSel, -1);
                    }
                    catch
                    {
                        // ignored
                    }

                    if (selectObj != null)
                    {

                        // Selections that are not features fail the cast and are skipped. Only the
                        // first selected feature named QR_IMAGENAME triggers the warning toast and
                        // the true result; otherwise the method returns false.
                        Feature? feat = null;
                        try
                        {
                            feat = (Feature)selectObj;
                        }
                        catch(Exception e)
                        {
                        }
                        if (feat != null)
                        {
                            if (feat.Name == QR_IMAGENAME)
                            {
                                HelperMethods.ShowToast("Delete QR Code Not Permitted", "QR codes have been enabled on this drawing template by your administrator and cannot be deleted.",
                                    NotificationType.Warning, false);
                                return true;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }

            return false;
        }

        /// <summary>
        /// The current sheet is processed first, then each sheet in noteIncrementSheets. The method
        /// returns the IDs found on flag notes that no SheetNotes entry updated. Except also
        /// removes duplicates, so an ID seen on several notes or passes appears only once. If both
        /// linkedAnns and flagNotes are off, nothing is touched and the list is empty.
        /// </summary>
        public static List<string> UpdateLinkedFlagAnnotations(ModelDoc2 swDoc, string currentSheetName, int currentSheetNum, AllDwgNotes allDwgNotes,
            bool linkedAnns, bool flagNotes, List<int> noteIncrementSheets, Dictionary<string, int> annViewIndicies)
        {
            List<string> updatedNoteFlagIDs = new();
            if (!linkedAnns && !flagNotes)
            {
                return updatedNoteFlagIDs;
            }

            List<string> allNoteFlagIDs = new();

            List<int> incrementedSheetNoteNums = new List<int> { currentSheetNum };
            // origSheetNum remembers the sheet to return to after other sheets have been activated
            // for their notes.
            int origSheetNum = incrementedSheetNoteNums[0];
            if (noteIncrementSheets != null)
            {
                incrementedSheetNoteNums.AddRange(noteIncrementSheets);
            }

            Note? swNote = null;
            foreach (var sheetNum in incrementedSheetNoteNums)
            {
                foreach (var dwgNote in allDwgNotes.SheetNotes)
                {
                    // Drawings are walked through sheets and views. Other documents have no
                    // sheets, so they are walked through annotations grouped by their annotation
                    // view name.
                    if (ActiveDocIsDwg(swDoc))
                    {
                        if (dwgNote.NoteHeader.SheetIndex == sheetNum)
                        {
                            // lastActiveSheet only serves as a flag that another sheet was
                            // activated and the original must be restored. Activation happens once
                            // for each matching SheetNotes entry, so a sheet with several entries
                            // is activated several times.
                            int lastActiveSheet = 0;
                            if (sheetNum != origSheetNum)
                            {
                                lastActiveSheet = sheetNum;
                                ActivateSheet(swDoc, sheetNum);
                            }
                            var drawingDoc = (DrawingDoc)swDoc;
                            // GetFirstView starts with the sheet view, so notes placed directly on
                            // the sheet are included along with those in model views.
                            View view = drawingDoc.GetFirstView();
                            if (view != null)
                            {
                                do
                                {
                                    swNote = view.GetFirstNote();
                                    if (swNote != null)
                                    {
                                        do
                                        {
                                            // process Note
                                            var name = swNote.GetName();
                                            if (name.Contains(FLAGANNOTATIONNAME))
                                            {
                                                UpdateLinkedAnnotation(swNote, ref allNoteFlagIDs, ref updatedNoteFlagIDs, dwgNote, flagNotes);
                                            }

                                            swNote = swNote.GetNext();
                                        } while (swNote != null);
                                    }

                                    view = view.GetNextView();
                                } while (view != null);
                            }

                            if (lastActiveSheet > 0)
                            {
                                ActivateSheet(swDoc, origSheetNum);
                            }
                        }
                    }
                    else
                    {
                        string viewName = "";
                        // Sheet number 0 stands for the current annotation view here, and only
                        // SheetNotes whose AnnotationViewName matches it are applied.
                        if (sheetNum == 0)
                        {
                            viewName = currentSheetName;
                            if (dwgNote.NoteHeader.AnnotationViewName != currentSheetName)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Other numbers are mapped back to a view name by finding the
                            // dictionary key with that index. If no key has it, FirstOrDefault
                            // yields a null name, which no view feature matches, so that pass
                            // changes nothing.
                            viewName = annViewIndicies.FirstOrDefault(x => x.Value == sheetNum).Key;
                        }

                        var anns = swDoc.Extension.GetAnnotations();
                        if (anns != null)
                        {
                            foreach (var ann in anns)
                            {
                                var thisAnn = (Annotation)ann;
                                var annType = thisAnn.GetType();
                                if (annType == ((int)swAnnotationType_e.swNote))
                                {
                                    var anView = thisAnn.AnnotationView;
                                    // The annotation view is also a Feature, and its Name is what
                                    // gets compared with the wanted view name.
                                    var anViewFeature = (Feature)anView;
                                    swNote = thisAnn.GetSpecificAnnotation();
                                    var name = swNote.GetName();
                                    if (name.Contains(FLAGANNOTATIONNAME))
                                    {
                                        if (anViewFeature.Name == viewName)
                                        {
                                            UpdateLinkedAnnotation(swNote, ref allNoteFlagIDs, ref updatedNoteFlagIDs, dwgNote, flagNotes);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return allNoteFlagIDs.Except(updatedNoteFlagIDs).ToList();
        }

        /// <summary>
        /// The note's name, text and tag are parsed into its ID, prefix and suffix, and the ID is
        /// recorded as seen even if nothing updates it. A SheetNotes entry updates the note only if
        /// it is not preserved and is a flag or link note. The note name must contain its NoteID as
        /// a substring, so several entries can match one note in turn, and the last one wins.
        /// </summary>
        private static void UpdateLinkedAnnotation(Note swNote, ref List<string> allNoteFlagIDs, 
            ref List<string> updatedNoteFlagIDs, SheetNotes dwgNote, bool flagNotes)
        {
            LinkedAnnInfo annInfo = GetLinkedAnnInfoFromTag(swNote.GetName(), swNote.GetText(), swNote.TagName);
            allNoteFlagIDs.Add(annInfo.noteID);

            if (dwgNote.DwgNote != null)
            {
                foreach (var flagNote in dwgNote.DwgNote)
                {
                    if (flagNote != null)
                    {
                        if (!flagNote.Preserved && (flagNote.FlagNote || flagNote.LinkNote))
                        {
                            var name = swNote.GetName();
                            if (name.Contains(flagNote.NoteID))
                            {
                                // update
                                string noteText = "";
                                // Flag mode shows the bare note number. Linked mode shows the full
                                // number with its sub-number, wrapped in the parsed prefix and
                                // suffix.
                                if (flagNotes)
                                {
                                    noteText = flagNote.NoteNum;
                                }
                                else
                                {
                                    string fullNoteNum = HelperMethods.GetFullNoteNum(flagNote.NoteNum, flagNote.SubNum);
                                    noteText = GetLinkedAnnText(fullNoteNum, annInfo.prefix, annInfo.suffix);
                                    // The tag is rebuilt from the same number, prefix and suffix.
                                    // The tag is one of the inputs GetLinkedAnnInfoFromTag reads
                                    // on the next pass.
                                    swNote.TagName = GetLinkedAnnTagName(fullNoteNum, annInfo.prefix, annInfo.suffix);
                                }

                                swNote.SetText(noteText);

                                // Adding the ID here is what keeps it out of the list of unused
                                // IDs returned by UpdateLinkedFlagAnnotations.
                                updatedNoteFlagIDs.Add(flagNote.NoteID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each note whose name contains FLAGANNOTATIONNAME is handed to RemoveFlagAnnotation along
        /// with the removal options, which decide what happens to it there. Drawings use the views
        /// reachable from GetFirstView. Other documents use only the annotations whose view feature
        /// is named annotationViewName.
        /// </summary>
        public static void RemoveFlagAnnotations(ModelDoc2 swDoc, string noteNumToRemove = "",
            bool removeAll = false, List<string> unusedNoteFlagIDs = null, bool keepUnused = false, 
            string annotationViewName = "")
        {
            Note? swNote = null;
            Note? nextNote = null;
            if (ActiveDocIsDwg(swDoc))
            {
                var drawingDoc = (DrawingDoc)swDoc;
                View? view = drawingDoc.GetFirstView();
                view = drawingDoc.GetFirstView();
                if (view != null)
                {
                    do
                    {
                        swNote = view.GetFirstNote();
                        if (swNote != null)
                        {
                            do
                            {
                                // nextNote is cleared on every step so that a value set while
                                // handling an earlier note is not reused. RemoveFlagAnnotation may
                                // fill it with the note that follows.
                                nextNote = null;
                                // process Note
                                var name = swNote.GetName();
                                if (name.Contains(FLAGANNOTATIONNAME))
                                {
                                    RemoveFlagAnnotation(swNote, swDoc, noteNumToRemove, unusedNoteFlagIDs,
                                        removeAll, keepUnused, ref nextNote);
                                }
                                // When RemoveFlagAnnotation supplied a next note, that note is
                                // used instead of GetNext, which is asked of the current note only
                                // when none was supplied.
                                if(nextNote == null)
                                {
                                    try
                                    {
                                        swNote = swNote.GetNext();
                                    }
                                    catch
                                    {
                                        // ignored
                                    }
                                }
                                else
                                {
                                    swNote = nextNote;
                                }
                            } while (swNote != null);
                        }

                        view = view.GetNextView();
                    } while (view != null);
                }

            }
            else
            {
                var anns = swDoc.Extension.GetAnnotations();
                if (anns != null)
                {
                    foreach (var ann in anns)
                    {
                        Annotation thisAnn = (Annotation)ann;
                        var annType = thisAnn.GetType();
                        if (annType == ((int)swAnnotationType_e.swNote))
                        {
                            var anView = thisAnn.AnnotationView;
                            var anViewFeature = (Feature)anView;
                            swNote = thisAnn.GetSpecificAnnotation();
                            var name = swNote.GetName();
                            if (name.Contains(FLAGANNOTATIONNAME))
                            {
                                if (anViewFeature.Name == annotationViewName)
                                {
                                    // nextNote is passed only to fit the shared signature. This
                                    // branch iterates the annotation array fetched beforehand, so
                                    // the value is never read.
                                    RemoveFlagAnnotation(swNote, swDoc, noteNumToRemove, unusedNoteFlagIDs,
                                        removeAll, keepUnused, ref nextNote);
                                }
                            }
                        }
                    }
                }


            }

        }
    }
}
