/*
 * Round-trip tests for the drawing-notes XML: each test builds a two-sheet note set, serializes it
 * with NoteSerializer, reads it back with NoteDeserializer and checks what survives. The first
 * test checks a plain round trip. The others pass a sheet index, settings and new notes to the
 * serializer and check whether a sheet's notes are replaced or a new sheet is added.
 */
using System.Collections.Generic;
using System.Linq;
using DrawingNotesXML;
using Xunit;

namespace Libraries.Tests
{
    public class DrawingNotesTests
    {
        /// <summary>
        /// Builds a one-segment Standard note, so a test can find the note's text at
        /// TextSegment[0].
        /// </summary>
        static DwgNote NewNote(string id, string num, string text)
        {
            return new DwgNote
            {
                NoteID = id, NoteNum = num, NoteType = NoteTypes_e.Standard.ToString(),
                TextSegment = new[] { new TextSegment { SegmentID = "s1", SegmentValue = text } }
            };
        }

        /// <summary>
        /// Sheet index 1 comes first in the array and sheet index 0 second, so the tests below can
        /// show that array order and sheet index are separate.
        /// </summary>
        static AllDwgNotes TwoSheets()
        {
            return new AllDwgNotes
            {
                AutoUpdateTables = true,
                SheetNotes = new[]
                {
                    new SheetNotes { NoteHeader = new DwgNoteHeader { SheetIndex = 1, ColumnCount = 2 }, DwgNote = new[] { NewNote("a1", "1.", "DEBURR") } },
                    new SheetNotes { NoteHeader = new DwgNoteHeader { SheetIndex = 0, AnnotationViewName = "Notes Area" }, DwgNote = new[] { NewNote("b1", "1.", "PAINT") } }
                }
            };
        }

        [Fact]
        public void DrawingNotesReadBack()
        {
            AllDwgNotes notes = TwoSheets();
            // Turns the first sheet's note into a GTol note so the GTolInfo fields go through the
            // round trip too.
            notes.SheetNotes[0].DwgNote[0].NoteType = NoteTypes_e.GTol.ToString();
            notes.SheetNotes[0].DwgNote[0].GTolInfo = new GTolInfo { Tolerance = "0.05", Datum1 = "A", GTolxOffset = 1.5 };
            // A control character cannot be stored in XML and is dropped.
            notes.SheetNotes[1].DwgNote[0].TextSegment[0].SegmentValue = "PAINT\u0001 RED & BLUE";
            notes.AutoUpdateSheetNames = new[] { "Sheet 2" };

            // With only the note set passed, the serializer writes the notes as they are and
            // merges nothing in.
            AllDwgNotes read = NoteDeserializer.DeSerializeXMLDrawingNotes(NoteSerializer.SerializeXMLDwgNotes(notes));

            Assert.True(read.AutoUpdateTables);
            Assert.Equal(new[] { "Sheet 2" }, read.AutoUpdateSheetNames);
            Assert.Equal(2, read.SheetNotes[0].NoteHeader.ColumnCount);
            Assert.Equal("0.05", read.SheetNotes[0].DwgNote[0].GTolInfo.Tolerance);
            Assert.Equal(1.5, read.SheetNotes[0].DwgNote[0].GTolInfo.GTolxOffset);
            Assert.Equal("Notes Area", read.SheetNotes[1].NoteHeader.AnnotationViewName);
            Assert.Equal("PAINT RED & BLUE", read.SheetNotes[1].DwgNote[0].TextSegment[0].SegmentValue);
            // Reads the original note rather than the read-back copy, so this checks the
            // segment-list helper on its own.
            Assert.Equal("DEBURR", NoteDeserializer.GetTextSegmentListFromDwgNote(notes.SheetNotes[0].DwgNote[0]).Single().SegmentValue);
        }

        [Fact]
        public void SheetStoredWithNoNotesReadsBackWithNoNotes()
        {
            // Passing an empty newDwgNotes array for sheet index 1 stores that sheet with no notes
            // rather than leaving its old DEBURR note.
            AllDwgNotes read = NoteDeserializer.DeSerializeXMLDrawingNotes(NoteSerializer.SerializeXMLDwgNotes(
                TwoSheets(), 1, "", 1, false, "", "", "", newDwgNotes: new DwgNote[0]));

            // Sheet index 1 sits at array position 0, so position 0 is the sheet that was
            // replaced.
            Assert.Empty(read.SheetNotes[0].DwgNote);
        }

