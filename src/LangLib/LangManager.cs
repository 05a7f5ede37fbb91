using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using System.Windows.Forms;
using HAUtility.DataDefinition;
using HAUtility.LangLib;


namespace HAUtility.LangLib
{
    /// <summary>
    /// Static state: holds the current language and passes it to MultilingualOperation.
    /// </summary>
    public class LangManager
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static string currentLanguage = null;

        public static string GetCurrnetLanguage()
        {
            return currentLanguage;
        }

        public static void SetLanguage(string language)
        {
            // Null or empty input falls back to the default only when no language has been set
            // yet. Otherwise the current language is kept.
            if (string.IsNullOrEmpty(language))
            {
                if (string.IsNullOrEmpty(currentLanguage))
                    language = DefaultClientConfig.LANGUAGE;
                else
                    return;
            }

            // The comparison ignores case. A null currentLanguage never equals a non-empty name,
            // so the first call always applies.
            if (string.Compare(currentLanguage, language, true) == 0)
                return;

            // MultilingualOperation is updated before currentLanguage, so if its setter throws,
            // currentLanguage still names the old language.
            MultilingualOperation.Language = language;
            currentLanguage = language;
        }

        public static string BytesToString(byte[] bytes)
        {
            // On .NET Framework, Encoding.Default is the system ANSI code page, so the result
            // depends on the machine's locale.
            return System.Text.Encoding.Default.GetString(bytes);
        }

        public static string TransLanguage(int haLanguageKey)
        {
            return GetTransText(haLanguageKey);
        }

        public static string GetTransText(int textID)
        {
            // Texts requested before any SetLanguage call come in the default language. Both
            // values are reset together, so an empty currentLanguage also overrides a language set
            // on MultilingualOperation directly.
            if (string.IsNullOrEmpty(MultilingualOperation.Language) || string.IsNullOrEmpty(currentLanguage))
            {
                MultilingualOperation.Language = DefaultClientConfig.LANGUAGE;
                currentLanguage = DefaultClientConfig.LANGUAGE;
            }

            return MultilingualOperation.GetText(textID);
        }

