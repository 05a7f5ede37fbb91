using System;
using HAUtility.DataDefinition;
using HAUtility.Network;

namespace HAUtility.Configuration
{
    /// <summary>
    /// Server settings as saved in the XML file. A new instance leaves every value unset; the
    /// handler's restore step fills the gaps.
    /// </summary>
    public class ServerConfigurations : ICloneable
    {
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string SMAddress { get; set; }
        public int SMPort { get; set; }
        public int FailureDetectionTime { get; set; }
        public int FailoverSuccessTime { get; set; }
        public int FailbackSuccessTime { get; set; }

        /// <summary>
        /// Setting the card key also recomputes its MAC, as ClientConfigurations does.
        /// </summary>
        public string NetworkCard
        {
            get { return _NetworkCard; }
            set
            {
                _NetworkCard = value;
                NetworkCardMAC = NetworkConfigurator.GetMACFromNICKey(value);
            }
        }
        private string _NetworkCard;

        public string NetworkCardMAC { get; set; }
        public string Password { get; set; }
        public bool IsHAServerEnable { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Copies every setting from configData; null leaves this instance unchanged.
        /// </summary>
        public void SetConfigData(ServerConfigurations configData)
        {
            if (configData == null)
            {
                return;
            }

            ServerAddress = configData.ServerAddress;
            ServerPort = configData.ServerPort;
            SMAddress = configData.SMAddress;
            SMPort = configData.SMPort;
            FailureDetectionTime = configData.FailureDetectionTime;
            FailoverSuccessTime = configData.FailoverSuccessTime;
            FailbackSuccessTime = configData.FailbackSuccessTime;
            NetworkCard = configData.NetworkCard;
            Password = configData.Password;
            IsHAServerEnable = configData.IsHAServerEnable;
            Language = configData.Language;
        }

        public void SetDefaultConfigData()
        {
            ServerAddress = DefaultServerConfig.SERVER_ADDRESS;
            ServerPort = DefaultServerConfig.SERVER_PORT;
            SMAddress = DefaultServerConfig.SM_ADDRESS;
            SMPort = DefaultServerConfig.SM_PORT;
            FailureDetectionTime = DefaultServerConfig.FAILURE_DETECTION_TIME;
            FailoverSuccessTime = DefaultServerConfig.FAILOVER_SUCCESS_TIME;
            FailbackSuccessTime = DefaultServerConfig.FAILBACK_SUCCESS_TIME;
            NetworkCard = null;
            Password = DefaultServerConfig.PASSWORD;
            IsHAServerEnable = false;
            Language = DefaultServerConfig.LANGUAGE;
        }

        /// <summary>
        /// Returns a plain ServerConfigurations, never the derived handler, so that it serializes
        /// with XmlSerializer(typeof(ServerConfigurations)).
        /// </summary>
        public object Clone()
        {
            ServerConfigurations cloned = new ServerConfigurations();
            cloned.SetConfigData(this);
            return cloned;
        }
    }
}
