namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Values a client configuration starts from; the network cards stay empty until the user
    /// picks them.
    /// </summary>
    public class DefaultClientConfig
    {
        public const string CLIENT_ADDRESS = "127.0.0.1";
        public const string TARGET_ADDRESS = "";
        public const string TARGET_SUBNET = "255.255.255.0";
        public const string SERVER_ADDRESS = "127.0.0.1";
        public const int SERVER_PORT = 7676;
        public const bool HA_CLIENT_ACTIVE_MODE = false;
        public const bool HA_CLIENT_ENABLE = false;
        public const string CLIENT_NETWORK_CARD = "";
        public const string TARGET_NETWORK_CARD = "";
        public const int iHA_START_TIMEOUT = 60;
        public const string LANGUAGE = "English";
    }
}
