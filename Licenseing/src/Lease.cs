namespace Licenseing
{
	/**
	 * @file Lease.cs
	 * @class Lease, ReleaseOrRenew, ReleaseResponse, HeartbeatResponse
	 * @brief Manages the lease of licensed instances, and responses.
	 *
	 * This file defines classes that handle lease creation, renewal, release, and heartbeat messages to manage license usage.
	 */

    /**
	 * @class Lease
	 * @brief Represents a license lease with relevant information.
	 *
	 * This class contains information related to a specific lease, including lease ID,
	 * expiration times, and related application and customer details.
	 */
	public class Lease
    {
		/**
		 * @property appName
		 * @brief The name of the application associated with the lease.
		 */
		public string appName { get; set; }

		/**
		 * @property customerId
		 * @brief The customer ID associated with the lease.
		 */
		public string customerId { get; set; }

		/**
		 * @property expiry
		 * @brief The expiration time of the license.
		 */
		public string expiry { get; set; }

		/**
		 * @property features
		 * @brief The features enabled by the license.
		 */
		public string[] features { get; set; }

		/**
		 * @property heartbeatMinutes
		 * @brief The interval, in minutes, between heartbeat messages to the server.
		 */
		public int heartbeatMinutes { get; set; }

		/**
		 * @property issuedOn
		 * @brief The date on which the license was issued.
		 */
		public string issuedOn { get; set; }

		/**
		 * @property leaseId
		 * @brief The unique identifier for the lease.
		 */
		public string leaseId { get; set; }

		/**
		 * @property leaseExpiry
		 * @brief The expiration time of the lease.
		 */
		public string leaseExpiry { get; set; }

		/**
		 * @property key
		 * @brief The license key associated with the lease.
		 */
		public string key { get; set; }

		/**
		 * @property machineSerial
		 * @brief The machine serial number for the lease.
		 */
		public string machineSerial { get; set; }

		/**
		 * @property type
		 * @brief The type of license (e.g., trial, commercial).
		 */
		public string type { get; set; }
	}

    /**
     * @class ReleaseOrRenew
     * @brief Represents a request to release or renew a lease.
     *
     * This class contains the lease ID for releasing or renewing a leased license.
     */
    public class ReleaseOrRenew
    {
        /**
        * @property leaseId
        * @brief The unique identifier for the lease being renewed or released.
        */
        public string leaseId { get; set; }
    }

    /**
     * @class ReleaseResponse
     * @brief Represents the response after releasing a lease.
     *
     * This class implements `IResponse` and indicates whether the lease
     * release was successful, as well as any message related to the action.
     */
    public class ReleaseResponse : IResponse
    {
        /**
        * @property message
        * @brief A message providing additional information about the result.
        */
        public string message { get; set; }

        /**
        * @property success
        * @brief Indicates whether the lease was successfully released.
        */
        public bool success { get; set; }
    }

    /**
    * @class HeartbeatResponse
    * @brief Represents the response to a heartbeat request.
    *
    * This class contains the result of a heartbeat ping, including the signed license
    * and information about the lease's expiration.
    */
    public class HeartbeatResponse : IResponse
    {
        /**
        * @property signedLicense
        * @brief The signed license received from the server in response to the heartbeat.
        */
        public LicenseFixedResponse signedLicense { get; set; }

        /**
        * @property newLeaseExpiry
        * @brief The new expiration time for the lease after the heartbeat.
        */
        public string newLeaseExpiry { get; set; }

        /**
         * @property message
         * @brief A message providing additional information about the heartbeat response.
         */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the heartbeat was successful.
         */
        public bool success { get; set; }
    }
}
