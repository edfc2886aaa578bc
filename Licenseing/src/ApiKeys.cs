namespace Licenseing
{
    /**
     * @file ApiKeys.cs
     * @class ApiKeys
     * @brief Contains the public key used for license validation.
     *
     * This class provides the constant value of the public key used to verify signed licenses.
     */
    public class ApiKeys
    {
        /**
         * @var SIGN_LICENSE_PUBLIC_KEY
         * @brief The public key used to verify the signature of signed licenses.
         */
        public const string SIGN_LICENSE_PUBLIC_KEY = "-----BEGIN PUBLIC KEY-----\r\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEApQ0qK4cAcqVM9Bp9y7ae\r\n" +
            "xVU24CB5dbGAZRdPB+u3sr40RLYRJlM2mrQOhQAAgtXoftfBNrEQj7PV0U5Ejj3D\r\n" +
            "BTTw2gHgOFquysoOvGEyGCQCofCE0H2QusK9oxPgJQW7moc0eVvWdQKlzDAp91vy\r\n" +
            "SoF6gEFP0Uhd42GV2gQAFJIdX6Bb/cl42qKuAhP8p3372EgcobperWbAdPDSzj18\r\n" +
            "dLr76nVPpdjwseDhLcDQwcbCFYRzwwd3LLlcsRS094163x+AmN1BQOCuTDy7j/q+\r\n" +
            "n5GuQZbpbnuLpKYI/wrbDh4MIdoxajQqrYRVDvuff2mjF1boVwSI45+daGLOi59/\r\n" +
            "lwIDAQAB\r\n" +
            "-----END PUBLIC KEY-----\r\n";
    }
}
