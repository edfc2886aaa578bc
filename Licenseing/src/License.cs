namespace Licenseing
{
    /**
     * @file License.cs
     * @class License, LicenseRequest, TrialLicense, LicenseResponse
     * @brief Represents a license request and its responses for various types of license requests.
     *
     * The `License` class provides fields related to licensing, such as application name, customer
     * information, license type, and more. It is used to describe a license issuance request or a
     * license update request.
     */
    public class License
    {
        /**
        * @property appName
        * @brief The name of the application for which the license is issued.
        */
        public string appName { get; set; }

        /**
         * @property customerId
         * @brief The unique identifier of the customer for whom the license is issued.
         */
        public string customerId { get; set; }

        /**
         * @property features
         * @brief A list of features or permissions associated with the software.
         */
        public string[] features { get; set; }

        /**
         * @property nonce
         * @brief A nonce used for signature.
         */
        public string nonce { get; set; }

        /**
         * @property type
         * @brief The type of license (e.g., trial, commercial, etc.).
         */
        public string type { get; set; } = null;

        /**
         * @property validForDays
         * @brief The validity period of the license in days (if applicable).
         */
        public int validForDays { get; set; }
    }

    /**
     * @class LicenseRequest
     * @brief Represents a request for issuing a new commercial license.
     *
     * This class extends the generic `License` class and adds the `qty` property
     * to indicate the quantity of licenses being requested.
     */
    public class LicenseRequest : License
    {
        /**
         * @property qty
         * @brief The quantity of commercial licenses being requested.
         */
        public int qty { get; set; }
    }

    /**
     * @class TrialLicense
     * @brief Represents a request for issuing a new trial license.
     *
     * This class holds the application name and adds email, machineName, and machineSerial
     * to include in the signature.
     */
    public class TrialLicense
    {
        /**
        * @property appName
        * @brief The name of the application for which the license is issued.
        */
        public string appName { get; set; }

        /**
         * @property email
         * @brief The unique in signature of the email for whom trial license is issued.
         */
        public string email { get; set; }

        /**
         * @property machineName
         * @brief The unique in signature of the machineName for whom trial license is issued.
         */
        public string machineName { get; set; }

        /**
         * @property machineSerial
         * @brief The unique in signature of the machineSerial for whom trial license is issued.
         */
        public string machineSerial { get; set; }

        /**
         * @property nonce
         * @brief A nonce used for signature.
         */
        public string nonce { get; set; }

        /**
         * @property type
         * @brief Will always be trial.
         */
        public string type { get; set; } = null;

        /**
         * @property validForDays
         * @brief The validity period of the license in days (if applicable).
         */
        public int validForDays { get; set; }
    }




    /**
     * @class LicenseResponse
     * @brief Represents a response for license-related requests, either issuing or updating a license.
     *
     * This class implements `IResponse` and provides a list of licenses that are returned in the response.
     */
    public class LicenseResponse : IResponse
    {
        /**
         * @property licenses
         * @brief An array of issued or updated licenses.
         */
        public LicenseDetails[] licenses { get; set; }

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

}
