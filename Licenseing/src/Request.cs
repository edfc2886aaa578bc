namespace Licenseing
{
    /**
    * @file Request.cs
    * @classes Request, RequestResponse
    * @brief Defines the classes relate to license requests and responses.
    *
    * This file contains models for requesting and processing licenses for specific applications.
    */

    /**
     * @class Request
     * @brief Represents a request for a license from CheckIn.
     *
     * This class is used to create a request for a license from the licensing system. It includes
     * information about the customer, application, and machine, and allows for both user and admin roles.
     */
    public class Request
    {
        /**
         * @property admin
         * @brief Indicates whether the request is for an admin license.
         */
        public bool admin { get; set; }

        /**
         * @property appName
         * @brief The name of the application for which the license is requested.
         */
        public string appName { get; set; }

        /**
         * @property customerId
         * @brief The unique identifier for the customer requesting the license.
         */
        public string customerId { get; set; }

        /**
         * @property machineName
         * @brief The name of the machine where the license will be used.
         */
        public string machineName { get; set; }

        /**
         * @property machineSerial
         * @brief The serial number of the machine where the license will be used.
         */
        public string machineSerial { get; set; }

        /**
         * @property nonce
         * @brief A nonce used to ensure the integrity of the request.
         */
        public string nonce { get; set; }
    }

    /**
    * @class RequestResponse
    * @brief Represents the response to a license request.
    *
    * This class extends the generic `Response` class and provides information about the
    * license issued or any errors encountered while processing the request.
    */
    public class RequestResponse : Response
    {
        /**
         * @property lease
         * @brief The lease information associated with the license request.
         */
        public Lease lease { get; set; }
    }
}
