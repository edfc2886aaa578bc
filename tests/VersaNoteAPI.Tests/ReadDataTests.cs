/*
 * Checks ReadData's lookups over drawing notes that NoteDeserializer parses from a fixed XML
 * string. The stored sheets come in the order 2 then 1, so each sheet query must match on
 * SheetIndex rather than array position. Sheet 3 has no data and gives the fallback values.
 * Lookups by note ID ignore case, but the annotation view name must match exactly. Note number,
 * type and flag fall back to 0, Unknown and false when an ID or value is missing.
 */
using System.Collections.Generic;
using DrawingNotesXML;
using VersaNoteAPI;
using Xunit;

namespace VersaNoteAPI.Tests
{
    /// <summary>
    /// ReadData's queries over note data as it is stored in a drawing: the XML is read back
    /// through 004's deserializer, as VersaNote does with the drawing's storage stream.
    /// </summary>
    public class ReadDataTests
    {
        // Sheets are stored out of order, so a lookup by array position gives the wrong sheet.
        private const string StoredXml =
            "<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
            "<AllDwgNotes AutoAddStandalone=\"true\">" +
            "<SheetNotes>" +
            "<NoteHeader SheetIndex=\"2\" CategoryID=\"c2\" CategoryName=\"Machining\" ColumnCount=\"3\" />" +
            "<DwgNote NoteID=\"A1\" NoteNum=\"12.\" NoteType=\"GTol\" FlagNote=\"true\">" +
            "<TextSegment SegmentValue=\"FLATNESS\" SegmentType=\"Static\" />" +
            "<TextSegment SegmentType=\"Field\" />" +
            "<TextSegment SegmentValue=\"MM\" SegmentType=\"Static\" />" +
            "</DwgNote>" +
            "<DwgNote NoteID=\"A2\" NoteNum=\"x.\" NoteType=\"standard\" />" +
            "</SheetNotes>" +
            "<SheetNotes>" +
            "<NoteHeader SheetIndex=\"1\" AnnotationViewName=\"Notes View\" CategoryID=\"c1\" CategoryName=\"General\" ColumnCount=\"1\" />" +
            "<DwgNote NoteID=\"B1\" NoteNum=\"1.\" NoteType=\"Custom\" />" +
            "<DwgNote NoteID=\"B2\" NoteNum=\"2.\" NoteType=\"GeoTol\" />" +
            "</SheetNotes>" +
            "<LockedNotes>true</LockedNotes>" +
            "</AllDwgNotes>";

        /// <summary>
        /// Each call parses the XML anew, so no test sees objects another test has used.
        /// </summary>
        private static AllDwgNotes Stored() => NoteDeserializer.DeSerializeXMLDrawingNotes(StoredXml);

        [Fact]
        public void SheetIndexesWithNotes_InStoredOrder_EmptyWithoutData()
        {
            // Indexes come back in stored order, 2 then 1. Both null input and a document with no
            // sheets give an empty list.
            Assert.Equal(new List<int> { 2, 1 }, ReadData.GetSheetIndexesWithNotes(Stored()));
            Assert.Empty(ReadData.GetSheetIndexesWithNotes(null));
            Assert.Empty(ReadData.GetSheetIndexesWithNotes(NoteDeserializer.DeSerializeXMLDrawingNotes("<AllDwgNotes />")));
        }

        /// <summary>
        /// Sheet 3 is absent, so it gives null IDs, zero columns and empty category strings.
        /// </summary>
        [Theory]
        [InlineData(1, "B1,B2", 1, "c1", "General")]
        [InlineData(2, "A1,A2", 3, "c2", "Machining")]
        [InlineData(3, null, 0, "", "")]
        public void SheetQueries_FindTheSheetBySheetIndex(int sheetNum, string noteIDs, int columnCount, string categoryID, string categoryName)
        {
            var allDwgNotes = Stored();

            var ids = ReadData.GetNoteIDsFromSheet(allDwgNotes, sheetNum);

            // Joining the IDs lets the null case and the list cases share one assertion.
            Assert.Equal(noteIDs, ids == null ? null : string.Join(",", ids));
            Assert.Equal(columnCount, ReadData.GetColumnCount(allDwgNotes, sheetNum));
            Assert.Equal(categoryID, ReadData.GetSelectedCategoryID(allDwgNotes, sheetNum));
            Assert.Equal(categoryName, ReadData.GetSelectedCategoryName(allDwgNotes, sheetNum));
        }

        /// <summary>
        /// Only the sheet whose AnnotationViewName is "Notes View" matches; the lower-case name
        /// finds nothing.
        /// </summary>
        [Theory]
        [InlineData("Notes View", "B1,B2")]
        [InlineData("notes view", null)]
        public void NoteIDsFromAnnView_MatchTheViewNameExactly(string annViewName, string noteIDs)
        {
            var ids = ReadData.GetNoteIDsFromAnnView(Stored(), annViewName);

            Assert.Equal(noteIDs, ids == null ? null : string.Join(",", ids));
        }

        [Fact]
        public void DwgLockState_IsReadFromLockedNotes()
        {
            // LockedNotes set to true gives true, and a document without the element gives false.
            Assert.True(ReadData.GetDwgLockState(Stored()));
            Assert.False(ReadData.GetDwgLockState(NoteDeserializer.DeSerializeXMLDrawingNotes("<AllDwgNotes />")));
        }

        [Fact]
        public void NoteTextSegmentValues_AllSegmentsInOrder()
        {
            // The field segment has no SegmentValue, so its slot is null. The lower-case "a1"
            // still finds A1.
            Assert.Equal(new List<string> { "FLATNESS", null, "MM" }, ReadData.GetNoteTextSegmentValues(Stored(), "a1"));
        }

        /// <summary>
        /// "12." gives 12 while "x." falls back to 0. "standard" maps to Standard regardless of
        /// case, while "GeoTol" gives Unknown. The unknown ID Z9 gives 0, Unknown and false.
        /// </summary>
        [Theory]
        [InlineData("a1", 12, NoteTypes_e.GTol, true)]
        [InlineData("A2", 0, NoteTypes_e.Standard, false)]
        [InlineData("B2", 2, NoteTypes_e.Unknown, false)]
        [InlineData("Z9", 0, NoteTypes_e.Unknown, false)]
        public void NoteLookupsByID_IgnoreCase_AndFallBack(string noteID, int noteNum, NoteTypes_e noteType, bool flagNote)
        {
            var allDwgNotes = Stored();

            Assert.Equal(noteNum, ReadData.GetNoteNumByID(allDwgNotes, noteID));
            Assert.Equal(noteType, ReadData.GetNoteTypeByID(allDwgNotes, noteID));
            Assert.Equal(flagNote, ReadData.IsFlagNote(allDwgNotes, noteID));
        }
    }
}
