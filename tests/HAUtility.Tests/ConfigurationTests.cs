/*
 * Exercises the three configuration singletons against their files on disk: the client settings,
 * the server handler with its validation and password rules, and the recovery handler that repairs
 * its file. Every test gets the same instance from GetInstance, so each test first resets the
 * fields it relies on. Several tests end by writing valid values back, so the shared file and
 * memory stay usable by whichever test runs next. For the server handler,
 * UpdateConfiguration(true) validates before writing, UpdateConfiguration(false) writes without
 * that check, and LoadConfiguration(true) reads the file into the same instance.
 */
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using HAUtility.Configuration;
using HAUtility.DataDefinition;
using HAUtility.Encryption;
using Xunit;

namespace HAUtility.Tests
{
    public class ClientConfigurationTests
    {
        /// <summary>
        /// Gets the shared client instance and overwrites the cards, addresses, port, activity flag
        /// and language with values this class expects UpdateConfiguration(true) to accept. Any
        /// other field a test changes stays set for later tests.
        /// </summary>
        private static ClientConfigurations ValidClient()
        {
            ClientConfigurations config = ClientConfigurations.GetInstance();
            config.ClientNetworkCard = "lo";
            config.TargetNetworkCard1 = "lo";
            config.ClientAddress = "127.0.0.1";
            config.ServerAddress = "127.0.0.1";
            config.ServerPort = 7676;
            config.IsActive = false;
            config.Language = "English";
            return config;
        }

        [Fact]
        public void UpdateConfigurationWritesTheFileThatLoadConfigurationReadsBack()
        {
            ClientConfigurations config = ValidClient();
            config.SSMGuid = "guid-1";
            config.HAStartTimeout = 42;
            // A validated write returns ERROR_0000 and leaves a file at CLIENT_CONFIGURATION_PATH.
            Assert.Equal(ERROR_CODE.ERROR_0000, config.UpdateConfiguration(true));
            Assert.True(File.Exists(HAEnvironment.CLIENT_CONFIGURATION_PATH));

            // Both values are spoiled in memory first, which proves the load takes them from the
            // file: 1 becomes 42 and 7676 again.
            config.HAStartTimeout = 1;
            config.ServerPort = 1;
            Assert.Equal(ERROR_CODE.ERROR_0000, config.LoadConfiguration(true));
            // Reading through a fresh GetInstance call shows that the load fills the one shared
            // instance.
            Assert.Equal(42, ClientConfigurations.GetInstance().HAStartTimeout);
            Assert.Equal(7676, ClientConfigurations.GetInstance().ServerPort);
            Assert.Equal("guid-1", ClientConfigurations.GetInstance().SSMGuid);
        }

        [Fact]
        public void ValidateRefusesABadSettingWithError0028()
        {
            ClientConfigurations config = ValidClient();
            // 300 is out of range for an address octet, so validation refuses the write with
            // ERROR_0028.
            config.ServerAddress = "300.1.1.1";
            Assert.Equal(ERROR_CODE.ERROR_0028, config.UpdateConfiguration(true));

            config.ServerAddress = "127.0.0.1";
            config.IsActive = true;
            // Once IsActive is true the target list is checked entry by entry: one bad entry fails
            // the whole value, while a trailing comma with an empty last entry is accepted.
            config.TargetAddress1 = "10.0.0.1,bad";
            Assert.Equal(ERROR_CODE.ERROR_0028, config.UpdateConfiguration(true));
            config.TargetAddress1 = "10.0.0.1,10.0.0.2,";
            Assert.Equal(ERROR_CODE.ERROR_0000, config.UpdateConfiguration(true));
            // Put back so later tests using the shared instance start inactive.
            config.IsActive = false;
        }

        [Fact]
        public void OnFileChangedIsRaisedWhenTheFileChanges()
        {
            ClientConfigurations config = ValidClient();
            ManualResetEvent changed = new ManualResetEvent(false);
            // The argument the event passes is ignored; only the signal matters.
            ConfigFileChangedEventHandler handler = type => changed.Set();
            config.OnFileChanged += handler;
            try
            {
                // Even an unvalidated write changes the file and must raise the event within five
                // seconds.
                config.UpdateConfiguration(false);
                Assert.True(changed.WaitOne(5000));
            }
            finally
            {
                // Detached in finally so that writes from other tests don't reach this handler
                // after the test returns.
                config.OnFileChanged -= handler;
            }
        }

