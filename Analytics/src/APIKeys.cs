/// <summary>
/// Holds credential and key strings as compile-time constants for the rest of the program; because
/// they are const, each value is copied into every assembly that references it when that assembly
/// is compiled.
/// </summary>
public static class APIKeys
{
    public const string GIT_API_TOKEN = "<GIT_API_TOKEN>";
    public const string GOOGLEAPPPASSWORD = "<GOOGLE_APP_PASSWORD>";

    public const string LICENSE_CREATION_KEY = "<LICENSE_CREATION_KEY>";
    public const string LICENSE_VERIFICATION_KEY = "<LICENSE_VERIFICATION_KEY>";

    public const string ANALYTICS_USERNAME = "<ANALYTICS_USERNAME>";
    public const string ANALYTICS_PASSWORD = "<ANALYTICS_PASSWORD>";

    public const string PARTNER_KEY = "<PARTNER_KEY>";

    public const string DOC_MGR_KEY = "<DOC_MGR_KEY>";
}
