/*
 * Defines the JSON payloads LicenseClient exchanges with the license server: request bodies it
 * serializes with Newtonsoft.Json, and typed results it deserializes replies into. Property names
 * are lowercase so they serialize as the exact JSON keys. Each reply class carries the message and
 * success pair from IResponse, which callers check before reading the other fields. The two enums
 * supply license and lease kinds, whose ToString names become type strings and challenge labels.
 */
using System;

namespace Licenseing
{
    /// <summary>
    /// LicenseClient turns a member into text with ToString, so Floating is sent as "Floating" and
    /// also forms the challenge label "create-Floating"; renaming a member changes what the server
    /// receives.
    /// </summary>
    public enum LicenseType_e
    {
        Fixed,
        Floating,
        Trial
    }

    public enum LeaseType_e
    {
        Admin,
        User
    }

    /// <summary>
    /// Common shape of the replies; success decides whether LicenseClient saves the license file,
    /// stores a new expiry or stops its timers.
    /// </summary>
    public interface IResponse
    {
        string message { get; set; }
        bool success { get; set; }
    }

    public class CustomerResponse : IResponse
    { 

        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        public string? id { get; set; } = null;
        public string? userPrivateKey { get; set; } = null;
        public string? adminPrivateKey { get; set; } = null;
    }

    public class ChallengeResponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        public Challenge? challenge { get; set; } = null;
    }

    /// <summary>
    /// Used in both directions: LicenseClient fills customerId and the machine fields to ask for a
    /// challenge, and reads nonce back from the reply's challenge.
    /// </summary>
    public class Challenge
    {
        public string? customerId { get; set; }
        public string? machineName { get; set; }
        public string? machineSerial { get; set; }
        public byte[]? nonceEncrypted { get; set; }
        public string? nonce { get; set; }
    }

    /// <summary>
    /// Body of the license creation call; CreateLicenseAsync never assigns seatLocked or
    /// seatLockDays, so they are sent with their initializer values false and 0.
    /// </summary>
    public class LicenseRequest
    {
        public string? appName { get; set; } = null;
        public string? customerId { get; set; } = null;
        public string? type { get; set; } = null;
        public int? qty { get; set; } = 0;
        public bool? seatLocked { get; set; } = false;
        public int? seatLockDays { get; set; } = 0;
        public string[]? features { get; set; } = null;
        public int? validForDays { get; set; } = 0;
        public string? nonce { get; set; } = null;
    }

    public class LicenseResponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        public string? id { get; set; } = null;
        public string? raw { get; set; } = null;
        public string? signature { get; set; } = null;
    }

    public class TrialLicense
    {
        // for trial creation internal use
        public string? email { get; set; } = null;
        public string? appName { get; set; } = null;
        public string? type { get; set; } = null;
        public int? validForDays { get; set; } = 0;

        /// <summary>
        /// CreateTrialAsync fills these from Environment.MachineName and Helpers.GetMachineSerial
        /// on the calling machine.
        /// </summary>
        public string? machineName { get; set; } = null;
        public string? machineSerial { get; set; } = null;
        public string? nonce { get; set; } = null;
    }

    public class Info
    { 
        public string? appName { get; set; } = null;
        public string? customerId { get; set; } = null;
        public string? licenseKey { get; set; } = null;
    }

    /// <summary>
    /// Body of the lease request; admin carries RequestLicenseAsync's preferAdmin flag, false
    /// unless the caller passes true.
    /// </summary>
    public class Request
    {
        public string? customerId { get; set; } = null;
        public string? appName { get; set; } = null;
        public bool? admin { get; set; } = false;

        public string? machineName { get; set; } = null;
        public string? machineSerial { get; set; } = null;
        public string? nonce { get; set; } = null;
    }

    /// <summary>
    /// RequestLicenseAsync starts heartbeats only when success is true and lease holds a leaseId.
    /// </summary>
    public class RequestResponse : IResponse
    { 
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        public LicenseObject? license { get; set; } = null;
        public Lease? lease { get; set; } = null;
    }

    /// <summary>
    /// A single lease id body, posted by both ReleaseAsync and SendHeartbeatAsync to different
    /// endpoints.
    /// </summary>
    public class ReleaseOrRenew
    { 
        public string? leaseId { get; set; } = null;
    }

    public class ReleaseResponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
    }

    public class HeartbeatResponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        /// <summary>
        /// A date string the client parses with DateTime.TryParse; an unparsable value leaves the
        /// stored expiry unchanged.
        /// </summary>
        public string? newLeaseExpiry { get; set; } = null;
        public string? customerHeartbeatData { get; set; } = null;
    }

    // Fired after every call to send heartbeat that is successful
    public class HeartbeatEventArgs : EventArgs
    {
        /// <summary>
        /// TimeRemaining is null when the reply has no parsable expiry, and is clamped to zero once
        /// the expiry has passed.
        /// </summary>
        public string? NewLeaseExpiry { get; set; }
        public TimeSpan? TimeRemaining { get; set; }
    }

    public class ActivateLicense
    {
        public string? key { get; set; } = null;
        public string? machineName { get; set; } = null;
        public string? machineSerial { get; set; } = null;
        public string? appName { get; set; } = null;
        public bool? isTrial { get; set; } = false;
    }

    public class ActivateLicenseResponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        public LicenseObject? license { get; set; } = null;
    }

    public class DeactivateLicense
    {
        public string? key { get; set; } = null;
        public string? machineName { get; set; } = null;
        public string? machineSerial { get; set; } = null;
        public string? appName { get; set; } = null;
    }

    public class DeactivateLicenseResponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
    }

    /// <summary>
    /// trial carries the flag passed to LicenseClient.ValidateLicense.
    /// </summary>
    public class ValidateLicense
    {
        public string? key { get; set; } = null;
        public string? machineName { get; set; } = null;
        public string? machineSerial { get; set; } = null;
        public string? appName { get; set; } = null;
        public bool? trial { get; set; } = false;
    }

    /// <summary>
    /// A successful reply is serialized whole into the license file, overwriting what activation or
    /// a heartbeat wrote there.
    /// </summary>
    public class ValidateLicenseReponse : IResponse
    {
        public string? message { get; set; } = null;
        public bool success { get; set; } = false;
        public LicenseObject? license { get; set; } = null;
    }
}
