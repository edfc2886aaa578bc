/*
 * Gathers one licence state as a struct of public fields: trial and purchase status with days
 * remaining, notification text, response outcome, and key, expiry, features, type and lease.
 */
using System;
using Licenseing;

namespace VersaNoteLicense
{
    public struct VersaNoteLicenseInfo
    {
        public PurchasedLicenseInfo PurchasedLicenseInfo;
        public bool ActiveTrial;
        public int TrialDaysRemaining;
        public bool ActivePurch;
        public int PurchDaysRemaining;
        public string NotifyTitle;
        public string NotifyMessage;
        public string NotifyClickDestination;
        public NotifyType NotifyType;
        public bool LicenseValid;
        public string ResponseMessage;
        public bool ResponseSuccess;
        public string Key;
        public DateTime Expiry;
        /// <summary>
        /// As an array in a struct, copying the struct copies only this reference, so both copies
        /// share one array.
        /// </summary>
        public string[] Features;
        public LicenseType_e Type;
        public string LeaseId;
    }
}
