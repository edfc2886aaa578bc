namespace VersaNoteLicense
{
    /// <summary>
    /// Tiers are declared lowest first, so Trial takes the default value 0 and an unset tier reads
    /// as Trial.
    /// </summary>
    public enum PurchasedLicenseTier
    {
        Trial,
        Personal,
        Professional,
        Enterprise,
        // Named by the admin program's QR gate; no licence feature sets it.
        MultiSeat
    }

  
}
