namespace Licenseing
{
    /**
     * @file Response.cs
     * @class Response
     * @brief Represents a generic response from the licensing system.
     *
     * This class is used to encapsulate the result of a licensing request,
     * indicating whether the request was successful and providing an associated message.
     */
    public class Response : IResponse
    {
        /**
         * @property message
         * @brief A message providing additional information about the response.
         */
        public string message { get; set; }

        /**
         * @property success
         * @brief Indicates whether the request was successful.
         */
        public bool success { get; set; }
    }

}
