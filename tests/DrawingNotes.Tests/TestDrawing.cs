/*
 * Provides in-memory fakes of the host's document, application, drawing, table and COM stream
 * interfaces for the add-in's tests. TestDrawing records which third-party stream was opened and
 * how often storage was released; its stream is a MemoryIStream over a MemoryStream.
 * TestSheetedDrawing adds sheet names, TestTableDrawing serves as its own sheet and single view
 * holding TestTable objects, and TestApp exposes one document as the active one. Members the
 * tested code should not call throw NotSupportedException, so an unexpected call fails the test
 * instead of quietly returning a default.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DrawingNotes.Tests
{
    /// <summary>
    /// A drawing handed to the add-in's storage code: a path and one third-party stream kept in
    /// memory. Members the storage code does not call throw.
    /// </summary>
    public class TestDrawing : ModelDoc2
    {
        /// <summary>
        /// Without a stream, Stream is null and IGet3rdPartyStorage returns null, which is the case
        /// where nothing has been stored yet.
        /// </summary>
        public TestDrawing(string path, bool hasStream)
        {
            Path = path;
            Stream = hasStream ? new MemoryIStream() : null;
        }

        /// <summary>
        /// GetPathName returns Path, and the tests use its lower-cased form as the cache key.
        /// </summary>
        public string Path { get; }
        public MemoryIStream Stream { get; }
        /// <summary>
        /// OpenedStream holds the name of the last stream requested and stays null until storage is
        /// opened. Releases counts release calls, and every release reports success.
        /// </summary>
        public string OpenedStream { get; private set; }
        public int Releases { get; private set; }

        public string GetPathName() => Path;
        /// <summary>
        /// The new modifier hides object.GetType so this member can serve as the interface's
        /// GetType; it always returns 3.
        /// </summary>
        public new int GetType() => 3;

        public IStream IGet3rdPartyStorage(string streamName, bool isStoring)
        {
            // isStoring is ignored: reads and writes get the same stream, so a test can read back
            // what the code wrote.
            OpenedStream = streamName;
            return Stream;
        }

        public bool IRelease3rdPartyStorage(string streamName)
        {
            Releases++;
            return true;
        }

        public dynamic ActiveView => throw new NotSupportedException();
        public ConfigurationManager ConfigurationManager => throw new NotSupportedException();
        public ModelDocExtension Extension => throw new NotSupportedException();
        public FeatureManager FeatureManager => throw new NotSupportedException();
        public SelectionMgr SelectionManager => throw new NotSupportedException();
        public SketchManager SketchManager => throw new NotSupportedException();
        public IndexedProperty<int, string> SummaryInfo => throw new NotSupportedException();
        public void ClearSelection() => throw new NotSupportedException();
        public void ClearSelection2(bool All) => throw new NotSupportedException();
        public bool DeleteSelection(bool confirmFlag) => throw new NotSupportedException();
        public void EditDelete() => throw new NotSupportedException();
        public bool EditRebuild3() => throw new NotSupportedException();
        public bool ForceRebuild3(bool topOnly) => throw new NotSupportedException();
        public dynamic GetConfigurationNames() => throw new NotSupportedException();
        public dynamic GetFirstModelView() => throw new NotSupportedException();
        public dynamic GetNext() => throw new NotSupportedException();
        public string GetTitle() => throw new NotSupportedException();
        public TextFormat GetUserPreferenceTextFormat(int userPreferenceValue) => throw new NotSupportedException();
        public void GraphicsRedraw2() => throw new NotSupportedException();
        public dynamic InsertGtol() => throw new NotSupportedException();
        public Note InsertNote(string text) => throw new NotSupportedException();
        public bool IsOpenedReadOnly() => throw new NotSupportedException();
        public void SetSaveFlag() => throw new NotSupportedException();
        public void ViewZoomToSelection() => throw new NotSupportedException();
        public void ViewZoomout() => throw new NotSupportedException();
    }

    /// <summary>
    /// The running application as the storage code sees it: only the active document.
    /// </summary>
    public class TestApp : ISldWorks
    {
        public TestApp(ModelDoc2 activeDoc)
        {
            // The storage code compares against this document as ActiveDoc, so a test passes a
            // different drawing to make the target inactive.
            ActiveDoc = activeDoc;
        }

        public dynamic ActiveDoc { get; }
        public dynamic ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors) => throw new NotSupportedException();
        public ICommandManager GetCommandManager(int cookie) => throw new NotSupportedException();
        public dynamic CreatePropertyManagerPage(string title, int options, object handler, ref int errors) => throw new NotSupportedException();
        public dynamic GetDocuments() => throw new NotSupportedException();
        public dynamic GetExportFileData(int fileType) => throw new NotSupportedException();
        public dynamic GetFirstDocument() => throw new NotSupportedException();
        public dynamic GetOpenDocument(string documentName) => throw new NotSupportedException();
        public dynamic GetOpenDocumentByName(string documentName) => throw new NotSupportedException();
        public bool SetAddinCallbackInfo(int moduleHandle, object addinCallbacks, int cookie) => throw new NotSupportedException();
    }

    /// <summary>
    /// A drawing whose sheets the sheet-order code reads by name. Its other drawing members throw.
    /// </summary>
    public class TestSheetedDrawing : TestDrawing, DrawingDoc
    {
        public TestSheetedDrawing(string path, bool hasStream, params string[] sheetNames) : base(path, hasStream)
        {
            // GetSheetNames returns this same array and GetSheetCount returns its length; the
            // sheet-order code takes the current order from it.
            SheetNames = sheetNames;
        }

        public string[] SheetNames { get; }

        public dynamic GetSheetNames() => SheetNames;
        public int GetSheetCount() => SheetNames.Length;

        /// <summary>
        /// The event accessors do nothing, so handlers can be attached but are never raised.
        /// </summary>
        public event DDrawingDocEvents_FileSaveNotifyEventHandler FileSaveNotify { add { } remove { } }
        public event DDrawingDocEvents_FileSaveAsNotify2EventHandler FileSaveAsNotify2 { add { } remove { } }
        public event DDrawingDocEvents_SaveToStorageNotifyEventHandler SaveToStorageNotify { add { } remove { } }
        public event DDrawingDocEvents_DeleteSelectionPreNotifyEventHandler DeleteSelectionPreNotify { add { } remove { } }
        public event DDrawingDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify { add { } remove { } }
        public event DDrawingDocEvents_DestroyNotify2EventHandler DestroyNotify2 { add { } remove { } }
        public bool ActivateSheet(string name) => throw new NotSupportedException();
        public void EditSheet() => throw new NotSupportedException();
        public void EditTemplate() => throw new NotSupportedException();
        /// <summary>
        /// Virtual so TemplateDrawing and TestTableDrawing can return themselves as the current
        /// sheet.
        /// </summary>
        public virtual dynamic GetCurrentSheet() => throw new NotSupportedException();
        public dynamic GetFirstView() => throw new NotSupportedException();
        public TableAnnotation InsertTableAnnotation(double x, double y, int anchorType, int rows, int columns) => throw new NotSupportedException();
    }

    /// <summary>
    /// A drawing whose one sheet and view hold the given tables. The selected table is deleted
    /// by DeleteSelection.
    /// </summary>
    public class TestTableDrawing : TestSheetedDrawing, IModelDoc2, DrawingDoc, Sheet, View
    {
        public TestTableDrawing(params TestTable[] tables) : base("/tmp/part.slddrw", false, "Sheet1")
        {
            // The drawing acts as its own sheet and its only view. GetFirstView returns this and
            // GetNextView returns null, so a walk over the views visits exactly one view.
            Tables = tables;
        }

        public TestTable[] Tables { get; }

        /// <summary>
        /// Answers GetType through IModelDoc2 with the drawing document type constant.
        /// </summary>
        int IModelDoc2.GetType() => (int)swDocumentTypes_e.swDocDRAWING;
        public override dynamic GetCurrentSheet() => this;
        dynamic DrawingDoc.GetFirstView() => this;
        /// <summary>
        /// Deleted tables drop out of the list, so a scan after a delete no longer finds them.
        /// </summary>
        public dynamic GetTableAnnotations() => Tables.Where(t => !t.Deleted).ToArray<object>();
        public dynamic GetNextView() => null;
        /// <summary>
        /// Marks the single selected table as deleted and returns the assigned true. Single throws
        /// when no table, or more than one, is selected.
        /// </summary>
        bool IModelDoc2.DeleteSelection(bool confirmFlag) => Tables.Single(t => t.Selected).Deleted = true;
        bool IModelDoc2.ForceRebuild3(bool topOnly) => true;
        public string GetName() => "Sheet1";
        public string GetTemplateName() => throw new NotSupportedException();
        public void ReloadTemplate(bool keepModifications) => throw new NotSupportedException();
        public string Name => "Drawing View1";
        public dynamic ReferencedDocument => throw new NotSupportedException();
        public int Type => throw new NotSupportedException();
        public dynamic GetAnnotations() => throw new NotSupportedException();
        public dynamic GetDatumTags() => throw new NotSupportedException();
        public dynamic GetFirstNote() => throw new NotSupportedException();
        public dynamic GetGTols() => throw new NotSupportedException();
    }

    /// <summary>
    /// A general table with its feature and annotation. Like the host's, a deleted table answers
    /// no more calls.
    /// </summary>
    public class TestTable : GeneralTableAnnotation, GeneralTableFeature, Feature, Annotation
    {
        /// <summary>
        /// Holds hidden flags for the first two columns only: index 0 is the number column set by
        /// the constructor, and any index above 1 is out of range.
        /// </summary>
        private readonly bool[] _hidden = new bool[2];
        private string _name;

        /// <summary>
        /// Tests pass a name built from NoteTables.DWGNOTETABLENAME; numberColumnHidden sets column
        /// 0's flag.
        /// </summary>
        public TestTable(string name, bool numberColumnHidden)
        {
            _name = name;
            _hidden[0] = numberColumnHidden;
        }

        public bool Selected { get; private set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Returns value while the table is live and throws once Deleted is set, so code that reads
        /// a table after deleting it fails.
        /// </summary>
        private T Live<T>(T value) => Deleted ? throw new InvalidOperationException("The table was deleted") : value;

        public int Type => Live((int)swTableAnnotationType_e.swTableAnnotation_General);
        public GeneralTableFeature GeneralTable => Live(this);
        public Feature GetFeature() => Live(this);
        /// <summary>
        /// The setter skips the Live check, so a deleted table can still be renamed.
        /// </summary>
        public string Name { get => Live(_name); set => _name = value; }
        /// <summary>
        /// On a deleted table, Live throws before Selected changes.
        /// </summary>
        public bool Select(bool append) => Selected = Live(true);
        public Annotation GetAnnotation() => Live(this);
        /// <summary>
        /// A fixed position of 0.1, 0.2, 0, which the layout test expects.
        /// </summary>
        public dynamic GetPosition() => Live(new[] { 0.1, 0.2, 0.0 });
        public bool Anchored { get => Live(false); set => throw new NotSupportedException(); }
        /// <summary>
        /// Width grows with the index: column 0 gives 0.01 and column 1 gives 0.02.
        /// </summary>
        public double GetColumnWidth(int index) => Live(0.01 * (index + 1));
        public bool get_ColumnHidden(int index) => Live(_hidden[index]);
        /// <summary>
        /// Live runs before the store, so a deleted table throws and keeps its flags unchanged.
        /// </summary>
        public void set_ColumnHidden(int index, bool hidden) => _hidden[index] = Live(hidden);

        public string this[int row, int column] { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int AnchorType { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int BorderLineWeight { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int ColumnCount => throw new NotSupportedException();
        public int GridLineWeight { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int RowCount => throw new NotSupportedException();
        public int TextHorizontalJustification { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int TextVerticalJustification { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int TotalColumnCount => throw new NotSupportedException();
        public string GetColumnTitle(int index) => throw new NotSupportedException();
        public string GetColumnTitle2(int index, bool useTitle) => throw new NotSupportedException();
        public int GetColumnType(int index) => throw new NotSupportedException();
        public int GetColumnType2(int index, bool useTitle) => throw new NotSupportedException();
        public int GetHeaderCount() => throw new NotSupportedException();
        public double GetRowHeight(int index) => throw new NotSupportedException();
        public TextFormat GetTextFormat() => throw new NotSupportedException();
        public bool MergeCells(int topRow, int leftColumn, int bottomRow, int rightColumn) => throw new NotSupportedException();
        public double SetColumnWidth(int index, double width, int options) => throw new NotSupportedException();
        public bool SetLockColumnWidth(int index, bool locked) => throw new NotSupportedException();
        public bool SetLockRowHeight(int index, bool locked) => throw new NotSupportedException();
        public double SetRowHeight(int index, double height, int options) => throw new NotSupportedException();
        public bool SetRowVerticalGap(int index, double gap) => throw new NotSupportedException();
        public string get_DisplayedText(int row, int column) => throw new NotSupportedException();
        public string get_Text2(int row, int column, bool evaluated) => throw new NotSupportedException();
        public void set_CellTextHorizontalJustification(int row, int column, int justification) => throw new NotSupportedException();
        public void set_CellTextVerticalJustification(int row, int column, int justification) => throw new NotSupportedException();
        public dynamic AnnotationView => throw new NotSupportedException();
        public int Visible { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int GetLeaderCount() => throw new NotSupportedException();
        public string GetName() => throw new NotSupportedException();
        int Annotation.GetType() => throw new NotSupportedException();
        public dynamic GetSpecificAnnotation() => throw new NotSupportedException();
        public int SetLeader3(int leaderStyle, int leaderSide, bool smartArrowHeadStyle, bool perpendicular, bool allAround, bool multiJog) => throw new NotSupportedException();
        public bool SetName(string name) => throw new NotSupportedException();
        public bool SetPosition(double x, double y, double z) => throw new NotSupportedException();
        public bool SetPosition2(double x, double y, double z) => throw new NotSupportedException();
    }

    /// <summary>
    /// An IStream over a MemoryStream, for the Stat, Read and Write calls the storage code makes.
    /// </summary>
    public class MemoryIStream : IStream
    {
        /// <summary>
        /// Data is exposed so tests can seed stored bytes, dispose it to make reads fail, or read
        /// back what was written.
        /// </summary>
        public MemoryStream Data { get; } = new MemoryStream();

        /// <summary>
        /// Read and Write move up to cb bytes at the current position of Data.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead) => Data.Read(pv, 0, cb);
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) => Data.Write(pv, 0, cb);

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only the size is filled in; the other STATSTG fields keep their defaults.
            pstatstg = new STATSTG { cbSize = Data.Length };
        }

        /// <summary>
        /// The COM seek origins 0, 1 and 2 map by cast to SeekOrigin Begin, Current and End.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) => Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
        /// <summary>
        /// Setting the length of Data cuts off any bytes past the new size.
        /// </summary>
        public void SetSize(long libNewSize) => Data.SetLength(libNewSize);
        public void Clone(out IStream ppstm) => throw new NotSupportedException();
        /// <summary>
        /// Commit, Revert and the region locks do nothing, because every write goes straight into
        /// Data.
        /// </summary>
        public void Commit(int grfCommitFlags) { }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void Revert() { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
    }
}
