/// <summary>
/// Holds credentials, access keys and two public keys as compile-time string constants. Nothing in
/// this class reads or checks them. Because they are const, the compiler copies each value into
/// every assembly that reads it, so a changed value takes effect only after those assemblies are
/// rebuilt.
/// </summary>
public static class APIKeys
{
    // API access
    public const string GIT_API_TOKEN = "<GIT_API_TOKEN>";
    public const string GOOGLEAPPPASSWORD = "<GOOGLE_APP_PASSWORD>";
    public const string LICENSE_CREATION_KEY = "<LICENSE_CREATION_KEY>";
    public const string LICENSE_VERIFICATION_KEY = "<LICENSE_VERIFICATION_KEY>";
    public const string ANALYTICS_USERNAME = "<ANALYTICS_USERNAME>";
    public const string ANALYTICS_PASSWORD = "<ANALYTICS_PASSWORD>";

    public const string PARTNER_KEY = "<PARTNER_KEY>";

    public const string DOC_MGR_KEY = "<DOC_MGR_KEY>";

    /// <summary>
    /// PEM-encoded public key in a verbatim string, which keeps its line breaks, including the
    /// newline after the END line.
    /// </summary>
    public const string TRIAL_KEY = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAmCL6r5z5jm7l0Z5OFo2Y
GelkhChbon2HpheNZJGo1Dl5LEu2K2oTrCFPafIWj+vqW4XjXdE7XUJ0riJ7N+i+
Jv066RXqJbdwNK0jWOgOI5mkuGcgY0V6qQU2kgnfLwZ2gYjjpKzv4h+OT+/xwifh
y/iOcEkZq6j/AMgmyxDeA5Tov/i8czgU3hzgPFiBAdwwvD0w90PUpK61ShnshsXQ
N000ogpI5qC36lPFbJv02wezbLq6IClMNg76J9b1r7OJ42f5cy52oL0T/vU003Qg
9xcstCvn9+48koJY34P5bOIQcZfBp49MsUgOx3D7ENd5+aVBoaDl5pktfxzshxfe
FwIDAQAB
-----END PUBLIC KEY-----
";

    /// <summary>
    /// A second public key in the same PEM layout, kept apart from TRIAL_KEY.
    /// </summary>
    public const string TRIAL_KEY_DEV = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAszH7u2OSSne2hxBCj568
89sdbB/LX7jeuc/I4fp/zbZLc4Txu3Z/Ld6P3ubpvdLKd40GymE1XvuNSB1HUxf2
oZXVBqlHhiqY0MOTPx3l6lx3HoTqArKFi6tdzP8OhpQXXqSkSFDd23/zI6AUrkYf
znRm6BKU/69+KMbPEnVBSbXtsdyDo9KPBiVYKCW3KbCt7jgj48NFBtPsobLyulJL
q/5IGg5yhcpYOE8rCNgI76m3N0F8PF29v6TuPxvmsZSuXl6fPvPb50slxiL9SB7D
FfVV401i1/MHAaxhQ6sHpzU5e8g22c9vUfYTnGOYLm9koeJl5hhvWc45HAZeajPl
swIDAQAB
-----END PUBLIC KEY-----
";
};
