using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DrawingNotes.Notes
{
    //Class for SolidWorks Methods
    public static partial class SWxMethods
    {
        #region Public Methods

        //Set Note properties by Linked annotation ID
        public static void SetModelLinkedAnnInfoByID(ModelDoc2 swDoc, LinkedAnnInfo linkedAnnInfo)
        {
            //get annotations
            Note swNote = null;
            dynamic swAnns = swDoc.Extension.GetAnnotations();
            if (swAnns != null)
            {
                // GetAnnotations can return null for a document with no annotations, which is why
                // the loop is guarded.
                foreach (Annotation swAnn in swAnns)
                {

                    //get note
                    if (swAnn.GetType() == (int)swAnnotationType_e.swNote)
                    {
                        swNote = swAnn.GetSpecificAnnotation();

                        string noteName = swNote.GetName();

                        //check if note is linked
                        if (noteName.Contains(FLAGANNOTATIONNAME) && noteName == linkedAnnInfo.annIDwithHash)
                        {
                            //fill info
                            swNote.SetText(linkedAnnInfo.fullText);
                            // Every note whose name matches the linked id is updated, so duplicate
                            // names all receive the same text and tag.
                            swNote.TagName = GetLinkedAnnTagName(linkedAnnInfo.noteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);

                        }

                    }

                }
            }

        }

        //Get BomTable Information
        public static ObservableCollection<int> GetBomTableIDs(ModelDoc2 swDwg)
        {
            ObservableCollection<int> tables = new ObservableCollection<int>();
            try
            {
                // A ModelDoc2 that is not a drawing makes this cast throw, and the rethrow passes
                // the exception to the caller.
                DrawingDoc swDrw = (DrawingDoc)swDwg; //create drawing object from imported model


                View swView;
                swView = (View)swDrw.GetFirstView();

                while (swView != null)
                {
                    var tableAnns = swView.GetTableAnnotations();

                    if (tableAnns != null)
                    {
                        foreach (TableAnnotation swTableAnn in tableAnns)
                            if (swTableAnn.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {

                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTableAnn;

                                // get ID of calling table
                                int tableID = swDwg.Extension.GetObjectId(swTableAnn.GetAnnotation());
                                // Ids come from GetObjectId on the table's annotation, the same
                                // lookup GetBomTableItems uses to match, so a listed id can be
                                // passed straight back to it.
                                tables.Add(tableID);

                            }

                    }
                    // Every view is walked, including the sheet returned by GetFirstView, so BOM
                    // tables placed directly on the sheet are also found.
                    swView = (View)swView.GetNextView();
                }

            }
            catch (Exception Ex)
            {
                throw;
            }
            return tables;
        }

        //Get BomTable Information
        public static void GetBomTableItems(ModelDoc2 swDwg, int tableID, ref DataTable dataTable)
        {
            try
            {
                DrawingDoc swDrw = (DrawingDoc)swDwg; //create drawing object from imported model
                int initialRowCount = dataTable.Rows.Count;

                Component2 swCompInBomTable;
                View swView;
                swView = (View)swDrw.GetFirstView();

                while (swView != null)
                {
                    var tableAnns = swView.GetTableAnnotations();

                    if (tableAnns != null)
                    {
                        foreach (TableAnnotation swTableAnn in tableAnns)
                        {
                            if (swTableAnn.Type == (int)swTableAnnotationType_e.swTableAnnotation_BillOfMaterials)
                            {
                                BomTableAnnotation swBomTable = (BomTableAnnotation)swTableAnn;

                                // get ID of input table
                                int tableID2 = swDwg.Extension.GetObjectId(swTableAnn.GetAnnotation());

                                // user specified
                                if (tableID2 != tableID)
                                {
                                    // Only the table whose annotation id equals the requested one
                                    // is copied; a tableID that matches no BOM leaves the
                                    // DataTable unchanged.
                                    continue;
                                }

                                // get the first row position for the data
                                int bomHeaderCount = swTableAnn.GetHeaderCount();

                                #region Data Table Extraction
                                // begin table operations
                                for (int bomRow = bomHeaderCount; bomRow < swTableAnn.RowCount; bomRow++)
                                {

                                    var arrComps = swBomTable.GetComponents(bomRow);

                                    //get component and BOM number
                                    string itm1 = "";
                                    string itm2 = "";
                                    // The empty configuration argument is passed as-is; itm1 and
                                    // itm2 receive the two item strings that are stored at
                                    // positions 2 and 3.
                                    swBomTable.GetComponentsCount2(bomRow, "", out itm1, out itm2); // item 1 is the "referenced by" position number, item 2 is the "ItemNo" used for sorting on drw

                                    swCompInBomTable = null;

                                    if (arrComps != null)
                                    {
                                        // Only the first component of a row is kept, so a row that
                                        // groups several components reports one path; rows with no
                                        // components leave the path slot null.
                                        swCompInBomTable = arrComps[0];

                                    }


                                    // The array holds four fixed leading fields (table id,
                                    // component path, item number, part number) before one slot
                                    // per BOM column; a 5-column table gives a length of 9,
                                    // matching the 4 + 5 DataTable columns.
                                    string[] processValues = new string[swTableAnn.ColumnCount + 4]; 

                                    // Columns are created only while the DataTable is still empty,
                                    // so the first data row defines the schema; a DataTable passed
                                    // in that already has rows gets no new columns and must
                                    // already match this layout.
                                    if (dataTable.Rows.Count == 0)
                                    {

                                        dataTable.Columns.Add("TableID");
                                        dataTable.Columns.Add("ComponentPath");
                                        dataTable.Columns.Add("ItemNum");
                                        dataTable.Columns.Add("Partnum");

                                    }

                                    processValues[0] = tableID2.ToString();
                                    if (swCompInBomTable != null)
                                        processValues[1] = swCompInBomTable.GetPathName();
                                    processValues[2] = itm1;
                                    processValues[3] = itm2; //part num

                                    //assemble headers from table columns
                                    for (int i = 0; i < swTableAnn.ColumnCount; i++)
                                    {
                                        if (dataTable.Rows.Count == 0)
                                        {
                                            // Column titles are cleaned before use because
                                            // DataTable rejects a duplicate column name; if two
                                            // titles still clean to the same text, Columns.Add
                                            // throws and the exception is rethrown to the caller.
                                            string clmn = RemoveIllegalCharsFromBomColumnTitle(swTableAnn.GetColumnTitle(i)); //duplicates were being made, so needed to remove
                                            dataTable.Columns.Add(clmn);
                                            
                                            
                                        }
                                        // Cells are read from the row index after the header rows,
                                        // so header text never reaches the data rows.
                                        processValues[i + 4] = swTableAnn[bomRow, i];
                                    }

                                    //Add values to datatable
                                    var myrow = dataTable.NewRow();
                                    myrow.ItemArray = processValues;

                                    dataTable.Rows.Add(myrow);

                                }//end for
                                #endregion

                            }

                            //Break loop if we've found our table (not one from a different drawing view)
                            if (dataTable.Rows.Count > initialRowCount)
                            {
                                // Rows added to the DataTable are taken to mean the requested table has
                                // been copied, so scanning stops here; a matching table with no
                                // data rows lets the scan carry on through later views.
                                return;
                            }
                        }

                    }

                    //Move onto the next view
                    swView = (View)swView.GetNextView();
                }
                return;
            }
            catch (Exception Ex)
            {
                throw;
            }
        }

        #endregion
    }
}
