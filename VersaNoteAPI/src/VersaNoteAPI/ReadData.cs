/*
 * Reads note XML from a named stream in a Document Manager document and answers queries on the
 * note model built from that XML. ReadXMLDwgNotesFromStorage returns only raw text; turning it
 * into an AllDwgNotes is left to the caller, and the query methods take that model as input. Sheet
 * queries match the SheetIndex stored in each header, note queries search every sheet for an ID,
 * and no state is kept between calls.
 */
using DrawingNotesXML;
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace VersaNoteAPI
{
    /// <summary>
    /// This is a static class that can be called without having an instance of it to read
    /// notes without having to open each drawing separately.
    /// </summary>
    public static class ReadData
    {
        /// <summary>
        /// Returns the whole stream decoded as UTF-8, or an empty string when there is no storage
        /// under that name. The false argument opens for reading, where VersaNote's writer passes
        /// true.
        /// </summary>
        public static string ReadXMLDwgNotesFromStorage(SwDMDocument19 _swDoc, string thirdPartyStreamName)
        {
            string drawingNotesXml = "";
            try
            {
                dynamic saveData = _swDoc.Get3rdPartyStorage(thirdPartyStreamName, false);
                if(saveData == null)
                {
                    _swDoc.Release3rdPartyStorage(thirdPartyStreamName);
                    return "";
                }
                IStream stream = saveData as IStream;
                // get the size of the stream
                System.Runtime.InteropServices.ComTypes.STATSTG statstg;
                // Only cbSize is used from the statistics; it sizes the buffer so the whole stream
                // is read in one call.
                stream.Stat(out statstg, 1);
                // read the stream
                byte[] bytes = new byte[statstg.cbSize];
                int position = 0;
                // A zero pointer for the read-count argument means the count read is not reported;
                // the buffer length alone sets how much text is decoded.
                IntPtr intPtr = new IntPtr(position);
                stream.Read(bytes, bytes.Length, intPtr);
                // convert the byes to string
                drawingNotesXml = Encoding.UTF8.GetString(bytes);
                _swDoc.Release3rdPartyStorage(thirdPartyStreamName);
                // The stream wrapper is released after the storage, then two collect-and-finalize
                // passes run before returning.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(stream);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
                throw;
            }
            return drawingNotesXml;
        }

        /// <summary>
        /// Sheets are matched by header SheetIndex, not array position: with headers 2 then 1,
        /// sheetNum 1 returns the second entry's ID. An empty string means no sheet list or no
        /// match; _allDwgNotes must not be null.
        /// </summary>
        public static string GetSelectedCategoryID(AllDwgNotes _allDwgNotes, int sheetNum)
        {

            if (!SheetNumIsValid(_allDwgNotes, sheetNum))
            {
                return "";
            }
            var sheetData = GetSheetData(_allDwgNotes, sheetNum);
            if (sheetData == null) { return ""; }
            return sheetData.NoteHeader.CategoryID;
        }

        /// <summary>
        /// Same lookup and empty-string result as the ID version, returning the name.
        /// </summary>
        public static string GetSelectedCategoryName(AllDwgNotes _allDwgNotes, int sheetNum)
        {
            if (!SheetNumIsValid(_allDwgNotes, sheetNum))
            {
                return "";
            }
            var sheetData = GetSheetData(_allDwgNotes, sheetNum);
            if (sheetData == null) { return ""; }
            return sheetData.NoteHeader.CategoryName;
        }

        /// <summary>
        /// Lists SheetIndex values in stored order, keeping duplicates: headers 1, 3, 3 give [1, 3,
        /// 3]. A null model or sheet list gives an empty list.
        /// </summary>
        public static List<int> GetSheetIndexesWithNotes(AllDwgNotes allDwgNotes)
        {
            List<int> sheetsWithNoteData = new List<int>();
            if (allDwgNotes == null) { return sheetsWithNoteData; }
            if (allDwgNotes.SheetNotes == null) { return sheetsWithNoteData; }
            foreach (var sheetNotes in allDwgNotes.SheetNotes)
            {
                sheetsWithNoteData.Add(sheetNotes.NoteHeader.SheetIndex);
            }
            return sheetsWithNoteData;
        }

        /// <summary>
        /// Uses the first sheet whose AnnotationViewName equals annViewName case-sensitively,
        /// returning note IDs in array order; no match gives null, not an empty list.
        /// </summary>
        public static List<string> GetNoteIDsFromAnnView(AllDwgNotes _allDwgNotes, string annViewName)
        {
            if (!AnnViewIsValid(_allDwgNotes, annViewName))
            {
                return null;
            }

            List<string> noteIDs = new List<string>();
            var sheetData = GetAnnViewData(_allDwgNotes, annViewName);
            if (sheetData == null) { return null; }
            foreach (var dwgNote in sheetData.DwgNote)
            {
                noteIDs.Add(dwgNote.NoteID);
            }
            return noteIDs;
        }

        /// <summary>
        /// Matched on SheetIndex instead; a missing sheet also gives null.
        /// </summary>
        public static List<string> GetNoteIDsFromSheet(AllDwgNotes _allDwgNotes, int sheetNum)
        {
            if (!SheetNumIsValid(_allDwgNotes, sheetNum))
            {
                return null;
            }

            List<string> noteIDs = new List<string>();
            var sheetData = GetSheetData(_allDwgNotes, sheetNum);
            if (sheetData == null) { return null; }
            foreach (var dwgNote in sheetData.DwgNote)
            {
                noteIDs.Add(dwgNote.NoteID);
            }
            return noteIDs;
        }

        /// <summary>
        /// Returns 0 both for a missing sheet and a stored count of 0.
        /// </summary>
        public static int GetColumnCount(AllDwgNotes _allDwgNotes, int sheetNum)
        {
            if (!SheetNumIsValid(_allDwgNotes, sheetNum))
            {
                return 0;
            }
            int colCount = 0;
            var sheetData = GetSheetData(_allDwgNotes, sheetNum);
            if (sheetData == null) { return 0; }
            if (sheetData.NoteHeader.SheetIndex == sheetNum)
            {
                colCount = sheetData.NoteHeader.ColumnCount;
            }
            return colCount;
        }

        /// <summary>
        /// Reads the flag directly; _allDwgNotes must not be null.
        /// </summary>
        public static bool GetDwgLockState(AllDwgNotes _allDwgNotes)
        {
            return _allDwgNotes.LockedNotes;
        }

        /// <summary>
        /// The note must exist, since the lookup result is used without a null check.
        /// </summary>
        public static List<string> GetNoteTextSegmentValues(AllDwgNotes _allDwgNotes, string noteID)
        {
            List<string> textSegments = new List<string>();
            var note = GetNoteFromDwgData(_allDwgNotes, noteID);

            foreach (var segment in note.TextSegment)
            {
                string strSegment = Convert.ToString(segment.SegmentValue);
                textSegments.Add(strSegment);
            }
            return textSegments;
        }

        /// <summary>
        /// NoteNum is text such as "12."; dots are removed and the rest parsed as a 16-bit integer,
        /// giving 12, and "1.2" also gives 12. A missing note, unparsable text or a value above
        /// 32767 such as "40000" yields 0.
        /// </summary>
        public static int GetNoteNumByID(AllDwgNotes _allDwgNotes, string noteID)
        {
            int noteNum = 0;

            var note = GetNoteFromDwgData(_allDwgNotes, noteID);
            if (note != null)
            {
                try
                {
                    noteNum = Convert.ToInt16(note.NoteNum.Replace(".", ""));
                }
                catch (Exception)
                {
                }
            }

            return noteNum;
        }

        /// <summary>
        /// A missing note gives Unknown. Enum.Parse also accepts numeric text, so "7" casts to 7
        /// whether or not a member has that value.
        /// </summary>
        public static NoteTypes_e GetNoteTypeByID(AllDwgNotes _allDwgNotes, string noteID)
        {
            NoteTypes_e noteType = NoteTypes_e.Unknown;
            var note = GetNoteFromDwgData(_allDwgNotes, noteID);
            if (note != null)
            {
                try
                {
                    // Matching ignores case. A missing or unknown type name leaves the result as
                    // Unknown.
                    noteType = (NoteTypes_e)Enum.Parse(typeof(NoteTypes_e), note.NoteType, ignoreCase: true);
                }
                catch (Exception)
                {
                }
            }
            return noteType;
        }

        /// <summary>
        /// False both when the note is missing and when FlagNote is false.
        /// </summary>
        public static bool IsFlagNote(AllDwgNotes _allDwgNotes, string noteID)
        {
            bool flagNote = false;
            var note = GetNoteFromDwgData(_allDwgNotes, noteID);
            if (note != null)
            {
                flagNote = note.FlagNote;
            }
            return flagNote;
        }

        /// <summary>
        /// Compares lowercased IDs, so "N1" matches "n1". The first match in stored sheet and note
        /// order wins, so a duplicate ID on a later sheet is never reached; SheetNotes must be
        /// non-null.
        /// </summary>
        private static DwgNote GetNoteFromDwgData(AllDwgNotes _allDwgNotes, String noteID)
        {
            foreach (var sheetNotes in _allDwgNotes.SheetNotes)
            {
                foreach (var note in sheetNotes.DwgNote)
                {
                    if (note.NoteID.ToLower() == noteID.ToLower()) { return note; }
                }
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match on the first sheet; assumes SheetNotes is non-null.
        /// </summary>
        public static SheetNotes GetAnnViewData(AllDwgNotes _allDwgNotes, string annViewName)
        {
            foreach (var sheetNotes in _allDwgNotes.SheetNotes)
            {
                if (sheetNotes.NoteHeader.AnnotationViewName == annViewName) { return sheetNotes; }
            }
            return null;
        }

        /// <summary>
        /// First sheet whose header SheetIndex equals sheetNum, or null; SheetNotes must be
        /// non-null.
        /// </summary>
        public static SheetNotes GetSheetData(AllDwgNotes _allDwgNotes, int sheetNum)
        {
            foreach (var sheetNotes in _allDwgNotes.SheetNotes)
            {
                if (sheetNotes.NoteHeader.SheetIndex == sheetNum) { return sheetNotes; }
            }
            return null;
        }

        /// <summary>
        /// False when there is no sheet list or no view of that exact name, letting callers return
        /// their empty value instead of throwing.
        /// </summary>
        private static bool AnnViewIsValid(AllDwgNotes _allDwgNotes, string annViewName)
        {
            if (_allDwgNotes.SheetNotes == null)
            {
                return false;
            }
            var additionalInformationData = _allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.AnnotationViewName == annViewName);
            if (additionalInformationData != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same guard keyed on SheetIndex, run before GetSheetData.
        /// </summary>
        private static bool SheetNumIsValid(AllDwgNotes _allDwgNotes, int sheetNum)
        {
            if (_allDwgNotes.SheetNotes == null)
            {
                return false;
            }
            var additionalInformationData = _allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetNum);
            if (additionalInformationData != null)
            {
                return true;
            }
            return false;
        }
    }
}