        private static string RetrieveNiwInfoPath()
        {
            string path;
            // The choice follows the OS bitness, not the process bitness.
            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    // Only the first line of the configuration file is used. An empty file yields
                    // null, and that null is returned; only an exception, such as a missing file,
                    // picks the fixed path.
                    path = File.ReadLines(HAEnvironment.LANG_CONFIGURATION_PATH_X64).FirstOrDefault();
                }
                catch (Exception)
                {
                    path = "C:\\Program Files (x86)\\Fensafen\\Recording Server\\Config\\MSInfo.ini";
                }
            }
            else
            {
                try
                {
                    path = File.ReadLines(HAEnvironment.LANG_CONFIGURATION_PATH_X86).FirstOrDefault();
                }
                catch (Exception)
                {
                    path = "C:\\Program Files\\Fensafen\\Recording Server\\Config\\MSInfo.ini";
                }
            }
            return path;
        }

        private static string RetrieveMSInfoPath()
        {
            string path;
            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    path = File.ReadLines(HAEnvironment.LANG_CONFIGURATION_PATH_X64).FirstOrDefault();
                }
                catch (Exception)
                {
                    path = "C:\\Program Files (x86)\\Fensafen\\MediaServer\\Config\\MSInfo.ini";
                }
            }
            else
            {
                try
                {
                    path = File.ReadLines(HAEnvironment.LANG_CONFIGURATION_PATH_X86).FirstOrDefault();
                }
                catch (Exception)
                {
                    path = "C:\\Program Files (x86)\\Fensafen\\MediaServer\\Config\\MSInfo.ini";
                }
            }
            return path;
        }

        /// <summary>
        /// Values are text IDs for GetTransText, and names sharing a value show the same text. For
        /// a shared value, Enum.ToString may return any of its names.
        /// </summary>
        public enum HALanguage
        {
            /// <summary>
            /// Default language : English
            /// </summary>
            SETUP = 207, //APPLY (OX11)
            STOPPED = 212,//Monitoring Server Stop  || "Monitoring server discontinued" (OX11)
            STARTED = 213,//Monitoring Server Ready  || "Monitoring server closed" (OX11)

            APPLY = 222, //222	||ERROR				||Apply||		(OX11)
            CLOSE = 223, //223	||ERROR				||Close||		(OX11)
            ERROR = 224, //224	|||ERROR			||	||Error||		(OX11)

            OK = 507,//507 || MESSAGEBOX ||		||OK||

            //307 | PassWordChanger | Panel_1 | Check | ("Please check your password again")
            //104 | HAConfigurator | Panel_Password | ("Password is not correct")
            //638 | PasswordChanger | Panel_8 | <value> | ("No change")

            //323 | PassWordChanger | Panel_1 | NewPassword | ("New Password")
            //324 | PassWordChanger | Panel_1 | NewPasswordConfirm | Confirm New Password
            //325 | PassWordChanger | Panel_4 | ChangePasswordButton | ("Change Password")


            NEW_PASSWORD=323  ,//("New Password")
            NEW_PASSWORD_CONFIRM=324 ,//Confirm New Password
            CHANGE_PASSWORD=325 ,//("Change Password")


            PASSWORD_INPUT_ERROR_INCORRECT = 104,   //Password is not correct
            PASSWORD_INPUT_ERROR_NEW_PASSWORD_NOT_MATCHED=117, // ("New passwords do not match")
            PASSWORD_INPUT_ERROR_MAX_LENGTH=465, // ("The password can be up to 14 characters")
            PASSWORD_INPUT_ERROR_NOT_CHANGED=638, // ("No change")            

            SERVER_IP   = 856,       //"IPOS Server IP"
            SERVER_PORT = 857,       //"IPOS Server PORT"
            CLIENT_MODE = 858,       //"Other NVR Mode"
            CLIENT_IP   = 859,        //"This NVR IP"
            TARGET_IP  = 860,     //"Other NVR IP"
            
            REGISTER = 519, //REGISTER//Registered
            UNREGISTER = 319, //UNREGISTER//Unregistered
            SSM_SM_IP = 863, //Server Management IP"
            SSM_SM_PORT = 864,// "Server Management Port"
            ALREADY_PROGRAM_RUNNING = 865 ,// "Already a program runnung" (OX11)
            HA_CLIENT_CONFIGURATION = 866 ,//"Internet Media Configuration"(OX11)
            HA_SERVER_CONFIGURATION = 867 ,//"WebcamXOS Configuration" (OX11)
            ACTIVE = 868 , //"Active"
            STANDBY = 869 , //"Standby"
            RECORD_SERVICE_STATUS = 870 , //"Internet Media Status"
            READY = 871, //"Ready"
            FAKE_ACTIVE = 872,//"Fake Active"
            CLIENT_NETWORK_CARD = 873,//"Other NVR NetworkCard"
            TARGET_NETWORK_CARD = 874,//"This NVR NetworkCard"
            REGISTER_REQUESTED = 875,// "WebcamXOS Registration Requested"
            UNREGISTER_REQUESTED = 876,// "WebcamXOS Removal Requested"
            REGISTERATION_FAILED_CONNECTION_TIME_OUT = 877 ,//   "Registration failed : Connection time out!"
            CHECK_THE_FIELDS = 878,//Make sure all fields are correctly filled in.

            //218 | Config | Panel_9 | LabelHA | ("Connection between NVR and Web Service is")
            //207 | Config | Panel_9 | CreateHASetting | ("Change Web Service Configuration")

            //214 | Log | e_test_MessagBox | ("Enable WebcamXOS 2 service?(System will be booted)")
            //215 | Log | e_test_MessagBox_2 | (Disable WebcamXOS 2 service?(System will be booted)")
            HA_DISABLE=215,    //"Disable WebcamXOS 2 service?(System will be booted)"
            HA_ENABLE=214,     //"Enable WebcamXOS 2 service?(System will be booted)"
            //223 | Log | e_test_Close | ("Close?")


            //224 | Config | Panel_5 | ErrorInStart | ("Error in start")
            //224 | Config | Panel_5 | StopError | ("Error in stop")
            //224 | Config | Panel_6 | SoftError | ("Error in Refresh")
            //224 | Config | Panel_6 | ConfigError | ("Error in Conf")
            //224 | Config | Panel_6 | AvailableSaveError | ("Error in avilable save")
            //224 | Config | Panel_6 | SaveError | ("Error in save")

            ERROR_SERVER_TIMEOUT=224,//Server Timeout
            ERROR_SERVER_NOT_RESPONSE=224,//Not Response Failure
            ERROR_ADD_IP_FAIL=224,//IP Add Failure
            ERROR_REMOVE_IP_FAIL=224,//IP Remove Failure

            /// <summary>
            /// This name and PASSWORD_CHANGE_OK both reuse 507, the same ID as OK.
            /// </summary>
            CAUTION_WRITE_TARGET_IP = 507, //"This configuration is already configured. \nPlease set different configuration."

            PASSWORD_CHANGE_OK               = 507, //MESSAGEBOX//||| ("The password has been successfully changed.")
            PASSWORD_CHANGE_ERROR            = 224, //ERROR    //||| ("Error in password modification")
        }
    }
}
