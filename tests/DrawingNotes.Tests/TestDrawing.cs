using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using SolidWorks.Interop.sldworks;

namespace DrawingNotes.Tests
{
    /// <summary>
    /// A drawing handed to the add-in's storage code: a path and one third-party stream kept in
    /// memory. Members the storage code does not call throw.
    /// </summary>
    public class TestDrawing : ModelDoc2
    {
        public TestDrawing(string path, bool hasStream)
        {
            Path = path;
            // Without a stream, IGet3rdPartyStorage returns null for every name.
            Stream = hasStream ? new MemoryIStream() : null;
        }

        public string Path { get; }
        public MemoryIStream Stream { get; }
        /// <summary>
        /// Holds the last name asked for; it stays null until the storage code opens a stream.
        /// </summary>
        public string OpenedStream { get; private set; }
        /// <summary>
        /// Counts release calls, so a test can check that the stream opened was also released.
        /// </summary>
        public int Releases { get; private set; }

        public string GetPathName() => Path;
        /// <summary>
        /// Hides object.GetType with the interface member; every instance reports the same fixed
        /// document type.
        /// </summary>
        public new int GetType() => 3;

        /// <summary>
        /// isStoring is ignored: reading and writing share one stream, and its position carries
        /// over between calls, so written bytes are read back only after a seek to the start.
        /// </summary>
        public IStream IGet3rdPartyStorage(string streamName, bool isStoring)
        {
            OpenedStream = streamName;
            return Stream;
        }

        public bool IRelease3rdPartyStorage(string streamName)
        {
            // Succeeds for any name, even one never opened.
            Releases++;
            return true;
        }

        /// <summary>
        /// Members the storage code should not reach throw, so any stray call fails the test
        /// instead of passing silently.
        /// </summary>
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
        /// <summary>
        /// An empty list gives a drawing with a sheet count of zero.
        /// </summary>
        public TestSheetedDrawing(string path, bool hasStream, params string[] sheetNames) : base(path, hasStream)
        {
            SheetNames = sheetNames;
        }

        public string[] SheetNames { get; }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public dynamic GetSheetNames() => SheetNames;
        public int GetSheetCount() => SheetNames.Length;

        /// <summary>
        /// Handlers are accepted and dropped, so subscribing works but no event is ever raised.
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
        /// Virtual so a derived test drawing can supply a current sheet.
        /// </summary>
        public virtual dynamic GetCurrentSheet() => throw new NotSupportedException();
        public dynamic GetFirstView() => throw new NotSupportedException();
        public TableAnnotation InsertTableAnnotation(double x, double y, int anchorType, int rows, int columns) => throw new NotSupportedException();
    }

    /// <summary>
    /// An IStream over a MemoryStream, for the Stat, Read and Write calls the storage code makes.
    /// </summary>
    public class MemoryIStream : IStream
    {
        public MemoryStream Data { get; } = new MemoryStream();

        /// <summary>
        /// No byte count is written through pcbRead or pcbWritten, so callers cannot learn how much
        /// was moved; a short read leaves the rest of pv untouched.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead) => Data.Read(pv, 0, cb);
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) => Data.Write(pv, 0, cb);

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only the size is filled in; every other field keeps its default.
            pstatstg = new STATSTG { cbSize = Data.Length };
        }

        /// <summary>
        /// The IStream seek origins 0, 1 and 2 line up with SeekOrigin Begin, Current and End.
        /// plibNewPosition is never written.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) => Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
        public void SetSize(long libNewSize) => Data.SetLength(libNewSize);
        public void Clone(out IStream ppstm) => throw new NotSupportedException();
        /// <summary>
        /// Nothing to flush in memory, so commit, revert and locking do nothing.
        /// </summary>
        public void Commit(int grfCommitFlags) { }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void Revert() { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
    }
}
