/*
 * Mutable holder for one VPN connection's settings: an OpenVPN configuration, host name,
 * credentials, DNS servers, excluded addresses and split-tunnel mode. Each is read and written
 * through a get/set pair, with no validation.
 */
namespace VpnSettings;

using System.Net;
using Calmedor.ComLib;

internal class ConnectionSettings
{
    private OpenVpnConfiguration configuration;
    private string hostname;
    private NetworkCredential credentials;
    /// <summary>
    /// Both arrays are kept by reference, so a caller that changes an array after passing it to
    /// SetDnsServers or SetExcludedAddresses also changes these settings. Both stay null until set.
    /// </summary>
    private IPAddress[] dnsServers;
    private IPAddress[] excludedAddresses;
    /// <summary>
    /// This holds its type's default value until SetSplitTunnelMode is called.
    /// </summary>
    private SplitTunnelMode splitTunnelMode;

    public OpenVpnConfiguration GetConfiguration()
    {
        return this.configuration;
    }

    public void SetConfiguration(OpenVpnConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public string GetHostname()
    {
        return this.hostname;
    }

    public void SetHostname(string hostname)
    {
        this.hostname = hostname;
    }

    public NetworkCredential GetCredentials()
    {
        return this.credentials;
    }

    public void SetCredentials(NetworkCredential credentials)
    {
        this.credentials = credentials;
    }

    public IPAddress[] GetDnsServers()
    {
        return this.dnsServers;
    }

    public void SetDnsServers(IPAddress[] dnsServers)
    {
        this.dnsServers = dnsServers;
    }

    public IPAddress[] GetExcludedAddresses()
    {
        return this.excludedAddresses;
    }

    public void SetExcludedAddresses(IPAddress[] excludedAddresses)
    {
        this.excludedAddresses = excludedAddresses;
    }

    public SplitTunnelMode GetSplitTunnelMode()
    {
        return this.splitTunnelMode;
    }

    public void SetSplitTunnelMode(SplitTunnelMode splitTunnelMode)
    {
        this.splitTunnelMode = splitTunnelMode;
    }
}
