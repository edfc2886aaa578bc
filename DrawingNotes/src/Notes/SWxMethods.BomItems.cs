/*
 * Looks up a component's item number or column value in a bill-of-materials table, and rewrites
 * note text in the drawing's note tables. All three lookups walk every view of the drawing and
 * every table annotation in it. BOM tables are matched by the object ID of their annotation. Note
 * tables are matched by their general table feature's name. Column titles and note-number cells
 * are normalised before comparison by the two string helpers at the end.
 */
using DrawingNotes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using DrawingNotesXML;
using Notifications.Wpf;
using Analytics;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Runtime.InteropServices;

namespace DrawingNotes.Notes
{
    public static partial class SWxMethods
    {
        /// <summary>
        /// Gets the item number of a component in the specified BOM table
        /// </summary>
        private static string GetBomCompItemNum(ModelDoc2 swDwg, int tableID, string componentPath)
        {
            try
            {
                // The cast assumes the document is a drawing; any other document type makes it
                // throw, and the exception is rethrown to the caller.
                var swDrawing = (DrawingDoc)swDwg;

                dynamic swView = swDrawing.GetFirstView();
                // Views are visited in the order GetNextView returns them until it gives null, so
                // every table on every sheet view is checked.
                while (swView != null)
                {
                    dynamic swTableAnnotation = swView.GetTableAnnotations();
                    if (swTableAnnotation != null)
                    {
                        foreach (dynamic swAnn in swTableAnnotation)
                        {
                            TableAnnotation swTable = (TableAnnotation)swAnn;
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                BomTableAnnotation swBomAnn = (BomTableAnnotation)swTable;
                                // The table's annotation is turned into a document object ID, and
                                // only the BOM whose ID equals tableID is searched.
                                int noteID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                int headerCount = swTable.GetHeaderCount();
                                if (noteID == tableID)
                                {
                                    // Rows start at the header count so header rows are skipped;
                                    // with one header row, data rows run from 1 to RowCount - 1.
                                    for (int j = headerCount; j < swTable.RowCount; j++)
                                    {
                                        Component2 comp = null;
                                        dynamic components = swBomAnn.GetComponents(j);
                                        if (components != null)
                                        {
                                            // Only the first component returned for a row is
                                            // compared, so other components grouped in the same
                                            // row are never matched.
                                            comp = components[0];
                                        }

                                        // Paths are compared after lowercasing both sides, so
                                        // "C:\Parts\A.SLDPRT" matches "c:\parts\a.sldprt".
                                        if (comp != null && comp.GetPathName().ToLower() == componentPath.ToLower())
                                        {
                                            string itemNum = "";
                                            string qty = "";
                                            // Of the two out values, only the item number is
                                            // returned; the empty string is passed as the
                                            // configuration argument.
                                            swBomAnn.GetComponentsCount2(j, "", out itemNum, out qty);
                                            return itemNum;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    swView = swView.GetNextView();
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Reached when no view holds the table, or no row's first component has the requested
            // path.
            return "";
        }

        /// <summary>
        /// Finds the row whose first component has the given path in the BOM with tableID, then
        /// returns the cell under the first column whose cleaned title matches columnTitle
        /// case-insensitively.
        /// </summary>
        private static string GetBomCompItemValue(ModelDoc2 swDwg, int tableID, string componentPath, string columnTitle)
        {
            string itemValue = "";
            try
            {
                var swDrawing = (DrawingDoc)swDwg;

                dynamic swView = swDrawing.GetFirstView();
                while (swView != null)
                {
                    dynamic swTableAnnotation = swView.GetTableAnnotations();
                    if (swTableAnnotation != null)
                    {
                        foreach (dynamic swAnn in swTableAnnotation)
                        {
                            TableAnnotation swTable = (TableAnnotation)swAnn;
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                BomTableAnnotation swBomAnn = (BomTableAnnotation)swTable;
                                int noteID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                int headerCount = swTable.GetHeaderCount();
                                if (noteID == tableID)
                                {
                                    for (int j = headerCount; j < swTable.RowCount; j++)
                                    {
                                        Component2 comp = null;
                                        dynamic components = swBomAnn.GetComponents(j);
                                        if (components != null)
                                        {
                                            comp = components[0];
                                        }

                                        if (comp != null && comp.GetPathName().ToLower() == componentPath.ToLower())
                                        {
                                            // If the component's row has no matching column, the
                                            // row loop carries on to later rows. Failing those,
                                            // the method returns the empty string.
                                            for (int i = 0; i < swTable.ColumnCount; i++)
                                            {
                                                // Titles are cleaned before the comparison, so the
                                                // caller's columnTitle must use the cleaned form,
                                                // for example "PART_NO." read as "part__no".
                                                if (RemoveIllegalCharsFromBomColumnTitle(swTable.GetColumnTitle(i)).ToLower() == columnTitle.ToLower())
                                                {
                                                    itemValue = swTable[j, i];
                                                    return itemValue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    swView = swView.GetNextView();
                }
            }
            catch (Exception)
            {
                throw;
            }

            return itemValue;
        }

        private static string RemoveIllegalCharsFromBomColumnTitle(string columnTitle)
        {
            // Dots are deleted and each underscore is doubled, for example "Item_No." becomes
            // "Item__No".
            string title = columnTitle.Replace(".", "");
            title = title.Replace("_", "__");
            return title;
        }

        /// <summary>
        /// Updates the text of the specified note in the note tables
        /// </summary>
        private static void UpdateBomNote(ModelDoc2 swDwg, DwgNote dwgNote, List<LinkItem> bomLinkModels)
        {
            try
            {
                var swDrawing = (DrawingDoc)swDwg;

                dynamic swView = swDrawing.GetFirstView();
                while (swView != null)
                {
                    dynamic swTableAnnotation = swView.GetTableAnnotations();
                    if (swTableAnnotation != null)
                    {
                        foreach (dynamic swAnn in swTableAnnotation)
                        {
                            TableAnnotation swTable = (TableAnnotation)swAnn;
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_General)
                            {
                                GeneralTableAnnotation swGeneralTableAnn = (GeneralTableAnnotation)swTable;
                                Feature generalTableFeature = swGeneralTableAnn.GeneralTable.GetFeature();
                                // Only general tables whose feature name contains DWGNOTETABLENAME
                                // count as note tables; other general tables are left untouched.
                                if (generalTableFeature.Name.Contains(DWGNOTETABLENAME))
                                {
                                    Annotation anno = swTable.GetAnnotation();
                                    // Rows are scanned from 0, header included. Every row in every
                                    // note table whose cleaned number equals NoteNum is rewritten,
                                    // not only the first.
                                    for (int j = 0; j < swTable.RowCount; j++)
                                    {
                                        // The number cell can hold paragraph indent codes, which
                                        // are stripped so they do not prevent an equal match.
                                        string noteNum = RemoveIndentCodeFromNumCell(swTable[j, (int)NoteTableCols.Item]);
                                        if (noteNum == dwgNote.NoteNum)
                                        {
                                            var childPropLinkModels = new List<LinkItem>();
                                            // A note without child property links gets an empty
                                            // list, so the text builder always receives a non-null
                                            // list.
                                            if (dwgNote.ChildPropLinks != null)
                                            {
                                                childPropLinkModels = dwgNote.ChildPropLinks.ToList();
                                            }

                                            // The cell text is rebuilt only from the first text
                                            // segment's value, with links resolved through the BOM
                                            // link items and the child property links.
                                            string note = LinkMethods.GetDwgTextFromLinkInfo(dwgNote.TextSegment[0].SegmentValue, bomLinkModels,
                                                childPropLinkModels);
                                            swTable[j, (int)NoteTableCols.Text] = note;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    swView = swView.GetNextView();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes the indent formatting strings as required to find the note item number in note tables
        /// </summary>
        private static string RemoveIndentCodeFromNumCell(string tableNumCell)
        {
            if (tableNumCell == null)
            {
                return "";
            }
            // Only single-digit indent and findent values match; a code such as "<PARA indent=12
            // findent=0>" is left in place.
            string regexPattern = "<PARA indent=\\d findent=\\d>";
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(tableNumCell, regexPattern);
            var formattedString = tableNumCell;
            foreach (var item in matches)
            {
                // Each match is removed by plain string replacement, so "<PARA indent=1
                // findent=0>3" becomes "3".
                formattedString = formattedString.Replace(item.ToString(), "");
            }
            return formattedString;
        }
    }
}
