/*
 * Static helpers that build and remove numbered note tables in a SolidWorks drawing or model
 * through the interop API. InsertDwgNoteTable builds one two-column general table for a single
 * column index. It takes its rows from a PlainTextNote list in which hole-callout entries split
 * the notes into columns. It places the table from the previous column's NoteTableInfo and can add
 * one GTol beside a note. It then returns a NoteTableInfo giving the position and numbering the
 * next column starts from. DeleteTableFromDwg walks every drawing view, records the layout of each
 * table whose feature name carries DWGNOTETABLENAME, and deletes it; those records have the same
 * fields InsertDwgNoteTable reads back when a table is rebuilt. GetFlagCodeFromNoteNum and
 * GetNoteNumFromFlagCode convert between note numbers and flag codes in the number cell.
 */
using DrawingNotes.Structures;
using Microsoft.CSharp;
using Notes;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using VersaNote.UIWPF;

namespace DrawingNotes.Notes
{
    public static class SWxMethods
    {
        /// <summary>
        /// Each flag style name pairs with a code template; GetFlagCodeFromNoteNum picks the
        /// template by style and replaces NUM with the note number stripped of dots.
        /// </summary>
        private const string FLAG_STYLE_CIRCLE = "Circle";
        private const string FLAG_CHAR_CIRCLE = "<C#P-NUM>";
        private const string FLAG_STYLE_FLAG = "Flag";
        private const string FLAG_CHAR_FLAG = "<FlagNotes-Flag-NUM>";
        private const string FLAG_STYLE_SQUARE = "Square";
        private const string FLAG_CHAR_SQUARE = "<S#P-NUM>";
        private const string FLAG_STYLE_TRIANGLE = "Triangle";
        private const string FLAG_CHAR_TRIANGLE = "<T#P-NUM>";

        /// <summary>
        /// Table names are this prefix plus the sheet index (drawing) or sheet name (model) and the
        /// 1-based column number, e.g. "VersaNoteTable_2_3" for column index 2 on sheet index 2;
        /// DeleteTableFromDwg finds tables by this prefix and reads the last underscore segment
        /// back.
        /// </summary>
        public const string DWGNOTETABLENAME = "VersaNoteTable_";
        public const string THIRDPARTYSTREAMNAME = "VersaNoteXML_";
        public const string FLAGANNOTATIONNAME = "VersaNote_Flag_ID_";
        public const string GTOLNAME = "VersaNote_GTol_";
        /// <summary>
        /// Serves both as the PARA indent value for sub-notes and, divided by 1000, as the x offset
        /// of a sub-note's GTol (5 gives 0.005).
        /// </summary>
        public const int INDENT_VALUE = 5;
        public const string SETLOCKPROPNAME = "VersaNote_SetLock";
        public const string QR_IMAGENAME = "Versa_Note_QR";
        public const string QR_NEW_LINE_CHAR = "⤶";

        public static bool SuppressQRDeleteMessage { get; private set; } = false;

        /// <summary>
        /// Returns an empty string for a null document; otherwise the document is cast to
        /// DrawingDoc, so it must be a drawing.
        /// </summary>
        public static string GetDwgTemplatePath(ModelDoc2 swDwg)
        {
            if (swDwg is null) { return ""; }

            DrawingDoc swDwgDoc = (DrawingDoc)swDwg;

            //A sheet must be active to use the GetTemplateName method. If we don't do this, then the template name specified in the system options will be returned by the method. 
            Sheet swDwgSheet = (Sheet)swDwgDoc.GetCurrentSheet();
            var dwgTemplateName = swDwgSheet.GetTemplateName(); //SW API = SHEET::GetTemplateName()

            return dwgTemplateName;
        }

