/*
 * Keeps each drawing's notes XML in a cache dictionary keyed by the lowercased document path, and
 * moves it to and from a named third-party storage stream inside the document. Reads go through
 * ReadXMLDwgNotes, which takes the cached string or, on a cache miss, reads the stream, then
 * deserializes it. Edits deserialize the notes, change the object, reserialize it and write it
 * back only to the cache through WriteXMLDwgNotesToDictionary. WriteXMLDwgNotesToStorage is the
 * one method that writes the stream, and it does so only for the active document. The sheet-order
 * methods renumber stored sheet indexes after a sheet is moved, added or removed, and rebuild a
 * sheet-name-to-template-path map in the drawing's displayed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Serilog;
using Microsoft.CSharp;
using System.Runtime.CompilerServices;
using Serilog.Sinks.File;

namespace DrawingNotes.SWxMethods
{
    /// <summary>
    /// All members are static or constant and the class has no fields, so every read or edit
    /// depends on the dictionaries the caller passes in.
    /// </summary>
    public class ThirdPartyStorage
    {
        /// <summary>
        /// Name of the third-party storage stream used for every read and write of the notes XML.
        /// </summary>
        public const string THIRDPARTYSTREAMNAME = "VersaNoteXML_";

        /// <summary>
        /// Passed to IStream.Stat so that no name string is returned; only cbSize is used.
        /// </summary>
        private const int STATFLAG_NONAME = 1;

        /// <summary>
        /// Drops the cached notes for the document, so the next read goes back to storage. The key
        /// is swDoc's path, or swDmDoc.FullName when swDoc is null, lowercased to match the keys
        /// the other methods write; one of the two must be non-null. A missing key is ignored.
        /// </summary>
        public static void RemoveXMLDwgNotesFromDictionary(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, ref Dictionary<string, string> xmlNotes, SolidWorks.Interop.swdocumentmgr.ISwDMDocument19 swDmDoc = null)
        {
            string lowerDoc;

            if (swDoc == null)
            {
                lowerDoc = swDmDoc.FullName;

            }
            else
            {
                lowerDoc = swDoc.GetPathName();
            }

            if (xmlNotes.ContainsKey(lowerDoc.ToLower()))
            {
                xmlNotes.Remove(lowerDoc.ToLower());
            }
        }

        // Begin methods involving data operations
        public static string RemoveSheetNotes(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, int sheetIndex, string annotationViewName, ref Dictionary<string, string> xmlNotes, bool dwgSheetIsBeingRemoved, ILogger logger = null, SolidWorks.Interop.swdocumentmgr.ISwDMDocument19 swDmDoc = null)
        {
            // Retrieve current drawing doc notes
            DrawingNotesXML.AllDwgNotes currentDwgNotes = ReadXMLDwgNotes(swDoc: swDwg, _xmlNotes: ref xmlNotes, logger: logger, omitDeleted: true, swDmDoc: swDmDoc);

            if (currentDwgNotes == null)
            {
                return "";
            }

            // When no sheet notes are stored, the result is an empty string and the cache keeps
            // whatever ReadXMLDwgNotes put there.
            if (currentDwgNotes.SheetNotes == null)
            {
                return "";
            }

            // A nonzero sheetIndex selects entries by sheet number, and zero selects them by
            // annotation view name instead. Example: sheetIndex 2 removes every entry whose header
            // says sheet 2, while sheetIndex 0 with view name X removes the entries tied to view
            // X, whatever their sheet number.
            var workingSheetNotes = currentDwgNotes.SheetNotes.ToList();

            // Remove sheet notes that corresond to deleted sheet
            var sheetNotesToRemoveList = workingSheetNotes.Where
                (
                    x => (sheetIndex != 0 && x.NoteHeader.SheetIndex == sheetIndex) || (sheetIndex == 0 && x.NoteHeader.AnnotationViewName == annotationViewName)
                );
            workingSheetNotes.RemoveAll
                (
                   item => sheetNotesToRemoveList.Contains(item)
                );

            // The notes were read with omitDeleted true, so entries flagged DeletedSheet are
            // already gone unless AutoAddStandalone is set, and they are also absent from the
            // reserialized string.
            currentDwgNotes.SheetNotes = workingSheetNotes.ToArray();
            string newNoteString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(currentDwgNotes);

            // The old cache entry is dropped first and is refilled only when a ModelDoc2 is given.
            // With only swDmDoc, the entry stays absent and the new XML exists only as the return
            // value.
            RemoveXMLDwgNotesFromDictionary(swDoc: swDwg, xmlNotes: ref xmlNotes, swDmDoc: swDmDoc);
            if (swDwg != null)
            {
                WriteXMLDwgNotesToDictionary(swDwg: swDwg, xmlNoteString: newNoteString, xmlNotes: ref xmlNotes);
            }

            return newNoteString;
        }

        /// <summary>
        /// Returns the deserialized notes for the document, and an empty stored string gives a new
        /// empty AllDwgNotes. Deserialization errors propagate to the caller. Each call
        /// deserializes afresh, so changes to the returned object reach the cache only when a
        /// caller reserializes it and writes it back.
        /// </summary>
        public static DrawingNotesXML.AllDwgNotes ReadXMLDwgNotes(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, ref Dictionary<string, string> _xmlNotes, ILogger logger = null, bool omitDeleted = true, SolidWorks.Interop.swdocumentmgr.ISwDMDocument19 swDmDoc = null)
        {
            string xmlString = ReadXMLDwgNotesFromDictionaryOrStorage(swDoc, ref _xmlNotes, logger: logger, swDmDoc: swDmDoc);

            DrawingNotesXML.AllDwgNotes xmlDwgNotes = new DrawingNotesXML.AllDwgNotes();
            if (xmlString != "")
            {
                try
                {
                    xmlDwgNotes = DrawingNotesXML.NoteDeserializer.DeSerializeXMLDrawingNotes(xmlString);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            // Omit deleted sheets from list if needed
            // Optimization: if not set as Standalone then it is pulling from existing sheets
            if (omitDeleted)
            {
                // Filtering needs non-null SheetNotes. The filtered array replaces the
                // deserialized one only in this returned object, not in the cached string.
                if (xmlDwgNotes.SheetNotes != null && xmlDwgNotes.AutoAddStandalone == false)
                {
                    xmlDwgNotes.SheetNotes = xmlDwgNotes.SheetNotes.Where(x => x.NoteHeader.DeletedSheet == false).ToArray();
                }
            }


            return xmlDwgNotes;
        }

        /// <summary>
        /// Returns the notes XML for a document, trying the cache first and the document's storage
        /// stream on a miss. A cached empty string counts as a hit, so a document whose storage was
        /// empty is not read again until its entry is removed.
        /// </summary>
        private static string ReadXMLDwgNotesFromDictionaryOrStorage(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, ref Dictionary<string, string> xmlNotes, ILogger logger = null, SolidWorks.Interop.swdocumentmgr.ISwDMDocument19 swDmDoc = null)
        {
            string _xmlDrawing = "";

            // With no document at all, an empty string is returned and nothing is cached.
            if (swDoc == null && swDmDoc == null)
            {
                return _xmlDrawing;
            }

            string lowerDoc;

            if (swDoc == null)
            {
                lowerDoc = swDmDoc.FullName;

            }
            else
            {
                lowerDoc = swDoc.GetPathName();
            }

            bool xmlNoteFromStore = false;
            try
            {
                if (xmlNotes.ContainsKey(lowerDoc.ToLower()))
                {
                    _xmlDrawing = xmlNotes[lowerDoc.ToLower()];
                }
                else
                {
                    // An empty placeholder goes into the cache before storage is read. If the
                    // storage read throws, the placeholder is removed again, so a later call
                    // reads storage.
                    xmlNotes.Add(lowerDoc.ToLower(), _xmlDrawing);
                    xmlNoteFromStore = true;
                }

                // Only a miss reads storage. The result replaces the placeholder, so the cache
                // ends up holding what the stream held, or an empty string when there is no
                // stream.
                if (xmlNoteFromStore)
                {
                    var xmlStringFromStorage = ReadXMLDwgNotesFromStorage(swDoc, logger: logger, swDmDoc: swDmDoc);
                    xmlNotes[lowerDoc.ToLower()] = xmlStringFromStorage;
                    _xmlDrawing = xmlStringFromStorage;
                }
            }
            catch (Exception ex)
            {
                if (xmlNoteFromStore)
                {
                    xmlNotes.Remove(lowerDoc.ToLower());
                }
                throw;
            }

            return _xmlDrawing;
        }

        /// <summary>
        /// Reads the whole notes stream from the document's third-party storage and decodes it as
        /// UTF-8. It goes through swDmDoc when swDwg is null and through swDwg otherwise. When no
        /// stream comes back, the storage is still released and the result is an empty string.
        /// </summary>
        private static string ReadXMLDwgNotesFromStorage(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, ILogger logger = null, SolidWorks.Interop.swdocumentmgr.ISwDMDocument19 swDmDoc = null)
        {
            string xmlString = "";
            try
            {

                IStream cupCompStoreStream = null;
                if (swDwg == null)
                {
                    cupCompStoreStream = swDmDoc.Get3rdPartyStorage(THIRDPARTYSTREAMNAME, false);
                }
                else
                {
                    cupCompStoreStream = swDwg.IGet3rdPartyStorage(THIRDPARTYSTREAMNAME, false);
                }

                if (cupCompStoreStream == null)
                {
                    if (swDwg == null)
                    {
                        swDmDoc.Release3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    }
                    else
                    {
                        swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    }

                    return "";
                }

                System.Runtime.InteropServices.ComTypes.STATSTG strFileInfo = default;
                // Stat supplies the stream length in cbSize, and that length sizes the buffer.
                // Example: a 2,048-byte stream gives a 2,048-byte buffer, and one Read call
                // requests all of it.
                cupCompStoreStream.Stat(out strFileInfo, STATFLAG_NONAME);
                byte[] byteArray = new byte[strFileInfo.cbSize];

                int bytesRead = 0;

                cupCompStoreStream.Read(byteArray, byteArray.Length, (IntPtr)bytesRead);

                UTF8Encoding encoding = new UTF8Encoding();

                xmlString = encoding.GetString(byteArray);

                if (swDwg == null)
                {
                    swDmDoc.Release3rdPartyStorage(THIRDPARTYSTREAMNAME);
                }
                else
                {
                    swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                }

                // The storage is released through the document before the stream's COM wrapper is
                // released. The forced collection and finalizer passes then run, so any other COM
                // wrappers waiting for finalization are cleaned up at this point.
                Marshal.ReleaseComObject(cupCompStoreStream);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                throw;
            }
            // Line breaks are stripped so the XML lands on one log line. Log.CloseAndFlush acts on
            // Serilog's static Log.Logger, not on the logger passed in.
            if (logger != null)
            {
                string output = xmlString.Replace(Environment.NewLine, "");
                logger.Verbose("XML Read from Storage: " + output);

                Log.CloseAndFlush();
            }
            
            return xmlString;
        }

        /// <summary>
        /// Returns the notes for one sheet, or null when nothing is stored for it. With a
        /// ModelDoc2, the sheetIndex argument is ignored and the drawing's current sheet index is
        /// used; with only swDmDoc, the passed sheetIndex is used, which defaults to 0.
        /// </summary>
        public static DrawingNotesXML.SheetNotes GetSheetNotes(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, ref Dictionary<string, string> xmlNotes, ILogger logger = null, SolidWorks.Interop.swdocumentmgr.ISwDMDocument19 swDmDoc = null, int sheetIndex = 0)
        {
            if (swDoc != null)
            {
                sheetIndex = General.GetCurrentSheetIndex(swDoc: swDoc);
            }

            DrawingNotesXML.AllDwgNotes currentDwgNotes = ReadXMLDwgNotes(swDoc, ref xmlNotes, logger: logger, swDmDoc: swDmDoc);
            if (currentDwgNotes != null)
            {
                if (currentDwgNotes.SheetNotes == null)
                {
                    return null;
                }

                // When several entries share the index, live ones come first because false sorts
                // before true. Example: after sheet 2 is removed, its flagged entry keeps index 2
                // while the old sheet 3 moves to 2, and this ordering returns the live sheet's
                // notes. Flagged entries usually reach this point only when AutoAddStandalone is
                // true, since the read omits them otherwise.
                DrawingNotesXML.SheetNotes currentSheetNotes = currentDwgNotes.SheetNotes.Where(x => x.NoteHeader.SheetIndex == sheetIndex).OrderBy(x => x.NoteHeader.DeletedSheet).FirstOrDefault();
                if (currentSheetNotes != null)
                {
                    return currentSheetNotes;
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts or replaces the cached XML under the drawing's lowercased path, and swDwg must
        /// be non-null. Only the cache changes.
        /// </summary>
        public static void WriteXMLDwgNotesToDictionary(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, string xmlNoteString, ref Dictionary<string, string> xmlNotes)
        {
            if (!xmlNotes.ContainsKey(swDwg.GetPathName().ToLower()))
            {
                xmlNotes.Add(swDwg.GetPathName().ToLower(), xmlNoteString);
            }
            else
            {
                xmlNotes[swDwg.GetPathName().ToLower()] = xmlNoteString;
            }
        }

        /// <summary>
        /// Copies the cached XML for swDwg into its third-party storage stream. Nothing is written
        /// unless swDwg is the application's active document, compared by lowercased path. A
        /// failure to read ActiveDoc is swallowed and treated as if no document were active.
        /// </summary>
        public static void WriteXMLDwgNotesToStorage(SolidWorks.Interop.sldworks.ISldWorks swApp, SolidWorks.Interop.sldworks.ModelDoc2 swDwg, Dictionary<string, string> xmlNotes, ILogger logger = null)
        {
            SolidWorks.Interop.sldworks.ModelDoc2 activeSwModel = null;
            try
            {
                dynamic dynSWApp = swApp;
                activeSwModel = dynSWApp.ActiveDoc;
            }
            catch (Exception ex)
            {

            }
            if (activeSwModel == null)
            {
                return;
            }

            //If the Xml is being set for a drawing that is not active than do not save the storage.
            if (activeSwModel.GetPathName().ToLower() != swDwg.GetPathName().ToLower())
            {
                return;
            }

            string _xmlDrawing = "";
            try
            {
                // With no cache entry, the empty string is written, which leaves a zero-length
                // stream.
                if (xmlNotes.ContainsKey(swDwg.GetPathName().ToLower()))
                {
                    _xmlDrawing = xmlNotes[swDwg.GetPathName().ToLower()];
                }

                IStream cupCompStoreStream = swDwg.IGet3rdPartyStorage(THIRDPARTYSTREAMNAME, true);

                // On a null stream, the error is logged, the static Serilog logger is flushed and
                // the storage is released, and the method returns without writing.
                if (cupCompStoreStream == null)
                {
                    logger?.Error("Null stream attempting to write to 3rd party storage");
                    Log.CloseAndFlush();
                    swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    return;
                }

                byte[] byteArray = Encoding.UTF8.GetBytes(_xmlDrawing);

                IntPtr ptr = new IntPtr(0);
                // Rewinding and then setting the size to the new byte count stops longer old
                // content from surviving. Example: a 500-byte stream rewritten with 300 bytes is
                // cut to 300 bytes before the write, so no 200-byte tail remains.
                cupCompStoreStream.Seek(0, (int)System.IO.SeekOrigin.Begin, IntPtr.Zero);
                cupCompStoreStream.SetSize(byteArray.Length);
                cupCompStoreStream.Write(byteArray, byteArray.Length, ptr);

                // Cleanup follows the read path: the storage is released through the document,
                // then the stream wrapper is released, then collection is forced.
                swDwg.IRelease3rdPartyStorage(THIRDPARTYSTREAMNAME);
                Marshal.ReleaseComObject(cupCompStoreStream);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                throw;
            }

            // The logged XML has its line breaks removed, as on the read path.
            if (logger != null)
            {
                string output = _xmlDrawing.Replace(Environment.NewLine, "");
                logger.Verbose("XML Write to Storage: " + output);

                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Renumbers stored sheet notes after one sheet moves to a new position, then rebuilds the
        /// template-path map and writes the reserialized notes to the cache. Both orders are lists
        /// of sheet names with the same length and must differ, since newSheetOrder is indexed by
        /// positions of prevSheetOrder. Only the SheetNotes indexes change here.
        /// </summary>
        public static void SwapStoredSheetIndicies(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, List<string> prevSheetOrder, List<string> newSheetOrder, ref Dictionary<string, string> sheetTemplatePaths, ref Dictionary<string, string> xmlNotes)
        {
            try
            {
                // We are only here becasue one sheet is swapping with another.

                DrawingNotesXML.AllDwgNotes currentDwgNotes = ReadXMLDwgNotes(swDwg, ref xmlNotes);
                // When no sheet notes are stored, nothing is renumbered and the template paths are
                // not reordered either.
                if (currentDwgNotes.SheetNotes == null)
                {
                    return;
                }

                // Finding the starting index of the sheet we moved
                var firstNonMatchIndex = prevSheetOrder.Select((value, index) => new { value, index }).FirstOrDefault(x => !string.Equals(newSheetOrder[x.index], x.value))?.index ?? -1;

                // Finding the final index of the sheet we moved
                int lastNonMatchIndex = prevSheetOrder
                    .Select((value, index) => new { value, index })
                    .Where(x => !string.Equals(newSheetOrder[x.index], x.value))
                    .Select(x => x.index)
                    .DefaultIfEmpty(-1)
                    .Max();

                // These lines convert to 1-based sheet numbers. Example: prev A,B,C,D and new
                // A,C,B,D differ at 0-based positions 1 and 2, so firstNonMatchIndex becomes 2 and
                // lastNonMatchIndex becomes 3.
                firstNonMatchIndex++;
                lastNonMatchIndex++;

                // update stored sheet indicies
                string sheetName = newSheetOrder[firstNonMatchIndex - 1];
                // If the sheet now first in the changed span was last in it before, the move was
                // to an earlier position. Otherwise the sheet moved later, and it is the one that
                // was first in the span. Example: prev A,B,C,D and new A,C,D,B give the span 2..4;
                // new position 2 holds C but old position 4 held D, so B moved later, from 2 to 4.
                bool movedLater = !string.Equals(sheetName, prevSheetOrder[lastNonMatchIndex - 1]);
                if (movedLater)
                {
                    sheetName = prevSheetOrder[firstNonMatchIndex - 1];
                }
                // Moved later: the sheet lands at the end of the span and the others in it move
                // down by one. Moved earlier: it lands at the start and the others move up by one.
                int movedToIndex = movedLater ? lastNonMatchIndex : firstNonMatchIndex;
                int rangeShift = movedLater ? -1 : 1;
                // When moved earlier, the moved sheet is the one now at the first differing position. In
                // the example, C: its old number 3 becomes 2, and B (2, inside 2..3) becomes 3.
                var matchingPrevSheetIndex = prevSheetOrder.IndexOf(sheetName) + 1;

                // Backup check to make sure we are handling the correct sheet after a change in sheet ordering
                foreach (var sheet in currentDwgNotes.SheetNotes)
                {
                    if (sheet != null)
                    {
                        // The moved sheet's notes are matched by their old number before the range
                        // test, so they get movedToIndex rather than the shift. In the later-move
                        // example, B's 2 becomes 4, C's 3 becomes 2 and D's 4 becomes 3. Notes
                        // outside the span are untouched.
                        if (sheet.NoteHeader.SheetIndex == matchingPrevSheetIndex)
                        {
                            sheet.NoteHeader.SheetIndex = movedToIndex;
                        }
                        else if (sheet.NoteHeader.SheetIndex >= firstNonMatchIndex && sheet.NoteHeader.SheetIndex <= lastNonMatchIndex)
                        {
                            sheet.NoteHeader.SheetIndex += rangeShift;
                        }
                    }
                }

                // Handle sheet template path storage
                var drawing = (SolidWorks.Interop.sldworks.DrawingDoc)swDwg;
                dynamic dynDraw = drawing;
                var displayedSheetNames = dynDraw.GetSheetNames();
                // With no added or removed name, this only rebuilds the map in the drawing's
                // current sheet order and drops names that have no stored path.
                ReorderSheetTemplatePaths(swDwg: swDwg, sheetTemplatePaths: ref sheetTemplatePaths);

                string xmlString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(currentDwgNotes);
                WriteXMLDwgNotesToDictionary(swDwg: swDwg, xmlNoteString: xmlString, xmlNotes: ref xmlNotes);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Shifts stored sheet note numbers up by one from the added sheet's position, records a
        /// template path for the new sheet and writes the reserialized notes to the cache.
        /// </summary>
        public static void ShiftStoredSheetIndiciesOnAddSheet(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, List<string> prevSheetOrder, List<string> newSheetOrder, ref Dictionary<string, string> sheetTemplatePaths, ref Dictionary<string, string> xmlNotes)
        {
            DrawingNotesXML.AllDwgNotes currentDwgNotes = ReadXMLDwgNotes(swDwg, ref xmlNotes);
            if (currentDwgNotes.SheetNotes == null)
            {
                return;
            }

            // Getting index of newly added sheet
            IEnumerable<string> query = newSheetOrder.Where(x => !prevSheetOrder.Contains(x));
            // Names that are in the new order but not the old one are joined with spaces; with
            // exactly one added sheet, this is just its name. Example: prev A,B,C and new A,X,B,C
            // put X at 1-based position 2, so the notes for B (2) and C (3) become 3 and 4. If
            // more than one name is new, the joined string matches no sheet, IndexOf gives -1, the
            // position becomes 0 and every index is shifted.
            string addedSheetName = string.Join(" ", query.ToList());
            int firstNonMatchIndex = newSheetOrder.IndexOf(addedSheetName) + 1;

            foreach (var sheet in currentDwgNotes.SheetNotes)
            {
                if (sheet != null)
                {
                    if (sheet.NoteHeader.SheetIndex >= firstNonMatchIndex)
                    {
                        sheet.NoteHeader.SheetIndex += 1;
                    }
                }
            }

            // Handle sheet template path storage
            var drawing = (SolidWorks.Interop.sldworks.DrawingDoc)swDwg;
            dynamic dynDraw = drawing;
            var displayedSheetNames = dynDraw.GetSheetNames();
            // The template name is taken from the drawing's current sheet and stored under the
            // added sheet's name. If that name already has a stored path, the stored path is kept.
            SolidWorks.Interop.sldworks.Sheet draggedSheet = dynDraw.GetCurrentSheet();
            string templatePath = draggedSheet.GetTemplateName();
            ReorderSheetTemplatePaths(swDwg: swDwg, sheetTemplatePaths: ref sheetTemplatePaths, newSheetName: addedSheetName, newSheetTemplatePath: templatePath);

            // Writing new sheet annotation storage values to storage
            string xmlString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(currentDwgNotes);
            WriteXMLDwgNotesToDictionary(swDwg: swDwg, xmlNoteString: xmlString, xmlNotes: ref xmlNotes);
        }

        /// <summary>
        /// Marks the removed sheet's notes as deleted and shifts later sheets' notes down by one.
        /// It then drops the sheet from the template-path map and writes the reserialized notes to
        /// the cache.
        /// </summary>
        public static void ShiftStoredSheetIndiciesOnRemoveSheet(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, List<string> prevSheetOrder, List<string> newSheetOrder, ref Dictionary<string, string> sheetTemplatePaths, ref Dictionary<string, string> xmlNotes, ILogger logger)
        {
            DrawingNotesXML.AllDwgNotes currentDwgNotes = ReadXMLDwgNotes(swDwg, ref xmlNotes);
            if (currentDwgNotes.SheetNotes == null)
            {
                return;
            }

            IEnumerable<string> query = prevSheetOrder.Where(x => !newSheetOrder.Contains(x));
            string removedSheetName = string.Join(" ", query.ToList());
            // Example: prev A,B,C and new A,C put B at position 2. B's notes are flagged and keep
            // index 2 while C's 3 becomes 2, so two entries share index 2 and readers tell them
            // apart by DeletedSheet. If no name is missing, the joined string is empty, IndexOf
            // gives -1 and the position is 0, so every positive index drops by one.
            int removedSheetIndex = prevSheetOrder.IndexOf(removedSheetName) + 1;

            // Only the first entry with that index is flagged. The read omitted earlier flagged
            // entries when AutoAddStandalone was false, so those entries are dropped from the
            // reserialized string while the newly flagged one is kept.
            DrawingNotesXML.SheetNotes removedSheetNotes = currentDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == removedSheetIndex);
            if (removedSheetNotes != null)
            {
                removedSheetNotes.NoteHeader.DeletedSheet = true;
            }

            foreach (var sheet in currentDwgNotes.SheetNotes)
            {
                if (sheet != null)
                {
                    if (sheet.NoteHeader.SheetIndex > removedSheetIndex)
                    {
                        sheet.NoteHeader.SheetIndex -= 1;
                    }
                }
            }

            // Handle sheet template path storage
            // Need these for correctly removing and shifting template paths
            ReorderSheetTemplatePaths(swDwg: swDwg, sheetTemplatePaths: ref sheetTemplatePaths, removedSheetName: removedSheetName);

            string xmlString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(currentDwgNotes);
            WriteXMLDwgNotesToDictionary(swDwg: swDwg, xmlNoteString: xmlString, xmlNotes: ref xmlNotes);
        }
        // End methods involving data operations

        private static void ReorderSheetTemplatePaths(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, ref Dictionary<string, string> sheetTemplatePaths, string newSheetName = null, string newSheetTemplatePath = null, string removedSheetName = null)
        {
            // Rebuilds the sheet-name-to-template-path map in the drawing's displayed sheet order.
            // Names that already have a stored path keep it, and any name that is neither stored
            // nor the new sheet is left out.
            var drawing = (SolidWorks.Interop.sldworks.DrawingDoc)swDwg;
            dynamic dynDraw = drawing;
            var displayedSheetNames = dynDraw.GetSheetNames();

            Dictionary<string, string> workingSheetPaths = new Dictionary<string, string>();
            foreach (var sheetName in displayedSheetNames)
            {
                string nameConvertedToString = (string)sheetName;

                // Skip the removed sheet; a sheet without a stored path gets one only if it is the newly added sheet

                if (!string.IsNullOrEmpty(removedSheetName))
                {
                    if (nameConvertedToString == removedSheetName)
                    {
                        continue;
                    }
                }

                if (sheetTemplatePaths.ContainsKey(nameConvertedToString))
                {
                    workingSheetPaths.Add(nameConvertedToString, sheetTemplatePaths[nameConvertedToString]);
                }
                else
                {
                    if (!string.IsNullOrEmpty(newSheetName) && nameConvertedToString == newSheetName)
                    {
                        workingSheetPaths.Add(nameConvertedToString, string.IsNullOrEmpty(newSheetTemplatePath) ? "" : newSheetTemplatePath);
                    }
                }
            }

            // The caller's dictionary instance is cleared and refilled rather than replaced, so
            // other references to it see the new contents.
            sheetTemplatePaths.Clear();
            foreach (var workingPath in workingSheetPaths)
            {
                sheetTemplatePaths.Add(workingPath.Key, workingPath.Value);
            }
        }

        /// <summary>
        /// Replaces the stored annotations for sheet sheetNum with those read from the drawing's
        /// current sheet, and writes the result to the cache only.
        /// </summary>
        public static void StoreSheetAnnotations(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, int sheetNum, ref Dictionary<string, string> xmlNotes)
        {
            try
            {
                DrawingNotesXML.SheetAnnotations _currentSheetAnnotations = General.GetCurrentSheetAnnotations(swDwg: swDwg);
                _currentSheetAnnotations.SheetIndex = sheetNum;
                // A sheet with no annotations returns before anything is read or written, so an
                // entry stored earlier for that index stays in place.
                if (_currentSheetAnnotations.AnnotationInfo.Length == 0)
                {
                    return;
                }

                DrawingNotesXML.AllDwgNotes allDwgNotes = ReadXMLDwgNotes(swDoc: swDwg, _xmlNotes: ref xmlNotes);

                if (allDwgNotes.SheetAnnotations == null)
                {
                    allDwgNotes.SheetAnnotations = new DrawingNotesXML.SheetAnnotations[] { };
                }

                var sheetAnnotations = allDwgNotes.SheetAnnotations.ToList();
                // Only the first entry with that index is removed. The new entry is appended at
                // the end of the array, so its position changes on each store.
                DrawingNotesXML.SheetAnnotations currentSheetAnot = allDwgNotes.SheetAnnotations.FirstOrDefault(x => x.SheetIndex == sheetNum);
                if (currentSheetAnot != null)
                {
                    sheetAnnotations.Remove(currentSheetAnot);
                }

                sheetAnnotations.Add(_currentSheetAnnotations);
                allDwgNotes.SheetAnnotations = sheetAnnotations.ToArray();

                // The object was read with omitDeleted, so this string no longer holds sheet notes
                // flagged as deleted unless AutoAddStandalone is set.
                string newStringToWrite = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);

                WriteXMLDwgNotesToDictionary(swDwg: swDwg, xmlNoteString: newStringToWrite, xmlNotes: ref xmlNotes);
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Recomputes the drawing-wide datum list from the GTol notes and replaces the datums
        /// stored for sheet sheetNum, writing the result to the cache. A drawing opened read-only
        /// is left unchanged.
        /// </summary>
        public static void StoreDrawingDatums(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, int sheetNum, ref Dictionary<string, string> xmlNotes)
        {
            try
            {
                if (swDwg.IsOpenedReadOnly() == true)
                {
                    return;
                }

                DrawingNotesXML.AllDwgNotes allDwgNotes = ReadXMLDwgNotes(swDoc: swDwg, _xmlNotes: ref xmlNotes);

                List<string> generalDatums = new List<string>();

                // A null ID list leaves GeneralProfileDatums as stored, and an empty list sets it
                // to null. Otherwise the list is rebuilt from scratch.
                var gtolNoteIds = GTol.GetAllGTolNoteIDs(swDoc: swDwg, allDwgNotes: allDwgNotes);
                if (gtolNoteIds != null)
                {
                    if (gtolNoteIds.Count > 0)
                    {
                        foreach (var id in gtolNoteIds)
                        {
                            string[] gtolDatums = GTol.GetGtolDatums(swDoc: swDwg, noteID: id);

                            if (gtolDatums != null)
                            {
                                // Each datum array must hold at least three entries. The first
                                // three are each added once, in first-seen order. Example: the
                                // arrays A,B,C and B,D,A give A,B,C,D.
                                for (int i = 0; i < 3; i++)
                                {
                                    if (!generalDatums.Contains(gtolDatums[i]))
                                    {
                                        generalDatums.Add(gtolDatums[i]);
                                    }
                                }
                            }
                        }

                        if (allDwgNotes.GeneralProfileDatums == null)
                        {
                            allDwgNotes.GeneralProfileDatums = new string[] { };
                        }
                        allDwgNotes.GeneralProfileDatums = generalDatums.ToArray();
                    }
                    else
                    {
                        allDwgNotes.GeneralProfileDatums = null;
                    }
                }

                // Sheet datums are replaced the same way as sheet annotations: the first entry
                // with index sheetNum is removed and the new one is appended.
                var _currentSheetDatums = GTol.GetCurrentSheetDatums(swDwg: swDwg);
                _currentSheetDatums.SheetIndex = sheetNum;

                if (allDwgNotes.SheetDatums == null)
                {
                    allDwgNotes.SheetDatums = new DrawingNotesXML.SheetDatums[] { };
                }

                var sheetDatums = allDwgNotes.SheetDatums.ToList();
                DrawingNotesXML.SheetDatums currentSheetAnot = allDwgNotes.SheetDatums.FirstOrDefault(x => x.SheetIndex == sheetNum);
                if (currentSheetAnot != null)
                {
                    sheetDatums.Remove(currentSheetAnot);
                }

                sheetDatums.Add(_currentSheetDatums);
                allDwgNotes.SheetDatums = sheetDatums.ToArray();

                string _xmlDwgNoteString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);

                WriteXMLDwgNotesToDictionary(swDwg: swDwg, xmlNoteString: _xmlDwgNoteString, xmlNotes: ref xmlNotes);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
