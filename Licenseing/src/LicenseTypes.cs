namespace Licenseing
{
    /**
     * @file LicenseTypes.cs
     * @brief License and lease types and the common response interface.
     *
     * TRL, LIC and USR (and ADM for leases) are the type texts the server returns in
     * licenseDetails.type and lease.type; they are compared by their names.
     */
    public enum LicenseType_e
    {
        Fixed,
        Floating,
        Trial,
        TRL,
        LIC,
        USR
    }

    public enum LeaseType_e
    {
        Admin,
        User,
        ADM
    }

    public interface IResponse
    {
        string message { get; set; }
        bool success { get; set; }
    }
}
