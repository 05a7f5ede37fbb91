/*
 * Defines a callback that receives a NetworkConfigurator.NIC_STATUS value.
 */
using System.Net.NetworkInformation;

namespace HAUtility.Network
{
    public delegate void OnNICStatusChangeEventHandler(NetworkConfigurator.NIC_STATUS nicStatus);
}