        [Fact]
        public void SheetNotesAreReplacedOrAdded()
        {
            Template template = new Template { TemplateID = "t1", NoteSettings = new NoteSettings { HeaderText = "GENERAL NOTES", ReverseOrder = true } };
            // The note numbers "1." and "12." lead to a MaxNoteNum of 12 in the stored header.
            DwgNote[] newNotes = { NewNote("a2", "1.", "CHAMFER"), NewNote("a3", "12.", "TAP") };

            AllDwgNotes read = NoteDeserializer.DeSerializeXMLDrawingNotes(NoteSerializer.SerializeXMLDwgNotes(
                TwoSheets(), 1, "", 3, false, "Notes Area", @"C:\t.vnt", "", 0.25, template, new[] { new DwgCategory { CategoryID = "c1", CategoryName = "General" } }, newNotes));

            Assert.Equal(2, read.SheetNotes.Length);
            DwgNoteHeader header = read.SheetNotes[0].NoteHeader;
            Assert.Equal(new[] { "CHAMFER", "TAP" }, read.SheetNotes[0].DwgNote.Select(n => n.TextSegment[0].SegmentValue));
            // ReverseOrder and the header text come from the template's NoteSettings.
            // ContinueFromAnnView reads back empty although "Notes Area" was passed, because the
            // flag argument is false.
            Assert.Equal(new object[] { 1, "t1", 3, 12, true, "GENERAL NOTES", 0.25, "c1", "" },
                new object[] { header.SheetIndex, header.TemplateID, header.ColumnCount, header.MaxNoteNum, header.ReverseOrder, header.TableHeaderText, header.RowSpacing, header.CategoryID, header.ContinueFromAnnView });
            Assert.Equal("PAINT", read.SheetNotes[1].DwgNote[0].TextSegment[0].SegmentValue);

            // No sheet has index 3, so the new notes go on a third sheet at the end and the
            // existing order 1, 0 is kept.
            read = NoteDeserializer.DeSerializeXMLDrawingNotes(NoteSerializer.SerializeXMLDwgNotes(
                TwoSheets(), 3, null, 1, false, "", "", "", newDwgNotes: newNotes));

            Assert.Equal(new[] { 1, 0, 3 }, read.SheetNotes.Select(s => s.NoteHeader.SheetIndex));
            Assert.Equal("TAP", read.SheetNotes[2].DwgNote[1].TextSegment[0].SegmentValue);
        }

        [Fact]
        public void AnnotationViewNotesAreReplaced()
        {
            // Supplies the annotation view's index, which ends up as AnnotationViewIndex 4 in the
            // replaced sheet's header.
            Dictionary<string, int> annViews = new Dictionary<string, int> { { "Notes Area", 4 } };

            // Sheet index 0 and the view name "Notes Area" select the second sheet. The flag is
            // true, so "Other View" is stored as ContinueFromAnnView.
            AllDwgNotes read = NoteDeserializer.DeSerializeXMLDrawingNotes(NoteSerializer.SerializeXMLDwgNotes(
                TwoSheets(), 0, "Notes Area", 1, true, "Other View", "", "Drawing View1", newDwgNotes: new[] { NewNote("b2", "2.", "MASK") }, annViewInfo: annViews));

            Assert.Equal(2, read.SheetNotes.Length);
            Assert.Equal("DEBURR", read.SheetNotes[0].DwgNote[0].TextSegment[0].SegmentValue);
            // The first sheet keeps its DEBURR note and its default view index of 0.
            Assert.Equal(0, read.SheetNotes[0].NoteHeader.AnnotationViewIndex);
            DwgNoteHeader header = read.SheetNotes[1].NoteHeader;
            Assert.Equal(new object[] { "Notes Area", 4, "Other View", "Drawing View1", "", "MASK" },
                new object[] { header.AnnotationViewName, header.AnnotationViewIndex, header.ContinueFromAnnView, header.ChildLinkDrawingView, header.TableHeaderText, read.SheetNotes[1].DwgNote[0].TextSegment[0].SegmentValue });
        }
    }
}
