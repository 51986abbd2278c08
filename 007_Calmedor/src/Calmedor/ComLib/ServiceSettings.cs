/*
 * Settings the service receives: connection behaviour, VPN adapter MTU, kill switch whitelist and
 * firewall split tunnel parameters. Both constructors fill each collection with an empty instance,
 * so a newly built object has no null lists. A DataContractSerializer does not run constructors
 * when deserializing, so a member missing from the message stays null.
 */
namespace Calmedor.ComLib;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

[DataContract]
public class ServiceSettings
{
    public ServiceSettings()
    {
        FirewallParams = new FirewallParams();
        KillSwitchWhitelist = new string[0];
    }

    /// <summary>
    /// Travels over the data contract but is skipped when the object is serialized with Json.NET.
    /// </summary>
    [DataMember]
    [JsonIgnore]
    public string ClientSettings { get; set; }

    [DataMember] public bool AutoConnect { get; set; }
    [DataMember] public bool BindVpn { get; set; }
    [DataMember] public bool LimitConnectionToVpn { get; set; }
    [DataMember] public bool ReconnectIfConnectionDrops { get; set; }
    /// <summary>
    /// Null leaves the MTU unspecified.
    /// </summary>
    [DataMember] public int? VpnAdapterMtu { get; set; }
    [DataMember] public string[] KillSwitchWhitelist { get; set; }
    [DataMember] public FirewallParams FirewallParams { get; set; }
}

/// <summary>
/// Split tunnel and firewall rules: a mode, app lists for each mode, IP ranges to exclude, and
/// switches that limit connectivity or apps to the VPN.
/// </summary>
[DataContract]
public class FirewallParams
{
    public FirewallParams()
    {
        WhitelistedApps = new List<string>();
        BlacklistedApps = new List<string>();
        LimitToVpnApps = new List<string>();
        ExcludeIPRanges = new string[0];
    }

    /// <summary>
    /// Defaults to None, the zero value of SplitTunnelMode.
    /// </summary>
    [DataMember] public SplitTunnelMode Mode { get; set; }
    [DataMember] public List<string> WhitelistedApps { get; set; }
    [DataMember] public List<string> BlacklistedApps { get; set; }
    [DataMember] public List<string> LimitToVpnApps { get; set; }

    [DataMember] public bool LimitConnectivityToVpn { get; set; }
    [DataMember] public string[] ExcludeIPRanges { get; set; }

    [DataMember] public bool LimitAppsToVpn { get; set; }
}
