namespace Licenseing
{
    /**
     * @file FixedLicense.cs
     * @class Info,LicenseFixed,ActivateLicense,DeactivateLicense,ValidateLicense,LicenseFixedResponse,LicenseDetails,ActivateLicenseResponse,DeactivateLicenseResponse,ValidateLicenseReponse
     * @brief Defines the structures for fixed license requests and responses. For legacy licensing.
     *
     * This file provides class definitions used to handle license activation, deactivation, and validation
     * with the server. It includes detailed classes for activation, deactivation, and validation of fixed licenses.
     */

    /**
    * @class Info
    * @brief Represents the information about a fixed license.
    *
    * This class holds the app name, customer ID, and license key, which are required for activating
    * or validating a fixed license.
    */
    public class Info
    {
        /**
         * @property appName
         * @brief The name of the application associated with the license.
         */
        public string appName { get; set; }

        /**
         * @property customerId
         * @brief The customer ID associated with the license.
         */
        public string customerId { get; set; }

        /**
         * @property licenseKey
         * @brief The license key used for activation, deactivation, or validation.
         */
        public string licenseKey { get; set; }
    }

    /**
    * @class LicenseFixed
    * @brief Represents a fixed license with app name, license key, and machine information.
    *
    * This class defines the structure for a fixed license request, including app name, license key,
    * machine name, and machine serial number, which are required for license operations.
    */
    public class LicenseFixed
    {
        /**
         * @property appName
         * @brief The name of the application for which the license is being requested.
         */
        public string appName { get; set; }
        /// <summary>
        /// The license key sent to the server for activation, deactivation and validation.
        /// ActivateLicense, DeactivateLicense and ValidateLicense add no fields of their own, so
        /// they all send this key together with appName, machineName and machineSerial. The
        /// response carries the key back in LicenseDetails.key.
        /// </summary>
        public string key { get; set; }

        /**
         * @property machineName
         * @brief The name of the machine associated with the license.
         */
        public string machineName { get; set; }

        /**
         * @property machineSerial
         * @brief The serial number of the machine associated with the license.
         */
        public string machineSerial { get; set; }
    }

    /**
     * @class ActivateLicense
     * @brief Represents a request to activate a fixed license.
     *
     * This class inherits from `LicenseFixed` and provides all the necessary information to activate a fixed license.
     */
    public class ActivateLicense : LicenseFixed
    {
    }

    /**
     * @class DeactivateLicense
     * @brief Represents a request to deactivate a fixed license.
     *
     * This class inherits from `LicenseFixed` and contains the information required to deactivate a fixed license.
     */
    public class DeactivateLicense : LicenseFixed
    {
    }

    /**
     * @class ValidateLicense
     * @brief Represents a request to validate a fixed license.
     *
     * This class inherits from `LicenseFixed` and adds a `trial` property to check if the license is a trial.
     */
    public class ValidateLicense : LicenseFixed
    {
        /**
         * @property trial
         * @brief Indicates whether the license is a trial license.
         */
        public bool trial { get; set; }
    }

    /***
     * @class LicenseFixedResponse
     * @brief Represents the response for activating, deactivating, or validating a license.
     *
     * This class provides the signed license and license details in response to license operations.
     */
    public class LicenseFixedResponse : IResponse
    {
        /**
         * @property licenseDetails
         * @brief The license details after activation, deactivation, or validation.
         */
        public LicenseDetails licenseDetails { get; set; }

        /**
         * @property signature
         * @brief The digital signature of the license, used to verify its authenticity.
         */
        public string signature { get; set; }

        /**
         * @property message
         * @brief A message providing additional information about the license operation.
         */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the license operation was successful.
         */
        public bool success { get; set; }
    }

    /**
     * @class LicenseDetails
     * @brief Contains detailed information about a license.
     *
     * This class provides all the information about the license, such as app name, license key,
     * expiration status, and more, used for verification and validation purposes.
     */
    public class LicenseDetails
    {
        /**
         * @property appName
         * @brief The name of the application associated with the license.
         */
        public string appName { get; set; }

        /**
         * @property expiry
         * @brief The expiration date of the license.
         */
        public string expiry { get; set; }

        /**
         * @property features
         * @brief A list of features enabled by the license.
         */
        public string[] features { get; set; }

        /**
         * @property key
         * @brief The license key.
         */
        public string key { get; set; }

        /**
         * @property machineHash
         * @brief A hash that uniquely identifies the machine the license is tied to.
         */
        public string machineHash { get; set; }

        /**
         * @property signatureExpiry
         * @brief The expiration date of the license signature.
         */
        public string signatureExpiry { get; set; }

        /**
         * @property type
         * @brief The type of license (e.g., trial, commercial).
         */
        public string type { get; set; }
    }

    /**
     * @class ActivateLicenseResponse
     * @brief Represents the response after activating a license.
     *
     * This class implements `IResponse` and includes the signed license and activation status.
     */
    public class ActivateLicenseResponse : IResponse
    {
        /**
         * @property signedLicense
         * @brief The signed license after activation.
         */
        public LicenseFixedResponse signedLicense { get; set; }

        /**
        * @property message
        * @brief A message providing additional information about the response.
        */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the license activation was successful.
         */
        public bool success { get; set; }
    }

    /**
     * @class DeactivateLicenseResponse
     * @brief Represents the response after deactivating a license.
     *
     * This class implements `IResponse` and contains the status of the license deactivation.
     */
    public class DeactivateLicenseResponse : IResponse
    {
        /**
        * @property message
        * @brief A message providing additional information about the deactivation.
        */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the license deactivation was successful.
         */
        public bool success { get; set; }
    }

    /**
     * @class ValidateLicenseReponse
     * @brief Represents the response after validating a license.
     *
     * This class implements `IResponse` and includes the signed license and validation status.
     */
    public class ValidateLicenseReponse : IResponse
    {
        /**
         * @property signedLicense
         * @brief The signed license after validation.
         */
        public LicenseFixedResponse signedLicense { get; set; }

        /**
         * @property message
         * @brief A message providing additional information about the validation.
         */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the license validation was successful.
         */
        public bool success { get; set; }
    }
}
