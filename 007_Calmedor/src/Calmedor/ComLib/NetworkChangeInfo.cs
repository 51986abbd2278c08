/*
 * Data contracts describing a network change: the interface type and, for Wi-Fi, the network name
 * and whether it is secured. Both types override ToString for logging.
 */
namespace Calmedor.ComLib;

using System.Net.NetworkInformation;
using System.Runtime.Serialization;

[DataContract]
public class NetworkChangeInfo
{
    [DataMember] public NetworkInterfaceType NetworkInterfaceType { get; set; }
    [DataMember] public WifiInfo WifiInfo { get; set; }

    public override string ToString()
    {
        // A null WifiInfo prints as empty brackets, for example "Ethernet []".
        return $"{NetworkInterfaceType} [{WifiInfo}]";
    }
}

[DataContract]
public class WifiInfo
{
    [DataMember] public string Ssid { get; set; }
    [DataMember] public bool IsSecure { get; set; }

    public override string ToString()
    {
        // Prints the name and the security flag as True or False.
        return $"{Ssid} {IsSecure}";
    }
}
