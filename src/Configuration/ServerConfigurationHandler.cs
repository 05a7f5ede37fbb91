/*
 * Keeps one in-memory copy of the server settings, loaded from and written back to an XML file at
 * HAEnvironment.SERVER_CONFIGURATION_PATH. The first GetInstance call builds the single instance,
 * whose constructor loads the file and gives any blank or too-small field its DefaultServerConfig
 * value, rewriting the file only if something changed. Callers change fields on the instance and
 * call UpdateConfiguration to persist them, and Validate checks addresses, ports, required strings
 * and the ordering of the time settings. A new password arrives either as AES-encrypted text,
 * which is decrypted, strength-checked and stored re-encrypted, or as a value that is stored as
 * given.
 */
using HAUtility.DataDefinition;
using HAUtility.Encryption;

using System;
using HAUtility.LangLib;
using System.Xml.Serialization;
using System.IO;
using log4net;
using System.Reflection;
using HAUtility.Util;

namespace HAUtility.Configuration
{
    /// <summary>
    /// Server Configuration을 Handling 하기 위한 Class
    /// </summary>
    public class ServerConfigurationHandler : ServerConfigurations
    {
        /// <summary>
        /// Holds the shared instance; it stays null until the first GetInstance call and is
        /// assigned nowhere else.
        /// </summary>
        private static ServerConfigurationHandler _ServerConfigurationHandler = null;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Private, so instances come only from GetInstance; loading and repair run here, so the
        /// instance is filled in before GetInstance returns it.
        /// </summary>
        private ServerConfigurationHandler()
        {
            // Restore Configuration Data
            DataRestoreFromIncorrectData();
        }

        /// <summary>
        /// 클래스 인스턴스를 반환한다.
        /// </summary>
        /// <returns>ServerConfigurationHandler 인스턴스</returns>
        public static ServerConfigurationHandler GetInstance()
        {
            // Lazy creation: the file is read and repaired on the first call, and later calls
            // return the same object.
            if (null == _ServerConfigurationHandler)
            {
                _ServerConfigurationHandler = new ServerConfigurationHandler();
            }

            return _ServerConfigurationHandler;
        }

        /// <summary>
        /// 잘못된 Configuration Data를 복구한다.
        /// </summary>
        private void DataRestoreFromIncorrectData()
        {
            // Set when any field is replaced, so the file is rewritten only when the repair
            // actually changed something.
            bool isDirty = false;
            // Runs without validation, and its result is not checked: if the load fails, the
            // fields keep the values they already had, and the checks below replace any that are
            // blank or too low.
            LoadConfiguration(false);

            if (string.IsNullOrEmpty(this.ServerAddress) == true)
            {
                this.ServerAddress = DefaultServerConfig.SERVER_ADDRESS;
                isDirty = true;
            }

            // Only zero or negative ports are replaced here; a port above 65535 is kept and is
            // left for Validate to reject.
            if (this.ServerPort <= 0)
            {
                this.ServerPort = DefaultServerConfig.SERVER_PORT;
                isDirty = true;
            }

            if (string.IsNullOrEmpty(this.SMAddress) == true)
            {
                this.SMAddress = DefaultServerConfig.SM_ADDRESS;
                isDirty = true;
            }

            if (this.SMPort <= 0)
            {
                this.SMPort = DefaultServerConfig.SM_PORT;
                isDirty = true;
            }

            // Raises the time to its floor; for example, with a floor of 5, a stored 3 becomes 5
            // and marks the data dirty, while a stored 7 is kept.
            if (FailureDetectionTime < DefaultServerConfig.FAILURE_DETECTION_TIME)
            {
                FailureDetectionTime = DefaultServerConfig.FAILURE_DETECTION_TIME;
                isDirty = true;
            }

            // Compared only with its own default, not with FailureDetectionTime, so repaired times
            // can still fail the ordering rule in Validate.
            if (FailoverSuccessTime < DefaultServerConfig.FAILOVER_SUCCESS_TIME)
            {
                this.FailoverSuccessTime = DefaultServerConfig.FAILOVER_SUCCESS_TIME;
                isDirty = true;
            }
            
            if (FailbackSuccessTime < DefaultServerConfig.FAILBACK_SUCCESS_TIME)
            {              
                this.FailbackSuccessTime = DefaultServerConfig.FAILBACK_SUCCESS_TIME;
                isDirty = true;
            }

            // An empty password takes the default directly, without CheckPasswordCondition or
            // encryption on this path.
            if (string.IsNullOrEmpty(this.Password) == true)
            {
                this.Password = DefaultServerConfig.PASSWORD;
                isDirty = true;
            }

            if (string.IsNullOrEmpty(this.Language) == true)
            {
                this.Language = DefaultServerConfig.LANGUAGE;
                isDirty = true;
            }

            if (isDirty == true)
            {
                // Saved with validation off, so the repaired data is written even if other fields,
                // such as an empty NetworkCard, would fail Validate.
                this.UpdateConfiguration(false);
            }
        }

