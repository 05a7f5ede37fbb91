/*
 * Holds the HA client's settings in one shared instance, reads them from and writes them to an XML
 * file with XmlSerializer, and tells subscribers when that file changes on disk. GetInstance
 * creates the instance; its constructor starts a FileSystemWatcher and fills in defaults.
 * LoadConfiguration deserializes a temporary object and copies it in through SetConfigData.
 * UpdateConfiguration clones the current values, adjusts the target subnets from the local NICs
 * and serializes the clone. Validate checks the fields before writing or after loading, and both
 * methods report their result as an ERROR_CODE instead of throwing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using log4net;
using System.Net.NetworkInformation;
using HAUtility.Network;
using HAUtility.DataDefinition;
using System.Diagnostics;
namespace HAUtility.Configuration
{
    /// <summary>
    /// Implements ICloneable so a copy can be changed and serialized without touching the shared
    /// instance, and IDisposable because every instance, clones included, owns a FileSystemWatcher.
    /// </summary>
    public class ClientConfigurations : ICloneable, IDisposable
    {
        /// <summary>
        /// The single shared instance, created lazily by GetInstance and returned by every later
        /// call.
        /// </summary>
        private static ClientConfigurations _ClientConfigurations;
        /// <summary>
        /// Watches the configuration file from construction until Dispose sets it to null.
        /// </summary>
        private FileSystemWatcher _Watcher = null;
        /// <summary>
        /// Makes Dispose do its cleanup once; any later call does nothing.
        /// </summary>
        private bool _Disposed = false;
        /// <summary>
        /// The add accessor first removes the delegate if it is present and then adds it, so
        /// subscribing the same handler twice still gives one call per change.
        /// </summary>
        public event ConfigFileChangedEventHandler OnFileChanged
        {
            add
            {
                if (FileChangedHandler != null)
                {
                    FileChangedHandler -= value;
                }
                FileChangedHandler += value;
            }
            remove
            {
                if (FileChangedHandler != null)
                {
                    FileChangedHandler -= value;
                }
            }
        }
        /// <summary>
        /// Backing delegate for OnFileChanged; ConfigFileChanged invokes it with the watcher's
        /// change type.
        /// </summary>
        private event ConfigFileChangedEventHandler FileChangedHandler;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties
        public string ClientAddress { get; set; }

        public string TargetAddress1 { get; set; }

        public string TargetSubnet1 { get; set; }

        public string TargetAddress2 { get; set; }

        public string TargetSubnet2 { get; set; }

        public string ServerAddress { get; set; }

        public string SSMGuid { get; set; }

        public string FakeActiveSSMGuid { get; set; }

        public string FakeActiveOldSSMIPAddr { get; set; }

        /// <summary>
        /// Assigning a card key also resolves its MAC through NetworkConfigurator, so
        /// ClientNetworkCardMAC follows the last card set; the two target card properties below
        /// work the same way.
        /// </summary>
        public string ClientNetworkCard
        {
            set
            {
                _ClientNetworkCard = value;
                _ClientNetworkCardMAC = NetworkConfigurator.GetMACFromNICKey(value);
            }
            get
            {
                return _ClientNetworkCard;
            }
        }

        public string TargetNetworkCard1
        {
            set
            {
                _TargetNetworkCard1 = value;
                _TargetNetworkCardMAC1 = NetworkConfigurator.GetMACFromNICKey(value);
            }
            get
            {
                return _TargetNetworkCard1;
            }
        }

        public string TargetNetworkCard2
        {
            set
            {
                _TargetNetworkCard2 = value;
                _TargetNetworkCardMAC2 = NetworkConfigurator.GetMACFromNICKey(value);
            }
            get
            {
                return _TargetNetworkCard2;
            }
        }

        /// <summary>
        /// XmlSerializer does not write private properties, so only the public card and MAC
        /// properties reach the file.
        /// </summary>
        private string _ClientNetworkCard { get; set; }

        private string _TargetNetworkCard1 { get; set; }

        private string _TargetNetworkCard2 { get; set; }

        public int ServerPort { get; set; }

        /// <summary>
        /// A MAC set directly here stays only until the matching card property is assigned again,
        /// which replaces it with the looked-up value.
        /// </summary>
        public string ClientNetworkCardMAC
        {
            get
            {
                return _ClientNetworkCardMAC;
            }
            set
            {
                _ClientNetworkCardMAC = value;
            }
        }

        public string TargetNetworkCardMAC1
        {
            get
            {
                return _TargetNetworkCardMAC1;
            }
            set
            {
                _TargetNetworkCardMAC1 = value;
            }
        }

        public string TargetNetworkCardMAC2
        {
            get
            {
                return _TargetNetworkCardMAC2;
            }
            set
            {
                _TargetNetworkCardMAC2 = value;
            }
        }

        private string _ClientNetworkCardMAC { get; set; }

        private string _TargetNetworkCardMAC1 { get; set; }

        private string _TargetNetworkCardMAC2 { get; set; }
        
        /// <summary>
        /// isActive 가져올 때, 셋할 때 Lock을 걸어줘서 Reset이 완전히 끝난 후에 return 할 수 있도록 변경
        /// </summary>
        public bool IsActive
        {
            get
            {
                bool val;
                // Each lock covers a single read or a single write, so a caller's check followed
                // by a set is two separate locked steps, not one atomic step.
                lock (isActiveLocker)
                {
                    val = isActive;
                }

                return val;
            }
            set
            {
                lock (isActiveLocker)
                {
                    isActive = value;
                }
            }
        }

        /// <summary>
        /// Guards isActive only; IsHAEnable and IsFakeActive share clientStateLocker instead, so
        /// IsActive can be read while either of those is being set.
        /// </summary>
        private object isActiveLocker = new object(); 

        private bool isActive { get; set; }
        /// <summary>
        /// isHAEnable 가져올 때, 셋할 때 Lock을 걸어줘서 Reset이 완전히 끝난 후에 return 할 수 있도록 변경
        /// </summary>
        public bool IsHAEnable
        {
            get
            {
                bool val;
                lock (clientStateLocker)
                {
                    val = isHAEnable;
                }

                return val;
            }
            set
            {
                lock (clientStateLocker)
                {
                    isHAEnable = value;
                }
            }
        }

        private bool isHAEnable { get; set; }

        public bool IsFakeActive
        {
            get
            {
                bool val;
                lock (clientStateLocker)
                {
                    val = isFakeActive;
                }

                return val;
            }
            set
            {
                lock (clientStateLocker)
                {
                    isFakeActive = value;
                }
            }
        }

        private bool isFakeActive { get; set; }

        /// <summary>
        /// Shared by IsHAEnable and IsFakeActive.
        /// </summary>
        private object clientStateLocker = new object();

        public int HAStartTimeout { get; set; }

        public string Language { get; set; }

        #endregion

        #region Functions


        /// <summary>
        /// Private, so other classes reach the shared object through GetInstance.
        /// </summary>
        private ClientConfigurations()
        {
            // FileSystemWatcher
            this._Disposed = false;
            // Filters the watched directory down to the configuration file name; only Changed
            // events are handled.
            this._Watcher = new FileSystemWatcher(HAEnvironment.HA_HOME_PATH, HAEnvironment.CLIENT_CONFIGURATION_FILE_NAME);
            this._Watcher.Changed += new FileSystemEventHandler(ConfigFileChanged);
            this._Watcher.EnableRaisingEvents = true;

            // Defaults are applied after the watcher starts, and the card setters look up MACs for
            // the default card keys.
            this.SetDefaultConfigData();            
        }

        /// <summary>
        /// Returns TargetNetworkCard1 alone when the second card is null or empty, otherwise both
        /// keys joined by HAEnvironment.DELIMITER. A null first card with a set second card yields
        /// the delimiter followed by the second key.
        /// </summary>
        public string GetAllTargetNetworCard()
        {
            if (string.IsNullOrEmpty(this.TargetNetworkCard2))
            {
                return this.TargetNetworkCard1;
            }

            return this.TargetNetworkCard1 + HAEnvironment.DELIMITER + this.TargetNetworkCard2;
        }

        /// <summary>
        /// Uses the same joining rule as GetAllTargetNetworCard, applied to the two target
        /// addresses.
        /// </summary>
        public string GetAllTargetAddress()
        {
            if (string.IsNullOrEmpty(this.TargetAddress2))
            {
                return this.TargetAddress1;
            }

            return this.TargetAddress1 + HAEnvironment.DELIMITER + this.TargetAddress2;
        }

        /// <summary>
        /// Splits the list with NetworkConfigurator.GetParsingArray. One entry sets only
        /// TargetAddress1 and leaves TargetAddress2 as it was, two entries set both, and any other
        /// count changes neither field. A null or empty argument clears both addresses.
        /// </summary>
        public void SetAllTargetAddress(string targetAddresses)
        {
            if (!string.IsNullOrEmpty(targetAddresses))
            {
                log.Debug(string.Format("[ClientConfigurationHandler] ##### SetAllTargetAddress - {0}", targetAddresses));
                string[] arrTarget = NetworkConfigurator.GetParsingArray(targetAddresses);

                if (arrTarget.Length == 1)
                {
                    this.TargetAddress1 = arrTarget[0];
                }
                else if (arrTarget.Length == 2)
                {
                    this.TargetAddress1 = arrTarget[0];
                    this.TargetAddress2 = arrTarget[1];
                }

                this.log.Debug(String.Format("[ClientConfigurationHandler] ##### SetAllTargetAddress - TargetAddress1:::{0}", this.TargetAddress1));
                this.log.Debug(String.Format("[ClientConfigurationHandler] ##### SetAllTargetAddress - TargetAddress2:::{0}", this.TargetAddress2));
            }
            else
            {
                this.TargetAddress1 = null;
                this.TargetAddress2 = null;
            }
        }

        /// <summary>
        /// Uses the same joining rule as GetAllTargetAddress, applied to the two subnets.
        /// </summary>
        public string GetAllTargetSubnet()
        {
            if (string.IsNullOrEmpty(this.TargetSubnet2))
            {
                return this.TargetSubnet1;
            }

            return this.TargetSubnet1 + HAEnvironment.DELIMITER + this.TargetSubnet2;
        }

        /// <summary>
        /// Mirrors SetAllTargetAddress for subnets: one entry leaves TargetSubnet2 untouched, two
        /// entries set both, other counts change nothing, and null or empty clears both.
        /// </summary>
        public void SetAllTargetSubnet(string targetSubnet)
        {
            if (!string.IsNullOrEmpty(targetSubnet))
            {
                log.Debug(String.Format("[ClientConfigurationHandler] ##### SetAllTargetSubnet - {0}", targetSubnet));
                string[] arrTarget = NetworkConfigurator.GetParsingArray(targetSubnet);

                if (arrTarget.Length == 1)
                {
                    this.TargetSubnet1 = arrTarget[0];
                }
                else if (arrTarget.Length == 2)
                {
                    this.TargetSubnet1 = arrTarget[0];
                    this.TargetSubnet2 = arrTarget[1];
                }

                this.log.Debug(String.Format("[ClientConfigurationHandler] ##### SetAllTargetSubnet - TargetSubnet1:::{0}", this.TargetSubnet1));
                this.log.Debug(String.Format("[ClientConfigurationHandler] ##### SetAllTargetSubnet - TargetSubnet2:::{0}", this.TargetSubnet2));
            }
            else
            {
                this.TargetSubnet1 = null;
                this.TargetSubnet2 = null;
            }
        }
        /// <summary>
        /// Copies values from another instance, such as the one LoadConfiguration has just
        /// deserialized; a null argument leaves everything unchanged. MAC properties are not copied
        /// but recomputed by the card setters.
        /// </summary>
        public void SetConfigData(ClientConfigurations configData)
        {
            if (configData == null)
            {
                return;
            }

            ClientAddress = configData.ClientAddress;

            TargetAddress1 = configData.TargetAddress1;
            TargetAddress2 = configData.TargetAddress2;

            // A null subnet falls back to DefaultClientConfig.TARGET_SUBNET; an empty string is
            // kept as it is.
            TargetSubnet1 = (configData.TargetSubnet1 == null) ? DefaultClientConfig.TARGET_SUBNET : configData.TargetSubnet1;
            TargetSubnet2 = (configData.TargetSubnet2 == null) ? DefaultClientConfig.TARGET_SUBNET : configData.TargetSubnet2;

            ServerAddress = configData.ServerAddress;
            ServerPort = configData.ServerPort;

            ClientNetworkCard = configData.ClientNetworkCard;
            TargetNetworkCard1 = configData.TargetNetworkCard1;
            TargetNetworkCard2 = configData.TargetNetworkCard2;

            IsActive = configData.IsActive;
            IsHAEnable = configData.IsHAEnable;
            IsFakeActive = configData.IsFakeActive;

            HAStartTimeout = configData.HAStartTimeout;

            Language = configData.Language;

            // These three fields are overwritten only by non-empty values, so a source without
            // them keeps whatever this instance already holds.
            if (!string.IsNullOrEmpty(configData.SSMGuid))
            {
                SSMGuid = configData.SSMGuid;
            }

            if (!string.IsNullOrEmpty(configData.FakeActiveSSMGuid))
            {
                FakeActiveSSMGuid = configData.FakeActiveSSMGuid;
            }

            if (!string.IsNullOrEmpty(configData.FakeActiveOldSSMIPAddr))
            {
                FakeActiveOldSSMIPAddr = configData.FakeActiveOldSSMIPAddr;
            }
        }

        /// <summary>
        /// Resets every setting and clears the GUID and old-address fields to null; the constructor
        /// calls it, and so does LoadConfiguration when deserialization yields null.
        /// </summary>
        public void SetDefaultConfigData()
        {
            ClientAddress = DefaultClientConfig.CLIENT_ADDRESS;
            
            TargetAddress1 = DefaultClientConfig.TARGET_ADDRESS;
            TargetAddress2 = DefaultClientConfig.TARGET_ADDRESS;
            TargetSubnet1 = DefaultClientConfig.TARGET_SUBNET;
            TargetSubnet2 = DefaultClientConfig.TARGET_SUBNET;
            
            ServerAddress = DefaultClientConfig.SERVER_ADDRESS;
            ServerPort = DefaultClientConfig.SERVER_PORT;

            IsActive = DefaultClientConfig.HA_CLIENT_ACTIVE_MODE;
            IsHAEnable = DefaultClientConfig.HA_CLIENT_ENABLE;
            IsFakeActive = false;

            ClientNetworkCard = DefaultClientConfig.CLIENT_NETWORK_CARD;
            TargetNetworkCard1 = DefaultClientConfig.TARGET_NETWORK_CARD;
            TargetNetworkCard2 = DefaultClientConfig.TARGET_NETWORK_CARD;

            HAStartTimeout = DefaultClientConfig.iHA_START_TIMEOUT;
            Language = DefaultClientConfig.LANGUAGE;

            SSMGuid = null;
            FakeActiveSSMGuid = null;
            FakeActiveOldSSMIPAddr = null;
        }

        /// <summary>
        /// Builds the copy through the private constructor, so the clone has its own
        /// FileSystemWatcher and callers dispose it when done, as UpdateConfiguration does.
        /// OnFileChanged subscribers are not copied, and the MACs come from the card setters rather
        /// than from this instance.
        /// </summary>
        public object Clone()
        {
            ClientConfigurations cloned = new ClientConfigurations();

            cloned.ClientAddress = ClientAddress;
            cloned.TargetAddress1 = TargetAddress1;
            cloned.TargetAddress2 = TargetAddress2;
            cloned.TargetSubnet1 = TargetSubnet1;
            cloned.TargetSubnet2 = TargetSubnet2;
            cloned.ServerAddress = ServerAddress;
            cloned.ServerPort = ServerPort;

            cloned.ClientNetworkCard = ClientNetworkCard;
            cloned.TargetNetworkCard1 = TargetNetworkCard1;
            cloned.TargetNetworkCard2 = TargetNetworkCard2;

            cloned.IsActive = IsActive;
            cloned.IsHAEnable = IsHAEnable;
            cloned.IsFakeActive = IsFakeActive;

            cloned.HAStartTimeout = HAStartTimeout;

            cloned.Language = Language;

            cloned.SSMGuid = SSMGuid;

            cloned.FakeActiveSSMGuid = FakeActiveSSMGuid;

            cloned.FakeActiveOldSSMIPAddr = FakeActiveOldSSMIPAddr;

            return cloned;
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same object afterwards.
        /// </summary>
        public static ClientConfigurations GetInstance()
        {
            if (_ClientConfigurations == null)
            {
                _ClientConfigurations = new ClientConfigurations();
            }

            return _ClientConfigurations;
        }

        /// <summary>
        /// Write ClientConfigurations
        /// </summary>
        /// <param name="validation"></param>
        /// <returns>OK, Validation Error</returns>
        public ERROR_CODE UpdateConfiguration(bool validation)
        {
            // Returns ERROR_0000 on success, ERROR_0028 when validation is requested and fails,
            // and ERROR_0026 when any exception is caught.
            ERROR_CODE ok = ERROR_CODE.ERROR_0000;

            FileStream fs = null;
            ClientConfigurations configInfo = null;

            XmlSerializer serializer = null;

            try
            {
                // Validate runs even when validation is false, but its result only matters when
                // validation is true; passing false writes the file regardless of field errors.
                string updateResult = Validate();

                if (validation && !updateResult.Equals("OK"))
                {
                    log.Debug(string.Format("[ClientConfigurationHandler] UpdateConfiguration : updateResult - {0}", updateResult));
                    ok = ERROR_CODE.ERROR_0028;
                }
                else
                {
                    // The old file is deleted first because FileMode.OpenOrCreate does not
                    // truncate. Without this, writing a shorter document over a longer one would
                    // leave trailing bytes of the old XML.
                    File.Delete(HAEnvironment.CLIENT_CONFIGURATION_PATH);

                    fs = new FileStream(HAEnvironment.CLIENT_CONFIGURATION_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                                         
                    // Subnet changes go into a clone, so the shared instance keeps its own
                    // TargetSubnet values and only the written file gets the NIC masks.
                    configInfo = (ClientConfigurations)Clone();

                    // Subnet Update
                    NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                   
                    foreach (NetworkInterface nic in nics)
                    {
                        if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            UnicastIPAddressInformationCollection uuIPCol = nic.GetIPProperties().UnicastAddresses;

                            foreach (UnicastIPAddressInformation ip in uuIPCol)
                            {
                                if (configInfo.TargetAddress1 == ip.Address.ToString())
                                {
                                    configInfo.TargetSubnet1 = ip.IPv4Mask.ToString();
                                }
                                else if (configInfo.TargetAddress2 == ip.Address.ToString())
                                {
                                    configInfo.TargetSubnet2 = ip.IPv4Mask.ToString();
                                }
                            } 
                        }
                    }                                       

                    // XmlSerializer writes the clone's public read/write properties, including the
                    // MAC properties and the lock-guarded flags.
                    serializer = new XmlSerializer(typeof(ClientConfigurations));
                    serializer.Serialize(fs, configInfo);
                        

                    log.Debug(String.Format("[ClientConfigurationHandler] UpdateConfiguration : Update Config Result ClientAddress = {0}TargetAddress1 = {1}TargetSubnet1 = {2}TargetAddress2 = {3}TargetSubnet2 = {4}ServerAddress =  {5}ServerPort =  {6}IsActive =  {7}IsHAEnable = {8}ClientNetworkCard = {9}TargetNetworkCard1 =  {10}TargetNetworkCard2 =  {11}ClientNetworkCardMAC = {12}TargetNetworkCardMAC1 =  {13}TargetNetworkCardMAC2 =  {14}HAStartTimeout = {15}Language = {16}SSMGuid = {17}FakeActiveSSMGuid = {18}FakeActiveOldSSMIPAddr = {19}IsFakeActive = {20}",
                        configInfo.ClientAddress,
                        configInfo.TargetAddress1,
                        configInfo.TargetSubnet1,
                        configInfo.TargetAddress2,
                        configInfo.TargetSubnet2,
                        configInfo.ServerAddress,
                        configInfo.ServerPort,
                        configInfo.IsActive,
                        configInfo.IsHAEnable,
                        configInfo.ClientNetworkCard,
                        configInfo.TargetNetworkCard1,
                        configInfo.TargetNetworkCard2,
                        configInfo.ClientNetworkCardMAC,
                        configInfo.TargetNetworkCardMAC1,
                        configInfo.TargetNetworkCardMAC2,
                        configInfo.HAStartTimeout,
                        configInfo.Language,
                        configInfo.SSMGuid,
                        configInfo.FakeActiveSSMGuid,
                        configInfo.FakeActiveOldSSMIPAddr,
                        configInfo.IsFakeActive));

                }
            }

            catch (Exception e)
            {
                log.Error(String.Format("[ClientConfigurationHandler] UpdateConfiguration : Exception - {0}", e.Message));
                ok = ERROR_CODE.ERROR_0026;
            }

            finally
            {                
                // The null checks cover the validation-failure path, where neither the stream nor
                // the clone was created; on other paths both are released here, which also stops
                // the clone's watcher.
                if (fs != null)
                {
                    fs.Dispose();                     
                }

                if (configInfo != null)
                {
                    configInfo.Dispose();
                    configInfo = null;
                }

                if(serializer != null)
                {
                    serializer = null;                
                }  
            }

            return ok;

        }
        /// <summary>
        /// ClientConfigurations을 read한다
        /// </summary>
        /// <param name="validation"></param>
        /// <returns></returns>
        public ERROR_CODE LoadConfiguration(bool validation)
        {
            // Returns ERROR_0000 on success, ERROR_0028 when validation is requested and fails,
            // ERROR_0027 when deserialization yields null, and ERROR_0026 on any exception.
            ClientConfigurations configInfo = null;

            FileStream fs = null;
            XmlSerializer serializer = null;
            ERROR_CODE ok = ERROR_CODE.ERROR_0000;

            try
            {
                // OpenOrCreate creates an empty file when none exists. XmlSerializer throws on an
                // empty document, so a missing file ends in the catch with ERROR_0026 and the
                // current values unchanged.
                fs = new FileStream(HAEnvironment.CLIENT_CONFIGURATION_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                serializer = new XmlSerializer(typeof(ClientConfigurations));
                configInfo = (ClientConfigurations)serializer.Deserialize(fs);

                if (configInfo != null)
                {
                    // Values are applied before validation, so a failing Validate still leaves the
                    // loaded values in place; the return code is the only sign of the failure.
                    SetConfigData(configInfo);

                    if (validation)
                    {
                        string readResult = Validate();

                        if (!readResult.Equals("OK"))
                        {
                            log.Debug(string.Format("[ClientConfigurationHandler] LoadConfiguration : Not Ok.. - {0}", readResult));
                            ok = ERROR_CODE.ERROR_0028;
                        }
                    }
                }

                else
                {
                    // Falls back to defaults only when the result is null; a parse exception
                    // resets nothing.
                    SetDefaultConfigData();
                    log.Error(String.Format("[ClientConfigurationHandler] LoadConfiguration : configurations file is null, set default"));
                    ok = ERROR_CODE.ERROR_0027;
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("[ClientConfigurationHandler] LoadConfiguration : Exception - {0}", e.Message));
                ok = ERROR_CODE.ERROR_0026;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }

                // The deserialized object is disposed once its values are copied, which also
                // releases any watcher it holds.
                if (configInfo != null)
                {
                    configInfo.Dispose();
                    configInfo = null;
                }

                if (serializer != null)
                {
                    serializer = null;
                }

                System.GC.Collect();
            }
            return ok;
        }

        /// <summary>
        /// The watcher raises this on a thread-pool thread. It forwards only events whose full path
        /// equals CLIENT_CONFIGURATION_PATH and passes subscribers just the change type.
        /// </summary>
        private void ConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            if (e.FullPath != null && e.FullPath == HAEnvironment.CLIENT_CONFIGURATION_PATH)
            {
                log.Debug(String.Format("[ClientConfigurationHandler] ConfigFileChanged : HAClient.ini Changed - {0}", e.ChangeType));
                // Copying the delegate to a local first means an unsubscribe between the null
                // check and the call cannot leave a null to invoke.
                ConfigFileChangedEventHandler handler = FileChangedHandler;
                if (handler != null)                
                {
                    handler(e.ChangeType);
                }
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order and returns a message for the first one that fails,
        /// or "OK"; callers compare against that exact string. Target address 1 and subnet 1 are
        /// checked only when IsActive is true, and the second target pair is not checked.
        /// </summary>
        private string Validate()
        {
            log.Debug("[ClientConfigurationHandler] Validate : start#####");

            //비어있는 Field는 Return
            if (ClientNetworkCard == null || ClientNetworkCard.Length == 0)
            {
                return "Check the fields!- ClientNetworkCard : " + ClientNetworkCard;
            }
            if (!ValidateIP4Address(ClientAddress))
            {
                return "Check the fields!- ClientIP : " + ClientAddress;
            }
            if (!ValidateIP4Address(ServerAddress))
            {
                return "Check the fields!- Server IP : " + ServerAddress;
            }
            if (TargetNetworkCard1 == null || TargetNetworkCard1.Length == 0)
            {
                return "Check the fields!- TargetNetworkCard1 : " + TargetNetworkCard1;
            }

            if (IsActive)
            {
                if (string.IsNullOrEmpty(TargetAddress1))
                {
                    log.Debug("[ClientConfigurationHandler] Validate : TargetAddress1 null or empty");
                    return "Check the fields!- TargetAddress1 : " + TargetAddress1;
                }

                // TargetAddress1 may hold several addresses separated by characters of
                // DELIMITER_IP_ADDRESS. Empty pieces from adjacent or trailing separators are
                // skipped, and every other piece must be a valid IPv4 address.
                string[] arrTarget1 = TargetAddress1.Split(HAEnvironment.DELIMITER_IP_ADDRESS.ToCharArray());

                foreach (string s in arrTarget1)
                {
                    if (!string.IsNullOrEmpty(s) && !ValidateIP4Address(s))
                    {
                        return "Check the fields!- Target IP1";
                    }
                }

                if (string.IsNullOrEmpty(TargetSubnet1))
                {
                    log.Debug("[ClientConfigurationHandler] Validate : TargetSubnet1 null or empty");
                    return "Check the fields!- TargetSubnet1";
                }

                string[] arrTargetSubnet = TargetSubnet1.Split(HAEnvironment.DELIMITER_IP_ADDRESS.ToCharArray());

                foreach (string s in arrTargetSubnet)
                {
                    if (!string.IsNullOrEmpty(s) && !ValidateIP4Address(s))
                    {
                        return "Check the fields!- Target Subnet1";
                    }
                }
                
            }

            // Only zero is rejected; the port's range is not otherwise checked.
            if (ServerPort == 0)
            {
                return "Check the fields!- Server Port";
            }

            if (string.IsNullOrEmpty(Language))
            {
                return "Check the fields!- Language";
            }

            return "OK";
        }

        private bool ValidateIP4Address(string address)
        {
            if (address == null)
            {
                this.log.Debug("[ClientConfigurationHandler] ValidateIP4Address : Address is null!");
                return false;
            }

            string[] arrAdress = address.Split('.');

            if (arrAdress.Length != 4)
            {
                this.log.Debug("[ClientConfigurationHandler] ValidateIP4Address : Address is not 4 part!  / " + address);
                return false;
            }
			
			foreach (string subAdress in arrAdress)
			{
                byte resultPart = 0;
                if (!byte.TryParse(subAdress, out resultPart))
                {
                    this.log.Debug("[ClientConfigurationHandler] ValidateIP4Address : Address can't parse!!  / " + address + "/// PART :" + subAdress);
                    return false;
                }			
			}
			
            return true;
           
        }


        /// <summary>
        /// Dispose(true) stops and releases the watcher.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The watcher is released only when disposing is true, but the field is nulled and
        /// _Disposed is set either way, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._Disposed)
            {
                if (disposing && this._Watcher != null)
                {
                    // FileSystemWatcher 종료
                    this._Watcher.EnableRaisingEvents = false;
                    // Events are switched off before disposal so no further Changed callbacks
                    // start.
                    this._Watcher.Dispose();                    
                }

                this._Watcher = null;
                this._Disposed = true;
            }
        }
        #endregion
                            
    }
}
