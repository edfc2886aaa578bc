// Stand-in for the licence manager client: the requests ProductLicense sends.
namespace WordPressLicenseManagerNETClient.Consts
{
    public enum Action
    {
        Create,
        Activate,
        Deactivate,
        Status
    }
}
