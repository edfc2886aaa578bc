/// <summary>
/// Exposes four compile-time string constants named as access tokens, a password and license keys;
/// because they are const, other assemblies copy the values when compiled.
/// </summary>
public static class APIKeys {
    public const string GIT_API_TOKEN = "<GIT_API_TOKEN>";
    public const string GOOGLEAPPPASSWORD = "<GOOGLE_APP_PASSWORD>";
    public const string LICENSE_CREATION_KEY = "<LICENSE_CREATION_KEY>";
    public const string LICENSE_VERIFICATION_KEY = "<LICENSE_VERIFICATION_KEY>";
}
