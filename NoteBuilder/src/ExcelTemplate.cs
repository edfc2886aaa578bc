using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DrawingNotesXML;
using FieldItem = DrawingNotesXML.FieldItem;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ExceLTemplate
{
    /// <summary>
    /// Reads the Excel import template. Row 0 of the notes sheet is the header; each later row is a
    /// note: column 0 its number, column 1 its categories, columns 2 to 10 alternate text segments
    /// and fields (Segment 1, Field 1 ... Segment 5), column 11 a stored note ID and column 12 the
    /// note type. Categories and field items in one cell are separated by ';', the layout the CSV
    /// export writes. The optional category sheet has a header row, then name and ID per row.
    /// </summary>
    public static class ExcelTemplate
    {
        public const char ITEM_SEPARATOR = ';';
        private const int CATEGORY_COLUMN = 1;
        private const int FIRST_SEGMENT_COLUMN = 2;
        private const int SEGMENT_COLUMN_COUNT = 9;

        public struct NoteImportData
        {
            public List<TextSegment> segmentList;
            public List<Category> categoryList;
        }

        /// <summary>
        /// Reads one worksheet of an .xlsx workbook into a table of text columns, one table row per
        /// sheet row from the first one, with empty cells as "". Gives null when the workbook has no
        /// sheet at that index or the sheet is empty (as Excel's default "Sheet2"), so an empty
        /// category sheet counts as none. A workbook that is open in Excel throws an IOException.
        /// </summary>
        public static DataTable ReadWorksheet(string filePath, int sheetIndex)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(filePath, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                List<Sheet> sheets = workbookPart.Workbook.Sheets.Elements<Sheet>().ToList();
                if (sheetIndex >= sheets.Count)
                {
                    return null;
                }
                WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheets[sheetIndex].Id);
                SharedStringTable sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable;

                List<Dictionary<int, string>> rows = new List<Dictionary<int, string>>();
                int columnCount = 0;
                foreach (Row row in worksheetPart.Worksheet.Descendants<Row>())
                {
                    // Rows left out of the file are empty rows; keep them so row numbers hold.
                    int rowIndex = row.RowIndex != null ? (int)row.RowIndex.Value - 1 : rows.Count;
                    while (rows.Count < rowIndex)
                    {
                        rows.Add(new Dictionary<int, string>());
                    }
                    Dictionary<int, string> cells = new Dictionary<int, string>();
                    int nextColumn = 0;
                    foreach (Cell cell in row.Elements<Cell>())
                    {
                        int column = cell.CellReference != null ? GetColumnIndex(cell.CellReference.Value) : nextColumn;
                        cells[column] = GetCellText(cell, sharedStrings);
                        nextColumn = column + 1;
                        columnCount = Math.Max(columnCount, nextColumn);
                    }
                    rows.Add(cells);
                }
                if (columnCount == 0)
                {
                    return null;
                }

                DataTable table = new DataTable();
                for (int c = 0; c < columnCount; c++)
                {
                    table.Columns.Add("Column" + c, typeof(string));
                }
                foreach (Dictionary<int, string> cells in rows)
                {
                    DataRow dataRow = table.NewRow();
                    for (int c = 0; c < columnCount; c++)
                    {
                        dataRow[c] = cells.TryGetValue(c, out string text) ? text : "";
                    }
                    table.Rows.Add(dataRow);
                }
                return table;
            }
        }

        /// <summary>
        /// The categories named in the note rows, in order of first use. A name that matches an
        /// existing category (ignoring case) keeps that category's ID; a new name gets a new ID.
        /// </summary>
        public static Category[] GetCategories(DataTable excelData, List<Category> existingCategories)
        {
            List<Category> categories = new List<Category>();
            for (int r = 1; r < excelData.Rows.Count; r++)
            {
                foreach (string name in SplitCell(excelData.Rows[r], CATEGORY_COLUMN))
                {
                    if (categories.Any(c => string.Equals(c.CategoryName, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    Category existing = existingCategories?.FirstOrDefault(c => string.Equals(c.CategoryName, name, StringComparison.OrdinalIgnoreCase));
                    string id = existing != null ? existing.CategoryID : NoteSerializer.GenerateID();
                    categories.Add(new Category() { CategoryName = name, CategoryID = id });
                }
            }
            return categories.ToArray();
        }

        /// <summary>
        /// The categories of the category sheet, keeping their stored IDs; a row without an ID
        /// gets a new one, a row without a name is skipped.
        /// </summary>
        public static Category[] GetCategories(DataTable categoryTable)
        {
            List<Category> categories = new List<Category>();
            for (int r = 1; r < categoryTable.Rows.Count; r++)
            {
                string name = GetCellText(categoryTable.Rows[r], 0);
                if (name == "")
                {
                    continue;
                }
                string id = GetCellText(categoryTable.Rows[r], 1);
                categories.Add(new Category() { CategoryName = name, CategoryID = id != "" ? id : NoteSerializer.GenerateID() });
            }
            return categories.ToArray();
        }

        /// <summary>
        /// The note's segments in stored order (text, field, text ...) up to its last filled cell,
        /// and the categories its category cell names (by name or ID). An empty row gives no
        /// segments.
        /// </summary>
        public static NoteImportData GetTextSegmentListFromDataRow(DataRow row, Category[] categories)
        {
            NoteImportData importData = new NoteImportData();
            importData.segmentList = new List<TextSegment>();
            importData.categoryList = new List<Category>();

            foreach (string name in SplitCell(row, CATEGORY_COLUMN))
            {
                Category category = categories.FirstOrDefault(c => string.Equals(c.CategoryName, name, StringComparison.OrdinalIgnoreCase) || c.CategoryID == name);
                if (category != null && !importData.categoryList.Contains(category))
                {
                    importData.categoryList.Add(category);
                }
            }

            int lastFilled = -1;
            for (int k = 0; k < SEGMENT_COLUMN_COUNT; k++)
            {
                if (GetCellText(row, FIRST_SEGMENT_COLUMN + k) != "")
                {
                    lastFilled = k;
                }
            }

            for (int k = 0; k <= lastFilled; k++)
            {
                int column = FIRST_SEGMENT_COLUMN + k;
                TextSegment segment = new TextSegment();
                if (k % 2 == 0)
                {
                    segment.SegmentType = SegmentTypes_e.Static.ToString();
                    segment.SegmentValue = GetCellText(row, column);
                }
                else
                {
                    segment.SegmentType = SegmentTypes_e.Field.ToString();
                    List<string> items = SplitCell(row, column);
                    segment.FieldItem = new FieldItem[items.Count];
                    for (int i = 0; i < items.Count; i++)
                    {
                        segment.FieldItem[i] = new FieldItem() { ItemID = NoteSerializer.GenerateID(), ItemValue = items[i], ItemIndex = i };
                    }
                }
                importData.segmentList.Add(segment);
            }
            return importData;
        }

        private static List<string> SplitCell(DataRow row, int column)
        {
            return GetCellText(row, column).Split(ITEM_SEPARATOR).Select(s => s.Trim()).Where(s => s != "").ToList();
        }

        private static string GetCellText(DataRow row, int column)
        {
            if (column >= row.ItemArray.Length || row.IsNull(column))
            {
                return "";
            }
            return row[column].ToString();
        }

        private static string GetCellText(Cell cell, SharedStringTable sharedStrings)
        {
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
            {
                return cell.InlineString?.InnerText ?? "";
            }
            string value = cell.CellValue?.Text ?? "";
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && sharedStrings != null && value != "")
            {
                return sharedStrings.ElementAt(int.Parse(value)).InnerText;
            }
            return value;
        }

        /// <summary>
        /// "A1" gives 0, "L7" gives 11, "AA3" gives 26.
        /// </summary>
        private static int GetColumnIndex(string cellReference)
        {
            int index = 0;
            foreach (char ch in cellReference)
            {
                if (!char.IsLetter(ch))
                {
                    break;
                }
                index = index * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
            }
            return index - 1;
        }
    }
}
