/*
 * Builds small xlsx workbooks with the Open XML SDK and checks how ExcelTemplate reads them.
 * ReadWorksheet turns one sheet into a DataTable. GetCategories gathers categories from the notes
 * sheet or from a separate category sheet. GetTextSegmentListFromDataRow turns one note row into
 * text segments plus that row's categories. WriteWorkbook stores every cell as a shared string and
 * lets rows skip numbers, so the tests can see how gaps between rows and cells are handled. Each
 * test writes to its own temp path, which Dispose deletes.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DrawingNotesXML;
using ExceLTemplate;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace NoteBuilder.Tests
{
    /// <summary>
    /// The Excel import sheet behind the Import tab's Excel browse (ParseNotesFromExcel).
    /// </summary>
    public class ExcelTemplateTests : IDisposable
    {
        /// <summary>
        /// The name is fresh for each instance, and xUnit creates one instance per test, so tests
        /// never share a file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "nb_import_" + Guid.NewGuid().ToString("N") + ".xlsx");

        public void Dispose()
        {
            File.Delete(_path);
        }

        // Writes a workbook: each sheet is a list of rows, each row a list of (cell reference, text)
        // pairs; text goes through the shared string table, as Excel writes it.
        private void WriteWorkbook(params (string, string)[][][] sheets)
        {
            // Disposing the document at the end of the using block saves the package, so the file
            // is complete before ReadWorksheet opens it.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(_path, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets());
                SharedStringTablePart sst = wb.AddNewPart<SharedStringTablePart>();
                sst.SharedStringTable = new SharedStringTable();
                uint sheetId = 1;
                foreach ((string, string)[][] rows in sheets)
                {
                    WorksheetPart ws = wb.AddNewPart<WorksheetPart>();
                    SheetData data = new SheetData();
                    ws.Worksheet = new Worksheet(data);
                    // Empty rows are dropped, so a sheet passed as an empty array gets a SheetData
                    // with no rows at all.
                    foreach ((string, string)[] cells in rows.Where(r => r.Length > 0))
                    {
                        // The row number is taken from the digits of the row's first cell
                        // reference; "D2", for example, gives 2. All cells in a row must share
                        // that number, and row numbers may skip.
                        uint rowIndex = uint.Parse(new string(cells[0].Item1.Where(char.IsDigit).ToArray()));
                        Row row = new Row() { RowIndex = rowIndex };
                        foreach ((string reference, string text) in cells)
                        {
                            sst.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
                            // Every text adds a new item, even when repeated, so the cell points
                            // at the last index; after three strings the fourth gets index 3.
                            int index = sst.SharedStringTable.Count() - 1;
                            row.AppendChild(new Cell() { CellReference = reference, DataType = CellValues.SharedString, CellValue = new CellValue(index.ToString()) });
                        }
                        data.AppendChild(row);
                    }
                    // Sheets are named Sheet1, Sheet2 and so on in the order given, and
                    // ReadWorksheet's index 0 is the first of them.
                    wb.Workbook.Sheets.AppendChild(new Sheet() { Id = wb.GetIdOfPart(ws), SheetId = sheetId, Name = "Sheet" + sheetId });
                    sheetId++;
                }
            }
        }

        [Fact]
        public void ImportSheetGivesNotesWithSegmentsFieldsAndCategories()
        {
            // Row 1 holds the template ID line and rows 2 and 4 are notes. Column A is the number
            // and B lists categories separated by semicolons. Cells C to G alternate between text
            // and field.
            WriteWorkbook(new[]
            {
                new[] { ("A1", "Template ID: 4f2a9c1d") },
                new[] { ("A2", "1"), ("B2", "Machining; Paint"), ("C2", "BREAK ALL EDGES"), ("D2", "0.5 MM;1 MM"), ("E2", "MAX"), ("L2", "abc12345"), ("M2", "Standard") },
                new[] { ("A4", "2"), ("B4", "paint"), ("C4", "FINISH:"), ("G4", "PER SPEC") },
            });

            DataTable table = ExcelTemplate.ReadWorksheet(_path, 0);
            List<Category> existing = new List<Category> { new Category() { CategoryName = "PAINT", CategoryID = "p0000001" } };
            // Sheet names are matched to the existing list without regard to case. "Paint" takes
            // the stored ID of "PAINT", while "Machining" gets a newly made, non-empty ID; the
            // space after the semicolon is not part of the name.
            Category[] categories = ExcelTemplate.GetCategories(table, existing);

            // Row 3 is left out of the file but stays an (empty) row, so row numbers hold.
            Assert.Equal(4, table.Rows.Count);
            Assert.Equal("Template ID: 4f2a9c1d", table.Rows[0][0]);
            Assert.Equal("abc12345", table.Rows[1][11]);
            Assert.Equal(new[] { "Machining", "Paint" }, categories.Select(c => c.CategoryName));
            Assert.Equal("p0000001", categories[1].CategoryID);
            Assert.NotEqual("", categories[0].CategoryID);

            ExcelTemplate.NoteImportData first = ExcelTemplate.GetTextSegmentListFromDataRow(table.Rows[1], categories);
            // Row 2 fills C, D and E, giving text, field, text. The field's items come from
            // splitting "0.5 MM;1 MM" at the semicolon.
            Assert.Equal(new[] { "Static", "Field", "Static" }, first.segmentList.Select(s => s.SegmentType));
            Assert.Equal("BREAK ALL EDGES", first.segmentList[0].SegmentValue);
            Assert.Equal(new[] { "0.5 MM", "1 MM" }, first.segmentList[1].FieldItem.Select(i => i.ItemValue));
            Assert.Equal("MAX", first.segmentList[2].SegmentValue);
            Assert.Equal(2, first.categoryList.Count);

            // An empty field between filled cells stays as a field without items, so the text
            // after it keeps its slot.
            ExcelTemplate.NoteImportData second = ExcelTemplate.GetTextSegmentListFromDataRow(table.Rows[3], categories);
            // C and G are filled while D, E and F are empty, so all five slots from C to G are
            // kept. Trailing empty cells, as in row 2, add nothing.
            Assert.Equal(5, second.segmentList.Count);
            Assert.Empty(second.segmentList[1].FieldItem);
            Assert.Equal("PER SPEC", second.segmentList[4].SegmentValue);
            // The lower-case "paint" resolves to the stored PAINT category, and only once.
            Assert.Equal("p0000001", second.categoryList.Single().CategoryID);

            // The empty row 3 gives no segments.
            Assert.Empty(ExcelTemplate.GetTextSegmentListFromDataRow(table.Rows[2], categories).segmentList);
        }

        [Fact]
        public void CategorySheetKeepsStoredIdsAndSkipsUnnamedRows()
        {
            // Sheet 1 stands in for the notes sheet. Sheet 2 has a header row, a named row with an
            // ID, a row with only an ID, and a row with only a name.
            WriteWorkbook(
                new[] { new[] { ("A1", "Notes") } },
                new[]
                {
                    new[] { ("A1", "CategoryName"), ("B1", "CategoryID") },
                    new[] { ("A2", "WELDING"), ("B2", "w1234567") },
                    new[] { ("B3", "orphan00") },
                    new[] { ("A4", "ASSEMBLY") },
                });

            // Without an existing list, the ID comes from column B, or a new one is made when B is
            // empty.
            Category[] categories = ExcelTemplate.GetCategories(ExcelTemplate.ReadWorksheet(_path, 1));

            // The header row and the row without a name are both left out.
            Assert.Equal(new[] { "WELDING", "ASSEMBLY" }, categories.Select(c => c.CategoryName));
            Assert.Equal("w1234567", categories[0].CategoryID);
            Assert.False(string.IsNullOrEmpty(categories[1].CategoryID));
            // Index 2 is past the last sheet and gives null.
            Assert.Null(ExcelTemplate.ReadWorksheet(_path, 2));
        }

        // An empty second sheet (Excel's default "Sheet2") counts as no category sheet, so the
        // import takes the categories named on the notes sheet.
        [Fact]
        public void EmptySecondSheetCountsAsNoCategorySheet()
        {
            // An empty rows array makes a worksheet whose SheetData has no rows, and ReadWorksheet
            // returns the same null as for an index past the last sheet.
            WriteWorkbook(new[] { new[] { ("A1", "Notes") } }, new (string, string)[0][]);

            Assert.Null(ExcelTemplate.ReadWorksheet(_path, 1));
        }
    }
}
