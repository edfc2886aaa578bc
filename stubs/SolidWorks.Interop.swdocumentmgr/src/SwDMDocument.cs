// Stand-in for the Document Manager interop: declarations of the members the project calls; the CAD program's document engine is not part of it.
namespace SolidWorks.Interop.swdocumentmgr
{
    /// <summary>
    /// Created from the ProgID "SwDocumentMgr.SwDMClassFactory"; only the installed CAD program
    /// registers it, so on other machines the activation fails.
    /// </summary>
    public interface SwDMClassFactory
    {
        object GetApplication(string license);
    }

    public interface SwDMApplication
    {
        SwDMSearchOption GetSearchOptionObject();
    }

    public interface SwDMApplication4 : SwDMApplication
    {
        object GetDocument(string fullPathName, SwDmDocumentType docType, bool allowReadOnly, out SwDmDocumentOpenError result);
    }

    public interface SwDMSearchOption
    {
    }

    /// <summary>
    /// VARIANT results (the storage stream, name and path arrays) are dynamic, as the callers use them.
    /// </summary>
    public interface ISwDMDocument18
    {
        string FullName { get; }

        SwDMApplication Application { get; }

        dynamic Get3rdPartyStorage(string streamName, bool isStoring);

        void Release3rdPartyStorage(string streamName);

        void AddCustomProperty(string fieldName, SwDmCustomInfoType fieldType, string fieldValue);

        string GetCustomProperty(string fieldName, out SwDmCustomInfoType fieldType);

        dynamic GetCustomPropertyNames();

        dynamic GetAllExternalReferences(SwDMSearchOption searchOption);
    }

    public interface SwDMDocument19 : ISwDMDocument19
    {
    }
}
