using System.Collections.Generic;

namespace Licenseing
{
    /**
        * @file CustomerResponse.cs
        * @class Customer, CustomerResponseInfo, CustomerResponse
        * @brief Defines the structure of customer-related responses.
        *
        * This file defines the `CustomerResponse` and the `CustomerResponseInfo` it contains, which hold
        * the information returned after using Add Customer; `CustomerResponse` implements `IResponse` to handle status
        * and message details.
        */

    /**
     * @class Customer
     * @brief Represents information about a customer in the licensing system.
     *
     * This class contains the basic customer details, including the company name,
     * contact information, private keys, a nonce, and user counts for various roles.
     */
    public class Customer
    {
        /**
         * @property companyName
         * @brief The name of the company that the customer represents.
         */
        public string companyName { get; set; }

        /**
         * @property primaryContactName
         * @brief The name of the primary contact person for the customer.
         */
        public string primaryContactName { get; set; }

        /**
         * @property primaryContactEmail
         * @brief The email address of the primary contact for the customer.
         */
        public string primaryContactEmail { get; set; }

        /**
         * @property userPrivateKey
         * @brief The private key used for user authentication and licensing operations.
         */
        public string userPrivateKey { get; set; }

        /**
         * @property adminPrivateKey
         * @brief The private key used for admin authentication and licensing operations.
         */
        public string adminPrivateKey { get; set; }

        /**
         * @property nonce
         * @brief A nonce that can be used to prevent replay attacks in authentication.
         */
        public string nonce { get; set; }

        /**
         * @property adminUserCounts
         * @brief A dictionary that stores the number of users per administrative role.
         */
        public Dictionary<string, int> adminUserCounts { get; set; }
    }

    /**
     * @class CustomerResponseInfo
     * @brief The response class representing customer information.
     *
     * This class is used to hold customer data and is carried by CustomerResponse.
     */
    public class CustomerResponseInfo : Customer
    {
        /**
        * @property customerId
        * @brief The unique identifier for the customer.
        */
        public string customerId { get; set; }
    }

    /**
     * @class CustomerResponse
     * @brief Response class specifically for customer-related requests.
     *
     * This class implements `IResponse` and is used for responses to
     * customer-related actions, such as adding a customer, where the response contains customer data.
     */
    public class CustomerResponse : IResponse
    {
        /**
         * @property customerInfo
         * @brief The information related to the customer in the response.
         */
        public CustomerResponseInfo customerInfo { get; set; }

        /**
         * @property message
         * @brief A message provided with the response, if any.
         */
        public string message { get; set; }

        /**
         * @property success
         * @brief A flag indicating whether the response was successful or not.
         */
        public bool success { get; set; }
    }

}
