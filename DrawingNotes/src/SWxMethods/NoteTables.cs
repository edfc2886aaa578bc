using DrawingNotes.Notes.Structures;
using GTolInfo = DrawingNotes.Notes.Structures.GTolInfo;
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static DrawingNotes.HelperMethods;

namespace DrawingNotes.SWxMethods
{
  public static class NoteTables
  {
    // constant fields
    private const string FLAG_CHAR_CIRCLE = "<C#P-NUM>";
    private const string FLAG_CHAR_FLAG = "<FlagNotes-Flag-NUM>";
    private const string FLAG_CHAR_SQUARE = "<S#P-NUM>";
    private const string FLAG_CHAR_TRIANGLE = "<T#P-NUM>";
    private const double NUM_COL_NOINDENT = 0.009;
    private const double NUM_COL_INDENT = 0.018;
    public const string DWGNOTETABLENAME = "VersaNoteTable_";
    public const int SUB_INDENT_VALUE = 5;

    private static double[] CalculateTableCornerCoords(double insertionXcoord, double insertionYcoord,
      double tableHeight, double tableWidth, DrawingNotesXML.TableAnchorCorner_e tableAnchorCorner)
    {
      switch(tableAnchorCorner)
      {
        case TableAnchorCorner_e.TopLeft:
          return new double[] { insertionXcoord, insertionYcoord };
        case TableAnchorCorner_e.TopRight:
          return new double[] { insertionXcoord - tableWidth, insertionYcoord };
        case TableAnchorCorner_e.BottomLeft:
          return new double[] { insertionXcoord, insertionYcoord + tableHeight };
        default:
          return new double[] { insertionXcoord - tableWidth, insertionYcoord + tableHeight };
      }
    }
    public static InsertedNoteTableProperties InsertDwgNoteTable(ModelDoc2 swFile, List<NoteTableSourceData> noteText,
      InsertedNoteTableProperties previousColumnTableInfo, bool dwgTemplateDefined, string mainHeaderText, bool anchored,
      DrawingNotesXML.TableAnchorCorner_e tableAnchorCorner, double xCoord, double yCoord, double colWidth, double rowSpacing,
      bool enableFlagNotes, string flagStyle, bool reverseOrder, bool lockColumns, bool lockRows, int tableColumnIndex,
      string sheetName, DocumentEventHandler docHandler,
      DrawingNotes.Notes.Structures.TableReset tableReset = new TableReset(), bool focusOnNotes = false,
      bool omitPreservedNotes = false, bool existingNoteTables = false, double columnXoffset = 0.0, double columnYoffset = 0.0)
    {
      // Get ModelView interface and disable graphics updating
      ModelView swModelView = swFile.ActiveView;
      swModelView.EnableGraphicsUpdate = false;

      // Get DrawingDoc
      DrawingDoc swDwg = null;
      ModelDocExtension swDocExt = null;
      if (swFile.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
      {
        swDwg = (DrawingDoc)swFile;
      }
      else
      {
        swDocExt = swFile.Extension;
      }

      // Prepare return struct
      InsertedNoteTableProperties returnTableProps = new InsertedNoteTableProperties();

      // Prepare GTol list and other loop variables
      List<GTolInfo> dwgTableGTolInfo = new List<GTolInfo>();
      int columnCount = 0;
      int numOfRows = 0;
      string defaultContHeaderText = "";
      bool contTableBorder = false;
      bool contTableHideNumColumn = false;

      foreach (NoteTableSourceData note in noteText)
      {
        if(note.NoteType is NoteTypes_e.NewColumn)
        {
          columnCount++;
          if(columnCount == tableColumnIndex)
          {
            defaultContHeaderText = note.ContTableHeaderText;
            contTableBorder = note.ContTableBorder;
            contTableHideNumColumn = note.ContTableHideNumColumn;
          }
        }
        else
        {
          if(columnCount == tableColumnIndex)
          {
            numOfRows += 1;
          }
        }
      }
      // Don't do anything if this column has no datat to add
      if(numOfRows == 0)
      {
        swModelView.EnableGraphicsUpdate = true;
        return returnTableProps;
      }

      // Add 1 to numOfRows If a main table header is used
      bool useMainHeader = false;
      if (mainHeaderText != "" && mainHeaderText != null)
      {
        useMainHeader = true;
        numOfRows += 1;
      }

      // Position coords
      double xPosFnl = xCoord;
      double yPosFnl = yCoord;
      double rowSpcFnl = rowSpacing;

      if (!tableReset.Position)
      {
        // Use previous user placed column information if using existing note tables
        if (previousColumnTableInfo.existingTable)
        {
          xPosFnl = previousColumnTableInfo.tableXpos;
          yPosFnl = previousColumnTableInfo.tableYpos;
          rowSpcFnl = previousColumnTableInfo.rowSpacing;
          anchored = previousColumnTableInfo.anchored;
        }
        // Use previous automatically calculated position if adjacent
        else if (tableColumnIndex > 0)
        {
          xPosFnl = previousColumnTableInfo.nextColumnXpos;
          yPosFnl = previousColumnTableInfo.tableYpos;
        }
      }
      // Use previous automatically calculated position if adjacent
      else if (tableColumnIndex > 0)
      {
        xPosFnl = previousColumnTableInfo.nextColumnXpos;
        yPosFnl = previousColumnTableInfo.nextColumnYpos;

        // Indent the table if previous Column were indented
        if (previousColumnTableInfo.indented)
        {
          TextFormat tTemp = swFile.GetUserPreferenceTextFormat((int)swUserPreferenceTextFormat_e.swDetailingNoteTextFormat);
          double tHeightMM = tTemp.CharHeight;
          // Character height is in metres; dividing by 0.003175 gives a scale factor where 1.0
          // means a 1/8 inch font. Example: 0.00635 m gives 2.0, so widths and gaps double.
          double tHeightIN = tHeightMM / 0.003175;
          // Shifts a following column right by one unindented number-column width so it lines up
          // with an indented previous column.
          xPosFnl += NUM_COL_NOINDENT * tHeightIN;
        }
      }

      // Add the table in the correct location
      int sheetIndex = General.GetCurrentSheetIndex(swFile);
      TableAnnotation swTableAnn = null;
      if (swDwg != null)
      {
        // Name pattern is prefix, sheet index, then 1-based column number; GetTableColumnIndex
        // reads the number back from the text after the last underscore.
        string tableName = string.Format("{0}{1}_{2}", DWGNOTETABLENAME, sheetIndex, tableColumnIndex+1);
        swTableAnn = swDwg.InsertTableAnnotation(xPosFnl, yPosFnl, 1, numOfRows, 2);

        // Give it a friendly name
        GeneralTableAnnotation swGenTable = (GeneralTableAnnotation)swTableAnn;
        Feature swFeat = swGenTable.GeneralTable.GetFeature();
        swFeat.Name = tableName;
      }
      else
      {
        // Model tables use the annotation view name instead of a sheet index in the name.
        string tableName = string.Format("{0}{1}_{2}", DWGNOTETABLENAME, sheetName, tableColumnIndex+1);
        // Need to activate sheet in the view when using model
        AnnotationView swAnnoView = null;
        object[] annoViews = swDocExt.AnnotationViews;
        // If no view matches sheetName, swAnnoView is left as the last view enumerated, and the
        // table is moved there.
        foreach (AnnotationView annoView in annoViews)
        {
          swAnnoView = annoView;
          Feature viewFeat = (Feature)swAnnoView;
          if (viewFeat.Name == sheetName)
          {
            swAnnoView.Activate();
            viewFeat.Select(false);
            break;
          }
        }

        // Insert the table 
        swTableAnn = swDocExt.InsertGeneralTableAnnotation(false, 0, 0, 1, "", numOfRows, 2);

        Annotation swAnn;
        swAnn = swTableAnn.GetAnnotation();
        swAnn.SetName(tableName);
        swAnn.SetPosition(xPosFnl, yPosFnl, 0);

        // Move to the intended sheet
        var annotations = new Annotation[] { swAnn };
        swAnnoView.MoveAnnotations(annotations);
      }

      // Set cell alignment to center initially for headers
      swTableAnn.TextHorizontalJustification = (int)swHorizontalTextJustification_e.swHorizontalTextJustificationCenter;

      // Set cell borders 
      if (!contTableBorder)
      {
        swTableAnn.BorderLineWeight = (int)swLineWeights_e.swLW_NOPRINT;
        swTableAnn.GridLineWeight = (int)swLineWeights_e.swLW_NOPRINT;

        //Default to bottom text for no boarders
        swTableAnn.TextVerticalJustification = (int)swVerticalTextJustification_e.swVerticalTextJustificationBottom;
      }
      else
      {
        swTableAnn.BorderLineWeight = (int)swLineWeights_e.swLW_THIN;
        swTableAnn.GridLineWeight = (int)swLineWeights_e.swLW_THIN;
        
        //Default to middle text for boarders
        swTableAnn.TextVerticalJustification = (int)swVerticalTextJustification_e.swVerticalTextJustificationMiddle;
      }

      // Drawing Settings
      if (swDwg != null)
      {
        // Only the first column honours the anchor setting; later columns are positioned relative
        // to it and must stay unanchored.
        if (tableColumnIndex == 0)
        {
          swTableAnn.Anchored = anchored;
          switch (tableAnchorCorner)
          {
            case TableAnchorCorner_e.TopLeft:
              swTableAnn.AnchorType = (int)swTableAnchor_e.swTableAnchorTopLeft;
              break;
            case TableAnchorCorner_e.TopRight:
              swTableAnn.AnchorType = (int)swTableAnchor_e.swTableAnchorTopRight;
              break;
            case TableAnchorCorner_e.BottomLeft:
              swTableAnn.AnchorType = (int)swTableAnchor_e.swTableAnchorBottomLeft;
              break;
            case TableAnchorCorner_e.BottomRight:
              swTableAnn.AnchorType = (int)swTableAnchor_e.swTableAnchorBottomRight;
              break;
          }
        }
        else
        {
          swTableAnn.Anchored = false;
        }
      }

      // Model Settings
      if (!swTableAnn.Anchored)
      {
        swTableAnn.AnchorType = (int)swTableAnchor_e.swTableAnchorTopLeft;
      }

      // Size in mm
      TextFormat swTextFormat = swTableAnn.GetTextFormat();
      double tempHeightMM = swTextFormat.CharHeight;
      // Same scale factor as above, taken from the table's own text format; all widths, gaps and
      // row spacing below are multiplied by it.
      double tempHeightIN = tempHeightMM / 0.003175;

      // Prepare IEnumerables for the indent and line breaks
      var lineBreakNotes = from n
                           in noteText
                           where n.Flag == true
                           select n;

      var indentNotes = from n
                        in noteText
                        where n.SubNote == true
                        select n;

      // Calculate Table Dimensions
      double col0Width = (NUM_COL_NOINDENT * tempHeightIN);
      double col1Width = (colWidth * tempHeightIN);

      // Increase the width of the first column if any subtables need to be indented
      // but only if we aren't using an existing table
      if (previousColumnTableInfo.existingTable && !tableReset.Width)
      {
        col0Width = previousColumnTableInfo.column1width;
        col1Width = previousColumnTableInfo.column2width;
      }

      // Any sub-note anywhere in noteText widens the number column, even if it belongs to another
      // column.
      if (indentNotes.Count() > 0)
      {
        col0Width = NUM_COL_INDENT * tempHeightIN;
      }

      // Where do we start inserting data
      int rowStart = 0;
      int rowIndex = 0;
      if (reverseOrder)
      {
        // The header index mirrors the fill direction: with reverseOrder the header goes in the
        // last row, and the notes start one row above it.
        rowIndex = numOfRows - 1;
      }

      if (useMainHeader == true)
      {
        rowStart = 1;
      }

      // Do we show the numbers?
      if (!contTableHideNumColumn && useMainHeader)
      {
        swTableAnn.MergeCells(rowIndex, 0, rowIndex, 1);
        swTableAnn.set_CellTextVerticalJustification(rowIndex, 0, (int)swVerticalTextJustification_e.swVerticalTextJustificationMiddle);
      }

      // Set the number column width
      swTableAnn.SetColumnWidth(0, col0Width, (int)swTableArrangeColumnWidth_e.swTableArrangeColumnWidth_Fixed);

      // Set the note column width, if it is zero don't bother
      if (col1Width > 0)
      {
        swTableAnn.SetColumnWidth(1, col1Width, (int)swTableArrangeColumnWidth_e.swTableArrangeColumnWidth_Fixed);
      }

      // Lock column widths
      if (lockColumns)
      {
        swTableAnn.SetLockColumnWidth(0, true);
        swTableAnn.SetLockColumnWidth(1, true);
      }

      // Add header if one was created
      double unitHeight = 0;
      if (useMainHeader)
      {
        // Col header from sheet properties that gets added last
        string columnHeader = "";
        if(tableColumnIndex == 0)
        {
          columnHeader = mainHeaderText;
        }
        else if(tableColumnIndex > 0 && defaultContHeaderText != "")
        {
          columnHeader = defaultContHeaderText;
        }

        // Indent the text if there is a border
        if (contTableBorder)
        {
          columnHeader = GenerateIndentCode(SUB_INDENT_VALUE) + columnHeader;
        }

        // Do we show the number
        if (!contTableHideNumColumn)
        {
          swTableAnn[rowIndex, 0] = columnHeader;
        }
        else
        {
          swTableAnn[rowIndex, 1] = columnHeader;
        }

        // Header rows get extra height of 0.005 times the font scale on top of their measured
        // height.
        double theHeightRow = swTableAnn.GetRowHeight(rowIndex) + 0.005 * tempHeightIN;
        swTableAnn.SetRowHeight(rowIndex, theHeightRow, (int)swArrangeRowHeight_e.swTableArrangeRowHeight_Fixed);
        unitHeight = theHeightRow;

        if (lockRows)
        {
          swTableAnn.SetLockRowHeight(rowIndex, true);
        }
      }

      // Find the starting note number
      int startIndex = 0;
      if (previousColumnTableInfo.continueNumFromPreviousColumn)
      {
        // Walks the full note list to find the position just past the previous column's last note;
        // if no match is found, counter ends at noteText.Count.
        int counter = 0;
        foreach (NoteTableSourceData note in noteText)
        {
          if (note.NoteNum != "" && note.NoteNum != null && counter == previousColumnTableInfo.lastNoteIndex + 1)
          {
            break;
          }
          counter += 1;
        }
        startIndex = counter;
      }

      // Fill in the rows!
      int cellIndex = rowStart;
      double rowHeight = 0;
      columnCount = 0;

      if (reverseOrder)
      {
        // In reverse order the first note fills the bottom row; rowStart is subtracted so a header
        // in row 0 is never overwritten. Example: 6 rows with a header gives cellIndex 4 down to
        // 0... the loop stops before touching the header only because numOfRows counts it.
        cellIndex = numOfRows - rowStart - 1;
      }

      // Add the rows of information
      foreach (NoteTableSourceData theNote in noteText)
      {
        if(theNote.NoteType is NoteTypes_e.NewColumn)
        {
          columnCount++;
          continue;
        }
        if (columnCount == tableColumnIndex)
        {
          // Make sure row height can be adjusted as intended
          swTableAnn.SetLockRowHeight(cellIndex, false);

          // Get the note number
          string noteNum = theNote.FullNoteNum;

          // Flag note numbers
          if (enableFlagNotes == true)
          {
            if (theNote.Flag)
            {
              noteNum = GetFlagCodeFromNoteNum(flagStyle, noteNum);
            }
          }

          // Preserved notes are skipped without advancing cellIndex, so their rows stay empty at
          // the end of the table, but startIndex still advances so numbering bookkeeping stays
          // aligned.
          if (theNote.Preserved && omitPreservedNotes != false)
          {
            startIndex++;
            continue;
          }

          // Text alignment
          if (theNote.SubNote)
          {
            swTableAnn.set_CellTextHorizontalJustification(cellIndex, 0, (int)swHorizontalTextJustification_e.swHorizontalTextJustificationLeft);
          }
          else
          {
            swTableAnn.set_CellTextHorizontalJustification(cellIndex, 0, (int)swHorizontalTextJustification_e.swHorizontalTextJustificationRight);
          }

          swTableAnn[cellIndex, 0] = noteNum;

          // Indent if it is a subnote
          string cellText = theNote.Text;
          if (theNote.SubNote || contTableBorder)
          {
            cellText = GenerateIndentCode(SUB_INDENT_VALUE) + theNote.Text;
          }

          // Set the font sizes of note text in table
          cellText = ReplaceFontCode(cellText, tempHeightMM);

          // Strip things out that are only for table use
          cellText = ReplaceInspBorderCode(cellText);

          // Insert the note text
          double rowVerticalGap = 0.001 * tempHeightIN;
          swTableAnn[cellIndex, 1] = cellText;
          swTableAnn.SetRowVerticalGap(cellIndex, rowVerticalGap);

          // Set the row height
          double actualRowHeight = swTableAnn.GetRowHeight(cellIndex);
          rowHeight = rowSpcFnl * tempHeightIN;  //Set by user in sheet format in inches
          double theHeight = actualRowHeight + rowHeight;

          // Special treatment for geometric tolerances
          if (theNote.NoteType is NoteTypes_e.GTol)
          {
            // If the row height is greater than height - 2*verticalgap
            // Make sure to account for it
            double rowHeightRequired = tempHeightIN * 1.0 / 100.0;

            if (rowHeightRequired > rowHeight)
            {
              theHeight += rowHeightRequired;
            }
            else
            {
              theHeight += rowHeight;
            }

            // Place gTol objects needed in a list for post processing (need row heights)
            GTolInfo emptyGtol = theNote.GTolInfo;
            if (theNote.GTolInfo.Tolerance != null)
            {
              emptyGtol.AddGTol = true;
              emptyGtol.NoteID = theNote.NoteID;
              emptyGtol.NoteNum = theNote.FullNoteNum;
              // cells font size - 3x rowVerticalGap
              emptyGtol.gTolRowTextHeight = actualRowHeight + 3 * rowVerticalGap;
              emptyGtol.RowIndex = cellIndex;
              emptyGtol.SubNote = theNote.SubNote;
            }
            dwgTableGTolInfo.Add(emptyGtol);
          }

          // Set the height, this needs updated every time a row is added
          unitHeight += theHeight;
          swTableAnn.SetRowHeight(cellIndex, theHeight, (int)swArrangeRowHeight_e.swTableArrangeRowHeight_Fixed);

          // Lock row height
          if (lockRows)
          {
            swTableAnn.SetLockRowHeight(cellIndex, true);
          }

          // Move it in the correct direction
          if (!reverseOrder)
          {
            cellIndex += 1;
          }
          else if (reverseOrder)
          {
            cellIndex -= 1;
          }

          startIndex++;
        }
      }

      // Fix startIndex
      startIndex -= 1;

      // Get the total height
      Annotation templateAnnotation = swTableAnn.GetAnnotation();
      if (swDwg != null)
      {
        // Move the table to the same position that the user clicked at (drawings only)
        //  but only move the first column and only if no dwg template has been defined
        if (tableColumnIndex == 0 && !dwgTemplateDefined)
        {
          // A new unanchored first table, or any reset, is placed near the sheet's lower-left
          // corner with its top at the accumulated table height, so the whole table sits above the
          // origin offset.
          if ((!existingNoteTables && !anchored) || tableReset.Position)
          {
            templateAnnotation.SetPosition2(0.02, unitHeight + 0.02, 0.0);
          }
        }

        //Zoom to sheet so that all the inserted items are seen
        swFile.Extension.ViewZoomToSheet();
      }
      else
      {
        if (focusOnNotes)
        {
          templateAnnotation.Select(false);
          swFile.ViewZoomToSelection();
          swFile.ViewZoomout();
          swFile.ViewZoomout();
          swFile.ClearSelection();
        }
      }

      //Hide note number column if user-specified and table has borders
      if (contTableHideNumColumn)
      {
        swTableAnn.set_ColumnHidden(0, true);
      }

      // Enable Graphics Updating
      swModelView.EnableGraphicsUpdate = true;

      // Use the actual column widths since zero width columns can't be referenced by tables
      returnTableProps.column1width = col0Width;
      returnTableProps.column2width = col1Width;

      // The app crashes if anything is done after resetting anchor location
      // so the anchor locations in model files need taken care of before then
      // Determine the appropriate start position based on table anchor corner
      double[] tableCornerCoords = templateAnnotation.GetPosition();
      double tableXposFnl = tableCornerCoords[0];
      double tableYposFnl = tableCornerCoords[1];
      if (anchored)
      {
        // Table position is returned by solidworks as the top left corner when anchored, despite how it was added
        // So the true insertion point needs translated so that GTols are not misaligned with it.
        //
        // (0,0) logically is the insertion point
        // Solidworks inserting a table from code needs offset to match any corner but the top left corner
        switch (swTableAnn.AnchorType)
        {
          case (int)swTableAnchor_e.swTableAnchorTopRight:
            tableXposFnl = tableCornerCoords[0] - col1Width;
            if (!contTableHideNumColumn)
            {
              tableXposFnl -= col0Width;
            }
            break;
          case (int)swTableAnchor_e.swTableAnchorBottomRight:
            tableXposFnl = tableCornerCoords[0] - col1Width;
            if (!contTableHideNumColumn)
            {
              tableXposFnl -= col0Width;
            }
            break;
          default:
            tableXposFnl = tableCornerCoords[0];
            break;
        }
      }
      else if (tableAnchorCorner != DrawingNotesXML.TableAnchorCorner_e.TopLeft)
      {
        // Use the clicked point for insertion by repositioning the table if the user selected a different point
        // and the table is not anchored
        double[] clickCoords = CalculateTableCornerCoords(xCoord, yCoord, unitHeight, col0Width + col1Width, tableAnchorCorner);
        tableXposFnl = clickCoords[0];
        tableYposFnl = clickCoords[1];
        templateAnnotation.SetPosition(tableXposFnl, tableYposFnl, 0);
      }

      //Add geometric tolerances if enabled
      if (swFile.GetType() == (int)(swDocumentTypes_e.swDocDRAWING))
      {
        GTol.CalcGtolYPos(swTableAnn, ref dwgTableGTolInfo, enableFlagNotes);
        foreach (GTolInfo gTol in dwgTableGTolInfo)
        {
          //First remove gTols
          GTol.RemoveGtolFromDwg(swFile, docHandler, gTol.NoteID);
          //Then add back anything that was not deleted
          if (gTol.AddGTol)
          {
            // gtol x offset depends on whether subtable or not
            double gTolXoffset = 0;
            if (gTol.SubNote)
            {
              // SUB_INDENT_VALUE is divided by 1000, so an indent of 5 shifts the symbol by 0.005
              // in sheet units.
              gTolXoffset = System.Convert.ToDouble(SUB_INDENT_VALUE) / 1000;
            }

            // Offset the x position so that label aligns with number text not number box
            GTol.InsertGtol(swFile, gTol, tableXposFnl + col0Width +
              gTolXoffset, tableYposFnl - gTol.yPos, gTol.NoteID);
          }
        }
      }

      //Save the info needed so that multiple tables don't overlap
      returnTableProps.tableXpos = tableXposFnl;
      // A negative column offset lays following columns out to the left, so the width is
      // subtracted instead of added.
      if (columnXoffset < 0)
      {
        returnTableProps.nextColumnXpos = returnTableProps.tableXpos - col1Width + columnXoffset;
        // Account for hidden number columns
        if (!contTableHideNumColumn)
        {
          returnTableProps.nextColumnXpos -= col0Width;
        }
      }
      else
      {
        returnTableProps.nextColumnXpos = returnTableProps.tableXpos + col1Width + columnXoffset;
        // Account for hidden number columns
        if (!contTableHideNumColumn)
        {
          returnTableProps.nextColumnXpos += col0Width;
        }
      }
      returnTableProps.nextColumnYpos = tableYposFnl + columnYoffset;
      returnTableProps.tableYpos = tableYposFnl;
      // The next call continues numbering from this column's last note.
      returnTableProps.continueNumFromPreviousColumn = true;
      returnTableProps.lastNoteIndex = startIndex;
      returnTableProps.rowSpacing = rowSpacing;
      returnTableProps.indented = indentNotes.Count() > 0;

      return returnTableProps;
    }

    /// <summary>
    /// Produces a paragraph tag with equal indent and first-line indent, for example "&lt;PARA
    /// indent=5 findent=5&gt;".
    /// </summary>
    public static string GenerateIndentCode(int indentValue)
    {
      string indentCode = string.Format("<PARA indent={0} findent={1}>", indentValue, indentValue);
      return indentCode;
    }

    public static string ReplaceFontCode(string noteText, double fontSize)
    {
      // fontSize is in metres, so times 1000 gives millimetres for the FONT tag, e.g. 0.0025
      // becomes 2.5.
      double tableFontPts = fontSize * 1000;
      string findFontPattern = @"<FONTSIZE=(\d+)%>";
      string defaultFontSize = "<FONTSIZE=100%>";
      string defaultFont = "<FONT size=" + tableFontPts + "mm>";

      // Only the first percentage tag is converted; the 100% default is replaced only when that
      // first match exists.
      Match pointSize = Regex.Match(noteText, findFontPattern, RegexOptions.IgnoreCase);
      if (pointSize.Success)
      {
        // Calculate the new note points sizes
        double thisFontPercent = System.Convert.ToDouble(pointSize.Groups[1].Value) / 100;
        // The requested size of the note will be the percentage times the requested size of the table
        string newFontCode = "<FONT size=" + (thisFontPercent * tableFontPts) + "mm>";

        // Now replace substring of the actual font code
        noteText = noteText.Replace(pointSize.Value, newFontCode);

        // Replace the default with the table font size
        noteText = noteText.Replace(defaultFontSize, defaultFont);
      }

      return noteText;
    }

    public static string ReplaceInspBorderCode(string noteText)
    {
      // The greedy group spans from the first opening tag to the last closing tag, so several
      // inspection blocks in one note become one border.
      string findInspBorderPattern = @"<INSP>(.*)</INSP>";
      Match inspBorderMatch = Regex.Match(noteText, findInspBorderPattern, RegexOptions.IgnoreCase);
      if (inspBorderMatch.Success)
      {
        string newInspBorderCode = "<border type=13 size=0  padding=0>" + inspBorderMatch.Groups[1].Value + "</border>";
        noteText = noteText.Replace(inspBorderMatch.Value, newInspBorderCode);
      }

      return noteText;
    }

    public static string ExtractIndentCode(string tableCellText)
    {
      string indentCodeStart = "<PARA indent=";
      string indentCodeMid = " findent=";
      // Each \d matches one digit only, so indents of 10 or more are not recognised and an empty
      // string is returned.
      string regexCheck = indentCodeStart + @"\d" + indentCodeMid + @"\d>";
      MatchCollection indentMatch = Regex.Matches(tableCellText, regexCheck);
      if (indentMatch.Count == 0)
      {
        return "";
      }
      else
      {
        // Takes the text before the first " findent=" and strips the start tag, so any text before
        // the indent tag remains in the value.
        string[] findIndent = Regex.Split(tableCellText, indentCodeMid);
        string findSingleIndent = findIndent[0].Replace(indentCodeStart, "");
        return indentCodeStart + findSingleIndent + indentCodeMid + findSingleIndent + ">";
      }
    }    

    // Private methods
    private static string GetFlagCodeFromNoteNum(string flagStyle, string noteNum)
    {
      int flagValue = 0;
      // Unknown styles leave flagValue 0, which still produces a border tag.
      switch (flagStyle)
      {
        case "Circle":
          flagValue = 1;
          break;
        case "Flag":
          flagValue = 9;
          break;
        case "Square":
          flagValue = 4;
          break;
        case "Triangle":
          flagValue = 2;
          break;
      }
      string flagCode = string.Format("<border type={0} size=0  padding=0>{1}</border>", flagValue, noteNum);
      return flagCode;
    }

    public static List<InsertedNoteTableProperties> ClearDwgNotes(ModelDoc2 swDoc, string annotationViewName, 
      DocumentEventHandler docHandler, ref Dictionary<string, string> xmlNotes)
    {
      List<InsertedNoteTableProperties> tableInfoList = new List<InsertedNoteTableProperties>();
      
      // Based on current sheet
      int sheetIndex = General.GetCurrentSheetIndex(swDoc);

      // Delete track of notes settings, need to do this even if dwg isn't a quick dwg
      //  since template may be quick dwg. Just assume they are. No harm done
      ThirdPartyStorage.RemoveSheetNotes(swDoc, sheetIndex, annotationViewName, ref xmlNotes, false);

      //Remove the note table
      try
      {
        // Failures while deleting are swallowed so clearing still redraws and returns whatever
        // list was built, usually empty.
        tableInfoList = DeleteNoteTable(swDoc, docHandler, annotationViewName);
      }
      catch
      {
        //Eat it, table doesn't exist
      }

      swDoc.GraphicsRedraw2();

      return tableInfoList;
    }

    public static List<InsertedNoteTableProperties> DeleteNoteTable(ModelDoc2 swDoc, DocumentEventHandler docHandler,
      string annotationViewName = "")
    {
      if(General.ActiveDocIsDwg(swDoc))
      {
        return DeleteTableFromDwg(swDoc, docHandler);
      }
      else
      {
        return DeleteTableFromModel(swDoc, annotationViewName, docHandler);
      }
    }

    private static List<InsertedNoteTableProperties> DeleteTableFromDwg(ModelDoc2 swDwg, DocumentEventHandler docHandler)
    {
      List<InsertedNoteTableProperties> tableInfoList = new List<InsertedNoteTableProperties>();
      
      int sheetIndex = General.GetCurrentSheetIndex(swDwg);
      try
      {
        DrawingDoc swDrawing = (DrawingDoc)swDwg;
        View pView = swDrawing.GetFirstView();
        while (pView != null)
        {
          dynamic vObj = pView.GetTableAnnotations();
          if (vObj != null)
          {
            foreach (TableAnnotation tableAnn in vObj)
            {
              if (tableAnn.Type == (int)swTableAnnotationType_e.swTableAnnotation_General)
              {
                GeneralTableAnnotation genTableAnn = (GeneralTableAnnotation)tableAnn;
                Feature tableFeat = genTableAnn.GeneralTable.GetFeature();

                // Show the note number column while reading the table
                bool hideColBefore = false;
                if (tableAnn.get_ColumnHidden(0))
                {
                  tableAnn.set_ColumnHidden(0, false);
                  hideColBefore = true;
                }

                // Any table whose feature name contains the prefix is deleted, on every view of
                // the drawing, not just the current sheet.
                if (tableFeat.Name.Contains(DWGNOTETABLENAME))
                {
                  // Set properties to preserve
                  InsertedNoteTableProperties tableInfo = new InsertedNoteTableProperties();
                  Annotation theAnn;
                  theAnn = tableAnn.GetAnnotation();

                  tableInfo.existingTable = true;
                  tableInfo.tableColumnIndex = GetTableColumnIndex(tableFeat.Name);
                  tableInfo.tableXpos = theAnn.GetPosition()[0];
                  tableInfo.tableYpos = theAnn.GetPosition()[1];
                  tableInfo.anchored = tableAnn.Anchored;

                  // Get the number column width
                  tableInfo.column1width = tableAnn.GetColumnWidth(0);
                  tableInfo.column1hidden = hideColBefore;

                  // Get the note column width
                  tableInfo.column2width = tableAnn.GetColumnWidth(1);

                  tableFeat.Select(false);

                  // Temporarily disable events
                  docHandler.suppressEvent = true;
                  swDwg.DeleteSelection(false);
                  docHandler.suppressEvent = false;
                  tableInfoList.Add(tableInfo);
                }
                // Restore user preferences on a table that was not deleted
                else if (hideColBefore)
                {
                  tableAnn.set_ColumnHidden(0, true);
                  swDwg.ForceRebuild3(true);
                }
              }
            }
          }
          pView = pView.GetNextView();
        }

        return tableInfoList;
      }
      catch (Exception)
      {
        throw;
      }
    }

    private static List<InsertedNoteTableProperties> DeleteTableFromModel(ModelDoc2 swModel, string annotationViewName, DocumentEventHandler docHandler)
    {
      List<InsertedNoteTableProperties> tableInfoList = new List<InsertedNoteTableProperties>();
      // delete a notetable from current sheet/view if it exists
      // ASSUMES ACTIVE ANNOTATION VIEW IS THE SAME
      string noteTableName = DWGNOTETABLENAME + annotationViewName;

      // Need to find note with generic name = "VersaNoteTable"
      // GetAnnotations works for the active annotation view
      try
      {
        dynamic vAnns = swModel.Extension.GetAnnotations();
        if(vAnns != null)
        {
          foreach(Annotation swAnn in vAnns)
          {
            swAnnotationType_e annotType = (swAnnotationType_e)swAnn.GetType();
            if(annotType == swAnnotationType_e.swTableAnnotation && swAnn.GetName().Contains(noteTableName))
            {
              // Set properties to preserve
              InsertedNoteTableProperties tableInfo = new InsertedNoteTableProperties();
              tableInfo.existingTable = true;
              TableAnnotation swTableAnn = (TableAnnotation)swAnn.GetSpecificAnnotation();
              tableInfo.tableXpos = swAnn.GetPosition()[0];
              tableInfo.tableYpos = swAnn.GetPosition()[1];
              // Get the number column width
              tableInfo.column1width = swTableAnn.GetColumnWidth(0);

              // Get the note column width
              tableInfo.column2width = swTableAnn.GetColumnWidth(1);

              swAnn.Select(false);
              // Temporarily disable events
              docHandler.suppressEvent = true;
              swModel.EditDelete();
              docHandler.suppressEvent = false;
              tableInfoList.Add(tableInfo);
            }
          }
        }
        return tableInfoList;
      }
      catch (Exception)
      {
        throw;
      }
    }

    public static void SelectTableInModel(ModelDoc2 swModel, string annotationViewName)
    {
      // Only the first column's table is selected.
      string noteTableName = DWGNOTETABLENAME + annotationViewName + "_1";

      // Need to find note with generic name = "VersaNoteTable"
      // GetAnnotations works for the active annotation view
      try
      {
        dynamic vAnns = swModel.Extension.GetAnnotations();
        if (vAnns != null)
        {
          foreach (Annotation swAnn in vAnns)
          {
            swAnnotationType_e annotType = (swAnnotationType_e)swAnn.GetType();
            if (annotType == swAnnotationType_e.swTableAnnotation &&
              swAnn.GetName() == noteTableName)
            {
              // Select the note table for use by the insert note function
              swAnn.Select(false);
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    public static void UpdateGeneralTableFont(ISldWorks iSwApp, string fontName, int fontSizePts,
      bool bold, Serilog.ILogger logger)
    {
      try
      {
        ModelDoc2 swDoc = iSwApp.ActiveDoc;

        //Get the font from user preferences
        TextFormat tNewFont = swDoc.Extension.GetUserPreferenceTextFormat((int)swUserPreferenceTextFormat_e.swDetailingNoteTextFormat,
          (int)swDetailingNoteOptions_e.swDetailingNoteAllNotPartNo);
        tNewFont.Bold = bold;
        // Size is set in points; CharHeight elsewhere is in metres.
        tNewFont.CharHeightInPts = fontSizePts;
        tNewFont.TypeFaceName = fontName;

        //Finally set the new font in user preferences
        swDoc.Extension.SetUserPreferenceTextFormat((int)swUserPreferenceTextFormat_e.swDetailingNoteTextFormat,
          (int)swDetailingNoteOptions_e.swDetailingNoteAllNotPartNo, tNewFont);

      }
      catch (Exception e)
      {
        EventLogger.LogError(logger, e, "Error updating general table font");
        // Flushing closes the global Serilog logger, so later static Log calls in this process are
        // not written.
        Serilog.Log.CloseAndFlush();
      }
    }

    public static int GetTableColumnIndex(string tableName)
    {
      if (!tableName.Contains(NoteTables.DWGNOTETABLENAME))
      {
        return -1;
      }
      string[] tableStrSplit = tableName.Split(new string[] { "_" }, StringSplitOptions.None);
      // The last underscore-separated part must be numeric; otherwise Convert throws, and values
      // beyond Int16 overflow.
      int tableColumnIndex = Convert.ToInt16(tableStrSplit[tableStrSplit.GetUpperBound(0)]);

      return tableColumnIndex;
    }

    public static bool IsVersaNoteTable(object tableObject, ModelDoc2 swDoc)
    {
      // In drawings the selection may be either the table feature or the annotation, so both casts
      // are tried.
      if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
      {
        // we need to typecast the object into the GeneralTableAnnotation so we can get the name
        // Check if I cast it as a feature, first
        GeneralTableFeature swGenTableFeat = null;
        try
        {
          swGenTableFeat = (GeneralTableFeature)tableObject;
        }
        catch
        {
          // Nothing, just couldn't cast it
        }
        if (swGenTableFeat != null)
        {
          Feature swFeat = swGenTableFeat.GetFeature();
          if (swFeat != null)
          {
            if (swFeat.Name.Contains(NoteTables.DWGNOTETABLENAME))
            {
              // Do not insert Notes into an existing table
              return true;
            }
          }
        }

        // Try as GeneralTableAnnotation
        GeneralTableAnnotation swGenTableAnn = null;
        try
        {
          swGenTableAnn = (GeneralTableAnnotation)tableObject;
        }
        catch
        {
          // Nothing, just couldn't cast it
        }
        if (swGenTableAnn != null && swGenTableAnn.GeneralTable != null)
        {
          Feature swFeat = swGenTableAnn.GeneralTable.GetFeature();
          if (swFeat != null)
          {
            if (swFeat.Name.Contains(NoteTables.DWGNOTETABLENAME))
            {
              // Do not insert Notes into an existing table
              return true;
            }
          }
        }
      }
      else
      {
        TableAnnotation swTableAnn = null;
        // We need to typecast the object into the GeneralTableAnnotation so we can get the name
        try
        {
          swTableAnn = (TableAnnotation)tableObject;
        }
        catch
        {
          // Nothing, just couldn't cast it
        }

        if (swTableAnn == null)
        {
          return false;
        }
        else
        {
          Annotation swAnnotation = swTableAnn.GetAnnotation();

          if (swAnnotation == null)
          {
            return false;
          }

          if (swAnnotation.GetName().Contains(NoteTables.DWGNOTETABLENAME))
          {
            // Do not insert Notes into an existing table
            return true;
          }
        }
      }

      return false;
    }

    public static double GetTableHeight(TableAnnotation swTableAnn)
    {
      double totalHeight = 0;
      for (int i = 0; i < swTableAnn.RowCount; i++)
      {
        totalHeight += swTableAnn.GetRowHeight(i);
      }

      return totalHeight;
    }

    public static double GetTableWidth(TableAnnotation swTableAnn)
    {
      double totalWidth = 0;
      for (int i = 0; i < swTableAnn.ColumnCount; i++)
      {
        totalWidth += swTableAnn.GetColumnWidth(i);
      }

      return totalWidth;
    }

    public static object GetVersaTable(ModelDoc2 swDoc)
    {
      double[] tablePosition = new double[4];

      SelectionMgr swSelMgr = swDoc.SelectionManager;

      int selCount = swSelMgr.GetSelectedObjectCount();

      //Find the versanote table that the mouse clicked on
      for (int c = 1; c <= selCount; c++)
      {
        object selectObj = null;
        try
        {
          selectObj = swSelMgr.GetSelectedObject6(c, -1);
        }
        catch
        {
          // Nothing, just couldn't get the selected object
        }
        if (selectObj != null)
        {
          // we need to typecast the object into the GeneralTableAnnotation so we can get the name
          GeneralTableAnnotation swGenTableAnn = null;
          try
          {
            swGenTableAnn = (GeneralTableAnnotation)selectObj;
          }
          catch
          {
            // Doing nothing, just couldn't cast it
          }
          if (swGenTableAnn != null && swGenTableAnn.GeneralTable != null)
          {
            Feature swFeat = swGenTableAnn.GeneralTable.GetFeature();
            if (swFeat != null && swFeat.Name.Contains(NoteTables.DWGNOTETABLENAME))
            {
              return selectObj;
            }
          }
        }
      }

      return null;
    }

    public static void RepositionTables(ModelDoc2 swDwg, Template template, Dictionary<string, string> xmlNotes,
      bool reverseOrder)
    {
      // Tables are placed left to right from the sheet-format origin, each shifted by the
      // accumulated widths plus the column offset; colYpos and tableIndex are tracked but not
      // applied to the position.
      double[] gtolPositions = new double[4];
      // Get the table header info from the sheet format
      SheetFormatTableParameters sheetFormatTableParams = GetSheetFormatTableParametersFromTemplate(swDwg, template.NoteSettings);
      // Nothing is moved unless the sheet format defines a table position.
      if (!sheetFormatTableParams.sheetFormatDefined)
      {
        // Do nothing, just use the user input
        return;
      }

      // Get the current sheet info
      int sheetIndex = General.GetCurrentSheetIndex(swDwg);

      DrawingDoc pDrawing = (DrawingDoc)swDwg;
      try
      {
        View pView = pDrawing.GetFirstView();
        while (pView != null)
        {
          dynamic vObj = pView.GetTableAnnotations();
          if (vObj != null)
          {
            double colXpos = 0;
            double colYpos = 0;

            // Table index for sheet formats
            int tableIndex = 1;

            foreach (TableAnnotation tableAnn in vObj)
            {
              if (tableAnn.Type == (int)swTableAnnotationType_e.swTableAnnotation_General)
              {
                GeneralTableAnnotation genTableAnn = (GeneralTableAnnotation)tableAnn;
                Feature tableFeat = genTableAnn.GeneralTable.GetFeature();

                //Move the versanote tables
                if (tableFeat.Name.Contains(NoteTables.DWGNOTETABLENAME))
                {
                  // Move it to the correct position as defined in the sheet format
                  Annotation tableAnnotation = tableAnn.GetAnnotation();
                  tableAnnotation.SetPosition(sheetFormatTableParams.tableXcoord + colXpos,
                    sheetFormatTableParams.tableYcoord, 0);

                  //Then find and move any GTols
                  RePositionGTol(swDwg, tableAnn, xmlNotes, reverseOrder);

                  // update col Xpos
                  colXpos += tableAnn.GetColumnWidth(0) + tableAnn.GetColumnWidth(1) + sheetFormatTableParams.columnXoffset;
                  colYpos += sheetFormatTableParams.columnYoffset;
                  tableIndex++;
                }
              }
            }
          }
          pView = pView.GetNextView();
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    public static void RePositionGTol(ModelDoc2 swDwg, TableAnnotation notesTable, Dictionary<string, string> xmlNotes,
      bool reverseOrder)
    {
      //Get table properties
      DrawingNotesXML.AllDwgNotes xmlNodes = ThirdPartyStorage.ReadXMLDwgNotes(swDwg, ref xmlNotes);

      // Create glist of GTol info
      List<string> gTolNoteIDs = GTol.GetGTolNoteIDs(swDwg, xmlNodes, General.GetCurrentSheetIndex(swDwg));

      int sheetIndex = General.GetCurrentSheetIndex(swDwg);
      // First check if the table needs to have GTols repositioned
      SheetNotes tableSheetNotes = xmlNodes.SheetNotes.FirstOrDefault(x => x.NoteHeader?.SheetIndex == sheetIndex);

      GeneralTableAnnotation genTableAnn = (GeneralTableAnnotation)notesTable;
      Feature tableFeat = genTableAnn.GeneralTable.GetFeature();
      Annotation tableAnnotation = notesTable.GetAnnotation();

      TextFormat swTextFormat = notesTable.GetTextFormat();
      double tempHeightMM = swTextFormat.CharHeight;
      double tempHeightIN = tempHeightMM / 0.003175;

      // Mirrors the row spacing used at insertion: 1% of the font scale for tolerance rows and
      // 0.001 for the vertical gap.
      double rowOffset = tempHeightIN * (1.0 / 100.0);
      double vertOffset = 0.001 * tempHeightIN;
      // Get the updated table position
      double[] tablePosition = tableAnnotation.GetPosition();

      // Now check position of any GTols for this table
      int columnIndex = GetTableColumnIndex(tableFeat.Name);

      bool columnHasGtol = GTol.GetColumnHasGtol(tableSheetNotes, columnIndex);

      if (columnHasGtol)
      {
        // We need to Reposition the GTols
        // Catch gtols in a list
        List<GTolInfo> dwgTableGTolInfo = new List<GTolInfo>();

        List<NoteTableSourceData> noteTable = HelperMethods.BuildTableNotes(ref xmlNodes, swDwg, sheetIndex, false);

        // Go through the rows and get all the GTols
        int rowIndex = 0;
        if (reverseOrder)
        {
          // Row indices step before use: forward starts at 1, skipping a header row; reverse
          // starts at RowCount-1.
          rowIndex = notesTable.RowCount;
        }

        int noteColumnCount = 0;
        foreach (NoteTableSourceData theNote in noteTable)
        {
          if (theNote.NoteType is NoteTypes_e.NewColumn)
          {
            noteColumnCount++;
            continue;
          }
          if (noteColumnCount != columnIndex - 1)
          {
            continue;
          }

          // Go in reverse if needed
          if (reverseOrder)
          {
            rowIndex -= 1;
          }
          else
          {
            rowIndex += 1;
          }

          if (theNote.NoteType is NoteTypes_e.GTol)
          {
            // Place gTol objects needed in a list for post processing (need row heights)
            GTolInfo emptyGtol = theNote.GTolInfo;
            if (theNote.GTolInfo.Tolerance != null)
            {
              emptyGtol.AddGTol = true;
              emptyGtol.NoteID = theNote.NoteID;
              emptyGtol.NoteNum = theNote.FullNoteNum;
              // cells font size - 3x rowVerticalGap
              emptyGtol.gTolRowTextHeight = notesTable.GetRowHeight(rowIndex) - (rowOffset - 2 * vertOffset);
              emptyGtol.RowIndex = rowIndex;
              emptyGtol.SubNote = theNote.SubNote;
            }
            dwgTableGTolInfo.Add(emptyGtol);
          }
        }

        // This will reposition as well
        bool inDrawing = true;
        // Flag spacing is always assumed in drawings here, regardless of the flag setting used at
        // insertion.
        GTol.CalcGtolYPos(notesTable, ref dwgTableGTolInfo, inDrawing);

        foreach (GTolInfo gTol in dwgTableGTolInfo)
        {
          double gTolXoffset = 0;
          if (gTol.SubNote)
          {
            gTolXoffset = System.Convert.ToDouble(SUB_INDENT_VALUE) / 1000;
          }
          // Offset the x position so that label aligns with number text not number box
          GTol.SetGtolPosition(swDwg, gTol.NoteID, tablePosition[0] + notesTable.GetColumnWidth(0) +
            gTolXoffset, tablePosition[1] - gTol.yPos);
        }
      }
    }
  }
}
