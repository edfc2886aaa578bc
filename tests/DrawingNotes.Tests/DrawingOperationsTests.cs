/*
 * Checks the add-in's note numbering, note-table row building, flag, indent and link codes, and
 * how the notes XML kept in a drawing's third-party storage is read and written. The Note and
 * Sheet helpers build small note sets in memory. The storage tests pass a TestDrawing whose stream
 * lives in memory, plus a cache dictionary keyed by the lower-cased drawing path, so each test can
 * tell whether the code used the cached XML or went to the storage. TempDrawingPath gives each
 * test its own key, so cache entries never carry over from one test to another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using DrawingNotes.Notes;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using Xunit;

namespace DrawingNotes.Tests
{
    public class DrawingOperationsTests
    {
        /// <summary>
        /// Builds a note with a fresh GUID as its ID and a single static text segment; sub marks it
        /// as a sub-note numbered subNum.
        /// </summary>
        private static DwgNote Note(string num, string type, string text, bool sub = false, string subNum = "")
        {
            return new DwgNote
            {
                NoteID = Guid.NewGuid().ToString(),
                NoteNum = num,
                NoteType = type,
                SubNote = sub,
                SubNum = subNum,
                TextSegment = new[] { new TextSegment { SegmentValue = text, SegmentType = SegmentTypes_e.Static.ToString() } }
            };
        }

        /// <summary>
        /// Wraps the notes in an AllDwgNotes holding one sheet entry, whose header carries only the
        /// sheet index.
        /// </summary>
        private static AllDwgNotes Sheet(int sheetIndex, params DwgNote[] notes)
        {
            return new AllDwgNotes
            {
                SheetNotes = new[] { new SheetNotes { NoteHeader = new DwgNoteHeader { SheetIndex = sheetIndex }, DwgNote = notes } }
            };
        }

        // Note numbering

        [Theory]
        [InlineData(false, "", "4.", null)]
        [InlineData(true, "", "3.", "1.")]
        [InlineData(true, "2.", "3.", "3.")]
        public void GetNextNoteNum_StepsNoteOrSubNumber(bool nextSubNum, string subNum, string expectedNum, string expectedSub)
        {
            // The current note is "3." and is a sub-note only when subNum is given. Stepping the
            // main number gives "4." with no sub-number. Asking for a sub-number under a plain
            // note keeps "3." and starts at "1.". After sub-note "2." it gives "3." under the same
            // main number.
            string[] next = HelperMethods.GetNextNoteNum(Note("3.", "Standard", "", subNum != "", subNum), nextSubNum);

            Assert.Equal(expectedNum, next[0]);
            Assert.Equal(expectedSub, next[1]);
        }

        // Note-table rows: building and renumbering

        [Fact]
        public void BuildTableNotes_ContinuesFromTheStartNumber_AndCarriesTheGTolFrame()
        {
            DwgNote gtol = Note("5.", "GTol", "PROFILE");
            gtol.GTolInfo = new GTolInfo { Tolerance = "0.1", Datum1 = "A" };
            AllDwgNotes notes = Sheet(2, gtol, Note("6.", "Standard", "BREAK EDGES"), Note("6.", "Standard", "TYP", true, "1."));

            // Numbering restarts at 3 whatever the stored numbers were: 5. becomes 3., 6. becomes
            // 4., and its sub-note becomes 4.1. The check on DwgNote[1] below shows that the new
            // numbers are also written back into the notes passed by ref.
            var rows = HelperMethods.BuildTableNotes(ref notes, null, 2, false, 3);

            Assert.Equal(new[] { "3.", "4.", "4.1." }, rows.Select(r => r.FullNoteNum));
            Assert.Equal(NoteTypes_e.GTol, rows[0].NoteType);
            Assert.True(rows[0].GTolInfo.AddGTol);
            Assert.Equal("0.1", rows[0].GTolInfo.Tolerance);
            Assert.Equal("BREAK EDGES", rows[1].Text);
            Assert.Equal("4.", notes.SheetNotes[0].DwgNote[1].NoteNum);
        }

        [Fact]
        public void BuildTableNotes_InTransferMode_DropsGTolAndBomNotes_AndClosesTheGaps()
        {
            DwgNote bom = Note("3.", "Standard", "<BOM_ITEM_1:QTY> PLACES");
            bom.BomLinkItems = new[] { new LinkItem { DisplayText = "<BOM_ITEM_1:QTY>" } };
            DwgNote columnBreak = Note(null, "NewColumn", "");
            columnBreak.ContTableHeaderText = "NOTES (CONT.)";
            AllDwgNotes notes = Sheet(1, Note("1.", "GTol", "PROFILE"), Note("2.", "Standard", "TORQUE"), bom, columnBreak, Note("4.", "Standard", "PAINT"));

            // In transfer mode the GTol note and the note carrying a BOM link are dropped. The
            // remaining notes renumber from 1 without gaps: 2. becomes 1. and 4. becomes 2. The
            // column break stays as a row with a blank number and blank text, and it keeps its
            // continued-table header.
            var rows = HelperMethods.BuildTableNotes(ref notes, null, 1, true);

            Assert.Equal(new[] { "1. TORQUE", " ", "2. PAINT" }, rows.Select(r => r.NoteNum + " " + r.Text));
            Assert.Equal("NOTES (CONT.)", rows[1].ContTableHeaderText);
        }

        // Flag and indent codes

        [Theory]
        [InlineData("<border type=1 size=0  padding=0>12.</border>", "12.")]
        [InlineData("7.", "7.")]
        public void GetNoteNumFromFlagCode_ReadsTheNumberInsideTheBorder(string cell, string expected)
        {
            // A number wrapped in a border tag yields just "12."; a bare number passes through
            // unchanged.
            Assert.Equal(expected, HelperMethods.GetNoteNumFromFlagCode(cell));
        }

        [Fact]
        public void IndentCode_IsWrittenFoundAndStripped()
        {
            // ExtractIndentCode returns the leading paragraph code, or an empty string when the
            // text has none. RemoveIndentCodeFromNumCell strips that code so only the number is
            // left.
            string code = NoteTables.GenerateIndentCode(NoteTables.SUB_INDENT_VALUE);

            Assert.Equal("<PARA indent=5 findent=5>", code);
            Assert.Equal(code, NoteTables.ExtractIndentCode(code + "DEBURR"));
            Assert.Equal("", NoteTables.ExtractIndentCode("DEBURR"));
            Assert.Equal("3.", LinkBomItems.RemoveIndentCodeFromNumCell(code + "3."));
        }

        [Fact]
        public void LinkedAnnotationTag_RoundTripsNumberPrefixAndSuffix()
        {
            // The tag is the annotation name followed by the note ID and a second field after a
            // semicolon. The third argument holds the number, prefix and suffix, separated by
            // semicolons. The bare read has an empty third argument and gets "4." from the
            // displayed text "4", so the number gains a trailing period. The second tag field (7,
            // 8) is not checked here.
            LinkedAnnInfo info = LinkedFlagAnns.GetLinkedAnnInfoFromTag(LinkedFlagAnns.FLAGANNOTATIONNAME + "n1;7", "SEE 3 TYP", "3;SEE;TYP");
            LinkedAnnInfo bare = LinkedFlagAnns.GetLinkedAnnInfoFromTag(LinkedFlagAnns.FLAGANNOTATIONNAME + "n2;8", "4", "");

            Assert.Equal(new[] { "n1", "3.", "SEE", "TYP" }, new[] { info.noteID, info.noteNum, info.prefix, info.suffix });
            Assert.Equal("SEE 3 TYP", LinkedFlagAnns.GetLinkedAnnText(info.noteNum, info.prefix, info.suffix));
            Assert.Equal("4.", bare.noteNum);
        }

        // Link text

        [Fact]
        public void GetDwgTextFromLinkInfo_ReplacesLinkCodesInOrder()
        {
            // BOM codes are filled from the BOM list by their order in the text, not by item
            // number. BOM_ITEM_2 takes the first entry, P-100. BOM_ITEM_5 meets the null second
            // entry and stays as written. The component property code takes the first child entry.
            string text = "USE <BOM_ITEM_2:PART NUMBER> AND <BOM_ITEM_5:PART NUMBER>, MASS <COMP:BRACKET/PROP:Mass>";
            var bom = new List<LinkItem> { new LinkItem { DwgNoteText = "P-100" }, null };
            var child = new List<LinkItem> { new LinkItem { DwgNoteText = "1.2 kg" } };

            Assert.Equal("USE P-100 AND <BOM_ITEM_5:PART NUMBER>, MASS 1.2 kg", LinkMethods.GetDwgTextFromLinkInfo(text, bom, child));
        }

        [Theory]
        [InlineData("<BOM_ITEM_?:QTY> PLACES", true)]
        [InlineData("MASS <COMP:BRACKET/PROP:Mass>", true)]
        [InlineData("BREAK ALL EDGES", false)]
        public void CheckIfTextContainsLinks_FindsBomAndChildLinks(string text, bool expected)
        {
            // A question mark in place of the BOM item number still counts as a link.
            Assert.Equal(expected, LinkMethods.CheckIfTextContainsLinks(text));
        }

        [Fact]
        public void RemoveMissingLinks_KeepsOnlyLinksStillInTheText()
        {
            var bom = new List<LinkItem> { new LinkItem { DisplayText = "<BOM_ITEM_1:QTY>" }, new LinkItem { DisplayText = "<BOM_ITEM_2:QTY>" } };
            var child = new List<LinkItem> { new LinkItem { DisplayText = "<COMP:A/PROP:Mass>" }, new LinkItem { DisplayText = "<COMP:B/PROP:Mass>" } };
            string text = "<BOM_ITEM_2:QTY> PLACES, <COMP:A/PROP:Mass>";

            // Each list keeps only the entries whose DisplayText still appears in the text, so BOM
            // item 1 and component B are dropped. GetPropNameFromLinkText returns the name after
            // PROP:.
            Assert.Equal(new[] { "<BOM_ITEM_2:QTY>" }, LinkMethods.RemoveMissingBomLinksFromList(text, bom).Select(l => l.DisplayText));
            Assert.Equal(new[] { "<COMP:A/PROP:Mass>" }, LinkMethods.RemoveMissingChildLinksFromList(text, child).Select(l => l.DisplayText));
            Assert.Equal("Mass", LinkMethods.GetPropNameFromLinkText("<COMP:?/PROP:Mass>"));
        }

        [Fact]
        public void UpdateNoteTextBomItemNum_RewritesOnlyTheChosenLink()
        {
            var bom = new List<LinkItem> { new LinkItem { ColumnTitle = "qty" }, new LinkItem { ColumnTitle = "part number" } };

            // Index 1 picks the second link in the text, whose item number becomes 7 while the
            // first link stays as it is. The list's column titles differ from the text only in
            // case.
            string updated = LinkMethods.UpdateNoteTextBomItemNum("<BOM_ITEM_1:QTY> X <BOM_ITEM_2:PART NUMBER>", bom, "7", 1);

            Assert.Equal("<BOM_ITEM_1:QTY> X <BOM_ITEM_7:PART NUMBER>", updated);
            // Item numbers of two digits count as links too.
            Assert.Equal("<BOM_ITEM_12:QTY> X <BOM_ITEM_7:PART NUMBER>", LinkMethods.UpdateNoteTextBomItemNum("<BOM_ITEM_12:QTY> X <BOM_ITEM_2:PART NUMBER>", bom, "7", 1));
        }

        // Note XML through the document's third-party storage

        private static string TempDrawingPath()
        {
            // A unique file name per test keeps each cache key, the lower-cased path, apart from
            // every other test's key.
            return Path.Combine(Path.GetTempPath(), "VersaNoteTest_" + Guid.NewGuid() + ".SLDDRW");
        }

        [Fact]
        public void ReadXMLDwgNotes_UsesTheCachedXml_AndHidesDeletedSheets()
        {
            var doc = new TestDrawing(TempDrawingPath(), true);
            AllDwgNotes stored = Sheet(1, Note("1.", "Standard", "DEBURR"));
            // Sheet 2 is stored but flagged as deleted.
            stored.SheetNotes = stored.SheetNotes.Concat(new[] { new SheetNotes { NoteHeader = new DwgNoteHeader { SheetIndex = 2, DeletedSheet = true }, DwgNote = new DwgNote[0] } }).ToArray();
            var xmlNotes = new Dictionary<string, string> { { doc.Path.ToLower(), NoteSerializer.SerializeXMLDwgNotes(stored) } };

            // The cache already holds this path's XML, so the read parses it without opening the
            // storage, and OpenedStream stays null. The deleted sheet is left out of the result.
            AllDwgNotes read = ThirdPartyStorage.ReadXMLDwgNotes(doc, ref xmlNotes);

            Assert.Equal(1, read.SheetNotes.Single().NoteHeader.SheetIndex);
            Assert.Equal("DEBURR", read.SheetNotes[0].DwgNote[0].TextSegment[0].SegmentValue);
            Assert.Null(doc.OpenedStream);
        }

        [Fact]
        public void ReadXMLDwgNotes_WithNoStoredStream_CachesEmptyXmlAndReleasesTheStorage()
        {
            var doc = new TestDrawing(TempDrawingPath(), false);
            var xmlNotes = new Dictionary<string, string>();

            // With no stream stored, the read opens the named stream and releases the storage
            // once. It returns notes with no sheets and caches an empty string for the path.
            AllDwgNotes read = ThirdPartyStorage.ReadXMLDwgNotes(doc, ref xmlNotes);

            Assert.Null(read.SheetNotes);
            Assert.Equal(ThirdPartyStorage.THIRDPARTYSTREAMNAME, doc.OpenedStream);
            Assert.Equal(1, doc.Releases);
            Assert.Equal("", xmlNotes[doc.Path.ToLower()]);
        }

        [Fact]
        public void ReadXMLDwgNotes_AfterAFailedStorageRead_LeavesNoEmptyNotesCached()
        {
            var doc = new TestDrawing(TempDrawingPath(), true);
            var xmlNotes = new Dictionary<string, string>();
            // Disposing the backing MemoryStream makes the storage read throw.
            doc.Stream.Data.Dispose();

            Assert.Throws<ObjectDisposedException>(() => ThirdPartyStorage.ReadXMLDwgNotes(doc, ref xmlNotes));

            // The next read goes to the storage again; an empty entry here would be saved over
            // the stored notes.
            Assert.False(xmlNotes.ContainsKey(doc.Path.ToLower()));
        }

        [Theory]
        [InlineData("A,C,D,B")]
        [InlineData("A,D,B,C")]
        public void SwapStoredSheetIndicies_NotesFollowTheMovedSheet(string sheetOrder)
        {
            string[] newOrder = sheetOrder.Split(',');
            // The drawing now reports its sheets in the new order. The stored notes still sit at
            // indices 1 to 4 in the old order A, B, C, D, each note holding its sheet's name as
            // text.
            var doc = new TestSheetedDrawing(TempDrawingPath(), true, newOrder);
            var prevOrder = new List<string> { "A", "B", "C", "D" };
            AllDwgNotes stored = new AllDwgNotes { SheetNotes = prevOrder.Select((name, i) => new SheetNotes { NoteHeader = new DwgNoteHeader { SheetIndex = i + 1 }, DwgNote = new[] { Note("1.", "Standard", name) } }).ToArray() };
            var xmlNotes = new Dictionary<string, string> { { doc.Path.ToLower(), NoteSerializer.SerializeXMLDwgNotes(stored) } };
            var sheetTemplates = new Dictionary<string, string>();

            // For A,C,D,B, B's notes move to index 4 and those of C and D move to 2 and 3. Reading
            // them back ordered by index must give the new sheet order.
            ThirdPartyStorage.SwapStoredSheetIndicies(doc, prevOrder, newOrder.ToList(), ref sheetTemplates, ref xmlNotes);

            AllDwgNotes read = ThirdPartyStorage.ReadXMLDwgNotes(doc, ref xmlNotes);
            Assert.Equal(newOrder, read.SheetNotes.OrderBy(s => s.NoteHeader.SheetIndex).Select(s => s.DwgNote[0].TextSegment[0].SegmentValue));
        }

        [Fact]
        public void DeleteNoteTable_WithAHiddenNumberColumn_ReturnsTheDeletedTablesLayout()
        {
            // The table's name ends in 1_2 and its number column is hidden.
            var table = new TestTable(NoteTables.DWGNOTETABLENAME + "1_2", true);
            // The handler's constructor needs the add-in, which Mono cannot load; only its
            // suppressEvent flag is used here.
            var docHandler = (DocumentEventHandler)FormatterServices.GetUninitializedObject(typeof(DocumentEventHandler));

            // TestTable throws once deleted, so the layout values checked below must be read
            // before the delete. They come from the fake: position 0.1 and 0.2, column widths 0.01
            // and 0.02, and the hidden flag true. The reported column index is 2.
            var layouts = NoteTables.DeleteNoteTable(new TestTableDrawing(table), docHandler);

            Assert.True(table.Deleted);
            var layout = layouts.Single();
            Assert.Equal(new object[] { 2, 0.1, 0.2, true, 0.01, 0.02 }, new object[] { layout.tableColumnIndex, layout.tableXpos, layout.tableYpos, layout.column1hidden, layout.column1width, layout.column2width });
        }

        [Fact]
        public void AddCustomNote_OnASheetWithoutNotes_AndAtTheTop_IsNumberedOne()
        {
            var doc = new TestSheetedDrawing(TempDrawingPath(), true, "Sheet1");
            var xmlNotes = new Dictionary<string, string> { { doc.Path.ToLower(), NoteSerializer.SerializeXMLDwgNotes(new AllDwgNotes()) } };

            // The first call adds a note at position -1 to a sheet with no notes, and the second
            // adds one at position 0. Both come out numbered 1., with the note added at 0 placed
            // first.
            var first = InteropApiMethods.AddCustomNote(new TestApp(doc), 1, "DEBURR", -1, false, "", false, null, ref xmlNotes, null, true, false);
            var top = InteropApiMethods.AddCustomNote(new TestApp(doc), 1, "PAINT", 0, false, "", false, null, ref xmlNotes, null, true, false);

            Assert.True(first.Success && top.Success, first.Message + " " + top.Message);
            DwgNote[] notes = ThirdPartyStorage.ReadXMLDwgNotes(doc, ref xmlNotes).SheetNotes.Single().DwgNote;
            Assert.Equal(new[] { "1. PAINT", "1. DEBURR" }, notes.Select(n => n.NoteNum + " " + n.TextSegment[0].SegmentValue));
        }

        [Fact]
        public void RemoveSheetNotes_OnAModel_KeepsTheOtherViewsNotes()
        {
            var doc = new TestDrawing(TempDrawingPath(), true);
            AllDwgNotes stored = new AllDwgNotes { SheetNotes = new[] { "*Front", "*Top" }.Select(v => new SheetNotes { NoteHeader = new DwgNoteHeader { AnnotationViewName = v }, DwgNote = new[] { Note("1.", "Standard", v) } }).ToArray() };
            var xmlNotes = new Dictionary<string, string> { { doc.Path.ToLower(), NoteSerializer.SerializeXMLDwgNotes(stored) } };

            // On a model, notes are grouped by annotation view name instead of sheet index, so
            // removing *Front leaves only the *Top entry.
            ThirdPartyStorage.RemoveSheetNotes(doc, 0, "*Front", ref xmlNotes, false);

            Assert.Equal("*Top", ThirdPartyStorage.ReadXMLDwgNotes(doc, ref xmlNotes).SheetNotes.Single().NoteHeader.AnnotationViewName);
        }

        [Fact]
        public void WriteXMLDwgNotesToStorage_WritesTheCachedXmlOfTheActiveDrawing()
        {
            var doc = new TestDrawing(TempDrawingPath(), true);
            string xml = NoteSerializer.SerializeXMLDwgNotes(Sheet(1, Note("1.", "Standard", "DEBURR")));
            var xmlNotes = new Dictionary<string, string> { { doc.Path.ToLower(), xml } };
            // Longer XML saved before is replaced whole, leaving none of its bytes behind.
            byte[] older = Encoding.UTF8.GetBytes(xml + "<!-- saved before -->");
            doc.Stream.Data.Write(older, 0, older.Length);
            doc.Stream.Data.Position = 0;

            // The host hands a COM stream; Marshal.ReleaseComObject refuses this managed one only
            // after the write and the storage release, so that exception is set aside.
            Record.Exception(() => ThirdPartyStorage.WriteXMLDwgNotesToStorage(new TestApp(doc), doc, xmlNotes));

            // The stream must hold exactly the cached XML, and the storage must have been released
            // once.
            Assert.Equal(xml, Encoding.UTF8.GetString(doc.Stream.Data.ToArray()));
            Assert.Equal(1, doc.Releases);
        }

        [Fact]
        public void WriteXMLDwgNotesToStorage_LeavesADrawingThatIsNotActiveUntouched()
        {
            var doc = new TestDrawing(TempDrawingPath(), true);
            var xmlNotes = new Dictionary<string, string> { { doc.Path.ToLower(), "<AllDwgNotes />" } };

            // The app's active document is a different drawing, so the write opens no stream and
            // leaves this drawing's stream empty.
            ThirdPartyStorage.WriteXMLDwgNotesToStorage(new TestApp(new TestDrawing(TempDrawingPath(), true)), doc, xmlNotes);

            Assert.Null(doc.OpenedStream);
            Assert.Equal(0, doc.Stream.Data.Length);
        }
    }
}
