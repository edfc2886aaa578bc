// Stand-in for the CAD host's sldworks interop: declarations only, written from the add-in's calls.
// Members the host hands back as a COM VARIANT (objects, arrays) are typed dynamic, as they read
// in the add-in's code; properties that take an argument are IndexedProperty values.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// A host property that takes an argument, read as Name[argument].
    /// </summary>
    public sealed class IndexedProperty<TIndex, TValue>
    {
        private readonly Func<TIndex, TValue> _get;

        public IndexedProperty(Func<TIndex, TValue> get)
        {
            _get = get;
        }

        public TValue this[TIndex index]
        {
            get { return _get(index); }
        }
    }

    public interface ISldWorks
    {
        dynamic ActiveDoc { get; }
        dynamic ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors);
        ICommandManager GetCommandManager(int cookie);
        dynamic CreatePropertyManagerPage(string title, int options, object handler, ref int errors);
        dynamic GetDocuments();
        dynamic GetExportFileData(int fileType);
        dynamic GetFirstDocument();
        dynamic GetOpenDocument(string documentName);
        dynamic GetOpenDocumentByName(string documentName);
        bool SetAddinCallbackInfo(int moduleHandle, object addinCallbacks, int cookie);
    }

    public delegate int DSldWorksEvents_FileOpenNotifyEventHandler(string FileName);
    public delegate int DSldWorksEvents_FileCloseNotifyEventHandler(string FileName, int reason);
    public delegate int DSldWorksEvents_FileNewNotify2EventHandler(object NewDoc, int DocType, string TemplateName);
    public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();
    public delegate int DSldWorksEvents_DocumentLoadNotify2EventHandler(string docTitle, string docPath);
    public delegate int DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler();
    public delegate int DSldWorksEvents_OnIdleNotifyEventHandler();

    public interface SldWorks : ISldWorks
    {
        event DSldWorksEvents_FileOpenNotifyEventHandler FileOpenNotify;
        event DSldWorksEvents_FileCloseNotifyEventHandler FileCloseNotify;
        event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
        event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
        event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
        event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
        event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;
    }

    public interface IModelDoc2
    {
        dynamic ActiveView { get; }
        ConfigurationManager ConfigurationManager { get; }
        ModelDocExtension Extension { get; }
        FeatureManager FeatureManager { get; }
        SelectionMgr SelectionManager { get; }
        SketchManager SketchManager { get; }
        IndexedProperty<int, string> SummaryInfo { get; }
        void ClearSelection();
        void ClearSelection2(bool All);
        bool DeleteSelection(bool confirmFlag);
        void EditDelete();
        bool EditRebuild3();
        bool ForceRebuild3(bool topOnly);
        dynamic GetConfigurationNames();
        dynamic GetFirstModelView();
        dynamic GetNext();
        string GetPathName();
        string GetTitle();
        int GetType();
        TextFormat GetUserPreferenceTextFormat(int userPreferenceValue);
        void GraphicsRedraw2();
        IStream IGet3rdPartyStorage(string streamName, bool isStoring);
        bool IRelease3rdPartyStorage(string streamName);
        dynamic InsertGtol();
        Note InsertNote(string text);
        bool IsOpenedReadOnly();
        void SetSaveFlag();
        void ViewZoomToSelection();
        void ViewZoomout();
    }

    public interface ModelDoc2 : IModelDoc2 { }

    public interface ModelDocExtension
    {
        dynamic AnnotationViews { get; }
        IndexedProperty<string, CustomPropertyManager> CustomPropertyManager { get; }
        bool DeleteSelection2(int options);
        dynamic GetAnnotations();
        int GetObjectId(object obj);
        TextFormat GetUserPreferenceTextFormat(int userPreferenceValue, int userPreferenceOption);
        bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings);
        bool SetUserPreferenceTextFormat(int userPreferenceValue, int userPreferenceOption, TextFormat value);
        void ViewZoomToSheet();
        dynamic InsertGeneralTableAnnotation(bool useAnchorPoint, double x, double y, int anchorType, string tableTemplate, int rows, int columns);
    }

    public delegate int DDrawingDocEvents_FileSaveNotifyEventHandler(string FileName);
    public delegate int DDrawingDocEvents_FileSaveAsNotify2EventHandler(string FileName);
    public delegate int DDrawingDocEvents_SaveToStorageNotifyEventHandler();
    public delegate int DDrawingDocEvents_DeleteSelectionPreNotifyEventHandler();
    public delegate int DDrawingDocEvents_NewSelectionNotifyEventHandler();
    public delegate int DDrawingDocEvents_DestroyNotify2EventHandler(int DestroyType);

    public interface DrawingDoc
    {
        event DDrawingDocEvents_FileSaveNotifyEventHandler FileSaveNotify;
        event DDrawingDocEvents_FileSaveAsNotify2EventHandler FileSaveAsNotify2;
        event DDrawingDocEvents_SaveToStorageNotifyEventHandler SaveToStorageNotify;
        event DDrawingDocEvents_DeleteSelectionPreNotifyEventHandler DeleteSelectionPreNotify;
        event DDrawingDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        event DDrawingDocEvents_DestroyNotify2EventHandler DestroyNotify2;
        bool ActivateSheet(string name);
        void EditSheet();
        void EditTemplate();
        dynamic GetCurrentSheet();
        dynamic GetFirstView();
        int GetSheetCount();
        dynamic GetSheetNames();
        TableAnnotation InsertTableAnnotation(double x, double y, int anchorType, int rows, int columns);
    }

    public delegate int DPartDocEvents_SaveToStorageNotifyEventHandler();
    public delegate int DPartDocEvents_DeleteSelectionPreNotifyEventHandler();
    public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();
    public delegate int DPartDocEvents_DestroyNotify2EventHandler(int DestroyType);

    public interface PartDoc
    {
        event DPartDocEvents_SaveToStorageNotifyEventHandler SaveToStorageNotify;
        event DPartDocEvents_DeleteSelectionPreNotifyEventHandler DeleteSelectionPreNotify;
        event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        event DPartDocEvents_DestroyNotify2EventHandler DestroyNotify2;
        dynamic GetPartBox(bool noUpdate);
    }

    public delegate int DAssemblyDocEvents_SaveToStorageNotifyEventHandler();
    public delegate int DAssemblyDocEvents_DeleteSelectionPreNotifyEventHandler();
    public delegate int DAssemblyDocEvents_NewSelectionNotifyEventHandler();
    public delegate int DAssemblyDocEvents_DestroyNotify2EventHandler(int DestroyType);

    public interface AssemblyDoc
    {
        event DAssemblyDocEvents_SaveToStorageNotifyEventHandler SaveToStorageNotify;
        event DAssemblyDocEvents_DeleteSelectionPreNotifyEventHandler DeleteSelectionPreNotify;
        event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        event DAssemblyDocEvents_DestroyNotify2EventHandler DestroyNotify2;
        dynamic GetBox(int options);
    }

    public interface Sheet
    {
        string GetName();
        string GetTemplateName();
        void ReloadTemplate(bool keepModifications);
    }

    public interface View
    {
        string Name { get; }
        dynamic ReferencedDocument { get; }
        int Type { get; }
        dynamic GetAnnotations();
        dynamic GetDatumTags();
        dynamic GetFirstNote();
        dynamic GetGTols();
        dynamic GetNextView();
        dynamic GetTableAnnotations();
    }

    public interface ModelView
    {
        bool EnableGraphicsUpdate { get; set; }
    }

    public interface IModelView : ModelView { }

    public interface Feature
    {
        string Name { get; set; }
        bool Select(bool append);
    }

    public interface FeatureManager
    {
        bool EnableFeatureTree { get; set; }
        bool EnableFeatureTreeWindow { get; set; }
        dynamic GetFeatures(bool topLevelOnly);
    }

    public interface SketchManager
    {
        void InsertSketch(bool updateEditRebuild);
        SketchPicture InsertSketchPicture2(string fileName, bool transparent);
    }

    public interface SketchPicture
    {
        Feature GetFeature();
        bool SetOrigin(double x, double y);
        bool SetSize(double width, double height, bool keepAspectRatio);
    }

    public interface ExportPdfData
    {
        bool SetSheets(int which, object sheets);
    }

    public interface Annotation
    {
        dynamic AnnotationView { get; }
        int Visible { get; set; }
        int GetLeaderCount();
        string GetName();
        int GetType();
        dynamic GetPosition();
        dynamic GetSpecificAnnotation();
        int SetLeader3(int leaderStyle, int leaderSide, bool smartArrowHeadStyle, bool perpendicular, bool allAround, bool multiJog);
        bool SetName(string name);
        bool SetPosition(double x, double y, double z);
        bool SetPosition2(double x, double y, double z);
        bool Select(bool append);
    }

    public interface AnnotationView
    {
        bool Always2D { get; }
        bool UnassignedView { get; }
        bool Activate();
        bool ActivateAndReorient();
        bool Hide();
        bool IsShown();
        bool MoveAnnotations(object annotations);
    }

    public interface Note
    {
        string TagName { get; set; }
        dynamic GetAnnotation();
        string GetName();
        dynamic GetNext();
        string GetText();
        bool SetBalloon(int style, int size);
        bool SetName(string name);
        bool SetText(string text);
    }

    public interface DatumTag
    {
        string GetLabel();
    }

    public interface Gtol
    {
        dynamic GetAnnotation();
        dynamic GetFrameValues(int frameNumber);
        bool SetFrameSymbols2(int frameNumber, string gcs, bool stackedNotation, string tol1Symbol, bool tol1Stacked, string tol2Symbol, string datum1, string datum2, string datum3);
        bool SetFrameValues2(int frameNumber, string tol1, string tol2, string datum1, string datum2, string datum3);
    }

    public interface TableAnnotation
    {
        string this[int row, int column] { get; set; }
        int AnchorType { get; set; }
        bool Anchored { get; set; }
        int BorderLineWeight { get; set; }
        int ColumnCount { get; }
        int GridLineWeight { get; set; }
        int RowCount { get; }
        int TextHorizontalJustification { get; set; }
        int TextVerticalJustification { get; set; }
        int TotalColumnCount { get; }
        int Type { get; }
        Annotation GetAnnotation();
        string GetColumnTitle(int index);
        string GetColumnTitle2(int index, bool useTitle);
        int GetColumnType(int index);
        int GetColumnType2(int index, bool useTitle);
        double GetColumnWidth(int index);
        int GetHeaderCount();
        double GetRowHeight(int index);
        TextFormat GetTextFormat();
        bool MergeCells(int topRow, int leftColumn, int bottomRow, int rightColumn);
        double SetColumnWidth(int index, double width, int options);
        bool SetLockColumnWidth(int index, bool locked);
        bool SetLockRowHeight(int index, bool locked);
        double SetRowHeight(int index, double height, int options);
        bool SetRowVerticalGap(int index, double gap);
        bool get_ColumnHidden(int index);
        void set_ColumnHidden(int index, bool hidden);
        string get_DisplayedText(int row, int column);
        string get_Text2(int row, int column, bool evaluated);
        void set_CellTextHorizontalJustification(int row, int column, int justification);
        void set_CellTextVerticalJustification(int row, int column, int justification);
    }

    public interface GeneralTableAnnotation : TableAnnotation
    {
        GeneralTableFeature GeneralTable { get; }
    }

    public interface BomTableAnnotation : TableAnnotation
    {
        string GetColumnCustomProperty(int index);
        dynamic GetModelPathNames(int row, out string itemNumber, out string partNumber);
    }

    public interface GeneralTableFeature
    {
        Feature GetFeature();
    }

    public interface SelectionMgr
    {
        dynamic GetSelectedObject6(int index, int mark);
        int GetSelectedObjectCount();
    }

    public interface CustomPropertyManager
    {
        int Add3(string fieldName, int fieldType, string fieldValue, int overwriteExisting);
        int Delete(string fieldName);
        string Get(string fieldName);
        int Get2(string fieldName, out string valOut, out string resolvedValOut);
        dynamic GetNames();
    }

    public interface TextFormat
    {
        bool Bold { get; set; }
        double CharHeight { get; set; }
        int CharHeightInPts { get; set; }
        string TypeFaceName { get; set; }
    }

    public interface Component2
    {
        dynamic GetChildren();
        dynamic GetModelDoc2();
        string GetPathName();
        int GetSuppression2();
        int SetSuppression2(int state);
    }

    public interface ConfigurationManager
    {
        Configuration ActiveConfiguration { get; }
    }

    public interface Configuration
    {
        dynamic GetRootComponent();
    }

    public interface ICommandManager
    {
        CommandTab AddCommandTab(int docType, string name);
        ICommandGroup CreateCommandGroup2(int userID, string title, string toolTip, string hint, int position, bool ignorePreviousVersion, ref int errors);
        CommandTab GetCommandTab(int docType, string name);
        bool GetGroupDataFromRegistry(int userID, out object idObject);
        int RemoveCommandGroup(int userID);
        bool RemoveCommandTab(CommandTab tab);
    }

    public interface ICommandGroup
    {
        bool HasMenu { get; set; }
        bool HasToolbar { get; set; }
        object IconList { get; set; }
        object MainIconList { get; set; }
        bool Activate();
        int AddCommandItem2(string name, int position, string hintString, string toolTip, int imageListIndex, string callbackFunction, string enableMethod, int userID, int menuTBOption);
        int AddSpacer2(int position, int menuTBOption);
        int get_CommandID(int index);
    }

    public interface CommandTab
    {
        CommandTabBox AddCommandTabBox();
    }

    public interface CommandTabBox
    {
        bool AddCommands(object commandIDs, object textTypes);
    }
}