        /// <summary>
        /// Encryption을 Decodeing 과정에서 &amp;#13; 를 제거한다.
        /// </summary>
        /// <param name="str">Encryption String</param>
        /// <returns>Garbage 문자가 제게된 String</returns>
        public string RemoveGarbageString(string str)
        {
            // Removes every occurrence of the literal entity text; a null argument throws, because
            // Replace is called on it.
            return str.Replace("&#13;","");
        }

        /// <summary>
        /// Password을 암호화된 Password로 변경하며, Password 조건 체크를 한다.
        /// </summary>
        /// <param name="encryptedPassword">암호화된 Password</param>
        /// <returns>변경에 대한 결과를 반환</returns>
        public ERROR_CODE ChangePasswordFromEncryptedStr(string encryptedPassword)
        {
            // The encrypted text may arrive with "&#13;" entities embedded, which must be stripped
            // before AES decryption. The plain password is re-encrypted with the same key before
            // it is stored, so Password never holds plain text after this path.
            string decryptPassword = AES256Cipher.Decrypt(RemoveGarbageString(encryptedPassword), HAEnvironment.AES256_CIPHER_KEY);
            // The strength check runs on the decrypted plain text, not on the encrypted form.
            ERROR_CODE err = this.CheckPasswordCondition(decryptPassword);
            // The password is stored on success or on any code from ERROR_2002 through ERROR_2005;
            // any other check result leaves Password and the file unchanged.
            if (err == ERROR_CODE.ERROR_0000 || (err >= ERROR_CODE.ERROR_2002 && err <= ERROR_CODE.ERROR_2005))
            {
                this.Password = AES256Cipher.Encrypt(decryptPassword, HAEnvironment.AES256_CIPHER_KEY);

                // If the first write fails, one more write is tried, and its code becomes the
                // return value; if the first write succeeds, err keeps the check result, so a
                // caller can get a 2002–2005 code even though the password was saved.
                ERROR_CODE sendToClientErr = this.UpdateConfiguration(false);
                if ((ERROR_CODE.ERROR_0000 != sendToClientErr))
                {
                    err = this.UpdateConfiguration(false);
                }
            }
            return err;
        }

        /// <summary>
        /// Password을 변경한다.
        /// </summary>
        /// <param name="newPassword">새로운 Password</param>
        /// <returns>변경에 대한 결과를 반환</returns>
        public ERROR_CODE ChangePassword(string newPassword)
        {
            // No strength check or encryption happens here; the value is stored exactly as given
            // and written without validation.
            this.Password = newPassword;
            return this.UpdateConfiguration(false);
        }

        /// <summary>
        /// Password가 조건에 맞는지?? 확인한다.
        /// </summary>
        /// <param name="password">Password</param>
        /// <returns>Password 결과를 반환 / OK(ERROR_0000)</returns>
        public ERROR_CODE CheckPasswordCondition(string password)
        {
            // Starts as success, so a strength value that no case lists falls through the default
            // branch and returns ERROR_0000.
            ERROR_CODE err = ERROR_CODE.ERROR_0000;

            SecurityManager.PasswordStrength res = SecurityManager.CheckPasswordStrength(password);

            switch (res)
            {
                case SecurityManager.PasswordStrength.Blank:
                    err = ERROR_CODE.ERROR_0041;
                    break;
                case SecurityManager.PasswordStrength.LengthUnderEight:
                    err = ERROR_CODE.ERROR_0037;
                    break;
                // NoNumbers and NoLetters map to the same code, so the caller cannot tell which
                // one failed.
                case SecurityManager.PasswordStrength.NoNumbers:
                    err = ERROR_CODE.ERROR_0039;
                    break;
                case SecurityManager.PasswordStrength.NoLetters:
                    err = ERROR_CODE.ERROR_0039;
                    break;
                case SecurityManager.PasswordStrength.LengthUnderTenAndNoSymbols:
                    err = ERROR_CODE.ERROR_0047;
                    break;
                case SecurityManager.PasswordStrength.NormalSecurity:
                    err = ERROR_CODE.ERROR_0000;
                    break;
                case SecurityManager.PasswordStrength.RepeatedValue:
                    err = ERROR_CODE.ERROR_1000;
                    break;
                case SecurityManager.PasswordStrength.ConsecutiveValue:
                    err = ERROR_CODE.ERROR_1001;
                    break;
                case SecurityManager.PasswordStrength.ConsecutiveKeboard:
                    err = ERROR_CODE.ERROR_1002;
                    break;
                case SecurityManager.PasswordStrength.IterativePatterns:
                    err = ERROR_CODE.ERROR_1003;
                    break;
                case SecurityManager.PasswordStrength.NeighboringKeys:
                    err = ERROR_CODE.ERROR_1004;
                    break;
                case SecurityManager.PasswordStrength.ContainBadPassword:
                    err = ERROR_CODE.ERROR_1005;
                    break;
                case SecurityManager.PasswordStrength.HighSecurity:
                    err = ERROR_CODE.ERROR_0000;
                    break;
                case SecurityManager.PasswordStrength.MaxLengthOver:
                    err = ERROR_CODE.ERROR_0038;
                    break;
                default:
                    break;
            }

            return err;
        }

