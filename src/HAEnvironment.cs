using System;
using System.IO;

namespace HAUtility
{
    /// <summary>
    /// Paths, separators and keys shared by every HA program. Every file lives in the folder of the
    /// running program, so the settings of one machine never point at another.
    /// </summary>
    public class HAEnvironment
    {
        public static readonly string HA_HOME_PATH = AppDomain.CurrentDomain.BaseDirectory;

        public static readonly string CLIENT_CONFIGURATION_FILE_NAME = "HAClient.ini";
        public static readonly string CLIENT_CONFIGURATION_PATH = Path.Combine(HA_HOME_PATH, CLIENT_CONFIGURATION_FILE_NAME);
        public static readonly string SERVER_CONFIGURATION_PATH = Path.Combine(HA_HOME_PATH, "HAServer.ini");
        public static readonly string RECOVERY_CONFIGURATION_PATH = Path.Combine(HA_HOME_PATH, "HARecovery.ini");
        public static readonly string FILE_INTERFACE_FOLDER_PATH = Path.Combine(HA_HOME_PATH, "FileInterface");
        public static readonly string LANG_CONFIGURATION_PATH_X64 = Path.Combine(HA_HOME_PATH, "LangConfig_x64.ini");
        public static readonly string LANG_CONFIGURATION_PATH_X86 = Path.Combine(HA_HOME_PATH, "LangConfig_x86.ini");

        // Joins the two targets (cards, addresses, subnets) of one setting.
        public static readonly string DELIMITER = "|";
        // Separates several addresses inside one target.
        public static readonly string DELIMITER_IP_ADDRESS = ",";

        // 32 ASCII characters: a 256-bit AES key.
        public static readonly string AES256_CIPHER_KEY = "Ha2UtilityCipherKeyForAes256Pair";
        // The Redis password, encrypted with AES256Cipher under AES256_CIPHER_KEY.
        public static readonly string REDIS_PASSWORD = "ISq5Pc0yNu/w4LIs61llcnMs1tFEqNmyZFoa5VgRN7o=";

        public static readonly int MODULE_CHANGE_STATUS_TIMEOUT_MAX_COUNT = 10;
    }
}
