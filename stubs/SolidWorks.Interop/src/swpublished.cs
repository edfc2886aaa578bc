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

    public interface ISwPEClassFactory
    {
        void SetPartnerKey(string partnerKey, out object result);
    }
}