        [Fact]
        public void TargetAddressesJoinAndSplitWithTheDelimiter()
        {
            ClientConfigurations config = ClientConfigurations.GetInstance();
            // Two addresses joined by the delimiter split into TargetAddress1 and TargetAddress2,
            // and GetAllTargetAddress joins them back the same way.
            config.SetAllTargetAddress("10.0.0.1" + HAEnvironment.DELIMITER + "10.0.0.2");
            Assert.Equal("10.0.0.1", config.TargetAddress1);
            Assert.Equal("10.0.0.2", config.TargetAddress2);
            Assert.Equal("10.0.0.1" + HAEnvironment.DELIMITER + "10.0.0.2", config.GetAllTargetAddress());

            config.SetAllTargetAddress("10.0.0.3");
            Assert.Equal("10.0.0.3", config.TargetAddress1);
            Assert.Equal("10.0.0.2", config.TargetAddress2);

            // Null makes the joined getter return null rather than an empty string.
            config.SetAllTargetAddress(null);
            Assert.Null(config.GetAllTargetAddress());
        }
    }

    public class ServerConfigurationTests
    {
        /// <summary>
        /// Holds the file as it stood right after the handler's first GetInstance. It is read
        /// before any test writes through ValidServer.
        /// </summary>
        private static readonly ServerConfigurations firstFile;

        // The handler is a singleton: its first GetInstance runs once, here, on a missing file.
        static ServerConfigurationTests()
        {
            // Deleting first means the first GetInstance finds no file and has to create one.
            File.Delete(HAEnvironment.SERVER_CONFIGURATION_PATH);
            ServerConfigurationHandler.GetInstance();
            // Read at once, before any test can overwrite the defaults just written.
            firstFile = ReadFile();
        }

