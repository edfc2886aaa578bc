using DrawingNotesXML;
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace VersaNoteAPI
{
    public class VersaNote
    {
        #region Fields

        /// <summary>
        /// This is the name of the third-party storage stream inside the document. Every read and
        /// write must use it, or the stored notes will not be found.
        /// </summary>
        private const string THIRDPARTYSTREAMNAME = "VersaNoteXML_";
        private SwDMDocument19 _swDoc;
        /// <summary>
        /// Stays null when the document could not be opened or holds no note data, so the getters
        /// that use it will then throw.
        /// </summary>
        public AllDwgNotes AllDwgNotes { get; private set; }

        #endregion Fields

        #region Constructors: VersaNote

        /// <summary>
        /// This constructor is for working on a specific drawing.
        /// </summary>
        /// <param name="docMgrKey">this is a license string provide by Solidworks Document Manager</param>
        /// <param name="swFilePath">this is the solidworks document that we plan on working with</param>
        public VersaNote(string docMgrKey, string swFilePath, out SwDmDocumentOpenError openErrors, bool openWriteable = false)
        {
            _swDoc = OpenInDocMgr(docMgrKey, swFilePath, openWriteable, out openErrors);

            // On an open error the document is null and AllDwgNotes is never set. Callers must
            // check openErrors.
            if(_swDoc == null)
            {
                return;
            }

            string drawingNotesXml = ReadXMLDwgNotesFromStorage();
            if (drawingNotesXml != "")
            {
                AllDwgNotes = NoteDeserializer.DeSerializeXMLDrawingNotes(drawingNotesXml);
            }

            if(!openWriteable)
            {
                _swDoc.CloseDoc();
            }
        }

        /// <summary>
        /// The document type is chosen by the file extension appearing anywhere in the lowercased
        /// path. An unrecognised path is passed on as the unknown type.
        /// </summary>
        private SwDMDocument19 OpenInDocMgr(string docMgrKey, string swFilePath, bool openWriteable, out SwDmDocumentOpenError openErrors)
        {

            SwDMClassFactory swFac = Activator.CreateInstance(Type.GetTypeFromProgID("SwDocumentMgr.SwDMClassFactory")) as SwDMClassFactory;
            SwDMApplication4 swDMApp = (SwDMApplication4)swFac.GetApplication(docMgrKey);
            SwDmDocumentType docType = SwDmDocumentType.swDmDocumentUnknown;
            if (swFilePath.ToLower().Contains(".slddrw"))
            {
                docType = SwDmDocumentType.swDmDocumentDrawing;
            }
            else if (swFilePath.ToLower().Contains(".sldasm"))
            {
                docType = SwDmDocumentType.swDmDocumentAssembly;
            }
            else if (swFilePath.ToLower().Contains(".sldprt"))
            {
                docType = SwDmDocumentType.swDmDocumentPart;
            }

            // The third argument is the read-only flag, so it is the inverse of openWriteable.
            SwDMDocument19 _swDoc = swDMApp.GetDocument(swFilePath, docType, !openWriteable, out openErrors) as SwDMDocument19;

            // Any open error discards the document, including one the factory may have returned
            // alongside the error.
            if(openErrors != SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
            {
                return null;
            }

            return _swDoc;
        }

        /// <summary>
        /// Saving requires the document to have been opened writeable. After this call _swDoc must
        /// not be used again.
        /// </summary>
        public void CloseDoc(bool saveChanges = true)
        {
            if(saveChanges)
            {
                _swDoc.Save();
            }
            _swDoc.CloseDoc();
        }

        #endregion Constructors: VersaNote

        #region Private Methods: VersaNote

        /// <summary>
        /// Read the note data from the &quot;VersaNoteXML&quot; storage object saved to the drawing.
        /// </summary>
        /// <returns>The XML string that represents all the note data for the drawing.</returns>
        private string ReadXMLDwgNotesFromStorage()
        {
            string drawingNotesXml = "";
            try
            {
                dynamic saveData = _swDoc.Get3rdPartyStorage(THIRDPARTYSTREAMNAME, false);
                if(saveData == null)
                {
                    _swDoc.Release3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    return "";
                }
                IStream stream = saveData as IStream;
                // get the size of the stream
                System.Runtime.InteropServices.ComTypes.STATSTG statstg;
                stream.Stat(out statstg, 1);
                // read the stream
                byte[] bytes = new byte[statstg.cbSize];
                int position = 0;
                IntPtr intPtr = new IntPtr(position);
                stream.Read(bytes, bytes.Length, intPtr);
                // convert the byes to string
                drawingNotesXml = Encoding.UTF8.GetString(bytes);
                _swDoc.Release3rdPartyStorage(THIRDPARTYSTREAMNAME);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(stream);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
                throw;
            }
            return drawingNotesXml;
        }

        /// <summary>
        /// Saves the drawing note XML data to the &quot;VersaNoteXML&quot; storage object within the drawing document.
        /// </summary>
        /// <param name="xmlDwgNotes">string representation of the XML note data that is to be saved to the drawing.</param>
        private void WriteXMLDwgNotesToStorage(string xmlDwgNotes)
        {
            try
            {
                // The true argument creates the storage if it does not exist yet.
                dynamic saveData = _swDoc.Get3rdPartyStorage(THIRDPARTYSTREAMNAME, true);
                if(saveData == null)
                {
                    _swDoc.Release3rdPartyStorage(THIRDPARTYSTREAMNAME);
                    return;
                }
                IStream stream = saveData as IStream;
                // convert the string to bytes
                byte[] bytes = Encoding.UTF8.GetBytes(xmlDwgNotes);

                // write the bytes to the stream
                IntPtr pwcsWritenPtr = IntPtr.Zero;
                // The stream is rewound and sized to the payload before the bytes are written,
                // so no older bytes remain after it.
                stream.Seek(0, (int)System.IO.SeekOrigin.Begin, IntPtr.Zero);
                stream.SetSize(bytes.Length);
                stream.Write(bytes, bytes.Length, pwcsWritenPtr);
                _swDoc.Release3rdPartyStorage(THIRDPARTYSTREAMNAME);

                //Added to prevent a memory access violation
                //http://stackoverflow.com/questions/4058585/idisposable-and-releasecomobject
                System.Runtime.InteropServices.Marshal.ReleaseComObject(stream);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Private Methods: VersaNote

        #region Public Methods: VersaNote

        /// <summary>
        /// Get the category ID for the category in use for the selected sheet index.
        /// </summary>
        /// <param name="sheetNum">This is the index of the drawing sheet that we want to get the note category info for. The sheets start at index 1</param>
        /// <returns>The ID for the selected category</returns>
        public string GetSelectedCategoryID(int sheetNum)
        {

            // Validity and the lookup below both use SheetIndex, so the sheets may be stored
            // in any order.
            if (!SheetNumIsValid(sheetNum))
            {
                return "";
            }

            return AllDwgNotes.SheetNotes.First(x => x.NoteHeader.SheetIndex == sheetNum).NoteHeader.CategoryID;
        }

        /// <summary>
        /// Get the category name for the category in use for the selected sheet index.
        /// </summary>
        /// <param name="sheetNum">This is the index of the drawing sheet that we want to get the note category info for. The sheets start at index 1</param>
        /// <returns>The name for the selected category</returns>
        public string GetSelectedCategoryName(int sheetNum)
        {
            if (!SheetNumIsValid(sheetNum))
            {
                return "";
            }

            return AllDwgNotes.SheetNotes.First(x => x.NoteHeader.SheetIndex == sheetNum).NoteHeader.CategoryName;
        }

        /// <summary>
        ///  Get a list of all the note IDs in the order they are specified in the XML for the selected sheet or annotation view.
        /// </summary>
        /// <param name="sheetNum">This is the index of the drawing sheet that we want to get the note category info for. The sheets start at index 1</param>
        /// <returns>A list of all the note IDs in the order they are specified in the XML for the selected sheet or annotation view.</returns>
        public List<string> GetNoteIDs(int sheetNum)
        {

            if (!SheetNumIsValid(sheetNum))
            {
                return null;
            }

            List<string> noteIDs = new List<string>();
            foreach (var dwgNote in AllDwgNotes.SheetNotes.First(x => x.NoteHeader.SheetIndex == sheetNum).DwgNote)
            {
                noteIDs.Add(dwgNote.NoteID);
            }
            return noteIDs;
        }

        /// <summary>
        /// Get the note table column count for the selected sheet or annotation view.
        /// </summary>
        /// <param name="sheetNum">This is the index of the drawing sheet that we want to get the note category info for. The sheets start at index 1</param>
        /// <returns>The note table column count for the selected drawing sheet.</returns>
        public int GetColumnCount(int sheetNum)
        {
            if (!SheetNumIsValid(sheetNum))
            {
                return 0;
            }
            return AllDwgNotes.SheetNotes.First(x => x.NoteHeader.SheetIndex == sheetNum).NoteHeader.ColumnCount;
        }

        /// <summary>
        /// Get drawing lock/preserve state.
        /// </summary>
        /// <returns> True if the note IDs in the solidworks drawing file for notes that reference the standard notes should be preserved.</returns>
        public bool GetDwgLockState()
        {
            return AllDwgNotes.LockedNotes;
        }

        /// <summary>
        ///  Get all the text segment values for a specified note.
        /// </summary>
        /// <param name="noteID">The ID of the note to retrieve the text segments.</param>
        /// <returns> A list of all the text segment values.</returns>
        public List<string> GetNoteTextSegmentValues(string noteID)
        {
            List<string> textSegments = new List<string>();
            var note = GetNoteFromDwgData(noteID);

            foreach (var segment in note.TextSegment)
            {
                string strSegment = Convert.ToString(segment.SegmentValue);
                textSegments.Add(strSegment);
            }
            return textSegments;
        }

        /// <summary>
        /// Looks up a note by its noteID and returns the noteNum value.
        /// </summary>
        /// <param name="noteID">The ID of the note to retrieve.</param>
        /// <returns>The noteNum value</returns>
        public int GetNoteNumByID(string noteID)
        {
            int noteNum = 0;

            var note = GetNoteFromDwgData(noteID);
            if (note != null)
            {
                try
                {
                    // For example, a NoteNum of "12." gives 12. Any parse failure gives 0.
                    noteNum = Convert.ToInt16(note.NoteNum.Replace(".", ""));
                }
                catch (Exception)
                {
                }
            }

            return noteNum;
        }

        /// <summary>
        /// Looks up a note by its noteID and returns the note type as an enum.
        /// </summary>
        /// <param name="noteID">The ID of the note to retrieve.</param>
        /// <returns></returns>
        public NoteTypes_e GetNoteTypeByID(string noteID)
        {
            NoteTypes_e noteType = NoteTypes_e.Unknown;
            var note = GetNoteFromDwgData(noteID);
            if (note != null)
            {
                try
                {
                    noteType = (NoteTypes_e)Enum.Parse(typeof(NoteTypes_e), note.NoteType, ignoreCase: true);
                }
                catch (Exception)
                {
                }
            }
            return noteType;
        }

        /// <summary>
        /// Looks up a note by its noteID and returns true if it is a flag note to a BOM.
        /// </summary>
        /// <param name="noteID">The ID of the note to retrieve.</param>
        /// <returns>True if it is a flag note</returns>
        public bool IsFlagNote(string noteID)
        {
            bool flagNote = false;
            var note = GetNoteFromDwgData(noteID);
            if (note != null)
            {
                flagNote = note.FlagNote;
            }
            return flagNote;
        }

        private DwgNote GetNoteFromDwgData(string noteID)
        {
            foreach (var sheetNotes in AllDwgNotes.SheetNotes)
            {
                foreach (var note in sheetNotes.DwgNote)
                {
                    if (note.NoteID.ToLower() == noteID.ToLower()) { return note; }
                }
            }
            return null;
        }

        private bool SheetNumIsValid(int sheetNum)
        {
            if (AllDwgNotes.SheetNotes == null)
            {
                return false;
            }
            var additionalInformationData = AllDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == sheetNum);
            if (additionalInformationData != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each entry becomes a text custom property named "VN_" + propertyName + "_" + key. For
        /// example, name "Rev" with key "1" gives "VN_Rev_1". Returns the exception message on
        /// failure, or an empty string on success.
        /// </summary>
        public string AddProperties(Dictionary<string, string> propertyList, string propertyName)
        {
            try
            {
                if (propertyList.Count > 0)
                {
                    foreach (var sheetNotes in propertyList)
                    {
                        _swDoc.AddCustomProperty("VN_" + propertyName + "_" + sheetNotes.Key, SwDmCustomInfoType.swDmCustomInfoText, sheetNotes.Value);
                    }
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        /// <summary>
        /// Replaces all in-memory note data with the parsed XML, then writes it back. The
        /// templateID and templatePath arguments are not used by this overload.
        /// </summary>
        public string AddDwgNotes(string templateID, string templatePath, string xmlDrawingNotes, bool autoAdd, string autoUpdateSheetName)
        {

            try
            {
                AllDwgNotes = NoteDeserializer.DeSerializeXMLDrawingNotes(xmlDrawingNotes);

                if(autoAdd)
                {
                    AllDwgNotes.AutoAddStandalone = true;
                }

                // The sheet name is added only once. Setting it again leaves the list unchanged
                // but still marks the tables for auto-update.
                if(autoUpdateSheetName != "" && autoUpdateSheetName != null)
                {
                    AllDwgNotes.AutoUpdateTables = true;
                    List<string> sheetNameList = new List<string>();
                    if (AllDwgNotes.AutoUpdateSheetNames != null)
                    {
                        sheetNameList = AllDwgNotes.AutoUpdateSheetNames.ToList();
                    }
                    if(!sheetNameList.Contains(autoUpdateSheetName))
                    {
                        sheetNameList.Add(autoUpdateSheetName);
                        AllDwgNotes.AutoUpdateSheetNames = sheetNameList.ToArray();
                    }
                }

                string sSerializedDwgNotes = NoteSerializer.SerializeXMLDwgNotes(AllDwgNotes);
                WriteXMLDwgNotesToStorage(sSerializedDwgNotes);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        /// <summary>
        /// Builds fresh note data with one SheetNotes entry per input sheet, in list order. It then
        /// overwrites the stored XML. An empty list produces a standalone drawing with both
        /// auto-add flags off.
        /// </summary>
        public string AddDwgNotes(string templateID, string templatePath, List<DrawingSheetInfo> drawingSheetNotesList, bool migration = false, string tableFontName = "", bool tableFontBold = false, int tableFontPts = 11)
        {

            try
            {
                AllDwgNotes = new AllDwgNotes();
                AllDwgNotes.SheetNotes = new SheetNotes[drawingSheetNotesList.Count];
                AllDwgNotes.DwgMigrateData = new DwgMigrateData();

                AllDwgNotes.DwgMigrateData.TableFontName = tableFontName;
                AllDwgNotes.DwgMigrateData.TableFontBold = tableFontBold;
                AllDwgNotes.DwgMigrateData.TableFontSize = tableFontPts;

                AllDwgNotes.DwgMigrateData.SheetMigrateData = new SheetMigrateData[drawingSheetNotesList.Count];

                AllDwgNotes.OriginalMigrateDwgPath = _swDoc.FullName;

                if (drawingSheetNotesList.Count() == 0)//Standalone
                {
                    AllDwgNotes.AutoAddMigrationTables = false;
                    AllDwgNotes.AutoAddStandalone = false;
                }
                else if (migration)
                {
                    AllDwgNotes.AutoAddMigrationTables = true;
                }
                else
                {
                    AllDwgNotes.AutoAddStandalone = true;
                }

                int sheetIndex = 0;
                foreach (var curSheetNoteList in drawingSheetNotesList)//for each sheet
                {

                    SheetNotes dwgSheetNote = new SheetNotes();
                    dwgSheetNote.NoteHeader = new DwgNoteHeader()
                    {
                        ChildLinkDrawingView = curSheetNoteList.DrawingHeader.ChildLinkDrawingView,
                        DwgCategories = curSheetNoteList.DrawingHeader.Categories,
                        CategoryName = curSheetNoteList.DrawingHeader.CategoryName,
                        CategoryID = curSheetNoteList.DrawingHeader.CategoryID,
                        ColumnCount = 1,
                        LastKnownTemplatePath = templatePath,
                        RowSpacing = curSheetNoteList.DrawingHeader.RowSpacing / 1000.0,
                        SheetIndex = curSheetNoteList.DrawingHeader.SheetNum,
                        TemplateID = templateID,
                        TableHeaderText = "NOTES:"
                    };

                    SheetMigrateData sheetMigrate = null;
                    if (migration)
                    {
                        sheetMigrate = new SheetMigrateData();
                        sheetMigrate.SheetNum = curSheetNoteList.DrawingHeader.SheetNum;
                        sheetMigrate.AnnotationIDsToRemove = new int[curSheetNoteList.AnnotationIDsToRemove.Count];
                        sheetMigrate.ExtractedMigrateDwgNotes = new ExtractedMigrateDwgNotes[curSheetNoteList.ExtractedMigrateNotes.Count];

                        //create-convert lists
                        int i1 = 0;
                        foreach (int id in curSheetNoteList.AnnotationIDsToRemove)
                        {
                            sheetMigrate.AnnotationIDsToRemove[i1] = id;
                            i1++;
                        }

                        int j1 = 0;
                        foreach (MigrateNote migrateNote in curSheetNoteList.ExtractedMigrateNotes)
                        {
                            sheetMigrate.ExtractedMigrateDwgNotes[j1] = new ExtractedMigrateDwgNotes()
                            {
                                AnnotationID = migrateNote.AnnotationID,
                                HasLeader = migrateNote.HasLeader,
                                NoteText = migrateNote.NoteText,
                                xCoord = migrateNote.xCoord,
                                yCoord = migrateNote.yCoord
                            };
                            j1++;
                        }

                    }


                    // Note numbers are assigned 1, 2, 3 and so on in input order with a trailing
                    // dot, such as "1.". MaxNoteNum ends up equal to the count of notes.
                    int i = 1;
                    int count = curSheetNoteList.DrawingNotes.Count();//number of notes on sheet
                    dwgSheetNote.DwgNote = new DwgNote[count];
                    foreach (var curDrawingNote in curSheetNoteList.DrawingNotes)//for each note
                    {
                        DwgNote dwgNote = new DwgNote()
                        {
                            Category = new Category()
                            {
                                CategoryName = curSheetNoteList.DrawingHeader.CategoryName,
                                CategoryID = curSheetNoteList.DrawingHeader.CategoryID
                            },
                            NoteID = curDrawingNote.NoteID,
                            NoteNum = i.ToString() + ".",
                            NoteType = curDrawingNote.NoteType.ToString(),
                            SubNote = curDrawingNote.SubNote,
                            TextSegment = BuildTextSegments(curDrawingNote),
                            ToBeStandardized = curDrawingNote.ToBeStandardized,
                        };

                        if (curDrawingNote.NoteType == NoteTypes_e.GTol)
                        {
                            dwgNote.GTolInfo = new GTolInfo()
                            {
                                Tolerance = curDrawingNote.GtolInfo.Tolerance.ToString(),
                                Datum1 = curDrawingNote.GtolInfo.Datum1,
                                Datum2 = curDrawingNote.GtolInfo.Datum2,
                                Datum3 = curDrawingNote.GtolInfo.Datum3
                            };
                        }

                        dwgSheetNote.DwgNote[i - 1] = dwgNote;
                        dwgSheetNote.NoteHeader.MaxNoteNum = i;
                        i++;
                    }
                    // The array size matches the list count, so this branch is not reached during
                    // normal iteration.
                    if (sheetIndex > AllDwgNotes.SheetNotes.Length - 1) { return "Sheet Index " + sheetIndex + " not found"; }
                    AllDwgNotes.SheetNotes[sheetIndex] = dwgSheetNote;
                    // When migration is false, the migrate slot for the sheet stays null.
                    AllDwgNotes.DwgMigrateData.SheetMigrateData[sheetIndex] = sheetMigrate;
                    sheetIndex++;
                }

                string sSerializedDwgNotes = NoteSerializer.SerializeXMLDwgNotes(AllDwgNotes);
                WriteXMLDwgNotesToStorage(sSerializedDwgNotes);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        /// <summary>
        /// Writing an empty payload shrinks the stream to zero length, so no earlier bytes remain.
        /// </summary>
        public void ClearDwgXmlNoteData()
        {
            WriteXMLDwgNotesToStorage("");
        }

        /// <summary>
        /// Always produces three segments in this order: text from Seg1Text, a field from
        /// Field1Value, then an empty text segment.
        /// </summary>
        private TextSegment[] BuildTextSegments(DrawingNote drawingNote)
        {
            TextSegment[] textSegments = new TextSegment[3];
            TextSegment segText = new TextSegment();
            segText.SegmentType = SegmentTypes_e.Static.ToString();
            segText.SegmentValue = drawingNote.Seg1Text;
            textSegments[0] = segText;

            TextSegment segField = new TextSegment();
            segField.SegmentType = SegmentTypes_e.Field.ToString();
            segField.SegmentValue = drawingNote.Field1Value;
            textSegments[1] = segField;

            TextSegment tSeg = new TextSegment();
            tSeg.SegmentType = SegmentTypes_e.Static.ToString();
            textSegments[2] = tSeg;

            return textSegments;
        }

        public void InsertColumnSeparator(int sheetNum, int colSeparatorIndex)
        {

        }

        public void MoveNote()
        {

        }

        public void RemoveColumnSeparator(int sheetNum, int colSeparatorIndex)
        {

        }

        public void RemoveNote()
        {

        }

        public void SetPreserveLocked()
        {

        }

        public void SetPreserveUnlocked()
        {

        }

        public void UpdateCategory()
        {

        }

        /// <summary>
        /// Looks up the sheet by its SheetIndex and does an exact, case-sensitive ID match.
        /// segmentIndex must be 0 to 2 for notes built here.
        /// </summary>
        public void UpdateSegmentText(string noteID, int sheetNum, int segmentIndex, string newSegmentText)
        {
            GetNoteIDs(sheetNum);
            var noteToEdit = AllDwgNotes.SheetNotes.First(x => x.NoteHeader.SheetIndex == sheetNum).DwgNote.Where(n => n.NoteID == noteID).FirstOrDefault();

            GetNoteTextSegmentValues(noteToEdit.NoteID);

            noteToEdit.TextSegment[segmentIndex].SegmentValue = newSegmentText;

            string sSerializedDwgNotes = NoteSerializer.SerializeXMLDwgNotes(AllDwgNotes);

            WriteXMLDwgNotesToStorage(sSerializedDwgNotes);
        }

        #endregion Public Methods: VersaNote
    }
}