        /// <summary>
        /// Builds the table for one column: counts its rows, picks a position, creates and formats
        /// the table, and writes a number cell and a text cell per note. It measures down to the
        /// GTol row, optionally repositions and zooms, and places the GTol. It returns the layout
        /// the next column uses as previousColumnTableInfo.
        /// </summary>
        public static NoteTableInfo InsertDwgNoteTable(ModelDoc2 swFile, List<Structures.PlainTextNote> noteText, NoteTableInfo previousColumnTableInfo, bool dwgTemplateDefined, string headerText, bool anchored, DrawingNotesXML.TableAnchorCorner_e tableAnchorCorner, double xCoord, double yCoord, double colWidth, double rowSpacing, bool enableFlagNotes, string flagStyle, bool reverseOrder, bool lockColumns, bool lockRows, int tableColumnIndex, string sheetName, DocumentEventHandler docHandler, bool focusOnNotes = false, bool omitPreservedNotes = false, bool existingNoteTables = false, bool resetTables = false, double columnXoffset = 0, double columnYoffset = 0)
        {
            // Only becomes true when the layout of a previously deleted table is reused, and then
            // hides column 0 at the end.
            bool column1hidden = false;

            // Graphics updates stay off while the table is built and are turned back on both at
            // the early return and before positions are read.
            ModelView swView = swFile.ActiveView;
            swView.EnableGraphicsUpdate = false;

            //Drawing doc object
            DrawingDoc swDwgDoc = null;

            //Annotation object
            ModelDocExtension swModExt = null;

            //Determine the type of the active document. On a drawing the table is inserted from the `DrawingDoc` object, otherwise from the `ModelDocExtension` object.
            if (swFile.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                //Convert the ModelDoc2 object to a DrawingDoc object
                swDwgDoc = (DrawingDoc)swFile;
            }
            else
            {
                // The model extension is only used on the non-drawing path.
                swModExt = swFile.Extension;
            }

            //Track the number of notes to insert
            NoteTableInfo tableInfo = new NoteTableInfo();

            // Hole callouts act as column separators: totalNoteCount counts the callouts seen so
            // far, and a note is counted only while that count equals tableColumnIndex. For notes
            // A, B, callout, C, D, index 0 counts A and B and index 1 counts C and D.
            var noteCount = 0;
            var totalNoteCount = 0;
            foreach (var note in noteText)
            {
                if (note.NoteType == DrawingNotesXML.NoteTypes_e.HoleCallout)
                {
                    totalNoteCount++;
                    continue;
                }
                if (totalNoteCount == tableColumnIndex)
                {
                    noteCount++;
                }
            }

            // A column with no notes yields a default NoteTableInfo and creates no table.
            if (noteCount == 0)
            {
                swView.EnableGraphicsUpdate = true;
                return tableInfo;
            }

            // Both null and empty header text mean no header row; otherwise one extra row is
            // reserved.
            var addHeaderRow = false;
            if (headerText != "" && headerText != null)
            {
                addHeaderRow = true;
                noteCount++;
            }

            // Column 0 with no reused table uses the given coordinates.
            double tableXpos = xCoord;
            double tableYpos = yCoord;
            double tableRowSpacing = rowSpacing;
            // Without a reset, a reused table restores its old position, spacing, anchoring and
            // hidden column. A later column with no reused table starts at the previous column's
            // next x and its y. With a reset, a later column takes both next-column values, which
            // include columnYoffset.
            if (resetTables == false)
            {
                if (previousColumnTableInfo.existingTable)
                {
                    tableXpos = previousColumnTableInfo.tableXpos;
                    tableYpos = previousColumnTableInfo.tableYpos;
                    tableRowSpacing = previousColumnTableInfo.rowSpacing;

                    //when first column is deleted anchored should be undefined to prevent overlap
                    anchored = previousColumnTableInfo.anchored;
                    column1hidden = previousColumnTableInfo.column1hidden;
                }
                else if (tableColumnIndex > 0)
                {
                    tableXpos = previousColumnTableInfo.nextColumnXpos;
                    tableYpos = previousColumnTableInfo.tableYpos;
                }
            }
            else if (tableColumnIndex > 0)
            {
                tableXpos = previousColumnTableInfo.nextColumnXpos;
                tableYpos = previousColumnTableInfo.nextColumnYpos;
            }

            // The sheet index only goes into the drawing table name.
            var sheetIndex = GetCurrentSheetIndex(swFile);

            //Create the table annotation...
            TableAnnotation swTable = null;
            if (swDwgDoc != null)
            {
                // The 1-based column number ends the name so DeleteTableFromDwg can recover it
                // from the last underscore segment.
                string swTableName = $"{DWGNOTETABLENAME}{sheetIndex}_{tableColumnIndex + 1}";

                //If this is a drawing, then `InsertTableAnnotation` must be called from the `DrawingDoc` object
                swTable = swDwgDoc.InsertTableAnnotation(tableXpos, tableYpos, (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft, noteCount, 2);

                //create new feature of table and name
                ((GeneralTableAnnotation)swTable).GeneralTable.GetFeature().Name = swTableName;
            }
            else
            {
                // Model tables are named with the sheet name instead of a sheet index.
                string swTableName = $"{DWGNOTETABLENAME}{sheetName}_{tableColumnIndex + 1}";

                //If this is not a drawing, then `InsertGeneralTableAnnotation` must be called from the `ModelDocExtension` object.
                AnnotationView annotationView = null;
                // Activates and selects the annotation view whose feature name equals sheetName;
                // if none matches, annotationView is left as the last view scanned.
                object[] tableAnnotations = swModExt.AnnotationViews;
                foreach (var tableAnnotation in tableAnnotations)
                {
                    annotationView = (AnnotationView)tableAnnotation;
                    var feature = (Feature)annotationView;
                    if (feature.Name == sheetName)
                    {
                        annotationView.Activate();
                        feature.Select(false);
                        break;
                    }
                }

                // The table is inserted at the origin, then positioned by its annotation and moved
                // into the chosen annotation view.
                swTable = swModExt.InsertGeneralTableAnnotation(false, 0, 0, (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft, "", noteCount, 2);
                var tableAnnot = swTable.GetAnnotation();
                tableAnnot.SetName(swTableName);
                tableAnnot.SetPosition(tableXpos, tableYpos, 0);
                var annots = new Annotation[1] { tableAnnot };
                annotationView.MoveAnnotations(annots);
            }

            // These set table-wide defaults; the note loop later overrides horizontal
            // justification of individual number cells.
            swTable.BorderLineWeight = -1;
            swTable.GridLineWeight = -1;
            swTable.TextVerticalJustification = (int)swTableAnnotationTextVerticalJustification_e.swTableAnnotation_VerticalTop;
            swTable.TextHorizontalJustification = (int)swTableAnnotationTextHorizontalJustification_e.swTableAnnotation_HorizontalCenter;
            // Only the drawing's first column table takes the requested anchoring and corner;
            // later column tables are always left unanchored.
            if (swDwgDoc != null)
            {
                //only drawings can be Anchored (ModelDoc2::Extension does not contain property Anchored)
                if (tableColumnIndex == 0) //only set anchored property for the first table
                {
                    swTable.Anchored = anchored;
                    switch (tableAnchorCorner)
                    {
                        case DrawingNotesXML.TableAnchorCorner_e.TopLeft:
                            swTable.AnchorType = (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft;
                            break;

                        case DrawingNotesXML.TableAnchorCorner_e.TopRight:
                            swTable.AnchorType = (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopRight;
                            break;

                        case DrawingNotesXML.TableAnchorCorner_e.BottomRight:
                            swTable.AnchorType = (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomRight;
                            break;

                        case DrawingNotesXML.TableAnchorCorner_e.BottomLeft:
                            swTable.AnchorType = (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomLeft;
                            break;
                    }
                }
                else
                {
                    swTable.Anchored = false;
                }
            }

            // Unanchored tables, including every model table, fall back to a top-left anchor type.
            if (swTable.Anchored == false)
            {
                swTable.AnchorType = (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft;
            }

            //Formatting table
            var swTextFormat = swTable.GetTextFormat();
            // Sizes scale with the text height: a CharHeight of 0.00635 gives a ratio of 2.0, so
            // column 1 becomes 0.03 and column 2 becomes colWidth times 2.
            double swCharHeight = swTextFormat.CharHeight;
            double meters = 0.003175;
            double swCharHeightMM = swCharHeight / meters;
            double col1Width = 0.015 * swCharHeightMM; //Default padding
            double col2Width = colWidth * swCharHeightMM; //in millimeters

            // A reused table keeps its recorded column widths unless tables are being reset.
            if (previousColumnTableInfo.existingTable && !resetTables)
            {
                col1Width = previousColumnTableInfo.column1width;
                col2Width = previousColumnTableInfo.column2width;
            }

            int startRow = 0;
            int currentRow = 0;

            // When reversed, the header goes to the last row and notes fill upward from just above
            // it.
            if (reverseOrder == true)
            {
                currentRow = noteCount - 1;
            }
            if (addHeaderRow == true)
            {
                startRow = 1;
            }

            // Insert header text
            if (addHeaderRow == true)
            {
                // Only the first column's table gets header text; later columns still reserve and
                // size an empty header row so rows line up. A hidden number column moves the
                // header into column 1.
                if (tableColumnIndex == 0)
                {
                    if (column1hidden == false)
                    {
                        swTable[currentRow, 0] = headerText;
                    }
                    else
                    {
                        swTable[currentRow, 1] = headerText;
                    }
                }

                //Set the row height of the first row, like in DWGEditor
                var rowHeight = swTable.GetRowHeight(currentRow) + 0.005 * swCharHeightMM;
                swTable.SetRowHeight(currentRow, rowHeight, (int)swTableAnnotationRowHeightChange_e.swTableAnnotation_ModifyWidget_Value);

                if (lockRows == true)
                {
                    swTable.SetLockRowHeight(currentRow, true);
                }

                // The header spans both columns only when the number column stays visible.
                if (column1hidden == false)
                {
                    swTable.MergeCells(currentRow, 0, currentRow, 1);
                    swTable.set_CellTextVerticalJustification(currentRow, 0, (int)swTableAnnotationTextVerticalJustification_e.swTableAnnotation_VerticalCenter);
                }
            }
            //column width based on character height
            swTable.SetColumnWidth(0, col1Width, (int)swTableAnnotationWidthChange_e.swTableAnnotation_ModifyWidget_Value);
            // A zero or negative width leaves column 2 at the width the table was created with.
            if (col2Width > 0)
            {
                swTable.SetColumnWidth(1, col2Width, (int)swTableAnnotationWidthChange_e.swTableAnnotation_ModifyWidget_Value);
            }

            if (lockColumns == true)
            {
                swTable.SetLockColumnWidth(0, true);
                swTable.SetLockColumnWidth(1, true);
            }

            // Insert note text
            var col = 0;
            // When continuing from a previous column, col ends at lastNoteIndex + 1 if the note at
            // that position has a number (lastNoteIndex 3 gives 4); otherwise it runs to the
            // list's count. col + 1 is compared with NoteIndex to match a GTol note.
            if (previousColumnTableInfo.continueNumFromPreviousColumn)
            {
                foreach (var note in noteText)
                {
                    if (note.NoteNum != "" && note.NoteNum != null && col == previousColumnTableInfo.lastNoteIndex + 1)
                    {
                        break;
                    }
                    col++;
                }
            }

            currentRow = startRow;
            // gtolTableHeight sums this column's note row heights for repositioning; scloseHeight
            // becomes the depth from the table's top to the bottom of the GTol row.
            var gtolTableHeight = 0.0;
            var gtolInfo = new GTolInfo();
            var scloseHeight = 0.0;

            totalNoteCount = 0;
            // These queries are deferred, so Count() re-scans the whole list each time it is
            // evaluated in the loop.
            var flaggedNotes = noteText.Where(n => n.Flag == true);
            var subNotes = noteText.Where(n => n.SubNote == true);
            var needsIndent = subNotes.Count() > 0;

            // Three notes without a header start at row 2 and fill 2, 1, 0; with a header
            // (noteCount 4, startRow 1) they fill 2, 1, 0 below header row 3.
            if (reverseOrder == true)
            {
                currentRow = noteCount - startRow - 1; //reset state for next For loop
            }

            foreach (var note in noteText)
            {
                if (note.NoteType == DrawingNotesXML.NoteTypes_e.HoleCallout)
                {
                    totalNoteCount++;
                    continue;
                }
                if (totalNoteCount == tableColumnIndex)
                {
                    // Unlocks the row so its height can be changed below.
                    swTable.SetLockRowHeight(currentRow, false);

                    string noteNum = note.FullNoteNum;

                    //add encoded note num before number to have flag symbol
                    if (enableFlagNotes && note.Flag == true)
                    {
                        noteNum = GetFlagCodeFromNoteNum(flagStyle, noteNum);
                    }

                    // Omitted preserved notes write no row but still advance col, so later notes
                    // keep their NoteIndex match.
                    if (note.Preserved == true && omitPreservedNotes != false)
                    {
                        //make sure to increment col by one because it is used in determining the y-coordinate of the gtol position
                        col++;
                        continue;
                    }

                    // If any note is a sub-note, every number cell gets an indent, 5 for sub-notes
                    // and 1 for others, so the numbers line up. Otherwise number cells are
                    // right-aligned when flags are shown and left-aligned when not.
                    if (needsIndent)
                    {
                        if (note.SubNote)
                        {
                            //add indent to note number if subnote
                            noteNum = GetIndentCode(INDENT_VALUE) + noteNum;
                        }
                        else
                        {
                            //add indent to the number so it aligns to the subnote number
                            noteNum = GetIndentCode(1) + noteNum;
                        }
                    }
                    else if (enableFlagNotes && flaggedNotes.Count() > 0)
                    {
                        swTable.set_CellTextHorizontalJustification(currentRow, 0, (int)swTableAnnotationTextHorizontalJustification_e.swTableAnnotation_Right);
                    }
                    else
                    {
                        swTable.set_CellTextHorizontalJustification(currentRow, 0, (int)swTableAnnotationTextHorizontalJustification_e.swTableAnnotation_Left);
                    }

                    swTable[currentRow, 0] = noteNum;
                    string noteTxt = note.Text;

                    // Sub-note text gets the same indent as its number.
                    if (note.SubNote)
                    {
                        //Note code values: https://help.solidworks.com/2020/Chinese-Simplified/api/sldworksapiprogguide/Overview/Annotations/Note_Object_Model.htm
                        noteTxt = GetIndentCode(INDENT_VALUE) + note.Text;
                    }

                    swTable[currentRow, 1] = noteTxt;

                    // Row padding is the row spacing times the character-height ratio, added to
                    // the height the cell text produced.
                    var paddingInch = tableRowSpacing * swCharHeightMM;
                    var rowHeight = swTable.GetRowHeight(currentRow) + paddingInch;
                    // Each matching GTol note overwrites gtolInfo, so at most one GTol, the last
                    // match, is placed per table; its row gets 0.007 times the ratio of extra
                    // height.
                    if (note.NoteType == DrawingNotesXML.NoteTypes_e.GTol && col + 1 == note.NoteIndex)
                    {
                        //If GTol's are added to drawing, then create GTol along with table annotations...
                        gtolInfo = note.GTolInfo;
                        gtolInfo.AddGTol = true;
                        gtolInfo.NoteID = note.NoteID;
                        gtolInfo.NoteNum = note.FullNoteNum;
                        gtolInfo.SubNote = note.SubNote;

                        //Add space to row height for GTol if this note has one.
                        //note: row height is a multiple of the character height
                        rowHeight += swCharHeightMM * 0.007;
                    }

                    gtolTableHeight += rowHeight;

                    swTable.SetRowHeight(currentRow, rowHeight, (int)swTableAnnotationRowHeightChange_e.swTableAnnotation_ModifyWidget_Value);

                    if (lockRows == true)
                    {
                        swTable.SetLockRowHeight(currentRow, true);
                    }

                    // Advances down, or up when reversed, matching how the rows were started.
                    if (reverseOrder == false)
                    {
                        currentRow++;
                    }
                    else if (reverseOrder == true)
                    {
                        currentRow--;
                    }

                    col++;
                }
            }

            // col is now the position of the last note handled, which becomes lastNoteIndex for
            // the next column's continuation scan.
            col--; //note: this counter is used in the For loop below and needs to be reset.

            // Measure the height of the rows down to the row that has the GTol
            currentRow = 0;
            // Adds up row heights from the top row down to the GTol row, which gives the symbol's
            // distance below the table's reference point. If no row matches, every row is summed.
            for (; currentRow < noteCount; currentRow++)
            {
                // Number cells are read back as displayed text, stripped of indent codes and, when
                // flags are on, converted from flag codes, so they compare with the GTol's
                // FullNoteNum.
                string cellValue = swTable.get_DisplayedText(currentRow, 0);
                if (cellValue != null)
                {
                    string noteNum = RemoveIndentCodeFromNumCell(cellValue);
                    if (enableFlagNotes)
                    {
                        noteNum = GetNoteNumFromFlagCode(noteNum);
                    }

                    // The matching row's height is added before stopping, so the total reaches the
                    // bottom of the GTol row.
                    scloseHeight += swTable.GetRowHeight(currentRow);

                    //If cell value is same, then stop measuring
                    if (noteNum == gtolInfo.NoteNum)
                    {
                        break;
                    }
                }
            }

            // Insert GTol
            SolidWorks.Interop.sldworks.Annotation swAnnot = swTable.GetAnnotation();

            // Left x used when a first-column drawing table is repositioned.
            double swViewLeft = 0.02;
            if (swDwgDoc != null)
            {

                //Resize notes table position if it's a top-level note
                if (tableColumnIndex == 0 && dwgTemplateDefined == false)
                {
                    // Moves the table to x 0.02 and y equal to its summed row heights plus 0.03
                    // (rows totalling 0.05 give 0.08); this only runs for column 0 with no
                    // template, when resetting or when there are no existing tables and no
                    // anchoring.
                    if ((!existingNoteTables & !anchored) || resetTables) //only do this if there are no tables because it overrides the existing x and y coordinates! Also, this is bad if the table is anchored...
                    {
                        swAnnot.SetPosition2(swViewLeft, gtolTableHeight + 0.03, 0);
                    }
                }
                // Drawings always zoom to the sheet; models zoom to the table only when
                // focusOnNotes is set.
                swFile.Extension.ViewZoomToSheet();
            }
            else if (focusOnNotes == true)
            {
                swAnnot.Select(false);
                swFile.ViewZoomToSelection();
                swFile.ViewZoomout(); //zoom out twice seems to look and work best...
                swFile.ViewZoomout();
                swFile.ClearSelection();
            }

            // Column 0 is hidden only after all cells are written and measured.
            if (column1hidden)
            {
                swTable.set_ColumnHidden(0, true);
            }

            swView.EnableGraphicsUpdate = true;

            tableInfo.column1width = col1Width;
            tableInfo.column2width = col2Width;

            // The annotation position is taken as the table's reference point for the GTol and the
            // next column.
            double[] tableAnnotationPosition = swAnnot.GetPosition();
            var swTablePosLeft = tableAnnotationPosition[0];
            var swTablePosBottom = tableAnnotationPosition[1];

            // For right-side anchors the position is moved left by the table width to get its left
            // edge: x 0.4 with widths 0.1 and 0.01 gives 0.29, or 0.3 when column 1 is hidden.
            if (anchored)
            {
                if (swTable.AnchorType == (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopRight || swTable.AnchorType == (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomRight)
                {
                    swTablePosLeft = tableAnnotationPosition[0] - col2Width;
                    if (!column1hidden)
                    {
                        swTablePosLeft -= col1Width;
                    }
                }
            }

            // Existing GTols for the note are removed on every drawing call, and a new one is
            // inserted only if a GTol note was found.
            if (swFile.GetType() == (int)swDocumentTypes_e.swDocDRAWING) //only delete table and position GtoLs for drawings
            {
                //Delete any existing previous G&Ts.
                //If this is NOT excluded, the notes in subsequent tables that are not new, but already have a G&T, will get an second G&T in addition, but in adjacent to, the first one.
                RemoveGtolFromDwg(swFile, docHandler, gtolInfo.NoteID);

                var subnoteToGtolOffset = 0.0;
                if (gtolInfo.SubNote)
                {
                    subnoteToGtolOffset = Convert.ToDouble(INDENT_VALUE) / 1000;
                }

                if (gtolInfo.AddGTol)
                {
                    // The GTol sits right of the number column, indented for sub-notes, and at the
                    // table y minus the depth to its row.
                    InsertGtol(swFile, gtolInfo, swTablePosLeft + col1Width + subnoteToGtolOffset, swTablePosBottom - scloseHeight, gtolInfo.NoteID);
                }
            }

            tableInfo.tableXpos = swTablePosLeft;
            // The sign of columnXoffset sets the direction of the next column. With x 0.1, widths
            // 0.08 and 0.01 and offset 0.005, the next x is 0.195; with offset -0.005 it is 0.005.
            if (columnXoffset < 0)
            {
                tableInfo.nextColumnXpos = tableInfo.tableXpos - col2Width + columnXoffset;
                if (column1hidden == false)
                {
                    tableInfo.nextColumnXpos -= col1Width;
                }
            }
            else
            {
                tableInfo.nextColumnXpos = tableInfo.tableXpos + col2Width + columnXoffset;
                if (column1hidden == false)
                {
                    tableInfo.nextColumnXpos += col1Width;
                }
            }
            tableInfo.nextColumnYpos = swTablePosBottom + columnYoffset;
            tableInfo.tableYpos = swTablePosBottom;
            // Makes the next column's call run the continuation scan from lastNoteIndex.
            tableInfo.continueNumFromPreviousColumn = true;
            tableInfo.lastNoteIndex = col;
            // Stores the passed row spacing, not a reused table's spacing.
            tableInfo.rowSpacing = rowSpacing;

            return tableInfo;
        }

        /// <summary>
        /// Builds a paragraph tag with equal indent and first-line indent; 5 gives "&lt;PARA
        /// indent=5 findent=5&gt;".
        /// </summary>
        private static string GetIndentCode(int indentValue)
        {
            return $"<PARA indent={indentValue} findent={indentValue}>";
        }

        /// <summary>
        /// Dots are removed before substitution, so Circle with "3." gives "&lt;C#P-3&gt;"; an
        /// unknown style returns an empty string, which leaves the number cell blank.
        /// </summary>
        private static string GetFlagCodeFromNoteNum(string flagStyle, string noteNum)
        {
            var flagCode = "";
            switch (flagStyle)
            {
                case FLAG_STYLE_CIRCLE:
                    flagCode = FLAG_CHAR_CIRCLE.Replace("NUM", noteNum.Replace(".", ""));
                    break;

                case FLAG_STYLE_FLAG:
                    flagCode = FLAG_CHAR_FLAG.Replace("NUM", noteNum.Replace(".", ""));
                    break;

                case FLAG_STYLE_SQUARE:
                    flagCode = FLAG_CHAR_SQUARE.Replace("NUM", noteNum.Replace(".", ""));
                    break;

                case FLAG_STYLE_TRIANGLE:
                    flagCode = FLAG_CHAR_TRIANGLE.Replace("NUM", noteNum.Replace(".", ""));
                    break;
            }

            return flagCode;
        }

        /// <summary>
        /// Text without a "-digits&gt;" group comes back unchanged, so unflagged numbers pass
        /// through.
        /// </summary>
        private static string GetNoteNumFromFlagCode(string flagCode)
        {
            // Regex.Split keeps captured groups, so the digits between "-" and ">" land at index
            // 2. For example, "<C#P-3>" gives "3." and "<C#P-12>" gives "12.".
            var pattern = "(-)(\\d+)(>)";
            string[] substrings = Regex.Split(flagCode, pattern);
            if (substrings.Length > 2)
            {
                return substrings[2] + ".";
            }
            return flagCode;
        }

        /// <summary>
        /// Removes the current sheet's notes and updates xmlNotes by reference, then deletes the
        /// note tables. Any exception from the deletion is swallowed and leaves the result empty.
        /// The sheet is redrawn and rebuilt in every case.
        /// </summary>
        public static List<NoteTableInfo> ClearDwgNotes(ModelDoc2 swDoc, string annotationViewName, DocumentEventHandler docHandler, ref Dictionary<string, string> xmlNotes)
        {
            List<NoteTableInfo> infos = new List<NoteTableInfo>();
            var intCurrentSheet = GetCurrentSheetIndex(swDoc);
            RemoveSheetNotes(swDoc, intCurrentSheet, annotationViewName, ref xmlNotes);
            try
            {
                infos = DeleteNoteTable(swDoc, docHandler, annotationViewName);
            }
            catch { }

            swDoc.GraphicsRedraw2();
            swDoc.Rebuild((int)swRebuildOptions_e.swCurrentSheetDisp);
            return infos;
        }

        /// <summary>
        /// Routes by document type; annotationViewName is only passed on the model path.
        /// </summary>
        public static List<NoteTableInfo> DeleteNoteTable(ModelDoc2 swDoc, DocumentEventHandler docHandler, string annotationViewName = "")
        {
            if (ActiveDocIsDwg(swDoc))
            {
                return DeleteTableFromDwg(swDoc, docHandler);
            }
            else
            {
                return DeleteTableFromModel(swDoc, annotationViewName, docHandler);
            }

        }

        /// <summary>
        /// Returns one NoteTableInfo per deleted note table, in view scan order rather than column
        /// order; tables without the name prefix are kept.
        /// </summary>
        private static List<NoteTableInfo> DeleteTableFromDwg(ModelDoc2 swDwg, DocumentEventHandler docHandler)
        {
            List<NoteTableInfo> infos = new List<NoteTableInfo>();
            var intCurrentSheet = GetCurrentSheetIndex(swDwg);
            try
            {
                //DELETE NOTE TABLES:
                //We cycle thru all views to find the note tables, remember their layout and delete them

                DrawingDoc swDwgDoc = (DrawingDoc)swDwg;

                //Find the first view on the drawing page
                dynamic swView = swDwgDoc.GetFirstView();

                //Cycle thru drawing views until all views are scanned
                while (swView != null)
                {
                    //This returns an array of all table annotation objects on a given view
                    dynamic tableAnnotation = swView.GetTableAnnotations();

                    // A view without tables gives null and is skipped.
                    if (tableAnnotation != null)
                    {
                        foreach (var obj in tableAnnotation)
                        {
                            TableAnnotation swTable = obj;
                            // Only general tables can be note tables; other table types are left
                            // alone.
                            if (swTable.Type == (int)swTableAnnotationTypes_e.swTableAnnotation_General)
                            {
                                //Convert table object into generic table object
                                GeneralTableAnnotation swGenTable;
                                swGenTable = (GeneralTableAnnotation)swTable;

                                //Convert table annotation into feature then get the name
                                Feature swFeature;
                                swFeature = (Feature)swGenTable.GeneralTable.GetFeature();

                                //Temporarily show a hidden column 1
                                var column1hidden = false;
                                // A hidden column 0 is shown first so its width can be read; it is
                                // hidden again only for tables that are not deleted.
                                if (swTable.get_ColumnHidden(0))
                                {
                                    swTable.set_ColumnHidden(0, false);
                                    column1hidden = true;
                                }

                                if (swFeature.Name.Contains(DWGNOTETABLENAME))
                                {
                                    NoteTableInfo existingTable = new NoteTableInfo();
                                    SolidWorks.Interop.sldworks.Annotation swAnnotation = swTable.GetAnnotation();
                                    double[] swTableLocation = swAnnotation.GetPosition();

                                    existingTable.existingTable = true;
                                    var val = swFeature.Name.Split('_');
                                    // Reads the 1-based column number from the last underscore
                                    // segment, e.g. "VersaNoteTable_2_3" gives 3; a non-numeric
                                    // segment throws, and the catch below rethrows it.
                                    existingTable.tableColumnIndex = Convert.ToInt16(val[val.GetUpperBound(0)]);
                                    existingTable.tableXpos = swTableLocation[0];
                                    existingTable.tableYpos = swTableLocation[1];
                                    existingTable.anchored = swTable.Anchored;
                                    existingTable.column1width = swTable.GetColumnWidth(0);
                                    existingTable.column1hidden = column1hidden;
                                    existingTable.column2width = swTable.GetColumnWidth(1);
                                    // Selecting without append replaces the selection, so only
                                    // this table's feature is deleted.
                                    swFeature.Select(false);

                                    // The handler's suppressEvent flag is raised only around this
                                    // deletion and cleared right after.
                                    docHandler.suppressEvent = true;
                                    swDwg.DeleteSelection(false);
                                    docHandler.suppressEvent = false;

                                    infos.Add(existingTable);
                                }
                                else if (column1hidden)
                                {
                                    swTable.set_ColumnHidden(0, true);
                                    // Rebuilds after hiding the column again on a table that is
                                    // kept.
                                    swDwg.ForceRebuild3(true);
                                }
                            }
                        }
                    }

                    //Continue cycling thru drawing views
                    swView = swView.GetNextView();
                }
                return infos;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
