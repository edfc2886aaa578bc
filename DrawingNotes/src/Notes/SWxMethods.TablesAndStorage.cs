/*
 * Locates, reads and deletes note tables whose names start with the DWGNOTETABLENAME prefix. It
 * also keeps each document's notes XML in a dictionary keyed by the lower-cased document path.
 * ReadXMLDwgNotes goes through ReadXMLDwgNotesFromDictionaryOrStorage, which fills the dictionary
 * entry from the document's named third-party storage stream only the first time that path is
 * seen. RemoveSheetNotes and WriteXMLDwgNotesToDictionary change only the dictionary. Nothing
 * reaches the file until WriteXMLDwgNotesToStorage copies the entry back into the stream while
 * that document is active. Further helpers check the document type and activate a drawing sheet or
 * an annotation view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using DrawingNotesXML;
using NoteXML.Enums;
using System.Text;
using VersaNoteLicense;
using Serilog;


namespace DrawingNotes.Notes
{
    /// <summary>
    /// A static library of methods that uses the SolidWorks Interop Libraries
    /// and provides useful functionality.
    /// </summary>
    public static partial class SWxMethods
    {

        /// <summary>
        /// Scans every annotation for tables whose name contains the prefix plus the view name. For
        /// each match it records the table's position and first two column widths, then deletes it.
        /// The list is empty when nothing matches. Because Contains is used, a table for view
        /// "View10" also matches view name "View1".
        /// </summary>
        private static List<NoteTableInfo> DeleteTableFromModel(ModelDoc2 swModel, string annotationViewName, DocumentEventHandler docHandler)
        {

            List<NoteTableInfo> noteTableInfoList = new List<NoteTableInfo>();

            string tableFeatureName = DWGNOTETABLENAME + annotationViewName;
            try
            {
                dynamic annotations = swModel.Extension.GetAnnotations();
                if (annotations != null)
                {
                    foreach (Annotation annotation in annotations)
                    {
                        // The cast to IAnnotation makes GetType call the SolidWorks method, which
                        // returns the annotation type as an int, rather than object.GetType.
                        if (((IAnnotation)annotation).GetType() == (int)swAnnotationType_e.swTableAnnotation && annotation.GetName().Contains(tableFeatureName))
                        {

                            NoteTableInfo noteTableInfo = new NoteTableInfo();
                            noteTableInfo.existingTable = true;
                            TableAnnotation tableAnn = (TableAnnotation)annotation.GetSpecificAnnotation();
#pragma warning disable CS0618 // Type or member is obsolete
                            // The position array holds x at index 0 and y at index 1; only these
                            // two are kept so the table can be placed there again.
                            double[] currentPos = (double[])annotation.GetPosition();
#pragma warning restore CS0618 // Type or member is obsolete

                            noteTableInfo.tableXpos = currentPos[0];
                            noteTableInfo.tableYpos = currentPos[1];
                            // Only columns 0 and 1 are read, so the table is expected to have at
                            // least two columns.
                            noteTableInfo.column1width = tableAnn.GetColumnWidth(0);
                            noteTableInfo.column2width = tableAnn.GetColumnWidth(1);
                                

                            // Select(false) replaces any existing selection, so EditDelete removes
                            // only this table.
                            annotation.Select(false);
                            // The handler's suppressEvent flag is true only while EditDelete runs,
                            // so the handler can tell that this deletion came from here.
                            docHandler.suppressEvent = true;
                                   
                            swModel.EditDelete();

                            docHandler.suppressEvent = false;

                            noteTableInfoList.Add(noteTableInfo);
                        }
                    }
                }
                return noteTableInfoList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike DeleteTableFromModel, this needs an exact name with "_1" appended. Each match is
        /// selected with Select(false), so if several match, the last one stays selected. The
        /// selection is left in place for the caller, which ActivateSheet uses for zooming.
        /// </summary>
        private static void SelectTableInModel(ModelDoc2 swModel, string annotationViewName)
        {
            // Feature Names Have an _1 pasted on the end of the name.
            string tableFeatureName = DWGNOTETABLENAME + annotationViewName+ "_1";
            try
            {
                dynamic annotations = swModel.Extension.GetAnnotations();
                if (annotations != null)
                {
                    foreach (Annotation annotation in annotations)
                    {
                        if (((IAnnotation)annotation).GetType() == (int)swAnnotationType_e.swTableAnnotation && annotation.GetName() == tableFeatureName)
                        {
                            annotation.Select(false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
            
        /// <summary>
        /// For drawings, the object is tried first as a GeneralTableFeature and then as a
        /// GeneralTableAnnotation, checking the feature name for the prefix. For other document
        /// types, it must be a TableAnnotation whose annotation name holds the prefix. Anything
        /// else returns false.
        /// </summary>
        public static bool IsVersaNoteTable(object tableObject, ModelDoc2 swDoc)
        {
                if (((IModelDoc2)swDoc).GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                GeneralTableFeature genTableFeature = null;
                try
                {
                    // A failed COM cast throws; the empty catch leaves the variable null so the
                    // next form can be tried.
                    genTableFeature = (GeneralTableFeature)tableObject;
                }
                catch { }
                if (genTableFeature != null)
                {
                    Feature feature = genTableFeature.GetFeature();
                    if (feature != null)
                    {
                        if (feature.Name.Contains(SWxMethods.DWGNOTETABLENAME))
                        {
                            return true;
                        }
                    }
                }

                GeneralTableAnnotation genTableAnnotation = null;
                try
                {
                    genTableAnnotation = (GeneralTableAnnotation)tableObject;
                }
                catch { }
                if (genTableAnnotation != null)
                {
                    if (genTableAnnotation.GeneralTable != null)
                    {
                        Feature feature = genTableAnnotation.GeneralTable.GetFeature();
                        if (feature != null)
                        {
                            if (feature.Name.Contains(SWxMethods.DWGNOTETABLENAME))
                            {
                                return true;
                            }
                        }
                    }
                }
             }
            else
            {
                // Non-drawing documents have no general table feature, so the annotation name is
                // checked instead.
                TableAnnotation tableAnn = null;
                try
                {
                    tableAnn = (TableAnnotation)tableObject;
                }
                catch { }
                if (tableAnn == null)
                {
                    return false;
                }
                Annotation anno = tableAnn.GetAnnotation();
                if (anno == null)
                {
                    return false;
                }
                if (anno.GetName().Contains(DWGNOTETABLENAME))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the height of every row; a table with no rows gives 0. For example, rows of 0.005,
        /// 0.005 and 0.006 give 0.016.
        /// </summary>
        public static double GetTableHeight(TableAnnotation swTableAnn)
        {
            double height = 0;
            for (int i = 0; i < swTableAnn.RowCount; i++)
            { 
                height += swTableAnn.GetRowHeight(i);
            }
            return height;
        }

        /// <summary>
        /// Sums the width of every column in the same way; with widths 0.03 and 0.07 the result is
        /// 0.1.
        /// </summary>
        public static double GetTableWidth(TableAnnotation swTableAnn)
        {
            double width = 0;
            for (int i = 0; i < swTableAnn.ColumnCount; i++)
            {
                width += swTableAnn.GetColumnWidth(i);
            }
            return width;
        }

        /// <summary>
        /// Returns the selected note table, if one is selected.
        /// </summary>
        /// <param name="iSwApp"></param>
        /// <returns></returns>
        public static object GetVersaTable(ISldWorks iSwApp, ILogger? logger, ModelDoc2 swDoc
            , Dictionary<string, string> xmlNotes
            , VersaNoteLicenseInfo versaNoteLicenseInfo, string applicationName, bool deleteTable)
        {
            // Walks the current selection and returns the first selected general table annotation
            // whose feature name contains the prefix, or null if there is none.
            double[] TablePos = new double[4];

            SelectionMgr selMgr = swDoc.SelectionManager;
            int NumberOfSelectedObjects = selMgr.GetSelectedObjectCount();
            // Selection indices are 1-based, so the loop runs from 1 up to and including the
            // count.
            for (int idx = 1; idx <= NumberOfSelectedObjects; idx++)
            {
                object selObject = null;
                try
                {
                    // A mark of -1 returns the selected object whatever its selection mark; a
                    // throwing call is treated as no object.
                    selObject = selMgr.GetSelectedObject6(idx, -1);
                }
                catch { }
                if (selObject != null)
                {
                    GeneralTableAnnotation genTableAnnotation = null;
                    try
                    {
                        genTableAnnotation = (GeneralTableAnnotation)selObject;
                    }
                    catch { }
                    if (genTableAnnotation != null)
                    {
                        Feature feature = genTableAnnotation.GeneralTable.GetFeature();

                        if (feature != null)
                        {
                            if (feature.Name.Contains(SWxMethods.DWGNOTETABLENAME))
                            {
                                    return selObject;
                                }
                            }
                        }
                    }
                }
            

            return null;
        }

        public static void RemoveXMLDwgNotesFromDictionary(ModelDoc2 swDwg, ref Dictionary<string, string> xmlNotes)
        {
            // Removes the entry under the lower-cased path, which is the same key the read and
            // write methods use; an absent key is a no-op.
            if (xmlNotes.ContainsKey(swDwg.GetPathName().ToLower()))
            {
                xmlNotes.Remove(swDwg.GetPathName().ToLower());
            }
        }

        public static void RemoveSheetNotes(ModelDoc2 swDwg, int sheetIndex, string annotationViewName, ref Dictionary<string, string> xmlNotes, bool dwgSheetIsBeingRemoved, ILogger? logger = null)
        {
            // Find all of the SheetInfo for this sheet.
            var allDwgNotes = ReadXMLDwgNotes(swDwg, ref xmlNotes, logger);
            // A non-zero sheetIndex matches entries by SheetIndex; a sheetIndex of 0 matches by
            // AnnotationViewName instead. skipCount becomes 1 when any entry matches.
            int skipCount = 0;
            if (allDwgNotes == null)
            {
                return;
            }
            if (allDwgNotes.SheetNotes == null)
            {
                return;
            }
            for (int i = 0; i < allDwgNotes.SheetNotes.Length; i++)
            {
                if (sheetIndex != 0 && allDwgNotes.SheetNotes[i].NoteHeader.SheetIndex == sheetIndex
                    || sheetIndex == 0 && allDwgNotes.SheetNotes[i].NoteHeader.AnnotationViewName == annotationViewName)
                {
                    skipCount = 1;
                }
            }

            var oldSheetNotes = allDwgNotes.SheetNotes;
            // For example, four entries with sheetIndex 2 matching one of them give a
            // three-element array holding the other three, in their original order.
            var newSheetNotes = new SheetNotes[oldSheetNotes.Length - skipCount];
            int index = 0;
            // Recreate and upadate the AllDwgNotes using all but the deleted sheet note.
            for (int i = 0; i < oldSheetNotes.Length; i++)
            {
                if (sheetIndex != 0 && oldSheetNotes[i].NoteHeader.SheetIndex != sheetIndex
                    || sheetIndex == 0 && oldSheetNotes[i].NoteHeader.AnnotationViewName != annotationViewName)
                {
                    newSheetNotes[index] = oldSheetNotes[i];
                    // When the sheet itself is being removed, later sheets move down one place.
                    // With sheet 2 removed, entries for sheets 3 and 4 become 2 and 3. This
                    // changes the header objects in place.
                    if (dwgSheetIsBeingRemoved && newSheetNotes[index].NoteHeader.SheetIndex > sheetIndex) 
                        {
                            newSheetNotes[index].NoteHeader.SheetIndex = newSheetNotes[index].NoteHeader.SheetIndex - 1;
                        }
                    index++;
                }
            }
            AllDwgNotes updatedNotes = new AllDwgNotes();
            updatedNotes.SheetNotes = newSheetNotes;
            // The new XML replaces the dictionary entry only; WriteXMLDwgNotesToStorage must run
            // afterwards for the change to reach the document.
            var xmlNoteString = NoteSerializer.SerializeXMLDwgNotes(updatedNotes, sheetIndex, annotationViewName);
            RemoveXMLDwgNotesFromDictionary(swDwg, ref xmlNotes);
            WriteXMLDwgNotesToDictionary(swDwg, xmlNoteString, ref xmlNotes);
        }

        public static AllDwgNotes? ReadXMLDwgNotes(ModelDoc2 swDoc, ref Dictionary<string, string> _xmlNotes, ILogger? logger = null)
        {
            // May read the storage stream as a side effect if this document's path is not yet in
            // the dictionary.
            string xmlNoteString = ReadXMLDwgNotesFromDictionaryOrStorage(swDoc, ref _xmlNotes, logger);
            AllDwgNotes xmlNotes = new AllDwgNotes();
            // When no XML is stored, the method returns a new, empty AllDwgNotes instead of
            // deserializing.
            if (xmlNoteString != "")
            {
                try
                {
                    xmlNotes = NoteDeserializer.DeSerializeXMLDrawingNotes(xmlNoteString);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return xmlNotes;
        }

        /// <summary>
        /// Returns "" for a null document. The first call for a path adds an empty placeholder and
        /// then replaces it with the stream contents. Later calls return the cached string without
        /// touching storage, even if it is empty. If the storage read throws, the placeholder
        /// stays, and later calls return "" without trying storage again.
        /// </summary>
        private static string ReadXMLDwgNotesFromDictionaryOrStorage(ModelDoc2 swDoc, ref Dictionary<string, string> xmlNotes, ILogger? logger = null)
        {
            string xmlNoteString = "";
            if (swDoc == null)
            {
                return xmlNoteString;
            }
            try
            {
                bool isNewKey = false;
                if (xmlNotes.ContainsKey(swDoc.GetPathName().ToLower()))
                {
                    xmlNoteString = xmlNotes[swDoc.GetPathName().ToLower()];
                }
                else
                {
                    xmlNotes.Add(swDoc.GetPathName().ToLower(), xmlNoteString);
                    isNewKey = true;
                }
                if (isNewKey)
                {
                    string retValue = ReadXMLDwgNotesFromStorage(swDoc, logger);
                    xmlNotes[swDoc.GetPathName().ToLower()] = retValue;
                    xmlNoteString = retValue;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return xmlNoteString;
        }

        /// <summary>
        /// Opens the stream for reading (false means not storing) and reads its full size, as
        /// reported by Stat, into one buffer. The buffer is decoded as UTF-8. Returns "" when the
        /// document has no such stream.
        /// </summary>
        private static string ReadXMLDwgNotesFromStorage(ModelDoc2 swDwg, ILogger? logger = null)
        {
            string xmlNoteString = "";
            try
            {
                IStream iStream = swDwg.IGet3rdPartyStorage(THIRDPARTYSTREAMNAME, false);
                if (iStream == null)
                {
                    // The release is paired with the get even when no stream came back.
                    swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    return "";
                }
                System.Runtime.InteropServices.ComTypes.STATSTG statStg;
                // STATFLAG_NONAME asks only for the size, not the stream name.
                iStream.Stat(out statStg, (int)STATFLAG.STATFLAG_NONAME);
                var bytes = new byte[statStg.cbSize];
                int pcbRead = 0;
                // pcbRead is 0 cast to IntPtr, which passes a null pointer, so the count of bytes
                // read is not returned.
                iStream.Read(bytes, bytes.Length, (IntPtr)pcbRead);
                xmlNoteString = System.Text.Encoding.UTF8.GetString(bytes);
                swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(iStream);
                // Forces two rounds of collection and finalization after the explicit
                // ReleaseComObject, so runtime wrappers left for the stream are cleaned up before
                // returning.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
                throw;
            }
            if (logger != null)
            {
                // Newlines are removed so the whole XML appears as one log line.
                string xml = xmlNoteString.Replace(Environment.NewLine, "");
                logger.Verbose("XML Read from Storage: " + xml);
                // Log.CloseAndFlush acts on Serilog's static Log.Logger, not on the logger
                // parameter.
                Log.CloseAndFlush();
            }
            return xmlNoteString;
        }

        public static void WriteXMLDwgNotesToDictionary(ModelDoc2 swDwg, string xmlNoteString, ref Dictionary<string, string> xmlNotes)
        {
            // Adds the entry or overwrites it, under the same lower-cased path key used everywhere
            // else.
            if (!xmlNotes.ContainsKey(swDwg.GetPathName().ToLower()))
            {
                xmlNotes.Add(swDwg.GetPathName().ToLower(), xmlNoteString);
            }
            else
            {
                xmlNotes[swDwg.GetPathName().ToLower()] = xmlNoteString;
            }
        }

        public static void WriteXMLDwgNotesToStorage(ISldWorks swApp, ModelDoc2 swDwg, Dictionary<string, string> xmlNotes, ILogger? logger = null )
        {
            // Returns without writing unless swDwg is the active document, compared by lower-cased
            // path.
            ModelDoc2 swActiveDoc = swApp.ActiveDoc;
            if (swActiveDoc.GetPathName().ToLower() != swDwg.GetPathName().ToLower())
            {
                return;
            }
            string xmlNoteString = "";
            try
            {
                // With no dictionary entry, an empty string is written to the stream.
                if (xmlNotes.ContainsKey(swDwg.GetPathName().ToLower()))
                {
                    xmlNoteString = xmlNotes[swDwg.GetPathName().ToLower()];
                }
                // true opens the stream for storing. If the stream is null, an error is logged and
                // the storage is released without writing.
                IStream iStream = swDwg.IGet3rdPartyStorage(THIRDPARTYSTREAMNAME, true);
                if(iStream == null)
                {
                    logger?.Error("Null stream attempting to write to 3rd party storage");
                    Log.CloseAndFlush();
                    swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    return;
                }
                byte[] bytes = null;
                // The text is written as UTF-8 bytes, which matches the UTF-8 decoding in
                // ReadXMLDwgNotesFromStorage.
                bytes = System.Text.Encoding.UTF8.GetBytes(xmlNoteString);
                // A zero IntPtr passes a null pointer, so the number of bytes written is not
                // returned.
                IntPtr pcbWritten = IntPtr.Zero;
                iStream.Write(bytes, bytes.Length, pcbWritten);
                swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(iStream);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
                throw;
            }
            if (logger != null)
            {
                string xml = xmlNoteString.Replace(Environment.NewLine, "");
                logger.Verbose("XML Write to Storage: " + xml);
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// A null document counts as an assembly; otherwise only the assembly type gives true.
        /// </summary>
        public static bool ActiveDocIsAssy(ModelDoc2 swDoc)
        {
            if (swDoc == null)
            {
                return true;
            }
            // Check for assembly, part or drawing.
            switch (((IModelDoc2)swDoc).GetType())
            {
                case (int)swDocumentTypes_e.swDocASSEMBLY:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// As with ActiveDocIsAssy, a null document returns true; otherwise only the drawing type
        /// gives true.
        /// </summary>
        public static bool ActiveDocIsDwg(ModelDoc2 swDoc)
        {
            if (swDoc == null)
            {
                return true;
            }
            // Check for assembly, part or drawing.
            switch (((IModelDoc2)swDoc).GetType())
            {
                case (int)swDocumentTypes_e.swDocDRAWING:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For a drawing, switches to the named sheet if it is not already current and returns "".
        /// For other documents, it looks for the annotation view named sheetName. Each listed view
        /// met before that one is hidden if it is shown. On a match it activates the view and
        /// returns sheetName. If no view matches, every listed shown view is hidden, the graphics
        /// are redrawn and "" is returned.
        /// </summary>
        public static string ActivateSheet(ModelDoc2 swDoc, string sheetName, bool focusOnNotes)
        {
            if (ActiveDocIsDwg(swDoc))
            {
            
                // Get the active drawing.
                DrawingDoc swDwg = (DrawingDoc)swDoc;
                Sheet swCurrSheet = (Sheet)swDwg.GetCurrentSheet(); ;

                // Activate the sheet, but only if the current sheet is not
                // the one we want.
                string activeSheetName = swCurrSheet.GetName();
                if (sheetName != activeSheetName)
                {
                    swDwg.ActivateSheet(sheetName);
                }
            }
            else
            {
                AnnotationView annotationView = null;
                // Each annotation view is also cast to Feature so its Name can be compared.
                object[] annotationViews = swDoc.Extension.AnnotationViews;
                string[] annotationViewList = GetAnnotationViewList(swDoc);
                foreach (var iAnnotationView in annotationViews)
                {
                    annotationView = (AnnotationView)iAnnotationView;
                    Feature feature = (Feature)annotationView;
                    if (feature.Name == sheetName)
                    {
                        annotationView.ActivateAndReorient();
                        if(focusOnNotes)
                        {
                            // Selects this view's table, zooms to fit it, then zooms out twice to
                            // leave a margin around it. The selection is cleared at the end.
                            SelectTableInModel(swDoc, sheetName);
                            swDoc.ViewZoomToSelection();
                            swDoc.ViewZoomout();
                            swDoc.ViewZoomout();
                            swDoc.ClearSelection();
                        }
                        return sheetName;
                    }
                    // Views after the matching one are never reached, so they keep their current
                    // visibility.
                    if(annotationViewList.Contains(feature.Name))
                    {
                        if (annotationView.IsShown())
                        {
                            annotationView.Hide();
                        }
                    }
                    
                }
                swDoc.GraphicsRedraw2();
            }
                return "";
        }


    }
}
