/*
 * Reads, places, moves and deletes the general profile tolerance (GTol) frame that goes with a
 * drawing note, and answers questions about GTol notes held in the note data. Each GTol inserted
 * here gets an annotation name built from GTOLNAME plus the note ID, and GetGTol,
 * RemoveGtolFromModel and NotifyIfSelectOrDeleteVersaGTol later find the frame again by that name.
 * The ID lookups, column test and missing-datum check work only on the note data objects. The
 * tolerance to insert can come from GetScaledTolerance, which matches the referenced model's
 * largest bounding box extent against size bands. CalcGtolYPos then sets each frame's vertical
 * offset from the note table's row heights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Serilog;
using Notification.Wpf;
using DrawingNotes.Notes.Structures;

namespace DrawingNotes.SWxMethods
{
    public class GTol
    {
        #region Constants

        /// <summary>
        /// Prefix of the annotation name given to every inserted GTol; the note ID is appended, so
        /// each note can own at most one findable frame, and the prefix alone marks a frame as one
        /// of ours when a selection is checked.
        /// </summary>
        public const string GTOLNAME = "VersaNote_GTol_";

        #endregion
        /// <summary>
        /// Method that gives list of GTol Note IDs in given DwgNotes from all sheet
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="allDwgNotes"></param>
        /// <returns></returns>
        public static List<string> GetAllGTolNoteIDs(ModelDoc2 swDoc, DrawingNotesXML.AllDwgNotes allDwgNotes)
        {
            // Returns null rather than an empty list when the document, the sheet list or the
            // flattened note sequence is missing, so callers must test for null.
            if (swDoc == null)
            {
                return null;
            }
            
            if(allDwgNotes.SheetNotes == null)
            {
                return null;
            }

            // Flattens the notes of every sheet into one sequence before filtering, so IDs from
            // all sheets come back in sheet order.
            var dwgNoteList = allDwgNotes.SheetNotes.SelectMany(x => x.DwgNote);

            if (dwgNoteList == null)
            {
                return null;
            }

            // NoteType is stored as text here, so the enum value is compared through its name.
            var GTolDwgNoteList = dwgNoteList.Where(y => y.NoteType == DrawingNotesXML.NoteTypes_e.GTol.ToString()).ToList();

            var GTolNoteIDList = GTolDwgNoteList.Select(x => x.NoteID).ToList();

            return GTolNoteIDList;
        }
        /// <summary>
        /// Method that gives list of GTol Note IDs in given DwgNotes from curr sheet
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="existingDwgNotes"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        public static List<string> GetGTolNoteIDs(ModelDoc2 swDoc, DrawingNotesXML.AllDwgNotes existingDwgNotes, int sheetIndex)
        {
            if (swDoc == null)
            {
                return null;
            }

            DrawingNotesXML.SheetNotes sheetNotes = null;

            if (existingDwgNotes.SheetNotes == null)
            {
                return null;
            }

            // Only drawings are searched; for any other document type sheetNotes stays null and
            // the method returns null below.
            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                sheetNotes = existingDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
            }

            if (sheetNotes == null)
            {
                return null;
            }

            // A sheet that exists but holds no notes gives an empty list, not null, which lets
            // callers tell "sheet missing" from "no GTols".
            if (sheetNotes.DwgNote == null) { return new List<string>(); }
            var GTolDwgNoteList = sheetNotes.DwgNote.Where(y => y.NoteType == DrawingNotesXML.NoteTypes_e.GTol.ToString()).ToList();

            var GTolNoteIDList = GTolDwgNoteList.Select(x => x.NoteID).ToList();

            return GTolNoteIDList;
        }

        /// <summary>
        /// Same lookup as the overload above but over table source data, where NoteType is an enum
        /// and can be compared directly; returns null when the list is null, the document is not a
        /// drawing, or no inner list has an entry on the sheet.
        /// </summary>
        public static List<string> GetGTolNoteIDs(ModelDoc2 swDoc, List<List<NoteTableSourceData>> existingDwgNotes, int sheetIndex)
        {
            List<NoteTableSourceData> sheetNotes = null;

            if (existingDwgNotes == null)
            {
                return null;
            }

            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                // The first inner list holding an entry on this sheet is taken. Each inner list
                // is expected to hold notes of a single sheet.
                sheetNotes = existingDwgNotes.FirstOrDefault(x => x.Any(y => y.SheetNum == sheetIndex));
            }

            if (sheetNotes == null)
            {
                return null;
            }

            var GTolDwgNoteList = sheetNotes.Where(y => y.NoteType == DrawingNotesXML.NoteTypes_e.GTol).ToList();

            var GTolNoteIDList = GTolDwgNoteList.Select(x => x.NoteID).ToList();

            return GTolNoteIDList;
        }

        // Method to insert GTol in Drawing doc view
        public static void InsertGtol(ModelDoc2 swDoc, GTolInfo gTolInfo, double xPos, double yPos, string noteID)
        {
            // Graphics updates stay off while the frame is built and named, and are always
            // switched back on in the finally block, even when an exception is rethrown.
            General.EnableDisableGraphicsUpdates(swDoc, false);

            try
            {
                dynamic dynamicInsertGTol = swDoc.InsertGtol();
                Gtol insertedGtol = (Gtol)dynamicInsertGTol;

                if (insertedGtol != null)
                {
                    bool useStackedNotation = false;
                    string unitSymbol1 = "";
                    bool unitSymbol1Stacked = false;
                    string unitSymbol2 = "";
                    string unitSymbol3 = "";
                    string unitSymbol4 = "";
                    string unitSymbol5 = "";

                    // Frame 1 is given the profile-of-a-surface symbol code with no stacked
                    // notation and empty unit symbols.
                    insertedGtol.SetFrameSymbols2(1,
                        "<IGTOL-SPROF>", useStackedNotation, unitSymbol1, unitSymbol1Stacked, unitSymbol2,
                        unitSymbol3, unitSymbol4, unitSymbol5);

                    // The tolerance goes into the first value slot and the three datums into the
                    // datum slots; GetGtolTolerance and GetGtolDatums read these same slots back.
                    insertedGtol.SetFrameValues2(1, gTolInfo.Tolerance.ToString(), "", gTolInfo.Datum1, gTolInfo.Datum2, gTolInfo.Datum3);

                    dynamic dynamicGTolAnnot = insertedGtol.GetAnnotation();
                    Annotation gTolAnnot = (Annotation)dynamicGTolAnnot;

                    if (gTolAnnot != null)
                    {
                        // The offsets are divided by 1000, which turns millimetre offsets into the
                        // metre units used for sheet positions; e.g. xPos 0.2 with GTolxOffset 5
                        // places the frame at x 0.205.
                        gTolAnnot.SetPosition(xPos + (gTolInfo.GTolxOffset / 1000), yPos + (gTolInfo.GTolyOffset / 1000), 0);
                        gTolAnnot.SetLeader3(0, 1, false, false, false, false);
                        // The name set here is the key every later lookup uses; without it the
                        // frame could not be found to move, read or delete.
                        gTolAnnot.SetName(GTOLNAME + noteID);
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                General.EnableDisableGraphicsUpdates(swDoc, true);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no application object, no model to measure or no
        /// size table, and otherwise a tolerance string chosen from the band that holds the model's
        /// size.
        /// </summary>
        public static string GetScaledTolerance(ISldWorks iSldWorks, DrawingNotesXML.AutoScaleInfo[] autoScaleInfo, ILogger logger)
        {
            if (iSldWorks == null)
            {
                return "";
            }

            ModelDoc2 swDoc = iSldWorks.ActiveDoc;

            if (General.ActiveDocIsDwg(swDoc))
            {
                // When a drawing is active, the model it references is measured instead of the
                // drawing itself.
                swDoc = General.GetPrimaryRefModel(iSldWorks, logger);
            }

            if (swDoc == null || autoScaleInfo == null)
            {
                return "";
            }

            // Get part size from part bounding box
            double boundingBoxSize = GetBoundingBoxSize(swDoc);

            // A size of -1 means the box could not be read, and the last band's tolerance is used
            // as a fallback.
            if (boundingBoxSize == -1)
            {
                return autoScaleInfo[autoScaleInfo.Length - 1].Tolerance.ToString();
            }

            foreach (var item in autoScaleInfo)
            {
                // Bands are half-open and given in millimetres, so they are divided by 1000 to
                // compare with the size in metres; e.g. From 0, To 100 covers 0 to 0.1, so a size
                // of 0.08 matches and a tolerance of 1 gives "1.0".
                if (boundingBoxSize >= item.From / 1000 && boundingBoxSize < item.To / 1000)
                {
                    string retString = item.Tolerance.ToString();
                    // Whole-number tolerances get ".0" appended; the fallback returns below do not
                    // get this step.
                    if (!retString.Contains("."))
                    {
                        retString += ".0";
                    }

                    retString = string.Format("{0:D1}", retString);

                    return retString;
                }
            }

            // A size above every band also falls back to the last entry's tolerance.
            return autoScaleInfo[autoScaleInfo.Length - 1].Tolerance.ToString();
        }

        /// <summary>
        /// Gives the largest of the three extents of the model's bounding box, or -1 when the
        /// document is neither a part nor an assembly, or when reading the box throws.
        /// </summary>
        private static double GetBoundingBoxSize(ModelDoc2 primaryRefModel)
        {
            double[] partBox = null;

            try
            {
                if (primaryRefModel.GetType() == (int)swDocumentTypes_e.swDocPART)
                {
                    PartDoc partDoc = (PartDoc)primaryRefModel;
                    partBox = partDoc.GetPartBox(true);
                }
                else if (primaryRefModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                {
                    AssemblyDoc assemblyDoc = (AssemblyDoc)primaryRefModel;
                    partBox = assemblyDoc.GetBox(0);
                }
            }
            catch (Exception e)
            {
               
            }

            // An exception in the block above leaves partBox null, so failures also end up as -1.
            if (partBox == null)
            {
                return -1;
            }

            var dimList = new double[3];
            // The box holds one corner in the first three values and the opposite corner in the
            // last three; e.g. (0, 0, 0, 0.1, 0.05, 0.02) gives extents 0.1, 0.05 and 0.02, and
            // 0.1 is returned.
            dimList[0] = Math.Abs(partBox[0] - partBox[3]);
            dimList[1] = Math.Abs(partBox[1] - partBox[4]);
            dimList[2] = Math.Abs(partBox[2] - partBox[5]);
            double partSize = dimList.Max();

            return partSize;
        }

        /// <summary>
        /// Deletes the named GTol found through the drawing views; when none matches, nothing is
        /// changed.
        /// </summary>
        public static void RemoveGtolFromDwg(ModelDoc2 swDoc, DocumentEventHandler docHandler, string noteID)
        {
            try
            {
                General.EnableDisableGraphicsUpdates(swDoc, false);

                //Check if Gtol exists
                Gtol gTol = GetGTol(swDoc, noteID);

                if (gTol != null)
                {
                    dynamic objGtolAnnotation = gTol.GetAnnotation();
                    var gTolAnnotation = (Annotation)objGtolAnnotation;
                    // The event handler is told to ignore the selection and delete made here, then
                    // re-armed straight after, so this deletion is not treated as a user action.
                    docHandler.suppressEvent = true;
                    // Passing false replaces the current selection, so DeleteSelection removes
                    // only this annotation.
                    gTolAnnotation.Select(false);
                    swDoc.DeleteSelection(false);
                    docHandler.suppressEvent = false;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                General.EnableDisableGraphicsUpdates(swDoc, true);
            }
        }

        /// <summary>
        /// Returns null when no frame carries the note's name, otherwise the annotation's position
        /// array.
        /// </summary>
        public static double[] GetGtolPosition(ModelDoc2 swDoc, string noteID)
        {
            double[] gtolPos = null;

            Gtol gTol = GetGTol(swDoc, noteID);
           
            if (gTol != null)
            {
                dynamic objGtolAnnotation = gTol.GetAnnotation();
                Annotation gTolAnnotation = objGtolAnnotation;

                gtolPos = gTolAnnotation.GetPosition();
            }

            return gtolPos;
        }

        public static string[] GetGtolDatums(ModelDoc2 swDoc, string noteID)
        {
            if (swDoc == null)
            {
                return null;
            }

            Gtol gTol = GetGTol(swDoc, noteID);

            if (gTol == null)
            {
                return null;
            }

            // Every piece of every datum slot is collected into one flat list, so the result can
            // hold more than three entries and can include empty strings for empty slots.
            List<string> datumStrings = new List<string>();

            dynamic frameValues = gTol.GetFrameValues(1);
            if (frameValues != null)
            {
                // Get Datums
                for (int i = 2; i <= 4; i++)
                {
                    // Datums will return like this - A - B - C
                    // So you need to split them by "-" and trim the empty space
                    string datumString = frameValues[i];
                    // A slot such as "A-B" splits into "A" and "B", which are then trimmed of
                    // spaces.
                    string[] datums = datumString.Split(new string[] { "-" }, StringSplitOptions.None);

                    foreach (var datum in datums)
                    {
                        datumStrings.Add(datum.Trim());
                    }
                }
            }
            
            return datumStrings.ToArray();
        }

        public static string GetGtolTolerance(ModelDoc2 swDoc, string noteID)
        {
            // "0" is the result when there is no document or no matching frame.
            string tolerance = "0";

            if (swDoc == null)
            {
                return tolerance;
            }

            Gtol gTol = GetGTol(swDoc, noteID);

            if (gTol == null)
            {
                return tolerance;
            }

            dynamic frameValues = gTol.GetFrameValues(1);
            if (frameValues != null)
            {
                // Get Tol
                tolerance = frameValues[0];
            }

            return tolerance;
        }

        public static void SetGtolPosition(ModelDoc2 swDoc, string noteID, double xPosition, double yPosition)
        {
            Gtol gTol = GetGTol(swDoc, noteID);

            if (gTol != null)
            {
                dynamic objGtolAnnotation = gTol.GetAnnotation();
                Annotation gTolAnnotation = objGtolAnnotation;

                // Only x and y are moved; z is always set to 0.
                gTolAnnotation.SetPosition(xPosition, yPosition, 0);
            }
        }

        /// <summary>
        /// Walks the drawing views in the order given by GetFirstView and GetNextView and returns
        /// the first GTol whose annotation name equals the prefix plus note ID, or null when none
        /// does; the cast to DrawingDoc throws for a non-drawing document, and that error is
        /// rethrown.
        /// </summary>
        private static Gtol GetGTol(ModelDoc2 swDoc, string noteID)
        {
            try
            {
                DrawingDoc swDwg = (DrawingDoc)swDoc;

                dynamic objView = swDwg.GetFirstView();
                View dwgView = (View)objView;

                while (dwgView != null)
                {
                    object[] gtolDwg = dwgView.GetGTols();

                    if (gtolDwg != null)
                    {
                        foreach (object objTol in gtolDwg)
                        {
                            Gtol gTol = (Gtol)objTol;
                            dynamic objAnnot = gTol.GetAnnotation();
                            Annotation gTolAnnot = objAnnot;

                            if (gTolAnnot != null)
                            {
                                if (gTolAnnot.GetName() == GTOLNAME + noteID)
                                {
                                    return gTol;
                                }
                            }
                        }
                    }

                    objView = dwgView.GetNextView();
                    dwgView = (View)objView;
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return null;
        }

        /// <summary>
        /// Unlike RemoveGtolFromDwg, this searches all annotations of the document through its
        /// extension and deletes every one that carries the note's GTol name, not just the first.
        /// </summary>
        public static void RemoveGtolFromModel(ModelDoc2 swDoc, DocumentEventHandler docHandler, string noteID)
        {
            try
            {
                Annotation[] swAnnotations = null;

                try
                {
                    dynamic dynamicSwAnnotations = swDoc.Extension.GetAnnotations();
                    swAnnotations = ((object[])dynamicSwAnnotations).Cast<Annotation>().ToArray();
                }
                catch (Exception ex)
                {

                }

                // A failure while reading the annotations is swallowed and leaves the array null,
                // so the method then returns without deleting anything.
                if (swAnnotations == null)
                {
                    return;
                }

                foreach (var swAnnotation in swAnnotations)
                {
                    if (swAnnotation.GetName() == GTOLNAME + noteID)
                    {
                        // The handler's events are suppressed for each deletion, in the same way
                        // as in RemoveGtolFromDwg.
                        docHandler.suppressEvent = true;
                        swAnnotation.Select(false);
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
        /// Checks the current selection for one of our GTol frames, shows a warning toast when one
        /// is found and returns true; returns false when none of the selected objects is one.
        /// </summary>
        public static bool NotifyIfSelectOrDeleteVersaGTol(ModelDoc2 swDoc, bool deleteGTol, bool disableToast)
        {
            try
            {
                dynamic dynamicSelMgr = swDoc.SelectionManager;
                SelectionMgr swSelMgr = (SelectionMgr)dynamicSelMgr;

                int numberSelect = swSelMgr.GetSelectedObjectCount();
                // Selection indices in this API start at 1, so the loop runs from 1 to the count
                // inclusive.
                for (int i = 1; i <= numberSelect; i++)
                {
                    object swSelectedObj = null;

                    try
                    {
                        // A selection item that cannot be read is left null and skipped.
                        swSelectedObj = swSelMgr.GetSelectedObject6(i, -1);
                    }
                    catch { }

                    if (swSelectedObj == null)
                    {

                    }
                    else
                    {
                        Gtol swGtol = null;
                        try
                        {
                            // Selected objects that are not GTols fail this cast; the exception is
                            // caught and the item is skipped.
                            swGtol = (Gtol)swSelectedObj;
                        }
                        catch(Exception ex)
                        {

                        }

                        if (swGtol == null)
                        {

                        }
                        else
                        {
                            dynamic dynamicGTolAnnot = swGtol.GetAnnotation();
                            Annotation gTolAnnot = (Annotation)dynamicGTolAnnot;

                            if (gTolAnnot == null)
                            {
                            }
                            else
                            {
                                // Only frames whose name holds our prefix count; GTols added by
                                // hand are allowed through.
                                if (gTolAnnot.GetName().Contains(GTOLNAME))
                                {
                                    // The flag chooses between the modification warning and the
                                    // delete warning; disableToast is passed on to the helper.
                                    if (!deleteGTol)
                                    {
                                        HelperMethods.ShowToast("GTol Modification Not Permitted", "Modifications to the general profile tolerance have been disabled by your administrator.",
                                            NotificationType.Warning, false, false, null, disableToast, 4);
                                    }
                                    else
                                    {
                                        HelperMethods.ShowToast("Delete GTol Not Permitted", "The general profile tolerance has been enabled by your administrator and cannot be deleted from this note.",
                                            NotificationType.Warning, false, false, null, disableToast, 4);
                                    }

                                    // Returns at the first matching frame, so at most one toast is
                                    // shown per call.
                                    return true;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return false;
        }

        /// <summary>
        /// Returns the non-empty general profile datums that match no datum listed for any sheet,
        /// comparing without regard to case; e.g. existing "A" and "b" with profile datums "a",
        /// "B", "C" and "" gives just "C".
        /// </summary>
        public static List<string> DwgIsMissingGeneralProfileDatums(ModelDoc2 swDoc, DrawingNotesXML.AllDwgNotes allDwgNotes)
        {
            List<string> datums = new List<string>();

            // The datum comparison uses SheetDatums, but an empty list is still returned whenever
            // SheetNotes is null.
            if (allDwgNotes.SheetNotes == null)
            {
                return datums;
            }

            // List all the existing datums
            List<string> existingDatums = new List<string>();
            var sheetDatumsList = allDwgNotes.SheetDatums;
            if (sheetDatumsList != null)
            {
                foreach (DrawingNotesXML.SheetDatums sheet in sheetDatumsList)
                {
                    if (sheet != null)
                    {
                        if (sheet.Datums != null)
                        {
                            foreach (string datum in sheet.Datums)
                            {
                                // Existing datums are gathered without exact duplicates across all
                                // sheets.
                                if (!existingDatums.Contains(datum))
                                {
                                    existingDatums.Add(datum);
                                }
                            }
                        }
                    }
                }
            }

            // Compare existing datums with datums used in GTol, add to return list if not found existing datums
            if (allDwgNotes.GeneralProfileDatums != null)
            {
                foreach (string gTolDatum in allDwgNotes.GeneralProfileDatums)
                {
                    bool found = false;

                    foreach (string existingDatum in existingDatums)
                    {
                        if (gTolDatum != "" && existingDatum.ToLower() == gTolDatum.ToLower())
                        {
                            found = true;
                        }
                    }

                    // Empty profile datum slots are never reported, and a profile datum listed
                    // twice that is missing is reported twice.
                    if (found == false && gTolDatum != "")
                    {
                        datums.Add(gTolDatum);
                    }
                }
            }

            return datums;
        }

        public static bool GetColumnHasGtol(DrawingNotesXML.SheetNotes sheetNotes, int tableColumIndex)
        {
            if (sheetNotes == null)
            {
                return false;
            }

            if (tableColumIndex < 0)
            {
                return false;
            }

            // Add one to the current table column index because the balloons are always 1 value less
            // e.g. in mutli column, the first balloon will be zero, therefore add one to get 1st column
            int tableColumnIndexCorrected = 1;

            // The counter starts at 1 and goes up on each column break. Any note after the n-th
            // break is taken as being in column n+1.
            foreach (var note in sheetNotes.DwgNote)
            {
                // The counter is raised before the column test, so a column-break note counts as
                // part of the column it opens; e.g. with notes GTol, NewColumn, Text, GTol, column
                // 1 and column 2 both return true.
                if (note.NoteType == DrawingNotesXML.NoteTypes_e.NewColumn.ToString())
                {
                    tableColumnIndexCorrected += 1;
                }

                if (tableColumnIndexCorrected == tableColumIndex)
                {
                    if (note.NoteType == DrawingNotesXML.NoteTypes_e.GTol.ToString())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Method that returns the datums already present in the drawing sheet
        /// </summary>
        /// <param name="swDwg"></param>
        /// <returns></returns>
        public static DrawingNotesXML.SheetDatums GetCurrentSheetDatums(ModelDoc2 swDwg)
        {
            // Starts with an empty datum array, but the result is null when the document is not a
            // drawing.
            DrawingNotesXML.SheetDatums currentSheetDatums = new DrawingNotesXML.SheetDatums();
            currentSheetDatums.Datums = new string[0];
            
            List<string> datums = new List<string>();

            if (!General.ActiveDocIsDwg(swDwg))
            {
                return null;
            }

            try
            {
                DrawingDoc swDwgDoc = (DrawingDoc)swDwg;

                dynamic objView = swDwgDoc.GetFirstView();
                View dwgView = (View)objView;

                // Labels of all datum tags are collected from every view reached through
                // GetNextView, duplicates included.
                while (dwgView != null)
                {
                    object[] datumTagsDyn = dwgView.GetDatumTags();
                    if (datumTagsDyn != null)
                    {
                        foreach (DatumTag datumTag in datumTagsDyn)
                        {
                            string datumTagString = datumTag.GetLabel();
                            datums.Add(datumTagString);
                        }
                    }
                   
                    objView = dwgView.GetNextView();
                    dwgView = (View)objView;
                }
            }
            catch (Exception ex)
            {
                // Errors while walking the views are rethrown to the caller.
                throw;
            }

            currentSheetDatums.Datums = datums.ToArray();
            return currentSheetDatums;
        }

        /// <summary>
        /// Method that caluclates yPos of GTol in Notes table
        /// </summary>
        /// <param name="notesTable"></param>
        /// <param name="gTolInfoList"></param>
        /// <param name="enableFlagNotes"></param>
        public static void CalcGtolYPos(TableAnnotation notesTable, ref List<GTolInfo> gTolInfoList, bool enableFlagNotes)
        {
            // Running total of the heights of the rows already passed, used as the top offset of
            // the next matched GTol.
            double yPosTotal = 0;

            int rowIndex = 0;

            for (int row = 0; row <= notesTable.RowCount - 1; row++)
            {
                string noteNum = "";

                // Column 0 holds the note number, which may carry an indent code and, when flag
                // notes are on, a flag code; both are stripped so the number can match
                // GTolInfo.NoteNum.
                string displayString = notesTable.get_DisplayedText(row, 0);

                if (displayString != null)
                {
                    noteNum = LinkBomItems.RemoveIndentCodeFromNumCell(displayString);

                    if (enableFlagNotes)
                    {
                        noteNum = HelperMethods.GetNoteNumFromFlagCode(noteNum);
                    }

                    GTolInfo gTolInfo = gTolInfoList.FirstOrDefault(x => x.NoteNum == noteNum);
                    // A non-null NoteNum marks a real match; the result is written back at
                    // position rowIndex, so the list entries are filled in the order their rows
                    // appear in the table.
                    if (gTolInfo.NoteNum != null)
                    {
                        // The offset is the heights of the earlier rows plus a text height; e.g.
                        // rows of 0.005 and 0.008 before the match with a text height of 0.003
                        // give 0.016.
                        gTolInfo.yPos = yPosTotal + gTolInfoList[rowIndex].gTolRowTextHeight;
                        gTolInfoList[rowIndex] = gTolInfo;

                        rowIndex += 1;
                    }

                    // Height of last row
                    yPosTotal += notesTable.GetRowHeight(row);
                }
            }
        }
    }
}
