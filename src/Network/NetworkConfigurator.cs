using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace HAUtility.Network
{
    /// <summary>
    /// Looks up network adapters by key: the NetworkInterface.Id (under Mono on Linux, the
    /// interface name such as eth0).
    /// </summary>
    public class NetworkConfigurator
    {
        public enum NIC_STATUS
        {
            NOT_FOUND = 0,
            UP = 1,
            DOWN = 2
        }

        /// <summary>
        /// Splits a list joined with HAEnvironment.DELIMITER, leaving out empty parts.
        /// </summary>
        public static string[] GetParsingArray(string list)
        {
            return list.Split(new string[] { HAEnvironment.DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// MAC address of the adapter, or null for an empty or unknown key.
        /// </summary>
        public static string GetMACFromNICKey(string key)
        {
            NetworkInterface nic = FindNIC(key);
            return nic == null ? null : nic.GetPhysicalAddress().ToString();
        }

        public static NIC_STATUS GetNICStatusFromOneNIC(string key)
        {
            NetworkInterface nic = FindNIC(key);
            if (nic == null)
            {
                return NIC_STATUS.NOT_FOUND;
            }
            return nic.OperationalStatus == OperationalStatus.Up ? NIC_STATUS.UP : NIC_STATUS.DOWN;
        }

        private static NetworkInterface FindNIC(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.Id == key);
        }
    }
}