        /// <summary>
        /// Lower-cases the text first so upper-case letters also count; returns true at the first
        /// ASCII letter, and false for an empty string.
        /// </summary>
        private bool ContainEnglish(string str)
        {
            str = str.ToLower();
            char[] charArry = str.ToCharArray();
            for (int i = 0, nLength = charArry.Length; i < nLength; i++)
            {
                if (charArry[i] >= 'a' && charArry[i] <= 'z')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches only the ASCII digits '0' to '9'; other Unicode digits do not count.
        /// </summary>
        private bool ContainNumber(string str)
        {
            char[] charArry = str.ToCharArray();
            for (int i = 0, nLength = charArry.Length; i < nLength; i++)
            {
                if (charArry[i] >= '0' && charArry[i] <= '9')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for any character that is not an ASCII letter, so digits, spaces, symbols and
        /// non-ASCII letters all count; "abc1" returns true at '1'.
        /// </summary>
        private bool ContainOther(string str)
        {
            char[] charArry = str.ToCharArray();
            for (int i = 0, nLength = charArry.Length; i < nLength; i++)
            {
                if (charArry[i] < 'A' 
                  || (charArry[i] > 'Z' && charArry[i] < 'a')
                  || charArry[i] > 'z')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Config 데이타를 갱신한다.
        /// </summary>
        /// <param name="validation">Data Validation을 할것인지? </param>
        /// <returns></returns>
        public ERROR_CODE UpdateConfiguration(bool validation)
        {
            ERROR_CODE err = ERROR_CODE.ERROR_0000;

            FileStream fileStream = null;
            ServerConfigurations cursConfig = null;
            XmlSerializer serializer = null;

            try
            {
                // Validation runs before the file is touched, so an ERROR_0028 result leaves the
                // existing file as it was; the finally block still runs and applies the language.
                if (validation == true)
                {
                    // Validation을 한다
                    if (Validate() == false)
                    {
                        return ERROR_CODE.ERROR_0028;
                    }
                }

                // 기존 파일을 삭제한다
                System.IO.File.Delete(HAEnvironment.SERVER_CONFIGURATION_PATH);

                // The file is deleted before this open because OpenOrCreate does not truncate, so
                // a shorter XML written over an old file would keep its trailing bytes; if
                // serialization throws after the delete, the file is missing or partly written and
                // ERROR_0026 is returned.
                fileStream = new FileStream(HAEnvironment.SERVER_CONFIGURATION_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                // The clone is the snapshot that is both serialized and logged below.
                cursConfig = (ServerConfigurations)this.Clone();

                // xml Seria - xml형식으로 파일이 저장된다
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(ServerConfigurations));
                serializer.Serialize(fileStream, cursConfig);

                // The password is masked in the debug log, while every other field is written out
                // as saved.
                log.Debug(string.Format("[ServerConfigurationHandler] UpdateConfiguration : Update Config Result\r\n                    ServerAddress = {0}\r\n                    ServerPort = {1} \r\n                    SMAddress =  {2}\r\n                    SMPort =  {3}\r\n                    FailureDetectionTime =  {4}\r\n                    FailoverSuccessTime =  {5}\r\n                    FailbackSuccessTime =  {6}\r\n                    NetworkCard = {7}\r\n                    NetworkCardMAC = {8}\r\n                    Password = {9}\r\n                    IsHAServerEnable = {10}\r\n                    Language = {11}",
                                                     cursConfig.ServerAddress,
                                                     cursConfig.ServerPort,
                                                     cursConfig.SMAddress,
                                                     cursConfig.SMPort,
                                                     cursConfig.FailureDetectionTime,
                                                     cursConfig.FailoverSuccessTime,
                                                     cursConfig.FailbackSuccessTime,
                                                     cursConfig.NetworkCard,
                                                     cursConfig.NetworkCardMAC,
                                                     "********",
                                                     cursConfig.IsHAServerEnable,
                                                     cursConfig.Language));
            }
            catch (Exception ex)
            {
                // Any exception, from the delete, the open or the serializer, is reduced to
                // ERROR_0026, and only its message is logged.
                log.Error(String.Format("[ServerConfigurationHandler] UpdateConfiguration : Exception - {0}", ex.Message));
                err = ERROR_CODE.ERROR_0026;
            }
            finally
            {
                // Applied in finally, so the UI language switches to this.Language even when the
                // write failed or validation returned early; the comparison ignores case.
                if (String.Compare(LangManager.GetCurrnetLanguage(), this.Language, true) != 0)
                {
                    LangManager.SetLanguage(this.Language);
                }

                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
                if (cursConfig != null)
                {
                    cursConfig = null;
                }
                if (serializer != null)
                {
                    serializer = null;
                }
            }
            return err;
        }

        /// <summary>
        /// Config 데이타를 로딩한다.
        /// </summary>
        /// <param name="validation">Data Validation을 할것인지? </param>
        /// <returns></returns>
        public ERROR_CODE LoadConfiguration(bool validation)
        {
            ServerConfigurations cursConfig = null;
            FileStream fileStream = null;
            XmlSerializer serializer = null;
            ERROR_CODE err = ERROR_CODE.ERROR_0000;

            try
            {// 파일을 기반으로하여 ServerConfigurations Instace를 만들어 로딩한다

                serializer = new XmlSerializer(typeof(ServerConfigurations));
                // OpenOrCreate makes an empty file when none exists; XmlSerializer throws on an
                // empty stream, so a missing file gives ERROR_0026, leaves the fields unchanged
                // and leaves an empty file on disk.
                fileStream = new FileStream(HAEnvironment.SERVER_CONFIGURATION_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                cursConfig = ((ServerConfigurations)serializer.Deserialize(fileStream));

                // A null result from the deserializer resets the fields to defaults and returns
                // ERROR_0027 without saving them.
                if (cursConfig != null)
                {
                    SetConfigData(cursConfig);

                    // Validate runs on every successful load but affects the result only when
                    // validation is true; the loaded values stay on the instance even when
                    // ERROR_0028 is returned.
                    bool res = this.Validate();

                    if ((true == validation) && (false == res))
                    {
                        log.Debug(string.Format("[ClientConfigurationHandler] LoadConfiguration : Not Ok.. - {0}", res));
                        err = ERROR_CODE.ERROR_0028;
                    }

                }
                else
                {
                    this.SetDefaultConfigData();

                    log.Error("[ServerConfigurationHandler] LoadConfiguration : configurations file is null, set default");

                    err = ERROR_CODE.ERROR_0027;
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("[ServerConfigurationHandler] LoadConfiguration : Exception - {0}", ex.Message));
                err = ERROR_CODE.ERROR_0026;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
                if (cursConfig != null)
                {
                    cursConfig = null;
                }
                if (serializer != null)
                {
                    serializer = null;
                }

                // Forces a full garbage collection after every load, whether it succeeded or
                // failed.
                System.GC.Collect();
            }

            return err;
        }

        /// <summary>
        /// 데이터의 Validation Checking
        /// </summary>
        /// <returns>OK(True) / NG(False)</returns>
        public bool Validate()
        {
            // Both addresses must be dotted IPv4 text; see ValidateIP4Address for what is
            // accepted.
            if (!ValidateIP4Address(this.ServerAddress)
                || !ValidateIP4Address(this.SMAddress))
            {
                return false;
            }

            // Rejects a port of 0 or above 65535; for example, 70000 fails here.
            if (this.ServerPort == 0 || this.SMPort == 0
                || this.ServerPort > 65535 || this.SMPort > 65535)
            {
                return false;
            }

            // NetworkCard is required here, but the constructor's repair never fills it, so a file
            // without one fails this check.
            if (string.IsNullOrEmpty(this.NetworkCard)
                || string.IsNullOrEmpty(this.Password))
            {
                return false;
            }

            if (FailureDetectionTime < DefaultServerConfig.FAILURE_DETECTION_TIME)
            {
                return false;
            }

            // Each success time must be at least the detection time; for example, a detection time
            // of 10 with a failover time of 8 fails, while 10 and 10 passes.
            if (FailoverSuccessTime < this.FailureDetectionTime)
            {
                return false;
            }

            if (this.FailbackSuccessTime < this.FailureDetectionTime)
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.Language))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 IP 주소의 유효성 검증
        /// </summary>
        private bool ValidateIP4Address(String address)
        {
            if (!string.IsNullOrEmpty(address))
            {
                // Needs exactly four parts, so "1.2.3" fails and "1..2.3" fails at parsing because
                // its empty part is not a number.
                string[] parts = address.Split('.');
                if (parts.Length != 4)
                {
                    return false;
                }

                foreach (var item in parts)
                {
                    byte result = 0;
                    if (!byte.TryParse(item, out result))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
