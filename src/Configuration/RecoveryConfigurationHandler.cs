/*
 * Keeps one lazily created recovery configuration object whose inherited fields are read from and
 * written to the XML file at HAEnvironment.RECOVERY_CONFIGURATION_PATH. On first creation it runs
 * Load(false), resets any out-of-range or empty field from DefaultRecoveryConfig, and calls
 * Update(false) to rewrite the file only if something was reset. Load and Update report results as
 * ERROR_CODE values instead of throwing: ERROR_0000 on success, ERROR_0026 on an exception,
 * ERROR_0028 on failed validation and ERROR_0027 when deserialization yields null. Validate checks
 * the same ranges as the repair step.
 */
using System;

using HAUtility.DataDefinition;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace HAUtility.Configuration
{
    /// <summary>
    /// Loading copies values into this object's inherited fields, and saving serializes a clone of
    /// it.
    /// </summary>
    public class RecoveryConfigurationHandler : RecoveryConfigurations
    {
        /// <summary>
        /// Set on the first GetInstance call and returned by every later call.
        /// </summary>
        private static RecoveryConfigurationHandler _RecoveryConfigurationHandler;
        private readonly log4net.ILog LOG = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private RecoveryConfigurationHandler()
        {
            DataRestoreFromIncorrectData();
        }
        /// <summary>
        /// Only the first call reads the file and may rewrite it; later calls do not reload from
        /// disk.
        /// </summary>
        public static RecoveryConfigurationHandler GetInstance()
        {
            if (_RecoveryConfigurationHandler == null)
            {
                _RecoveryConfigurationHandler = new RecoveryConfigurationHandler();
            }
            return _RecoveryConfigurationHandler;
        }

        /// <summary>
        /// 설정 파일에 명시된 값이 비정상일때 기본이 설정값으로 복구
        /// </summary>
        private void DataRestoreFromIncorrectData()
        {
            bool isRestored = false;
            // The returned error code is ignored, so after a failed load the checks below repair
            // whatever values the fields hold.
            Load(false);

            // Accepted range is 10 to 600 inclusive; for example, 5 or 601 is replaced with the
            // default.
            if (SCHEDULER_CYCLE < 10 || 600 < SCHEDULER_CYCLE)
            {
                SCHEDULER_CYCLE = DefaultRecoveryConfig.SCHEDULER_CYCLE;
                isRestored = true;
            }
            // The lower bound is exclusive: 1000 is replaced and 1001 is kept; 10000 is kept and
            // 10001 is replaced.
            if (MIN_HARD_SPACE <= 1000L || 10000L < MIN_HARD_SPACE)
            {
                MIN_HARD_SPACE = DefaultRecoveryConfig.MIN_HARD_SPACE;
                isRestored = true;
            }
            // Null and empty strings are both treated as missing.
            if (string.IsNullOrEmpty(RECFILE_EXTENSION))
            {
                RECFILE_EXTENSION = DefaultRecoveryConfig.RECFILE_EXTENSION;
                isRestored = true;
            }
            if (string.IsNullOrEmpty(RECVERY_FOLDER_NAME))
            {
                RECVERY_FOLDER_NAME = DefaultRecoveryConfig.RECVERY_FOLDER_NAME;
                isRestored = true;
            }
            if (string.IsNullOrEmpty(RECID))
            {
                RECID = DefaultRecoveryConfig.RECID;
                isRestored = true;
            }

            // The file is rewritten only when a value was replaced, and validation is skipped
            // because the values were just repaired.
            if (isRestored)
            {
                Update(false);
            }
        }

        /// <summary>
        /// With validation true and invalid values, nothing is written and ERROR_0028 is returned.
        /// </summary>
        public ERROR_CODE Update(bool validation)
        {
            ERROR_CODE error = ERROR_CODE.ERROR_0000;

            FileStream fs = null;
            RecoveryConfigurations serializedData = null;
            XmlSerializer serializer = null;
            try
            {
                if (validation && !Validate())
                {                    
                    error = ERROR_CODE.ERROR_0028;
                }
                else
                {
                    // FileMode.OpenOrCreate does not truncate, so deleting first keeps a shorter
                    // XML from leaving old bytes after its end.
                    File.Delete(HAEnvironment.RECOVERY_CONFIGURATION_PATH);
                    fs = new FileStream(HAEnvironment.RECOVERY_CONFIGURATION_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    serializedData = (RecoveryConfigurations)this.Clone();
                    // Uses the same serializer type that Load deserializes with, so a saved file
                    // can be read back.
                    serializer = new XmlSerializer(typeof(RecoveryConfigurations));
                    serializer.Serialize(fs, serializedData);
                }
            }
            catch (Exception ex)
            {
                // Any failure while deleting, opening or serializing ends here and returns
                // ERROR_0026.
                LOG.Error(string.Format("[RecoveryConfigurationHandler] UpdateConfiguration : Exception - {0}", ex.Message));
                error = ERROR_CODE.ERROR_0026;
            }
            finally
            {
                if (fs != null) { fs.Dispose(); }
                if (serializedData != null) { serializedData = null; }
                if (serializer != null) { serializer = null; }
            }

            return error;
        }

        /// <summary>
        /// Invalid values are still copied into the fields; validation only changes the return code
        /// when validation is true.
        /// </summary>
        public ERROR_CODE Load(bool validation)
        {

            RecoveryConfigurations serializedData = null;
            FileStream fs = null;
            XmlSerializer serializer = null;
            ERROR_CODE error = ERROR_CODE.ERROR_0000;
            try
            {
                serializer = new XmlSerializer(typeof(RecoveryConfigurations));
                // A missing file is created empty, and deserializing an empty stream throws, so
                // that case returns ERROR_0026.
                fs = new FileStream(HAEnvironment.RECOVERY_CONFIGURATION_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                serializedData = (RecoveryConfigurations)serializer.Deserialize(fs);
                if (serializedData != null)
                {
                    SetConfigData(serializedData);
                    bool result = Validate();
                    if (validation && !result)
                    {
                        LOG.Debug(string.Format("[RecoveryConfigurationHandler] LoadConfiguration : Not Ok.. - {0}", result));
                        error = ERROR_CODE.ERROR_0028;
                    }
                }
                else
                {
                    // A null result falls back to defaults and returns ERROR_0027.
                    SetDefaultConfigData();
                    LOG.Error("[RecoveryConfigurationHandler] LoadConfiguration : configurations file is null, set default");
                    error = ERROR_CODE.ERROR_0027;
                }
            }
            catch (Exception ex)
            {
                LOG.Error(string.Format("[RecoveryConfigurationHandler] LoadConfiguration : Exception - {0}", ex.Message));
                error = ERROR_CODE.ERROR_0026;
            }
            finally
            {
                if(fs != null) { fs.Dispose(); }
                if(serializedData != null) { serializedData = null; }
                if(serializer != null) { serializer = null; }
                GC.Collect();
            }

            return error;
        }




        /// <summary>
        /// Stops at the first failing check and uses the same bounds as
        /// DataRestoreFromIncorrectData.
        /// </summary>
        private bool Validate()
        {
            if (SCHEDULER_CYCLE < 10 || 600 < SCHEDULER_CYCLE)
            {
                return false;
            }
            if (1000L >= MIN_HARD_SPACE || 10000L < MIN_HARD_SPACE)
            {
                return false;
            }
            if (string.IsNullOrEmpty(RECFILE_EXTENSION))
            {
                return false;
            }
            if (string.IsNullOrEmpty(RECVERY_FOLDER_NAME))
            {
                return false;
            }
            if (string.IsNullOrEmpty(RECID))
            {
                return false;
            }

            return true;
        }
    }
}
