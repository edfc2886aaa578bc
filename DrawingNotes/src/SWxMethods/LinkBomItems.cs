using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DrawingNotes.SWxMethods
{
    public class LinkBomItems
    {
        public static ObservableCollection<String> GetAvailableBomLinkIdColumns(ModelDoc2 swDwg, int tableID)
        {
            ObservableCollection<string> columnNames = new ObservableCollection<string> { };
            try
            {

                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {
                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a BOM table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                // Cast the table annotation to a BOM table
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTable;

                                // Check if this is our table
                                var currTableID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                // Tables are matched by the object id the document extension gives
                                // to the table's annotation. This is the same id that
                                // GetBomTableIDs collects.
                                if (currTableID != tableID)
                                {
                                    // Skip this one, we don't have the right BOM table
                                    continue;
                                }

                                for (int j = 0; j < swTable.ColumnCount; j++)
                                {
                                    // The item number column is left out of the choices, so it can
                                    // never be picked as the link id column.
                                    int type = swTable.GetColumnType(j);
                                    // Skip the item number column
                                    if (type != (int)swTableColumnTypes_e.swBomTableColumnType_ItemNumber)
                                        columnNames.Add(swTable.GetColumnTitle(j));
                                }
                                // When the matched table has only an item number column, nothing
                                // is added, and the search carries on through the remaining
                                // tables.
                                if (columnNames.Count > 0)
                                    return columnNames; // We found the BOM table, no need to continue looping

                            } // End if(swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                        } // End foreach (Annotation swAnnotation in vTableAnnotations)
                    } // End if(vTableAnnotations != null)
                    swView = (View)swView.GetNextView();

                } // End while(swView != null)
            }
            catch (Exception)
            {

                throw;
            }

            return columnNames;
        }
        public static bool IsLinkCellValid(TableAnnotation swTable, int selectedRow, string linkColumn)
        {
            // return false if the chosen table cell does not contain a number
            bool CellIsEmpty = false;

            // Work out the zero based index of the link column
            int idColumn = -1;
            // Only visible columns are searched. If no title matches, idColumn stays -1 and the
            // link is treated as invalid.
            for (int i = 0; i < swTable.ColumnCount; i++)
            {
                if (swTable.GetColumnTitle(i) == linkColumn)
                {
                    idColumn = i; break;
                }
            }

            // Only the selected row's cell in the link column is checked.
            if (idColumn == -1 || swTable[selectedRow, idColumn] == "")
            {
                CellIsEmpty = true;
            }

            return !CellIsEmpty;
        }
        public static ObservableCollection<int> GetBomTableIDs(ModelDoc2 swDwg)
        {
            ObservableCollection<int> tableIDs = new ObservableCollection<int> { };
            if (swDwg == null)
            {
                return tableIDs;
            }

            // Only drawing documents can hold BOM table annotations, so any other document type
            // gives an empty list and no cast is tried.
            if (swDwg.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
            {
                return tableIDs;
            }

            try
            {

                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {

                    string viewName = swView.Name;

                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a BOM table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                // Cast the table annotation to a BOM table
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTable;

                                // Record the table id
                                var currTableID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                // Every BOM table found in any view is listed, in view order.
                                tableIDs.Add(currTableID);

                            } // End if(swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                        } // End foreach (Annotation swAnnotation in vTableAnnotations)
                    } // End if(vTableAnnotations != null)
                    swView = (View)swView.GetNextView();

                } // End while(swView != null)
            }
            catch (Exception)
            {

                throw;
            }

            return tableIDs;
        }    
        
        public static void GetBomTableItems(ModelDoc2 swDwg, int tableID, string filterPropName, ref DataTable dataTable, string idLinkColumn = "")
        { 
            try
            {

                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {

                    string viewName = swView.Name;

                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a BOM table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                // Cast the table annotation to a BOM table
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTable;

                                // Check if this is our table
                                var currTableID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                if (currTableID != tableID)
                                {
                                    // Skip this one, we don't have the right BOM table
                                    continue;
                                }

                                // Get the number of headers
                                int headerCount = swTable.GetHeaderCount();

                                // Loop through all the rows and store the values of each cell in a string, column by column
                                for (int j = headerCount; j < swTable.RowCount; j++)
                                {
                                    // Get the name of the component from the current row
                                    string itemNum = "";
                                    string partNum = "";
                                    string[] compPath = swBomTable.GetModelPathNames(j, out itemNum, out partNum);

                                    List<string> rowItems = new List<string>() { };
                                    // Add the header columns if the first time
                                    if (dataTable.Rows.Count == 0)
                                    {
                                        dataTable.Columns.Add("TableID");
                                        dataTable.Columns.Add("ComponentPath");
                                        dataTable.Columns.Add("ItemNum");
                                        dataTable.Columns.Add("Partnum");                                       
                                    }

                                    // The order of values in rowItems must match the column order
                                    // added above: TableID, ComponentPath, ItemNum, Partnum, then
                                    // the filtered BOM columns. ItemArray assigns values by
                                    // position.
                                    rowItems.Add(tableID.ToString());
                                    string idLinkColumnValue = "";
                                    string linkBomNoteValue = "";
                                    // Rows that come from a model take its first path. Rows with
                                    // no model take the id from the visible link column instead,
                                    // and read their item and part numbers from the cells by
                                    // column type.
                                    if (compPath != null)
                                    {
                                        // Set the componentPath, itemNum and partNum
                                        idLinkColumnValue = compPath[0];
                                    }
                                    else
                                    {
                                        // This row is either a custom property row or a manual row and does not have a component path
                                        // and an invisible get idLinkColumn will store component path and the number (ITEM NO/custom prop value linking to the model/drawing doc)
                                        linkBomNoteValue = GetLinkValue(swTable, idLinkColumn, j);
                                        idLinkColumnValue = linkBomNoteValue;

                                        // Set the item number and part number
                                        itemNum = GetRowValueByColumnType(swTable, j, swTableColumnTypes_e.swBomTableColumnType_ItemNumber);
                                        partNum = GetRowValueByColumnType(swTable, j, swTableColumnTypes_e.swBomTableColumnType_PartNumber);
                                    }
                                    rowItems.Add(idLinkColumnValue);
                                    rowItems.Add(itemNum);
                                    rowItems.Add(partNum);

                                    for (int i = 0; i < swTable.ColumnCount; i++)
                                    {

                                        string columnTitle = RemoveIllegalCharsFromBomColumnTitle(swTable.GetColumnTitle(i));
                                        // The filter name is cleaned in the same way as the column
                                        // titles, so names containing '.', '_' or line breaks
                                        // still match.
                                        string filterPropname = RemoveIllegalCharsFromBomColumnTitle(filterPropName);

                                        string columnProp = swBomTable.GetColumnCustomProperty(i);
                                        bool foundFilterColumn = false; bool foundColumnProp = false;
                                        
                                        // Filter by item no is the default - Item No is not a custom prop so need to cater for this
                                        if ((columnTitle == "ITEM NO") && (filterPropname == "ITEM NO"))
                                            foundFilterColumn = true;
                                        // This "if" starts a new chain, so the custom property
                                        // check below is skipped whenever the title is PART
                                        // NUMBER, even when the filter is ITEM NO.
                                        if ((columnTitle == "PART NUMBER") && (filterPropname == "PART NUMBER"))
                                            foundFilterColumn = true;                                       
                                        // Record that we have found the filter column that we are looking for if user is filtering by cust prop
                                        else if ((columnProp != null) && (columnProp.ToLower() == filterPropname.ToLower()))
                                            foundFilterColumn = true;
                                        // Check if we have found the column prop that matches to the filter name
                                        foundColumnProp = foundFilterColumn;
                                        // An empty filter keeps every column. Otherwise only the
                                        // matching filter column is added after the four fixed
                                        // columns.
                                        if ((filterPropName == "") || foundColumnProp) // Pass through the filter or find the right filter column
                                        {
                                            // On first run, add column names dynamically so the NEW columns are data bound                                                                                      
                                            if (dataTable.Rows.Count == 0)
                                            {                                                
                                                dataTable.Columns.Add(columnTitle);                                                 
                                            }
                                            // Add the cell item
                                            rowItems.Add(swTable[j, i]);
                                        }
                                    }

                                    // On first run, Create a new row and add data dynamically to the new row, so the NEW columns are data bound
                                    DataRow newRow = dataTable.NewRow();
                                    newRow.ItemArray = rowItems.ToArray();
                                    dataTable.Rows.Add(newRow);
                                }

                                // If the right table has no data rows, the search keeps going
                                // through the other views and tables.
                                if (dataTable.Rows.Count > 0)
                                    return;    // we have found the right BOM table, no need to keep searching                                            

                            } // End if(swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                        } // End foreach (Annotation swAnnotation in vTableAnnotations)
                    } // End if(vTableAnnotations != null)
                    swView = (View)swView.GetNextView();

                } // End while(swView != null)
            }
            catch (Exception)
            {

                throw;
            }
        }
        private static string GetLinkValue(TableAnnotation swTable, string idLinkColumn, int rowIndex)
        {
            for (int i = 0; i < swTable.ColumnCount; i++)
            {
                if (swTable.GetColumnTitle(i) == idLinkColumn)
                {
                    return swTable[rowIndex, i];
                }
            }
            return "";
        }       
        private static string GetRowValueByColumnType(TableAnnotation swTable, int rowIndex, swTableColumnTypes_e columnType)
        {
            try
            {
                for (int i = 0; i < swTable.ColumnCount; i++)
                {
                    if (swTable.GetColumnType(i) == (int)columnType)
                    {
                        return swTable[rowIndex, i];
                    }
                }
                return "";
            }
            catch (Exception)
            {

                throw;
            }
        }                  
        public static TableAnnotation GetBomTable(ModelDoc2 swDwg, int tableID)
        {
            try
            {

                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {

                    string viewName = swView.Name;

                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a BOM table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                // Cast the table annotation to a BOM table
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTable;

                                // Is this our table
                                var currTableID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                if(currTableID == tableID)
                                {
                                    return swTable;
                                }                                 

                            } // End if(swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                        } // End foreach (Annotation swAnnotation in vTableAnnotations)
                    } // End if(vTableAnnotations != null)
                    swView = (View)swView.GetNextView();

                } // End while(swView != null)
            }
            catch (Exception)
            {

                throw;
            }

            return null;
        }       
        /// <summary>
        /// Hidden columns are included, so the index returned is a total-column index for use with
        /// the hidden-aware accessors. It returns -1 when no title matches.
        /// </summary>
        public static int GetHiddenIdColumnIndexFromBomTable(TableAnnotation swTable, string idColumnName)
        {
            int iColumnIndex = -1;
            for (int i = 0; i < swTable.TotalColumnCount; i++)
            {
                if (swTable.GetColumnTitle2(i, true) == idColumnName)
                {
                    iColumnIndex = i;
                    break;
                }
            }
            return iColumnIndex;
        }
        public static bool DoesIdColumnExist(TableAnnotation swTable, string idColumnName)
        {
            for (int i = 0; i < swTable.TotalColumnCount; i++)
            {
                if (swTable.GetColumnTitle2(i, true) == idColumnName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only visible columns are searched, so a column that exists but is hidden returns false
        /// here and true from DoesIdColumnExist.
        /// </summary>
        public static bool IsIdColumnVisible(TableAnnotation swTable, string idColumnName)
        {
            for (int i = 0; i < swTable.ColumnCount; i++)
            {
                if (swTable.GetColumnTitle2(i, false) == idColumnName)
                {
                    return true;
                }
            }
            return false;
        }
        private static string GetBomCompItemNum(ModelDoc2 swDwg, int tableID, string componentPath, string idLinkColum)
        {
            try
            {
                

                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {

                    string viewName = swView.Name;

                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a BOM table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                // Cast the table annotation to a BOM table
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTable;

                                // Get the number of headers
                                int headerCount = swTable.GetHeaderCount();

                                // Check if this is our table
                                var currTableID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                if (currTableID == tableID)
                                {
                                    int idColumn = -1;
                                    // See if we need to use the id link column
                                    // If a path is rooted then it is a file and the item number will have been entered, however if it contains numbers it means it's a 
                                    // valid component path, but not valid path on users computer
                                    // But we will need to because the user may not have loaded the part in the drawing doc or it may be a custom property row and we need to use the
                                    // idLinkColumn to know which number is linked to which item
                                    if(!System.IO.Path.IsPathRooted(componentPath))
                                    {
                                        // The index is -1 when no column, hidden or visible, has
                                        // this title. The text lookup below then uses that -1 as a
                                        // column index.
                                        idColumn = GetHiddenIdColumnIndexFromBomTable(swTable, idLinkColum);
                                    }

                                    // Get the number and item number of the component
                                    string currentItemNum = "";

                                    // Loop through all the rows and find the one that matches the component name
                                    for (int j = headerCount; j < swTable.RowCount; j++)
                                    {
                                        if (!System.IO.Path.IsPathRooted(componentPath))
                                        {
                                            // The hidden id column is read with the hidden-column
                                            // flag set to true, because that column can be
                                            // invisible and outside the visible column indexes.
                                            if (swTable.get_Text2(j, idColumn, true) == componentPath)
                                            {
                                                // Loop through the row cells and find item number
                                                for (int i = 0; i < swTable.TotalColumnCount; i++)
                                                {
                                                    int type = swTable.GetColumnType2(i, true);
                                                    if (type == (int)swTableColumnTypes_e.swBomTableColumnType_ItemNumber)
                                                    {
                                                        currentItemNum = swTable.get_Text2(j, i, true);
                                                        return currentItemNum;
                                                    }
                                                }
                                            }
                                        }
                                        else // File is rooted, which means it is saved on the drive, so find by path
                                        {
                                            // Get the name of the component from the current row
                                            string itemNum = "";
                                            string partNum = "";
                                            string[] compPath = swBomTable.GetModelPathNames(j, out itemNum, out partNum);
                                            string currCompPath = "";
                                            if (compPath != null)
                                            {
                                                // Set the componentPath, itemNum and partNum
                                                currCompPath = compPath[0];
                                                // Paths are compared ignoring case, so a path stored
                                                // with different casing still finds its row.
                                                if (currCompPath.ToLower() == componentPath.ToLower())
                                                {
                                                    return itemNum;
                                                }
                                            }
                                         }
                                    }
                                }

                            } // End if(swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                        } // End foreach (Annotation swAnnotation in vTableAnnotations)
                    } // End if(vTableAnnotations != null)
                    swView = (View)swView.GetNextView();

                } // End while(swView != null)
            }
            catch (Exception)
            {

                throw;
            }
            return "";
        }
        private static string GetBomCompItemValue(ModelDoc2 swDwg, int tableID, string componentPath, string columnTitle, string idLinkColumn)
        {
            string newValue = "";
            try
            {             
                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {

                    string viewName = swView.Name;

                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a BOM table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                // Cast the table annotation to a BOM table
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTable;

                                // Get the number of headers
                                int headerCount = swTable.GetHeaderCount();

                                // Check if this is our table
                                var currTableID = swDwg.Extension.GetObjectId(swTable.GetAnnotation());
                                if (currTableID == tableID)
                                {
                                    int idColumn = -1;
                                    // See if we need to use the id link column
                                    // If a path is rooted then it is a file and the item number will have been entered, however if it contains numbers it means it's a 
                                    // valid component path, but not valid path on users computer
                                    // But we will need to because the user may not have loaded the part in the drawing doc or it may be a custom property row and we need to use the
                                    // idLinkColumn to know which number is linked to which item
                                    if (!System.IO.Path.IsPathRooted(componentPath))
                                    {
                                        idColumn = GetHiddenIdColumnIndexFromBomTable(swTable, idLinkColumn);
                                    }

                                    // Loop through all the rows and find the one that matches the component name
                                    for (int j = headerCount; j < swTable.RowCount; j++)
                                    {
                                        if (!System.IO.Path.IsPathRooted(componentPath))
                                        {
                                            if (swTable.get_Text2(j, idColumn, true) == componentPath)
                                            {
                                                // Loop through the row cells and find item number
                                                for (int i = 0; i < swTable.TotalColumnCount; i++)
                                                {
                                                    string currentColumnTitle = RemoveIllegalCharsFromBomColumnTitle(swTable.GetColumnTitle2(i, true));
                                                    // Both titles go through the same character cleanup,
                                                    // and are then compared ignoring case.
                                                    if (currentColumnTitle.ToLower() == columnTitle.ToLower())
                                                    {
                                                        newValue = swTable.get_Text2(j, i, true);
                                                        return newValue;
                                                    }
                                                }
                                            }
                                        }
                                        else // File is rooted, which means it is saved on the drive, so find by path
                                        {                                           
                                            string itemNum = "";
                                            string partNum = "";
                                            string[] compPath = swBomTable.GetModelPathNames(j, out itemNum, out partNum);
                                            string currCompPath = "";
                                            if (compPath != null)
                                            {
                                                // Set the componentPath, itemNum and partNum
                                                currCompPath = compPath[0];
                                                if (currCompPath.ToLower() == componentPath.ToLower())
                                                {
                                                    // Get the corresponding correct value for passed in prop name
                                                    // Loop through the row cells and find item number
                                                    for (int i = 0; i < swTable.ColumnCount; i++)
                                                    {
                                                        string currentColumnTitle = RemoveIllegalCharsFromBomColumnTitle(swTable.GetColumnTitle(i));
                                                        if (currentColumnTitle.ToLower() == columnTitle.ToLower())
                                                        {
                                                            newValue = swTable[j, i];
                                                            return newValue;
                                                        }
                                                    }                                                   
                                                }
                                            }
                                        }
                                    }
                                }

                            } // End if(swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                        } // End foreach (Annotation swAnnotation in vTableAnnotations)
                    } // End if(vTableAnnotations != null)
                    swView = (View)swView.GetNextView();

                } // End while(swView != null)
            }
            catch (Exception)
            {

                throw;
            }
            return newValue;
        }
        public static string RemoveIllegalCharsFromBomColumnTitle(string columnTitle)
        {
            // '.' is an illegal char in custom prop so should always be here, but the title of bom column will missing it);
            // '_' this is not stored incorrectly, but for some reason BOM column eliminate the double underscore also
            // NB: THIS IS ASSUMING THAT THE ILLEGAL CHARACTERS HAS ALREADY BEEN REMOVED TO THE NOTE TEXT OTHERWISE MATCHING WONT WORK
            // NB: Also '\r' is inserted before '_' somehow around realign notes. 
            // The \n has been inserted for subsription checking
            string returnText = columnTitle.Replace(".", "");
            // Each single underscore is doubled so a custom property name matches the BOM column
            // title it came from, e.g. "A_B" becomes "A__B". Every match against BOM column titles
            // passes both sides through this method, so changing any replacement here changes
            // which columns match.
            returnText = returnText.Replace("_", "__");
            returnText = returnText.Replace("\r", "");
            returnText = returnText.Replace("\n", "");
            return returnText;
        }
        private static void UpdateBomNote(ModelDoc2 swDwg, DrawingNotesXML.DwgNote dwgNote, List<DrawingNotesXML.LinkItem> bomLinkModels)
        {
            try
            {
                // Extract the full note num if this is from a table which has indent codes
                string fullNoteNum = HelperMethods.GetFullNoteNum(dwgNote.NoteNum, dwgNote.SubNum);

                // Cast the model to a drawing
                DrawingDoc swDrawing = (DrawingDoc)swDwg;

                // Get the first view
                View swView = swDrawing.GetFirstView();

                // Loop through all views on the active sheet
                while (swView != null)
                {

                    string viewName = swView.Name;

                    // Get all table annotations
                    var vTableAnnotations = swView.GetTableAnnotations();

                    // Make sure there are annotations
                    if (vTableAnnotations != null)
                    {
                        // Loop through each annotation
                        foreach (TableAnnotation swTable in vTableAnnotations)
                        {
                            // Check if the annotation is a table
                            if (swTable.Type == (int)swTableAnnotationType_e.swTableAnnotation_General)
                            {
                                GeneralTableAnnotation swGenTable = (GeneralTableAnnotation)swTable;
                                Feature swFeat = swGenTable.GeneralTable.GetFeature();
                                // Check if this is a Versa Note Table
                                if (swFeat.Name.Contains("VersaNoteTable_"))
                                {
                                    Annotation swAnnotation = swTable.GetAnnotation();

                                    for (int j = 0; j < swTable.RowCount; j++)
                                    {
                                        // Remove the table indent code from the cell first
                                        // This is required before comparing the value, because the value of the cell is the one from the SolidWorks Table
                                        // which will not contain the indent codes to display the indent properly 
                                        string cellVal = RemoveIndentCodeFromNumCell(swTable[j, 0]);
                                        // Every row with a matching number is rewritten, not just
                                        // the first one.
                                        if (cellVal == fullNoteNum)
                                        {
                                            // We have found the correct row, now update it
                                            List<DrawingNotesXML.LinkItem> childLinks = new List<DrawingNotesXML.LinkItem>();
                                            if (dwgNote.ChildPropLinks != null)
                                            {
                                                childLinks = dwgNote.ChildPropLinks.ToList();
                                            }
                                            
                                            // NB: Get the orginal existing value as we will need to preserve any indent codes attached to the value
                                            string oriCellVal = swTable[j, 1];
                                            // Note: Many versions of Solidworks do not support the "\t" or " " tab indent character in table cells in the live table 
                                            // The valid indent codes are set using the indent spinners on the right side menu bar of the text format palette in SOLIDWORKS 2016 & 2018
                                            // These are saved on the table cell as a table command
                                            // Preserve the indent code;
                                            string indentCode = "";
                                            // The existing indent prefix in column 1 is taken out
                                            // and put back in front of the rebuilt text. Without
                                            // this step the note would lose its indent level.
                                            if (oriCellVal.Contains("<PARA indent="))
                                            {
                                                indentCode = NoteTables.ExtractIndentCode(oriCellVal);
                                            }

                                            string dwgNoteText = HelperMethods.BuildNoteTextFromSegments(dwgNote);
                                            string newCellVal = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(dwgNoteText, bomLinkModels, childLinks);

                                            swTable[j, 1] = indentCode + newCellVal;
                                        }
                                    }

                                }                                
                            }
                        }
                    }

                    // Get the next view
                    swView = (View)swView.GetNextView();
                }


            }
            catch (Exception)
            {

                throw;
            }
        }
        public static string RemoveIndentCodeFromNumCell(string tableNumCell)
        {
            if (tableNumCell == null)
                return "";

            // First get the indent code
            // The valid indent codes are set using the indent spinners on the right side menu bar of the text format palette in SOLIDWORKS 2016 & 2018
            // These are saved on the table cell as a table command

            string indentCode = "<PARA indent=\\d findent=\\d>";

            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(tableNumCell, indentCode);
            string returnStr = tableNumCell;
            foreach(var match in matches)
            {
                returnStr = returnStr.Replace(match.ToString(), "");
            }


            return returnStr;
        }
        public static bool UpdateBomLinksReturnTrueIfBroken(SolidWorks.Interop.sldworks.ModelDoc2 swDwg, DrawingNotesXML.AllDwgNotes allDwgNotes, ref Dictionary<string, string> xmlNotes, Serilog.ILogger logger)
        {            
            // FUNCTION: Updates links from a visible custom property or hidden table column id to the BOM Notenum (Item number (note num)) via the Hidden ID Link column (second column)
            // to cell value (without quote marks) for the specified sheet index only
            // RETURN: true if some links are broken
            bool returnBrokenLinks = false;

            try
            {
                // Update any bom note item numbers
                // Get the link info from the notes
                int sheetIndex = SWxMethods.General.GetCurrentSheetIndex(swDwg, null, "");

                if (allDwgNotes.SheetNotes == null)
                    return returnBrokenLinks;

                // Only notes for the current sheet index are refreshed. Other sheets stay
                // unchanged, although the whole note set is serialised later.
                var currSheetNotes = allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetIndex);
                if (currSheetNotes == null)
                    return returnBrokenLinks;

                if (currSheetNotes.DwgNote == null)
                    return returnBrokenLinks;

                foreach (var dwgNote in currSheetNotes.DwgNote)
                {
                    // Fix any broken bom note (id) links by updating the note text
                    if (dwgNote.BomLinkItems != null)
                    {
                        if (dwgNote.BomLinkItems.Length > 0)
                        {
                            int idx = 0;
                            // Once any link in this note resolves to an empty item number, the
                            // note keeps its original link list, including the "?" entry, instead
                            // of the filtered list built below.
                            bool notePrevLinkBroken = false;
                            List<DrawingNotesXML.LinkItem> updatedBomLinkItems = new List<DrawingNotesXML.LinkItem> { };                            
                            // Prop-linked notes keep their number segments at odd indexes 1, 3, 5
                            // and so on. The tag segments sit between them, so the index moves by
                            // two for each link that is rewritten.
                            int segmentTextIDx = 1;
                            foreach (DrawingNotesXML.LinkItem bomLinkItem in dwgNote.BomLinkItems)
                            {
                                string itemNum = GetBomCompItemNum(swDwg, bomLinkItem.TableID, bomLinkItem.ComponentPath, bomLinkItem.IdLinkColumn);
                                if (itemNum != bomLinkItem.ItemNum)
                                {
                                    // An empty result means no row in the table matched the
                                    // component path or id, for example because the row was
                                    // deleted.
                                    if (itemNum == "")
                                    {
                                        // The item number may have been deleted by the user
                                        // Record that there is a missing link if the item was deleted                                        
                                        notePrevLinkBroken = true;
                                        returnBrokenLinks = true;
                                        // A link whose row can no longer be found is shown as "?"
                                        // in the note text. It is left out of updatedBomLinkItems,
                                        // so only the unbroken links would be kept if the list
                                        // were replaced.
                                        itemNum = "?";
                                        bomLinkItem.ItemNum = itemNum;
                                    }

                                    // Only update note text if we have a valid item num
                                    // Update the textsegment part of the note with the new item number
                                    // But if deleted, the XML will not be unformly updated until the note itself is changed
                                   if(dwgNote.NoteType == DrawingNotesXML.NoteTypes_e.Note.ToString())
                                    {
                                        // For BOM type note
                                        dwgNote.TextSegment[0].SegmentValue = DrawingNotes.Notes.LinkMethods.UpdateNoteTextBomItemNum(dwgNote.TextSegment[0].SegmentValue, dwgNote.BomLinkItems.ToList(), itemNum, idx);
                                        // Update the display text
                                        bomLinkItem.DisplayText = DrawingNotes.Notes.LinkMethods.UpdateNoteTextBomItemNum(bomLinkItem.DisplayText, dwgNote.BomLinkItems.ToList(), itemNum, 0);
                                    }
                                    else if(dwgNote.NoteType == DrawingNotesXML.NoteTypes_e.PropLinked.ToString())
                                    {
                                        // For PROP Type link
                                        // Find the right text segment to update the num cell
                                        string oriSegVal = dwgNote.TextSegment[segmentTextIDx].SegmentValue;
                                        if (oriSegVal != null)
                                        {
                                            List<DrawingNotesXML.LinkItem> singleBomLink = new List<DrawingNotesXML.LinkItem>() { dwgNote.BomLinkItems[idx] };
                                            dwgNote.TextSegment[segmentTextIDx].SegmentValue = DrawingNotes.Notes.LinkMethods.UpdateNoteTextBomItemNum(dwgNote.TextSegment[segmentTextIDx].SegmentValue, singleBomLink, itemNum, 0);
                                            // Update the display text
                                            bomLinkItem.DisplayText = DrawingNotes.Notes.LinkMethods.UpdateNoteTextBomItemNum(bomLinkItem.DisplayText, dwgNote.BomLinkItems.ToList(), itemNum, 0);
                                            segmentTextIDx += 2; // Next segment will be the tags and then the num                                              
                                        }
                                    }

                                    // Only links that resolved to a real item number are carried
                                    // into the updated list. "?" links drop out of it here.
                                    if (itemNum != "?")
                                    {
                                        bomLinkItem.ItemNum = itemNum; // Update the item numm
                                        updatedBomLinkItems.Add(bomLinkItem);
                                    }
                                    
                                }
                                else
                                {
                                    updatedBomLinkItems.Add(bomLinkItem);
                                }



                                // The linked cell value is refreshed for every link, whether or
                                // not its item number changed. Each row is found again by
                                // component path, or by the hidden id column when the path is not
                                // rooted.
                                string dwgLinkPropValue = GetBomCompItemValue(swDwg, bomLinkItem.TableID, bomLinkItem.ComponentPath, bomLinkItem.ColumnTitle, bomLinkItem.IdLinkColumn);                               
                                // Update the links stored dwg note text with the new value
                                dwgNote.BomLinkItems[idx].DwgNoteText = dwgLinkPropValue;
                                idx++;
                            }

                            // If every link resolved, the note's links are replaced by the updated
                            // list, and no links are dropped. When any link broke, the original
                            // array, whose broken entries now hold "?", is still used to rebuild
                            // the table cell.
                            if (!notePrevLinkBroken)
                            {
                                // Set the stored cust prop/doc prop/table link data for a note segment
                                dwgNote.BomLinkItems = updatedBomLinkItems.ToArray();
                                UpdateBomNote(swDwg, dwgNote, updatedBomLinkItems);
                            }
                            else
                            {
                                // Update the stored table cell and dwg links to the new value at least
                                UpdateBomNote(swDwg, dwgNote, dwgNote.BomLinkItems.ToList());
                            }


                        }
                    }


                }


                // Serialise the notes
                string outputDwgNotes = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);

                // Update the dictionary and This only gets saved as notes editing and swapping sheets using the forms, but will get clobbered when autonumbering runs
                ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDwg, outputDwgNotes, ref xmlNotes);

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so the caller only gets the broken-link
                // flag. The method returns false if it fails before finding a broken link.
                EventLogger.LogError(logger, ex, "Error updating BOM links");
                Serilog.Log.CloseAndFlush();
            }


                return returnBrokenLinks;
        }       
    }
}
