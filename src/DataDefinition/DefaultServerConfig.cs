namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Values the server configuration is repaired with. The times are lower bounds as well, and
    /// the success times are not below the failure detection time.
    /// </summary>
    public class DefaultServerConfig
    {
        public const string SERVER_ADDRESS = "127.0.0.1";
        public const int SERVER_PORT = 7676;
        public const string SM_ADDRESS = "127.0.0.1";
        public const int SM_PORT = 8090;
        public const int FAILURE_DETECTION_TIME = 10;
        public const int FAILOVER_SUCCESS_TIME = 30;
        public const int FAILBACK_SUCCESS_TIME = 30;
        // Encrypted with AES256Cipher under HAEnvironment.AES256_CIPHER_KEY, as
        // ChangePasswordFromEncryptedStr stores a password.
        public const string PASSWORD = "nhcql4+qAU1y4kxRdozMVA==";
        public const string LANGUAGE = "English";
        // Component OID of the HA server at the SSM, and the key of its HMAC Authorization header.
        public const string OID_SSM_EVENT = "00A166B244C322D4E5F6";
    }
}
