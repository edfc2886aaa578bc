/// <summary>
/// Exposes a single compile-time string constant that other code references by name.
/// </summary>
public static class Secret
{
  public const string ENCRYPTION_PASSPHRASE = "<ENCRYPTION_PASSPHRASE>";
}