        /// <summary>
        /// Deserializes the file directly with XmlSerializer, so tests compare what is on disk
        /// rather than what the handler holds.
        /// </summary>
        private static ServerConfigurations ReadFile()
        {
            using (FileStream stream = File.OpenRead(HAEnvironment.SERVER_CONFIGURATION_PATH))
            {
                return (ServerConfigurations)new XmlSerializer(typeof(ServerConfigurations)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Resets the shared handler's memory to its defaults and names the loopback card.
        /// ValidateChecksPortsAndTimes expects this state to pass Validate.
        /// </summary>
        private static ServerConfigurationHandler ValidServer()
        {
            ServerConfigurationHandler handler = ServerConfigurationHandler.GetInstance();
            handler.SetDefaultConfigData();
            handler.NetworkCard = "lo";
            return handler;
        }

        [Fact]
        public void FirstGetInstanceCreatesTheFileWithTheDefaults()
        {
            // Each stored field must equal its DefaultServerConfig counterpart, the default
            // password included.
            Assert.NotNull(firstFile);
            Assert.Equal(DefaultServerConfig.SERVER_ADDRESS, firstFile.ServerAddress);
            Assert.Equal(DefaultServerConfig.SERVER_PORT, firstFile.ServerPort);
            Assert.Equal(DefaultServerConfig.SM_PORT, firstFile.SMPort);
            Assert.Equal(DefaultServerConfig.FAILOVER_SUCCESS_TIME, firstFile.FailoverSuccessTime);
            Assert.Equal(DefaultServerConfig.PASSWORD, firstFile.Password);
            Assert.Equal(DefaultServerConfig.LANGUAGE, firstFile.Language);
        }

        [Fact]
        public void LoadConfigurationReportsError0028ForAFileThatValidateRefuses()
        {
            ServerConfigurationHandler handler = ValidServer();
            Assert.Equal(ERROR_CODE.ERROR_0000, handler.UpdateConfiguration(true));
            Assert.Equal(ERROR_CODE.ERROR_0000, handler.LoadConfiguration(true));

            // 70000 exceeds the 65535 port limit, so the validated write fails, while
            // UpdateConfiguration(false) writes the bad port anyway.
            handler.ServerPort = 70000;
            Assert.Equal(ERROR_CODE.ERROR_0028, handler.UpdateConfiguration(true));
            Assert.Equal(ERROR_CODE.ERROR_0000, handler.UpdateConfiguration(false));
            // With a valid port in memory, the load still returns ERROR_0028 yet leaves ServerPort
            // at 70000. Values read from the file are therefore kept even when they fail
            // validation.
            handler.ServerPort = DefaultServerConfig.SERVER_PORT;
            Assert.Equal(ERROR_CODE.ERROR_0028, handler.LoadConfiguration(true));
            Assert.Equal(70000, handler.ServerPort);

            // Writes valid defaults back so the shared file doesn't carry port 70000 into other
            // tests.
            ValidServer().UpdateConfiguration(false);
        }

        [Fact]
        public void ValidateChecksPortsAndTimes()
        {
            ServerConfigurationHandler handler = ValidServer();
            Assert.True(handler.Validate());

            // SMPort must lie between 1 and 65535: 0 and 65536 fail, 65535 passes.
            handler.SMPort = 0;
            Assert.False(handler.Validate());
            handler.SMPort = 65536;
            Assert.False(handler.Validate());
            handler.SMPort = 65535;
            Assert.True(handler.Validate());

            // A detection time one below the default fails.
            handler.FailureDetectionTime = DefaultServerConfig.FAILURE_DETECTION_TIME - 1;
            Assert.False(handler.Validate());
            // With detection at 20, a failover time of 19 fails and 20 passes; a failback time of
            // 19 then fails the same way.
            handler.FailureDetectionTime = 20;
            handler.FailoverSuccessTime = 19;
            Assert.False(handler.Validate());
            handler.FailoverSuccessTime = 20;
            Assert.True(handler.Validate());
            handler.FailbackSuccessTime = 19;
            Assert.False(handler.Validate());

            // Resets the handler's memory to valid defaults for later tests.
            ValidServer();
        }

        [Fact]
        public void ChangePasswordFromEncryptedStrStoresAStrongPasswordEncrypted()
        {
            ServerConfigurationHandler handler = ValidServer();
            // This twelve-character password passes CheckPasswordCondition, as the last case of
            // the next test shows.
            string strong = "Ha#Pair!9275";
            // Text is inserted at index 4 of the ciphertext. The call must still succeed, and what
            // it stores must decrypt to the plain password.
            string encrypted = AES256Cipher.Encrypt(strong, HAEnvironment.AES256_CIPHER_KEY).Insert(4, "&#13;");

            Assert.Equal(ERROR_CODE.ERROR_0000, handler.ChangePasswordFromEncryptedStr(encrypted));
            Assert.Equal(strong, AES256Cipher.Decrypt(handler.Password, HAEnvironment.AES256_CIPHER_KEY));
            // The stored value also appears in the file, so the change is written to disk and not
            // only kept in memory.
            Assert.Equal(handler.Password, ReadFile().Password);

            string stored = handler.Password;
            // A four-character password is refused with ERROR_0037, the same code as the
            // five-character case below, and the stored value stays unchanged.
            Assert.Equal(ERROR_CODE.ERROR_0037, handler.ChangePasswordFromEncryptedStr(AES256Cipher.Encrypt("Ab1#", HAEnvironment.AES256_CIPHER_KEY)));
            Assert.Equal(stored, handler.Password);

            // ChangePassword stores its argument exactly as given, unencrypted, and returns
            // ERROR_0000.
            Assert.Equal(ERROR_CODE.ERROR_0000, handler.ChangePassword("as-given"));
            Assert.Equal("as-given", handler.Password);
            // Restores defaults in memory and on disk so the test password isn't left in the
            // shared file.
            ValidServer().UpdateConfiguration(false);
        }

        [Fact]
        public void CheckPasswordConditionGivesTheCodeOfEachRule()
        {
            ServerConfigurationHandler handler = ServerConfigurationHandler.GetInstance();
            // Each input shows one rule's code: the empty string gives ERROR_0041, the
            // fifteen-character string ERROR_0038, and the five-character one ERROR_0037.
            Assert.Equal(ERROR_CODE.ERROR_0041, handler.CheckPasswordCondition(""));
            Assert.Equal(ERROR_CODE.ERROR_0038, handler.CheckPasswordCondition("Hq#Pair!9275Zx7"));
            Assert.Equal(ERROR_CODE.ERROR_0037, handler.CheckPasswordCondition("Hq#7x"));
            // A string without digits and a string without letters both give ERROR_0039.
            Assert.Equal(ERROR_CODE.ERROR_0039, handler.CheckPasswordCondition("Hq#Pairkx"));
            Assert.Equal(ERROR_CODE.ERROR_0039, handler.CheckPasswordCondition("9275#8160"));
            // Eight letters and digits with no symbol give ERROR_0047. Yet the ten-character
            // string below, the same eight plus two letters, passes, so the added letters are
            // enough to clear this rule.
            Assert.Equal(ERROR_CODE.ERROR_0047, handler.CheckPasswordCondition("Zx7Qm2Pk"));
            // Each of these cases adds one feature to an otherwise passing shape, giving
            // ERROR_1000 to ERROR_1005 in order: three repeated A, the run 543, the letters asd,
            // the block 7#Qm written twice, the letters wsx, and the word ADMIN.
            Assert.Equal(ERROR_CODE.ERROR_1000, handler.CheckPasswordCondition("Zx7#AAA2Pk"));
            Assert.Equal(ERROR_CODE.ERROR_1001, handler.CheckPasswordCondition("Zx7#Qm2Pk543"));
            Assert.Equal(ERROR_CODE.ERROR_1002, handler.CheckPasswordCondition("Zx7#Qm2Pkasd"));
            Assert.Equal(ERROR_CODE.ERROR_1003, handler.CheckPasswordCondition("Zx7#Qm7#Qm"));
            Assert.Equal(ERROR_CODE.ERROR_1004, handler.CheckPasswordCondition("Zx7#Qm2Pkwsx"));
            Assert.Equal(ERROR_CODE.ERROR_1005, handler.CheckPasswordCondition("Zx7#ADMIN2"));
            Assert.Equal(ERROR_CODE.ERROR_0000, handler.CheckPasswordCondition("Zx7Qm2PkRt"));
            Assert.Equal(ERROR_CODE.ERROR_0000, handler.CheckPasswordCondition("Ha#Pair!9275"));
        }
    }

    public class RecoveryConfigurationTests
    {
        [Fact]
        public void OutOfRangeValuesInTheFileAreRepairedAndSaved()
        {
            // SCHEDULER_CYCLE 5, MIN_HARD_SPACE 1000 and an empty RECID are values the handler
            // replaces; the .mkv extension is one it keeps.
            RecoveryConfigurations bad = new RecoveryConfigurations { SCHEDULER_CYCLE = 5, MIN_HARD_SPACE = 1000L, RECFILE_EXTENSION = ".mkv", RECID = "" };
            File.Delete(HAEnvironment.RECOVERY_CONFIGURATION_PATH);
            using (FileStream stream = File.Create(HAEnvironment.RECOVERY_CONFIGURATION_PATH))
            {
                new XmlSerializer(typeof(RecoveryConfigurations)).Serialize(stream, bad);
            }

            // Getting the handler puts defaults in place of the three rejected values and keeps
            // the extension.
            RecoveryConfigurationHandler handler = RecoveryConfigurationHandler.GetInstance();
            Assert.Equal(DefaultRecoveryConfig.SCHEDULER_CYCLE, handler.SCHEDULER_CYCLE);
            Assert.Equal(DefaultRecoveryConfig.MIN_HARD_SPACE, handler.MIN_HARD_SPACE);
            Assert.Equal(".mkv", handler.RECFILE_EXTENSION);
            Assert.Equal(DefaultRecoveryConfig.RECID, handler.RECID);

            RecoveryConfigurations saved;
            // Reading the file again shows that the repaired values were saved, not only held in
            // memory.
            using (FileStream stream = File.OpenRead(HAEnvironment.RECOVERY_CONFIGURATION_PATH))
            {
                saved = (RecoveryConfigurations)new XmlSerializer(typeof(RecoveryConfigurations)).Deserialize(stream);
            }
            Assert.Equal(DefaultRecoveryConfig.SCHEDULER_CYCLE, saved.SCHEDULER_CYCLE);
            Assert.Equal(DefaultRecoveryConfig.RECID, saved.RECID);
            Assert.Equal(".mkv", saved.RECFILE_EXTENSION);
        }
    }
}
