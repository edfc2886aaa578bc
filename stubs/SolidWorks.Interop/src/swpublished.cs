// Stand-in for the CAD host's swpublished interop: the add-in and partner-key interfaces.
namespace SolidWorks.Interop.swpublished
{
    public interface ISwAddin
    {
        bool ConnectToSW(object ThisSW, int Cookie);
        bool DisconnectFromSW();
    }

    public interface ISwPEManager
    {
        void IdentifyToSW(object classFactory);
    }

    /// <summary>
    /// Callbacks of a property manager page; only those the add-in's page implements.
    /// </summary>
    public interface IPropertyManagerPage2Handler9
    {
        void AfterActivation();
        void OnClose(int Reason);
        void AfterClose();
        void OnListboxSelectionChanged(int Id, int Item);
        void OnTextboxChanged(int Id, string Text);
    }

    public interface ISwPEClassFactory
    {
        void SetPartnerKey(string partnerKey, out object result);
    }
}
