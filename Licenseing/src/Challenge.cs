namespace Licenseing
{
    /**
    * @file Challenge.cs
    * @Classes Challenge, ChallengeResponseInfo, ChallengeResponse
    * @brief Contains classes related to the challenge-response system for customer authentication.
    *
    * This file defines the `Challenge` class, its derived class `ChallengeResponseInfo` and the
    * `ChallengeResponse` class that carries it, used in the challenge-response system.
    */

    /**
    * @class Challenge
    * @brief Represents a challenge to be issued to a customer.
    *
    * The `Challenge` class contains the necessary information to challenge a customer for authentication.
    * It includes the customer ID, machine name, and machine serial number, all of which are used to
    * identify the customer and their device for authentication purposes.
    */
    public class Challenge
    {
        /**
         * @property customerId
         * @brief The unique identifier for the customer.
         */
        public string customerId { get; set; }

        /**
         * @property machineName
         * @brief The name of the customer's machine.
         */
        public string machineName { get; set; }

        /**
         * @property machineSerial
         * @brief The serial number of the customer's machine.
         */
        public string machineSerial { get; set; }
    }

    /**
     * @class ChallengeResponseInfo
     * @brief Represents the response information for a challenge.
     *
     * This class contains the information provided in response to a customer challenge,
     * including the challenge-specific nonce and the associated customer and machine information.
     */
    public class ChallengeResponseInfo : Challenge
    {
        /**
        * @property nonce
        * @brief A random value used to ensure the uniqueness of the response.
        */
        public string nonce { get; set; }
    }

    /**
     * @class ChallengeResponse
     * @brief Represents the response to a challenge, containing the customer's information and status.
     *
     * This class is returned by the licensing system when processing a challenge request. It provides
     * information on the challenge, whether it was successful, and any additional messages.
     */
    public class ChallengeResponse : IResponse
    {
        /**
         * @property challenge
         * @brief The information contained in the challenge.
         */
        public ChallengeResponseInfo challenge { get; set; }

        /**
         * @property message
         * @brief A message providing additional information about the challenge response.
         */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the challenge was successful.
         */
        public bool success { get; set; }
    }

}
