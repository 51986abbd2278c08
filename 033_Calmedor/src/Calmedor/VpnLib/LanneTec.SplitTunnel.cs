/*
 * Sets up split tunneling by adding firewall rules that tie chosen processes to the default
 * (non-VPN) adapter's address, and builds the packet-diversion rules used for IKEv2 traffic.
 * ApplySplitTunnel reads the VPN adapter, the proposed default adapter and the firewall
 * parameters, then binds either the listed apps or everything except them. Diversion opens two UDP
 * clients and stores their ports with the IKE and IPSec ports in the diversionRules field before
 * building rules. The VpnDisconnected overloads forward to a three-argument overload with a null
 * first argument.
 */
using Calmedor.ComLib;
using Calmedor.Common.Logging;
using nfapinet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Calmedor.VpnLib
{
    public partial class LanneTec
    {
        internal void ApplySplitTunnel()
        {
            using (IDisposableLogger disposableLogger = logger.Disposable("LanneTec.ApplySplitTunnel", LoggingLevel.Verbose))
            {
                // A null result means no VPN adapter was found, so nothing is changed and no state
                // is set.
                AdapterData.VpnAdapter vpnAdapter = (AdapterData.VpnAdapter)GetCurrentAdapter(configuration.NetworkAdapters);
                if (vpnAdapter == null)
                {
                    disposableLogger.Error("Could not find vpn network adapter.");
                    return;
                }
                AdapterData.VpnAdapter defaultAdapter = (AdapterData.VpnAdapter)GetProposedAdapter(configuration.NetworkAdapters);
                // The default adapter is refreshed here only so its interface index can be logged;
                // it is refreshed again after the checks below.
                RefreshAdapter(defaultAdapter);
                disposableLogger.Debug(string.Format("defaultAdapter: {0}", GetInterfaceIndex(defaultAdapter)));
                try
                {
                    // Called inside the try so that an inactive instance ends in HandleError
                    // rather than escaping this method.
                    ThrowIfInactive();
                    FirewallRules.FirewallRuleManager ruleManager = new FirewallRules.FirewallRuleManager(disposableLogger);
                    FirewallParams fp = (FirewallParams)GetFirewallParams(GetServiceSettings(configuration));
                    if (fp.Mode == SplitTunnelMode.None)
                    {
                        disposableLogger.Debug(ResolveString(2902));
                        return;
                    }
                    // Rules are added only from the None state, so a second call after a
                    // successful one logs the current state and returns without adding duplicate
                    // rules.
                    if (GetState() != FilterAction.None)
                    {
                        disposableLogger.Debug(string.Format(ResolveString(2950), GetState()));
                        return;
                    }
                    // Blacklisted mode binds the listed apps to the default adapter; Whitelisted
                    // mode binds every process except the listed apps.
                    List<string> list = (fp.Mode == SplitTunnelMode.Blacklisted) ? fp.BlacklistedApps : fp.WhitelistedApps;
                    disposableLogger.Info(string.Format(ResolveString(3032), fp.Mode) + (list.Any() ? Environment.NewLine + string.Join(Environment.NewLine, list) : ResolveString(3108)));
                    RefreshAdapter(vpnAdapter);
                    RefreshAdapter(defaultAdapter);
                    bool hasDefaultGateway = vpnAdapter.HasDefaultGateway();
                    ICollection<UnicastIPAddressInformation> addresses = defaultAdapter.GetUnicastAddresses();
                    // Only the first IPv4 unicast address is used; if the default adapter has
                    // none, no binding rules are added for either mode.
                    UnicastIPAddressInformation ipv4 = addresses.FirstOrDefault((UnicastIPAddressInformation a) => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    disposableLogger.Debug(ResolveString(3122) + ((ipv4 == null) ? ResolveString(3166) : ipv4.Address.ToString()));
                    UnicastIPAddressInformation ipv6 = null;
                    disposableLogger.Debug(ResolveString(3178) + ((ipv6 == null) ? ResolveString(3166) : ipv6.Address.ToString()));
                    if (fp.Mode == SplitTunnelMode.Whitelisted)
                    {
                        // In whitelist mode the driver paths join the exclusion list, so they are
                        // not bound to the default adapter either.
                        list = list.Concat(GetDriverPaths()).ToList();
                    }
                    // Trimming runs after the concatenation, so driver paths are trimmed too.
                    list = list.Select((string p) => p.Trim()).ToList();
                    switch (fp.Mode)
                    {
                    case SplitTunnelMode.Blacklisted:
                        if (ipv4 != null)
                        {
                            BindProcessesToAddress(ruleManager, ipv4.Address, list);
                        }
                        if (ipv6 != null)
                        {
                            BindProcessesToAddress(ruleManager, ipv6.Address, list);
                        }
                        break;
                    case SplitTunnelMode.Whitelisted:
                        if (ipv4 != null)
                        {
                            BindAllExceptProcesses(ruleManager, ipv4.Address, list);
                        }
                        if (ipv6 != null)
                        {
                            BindAllExceptProcesses(ruleManager, ipv6.Address, list);
                        }
                        break;
                    }
                    // IPv6 is blocked on both adapters whenever the VPN adapter has no default
                    // gateway or no IPv6 address was chosen above.
                    if (!hasDefaultGateway || ipv6 == null)
                    {
                        disposableLogger.Debug(hasDefaultGateway ? ResolveString(3222) : ResolveString(3316));
                        BlockIpv6Interface(ruleManager, (int)GetInterfaceIndex(vpnAdapter));
                        BlockIpv6Interface(ruleManager, (int)GetInterfaceIndex(defaultAdapter));
                    }
                    // Reached only when no step above threw; after an exception the state stays
                    // unchanged.
                    SetState(FilterAction.SplitTunnel);
                    disposableLogger.Debug(StringTable.ResourceStrings.GetString(3402));
                }
                catch (Exception ex)
                {
                    HandleError(ex, StringTable.ResourceStrings.GetString(3474));
                }
            }
        }

        internal NF_RULE_EX[] Diversion(IPAddress remote, IKEv2Configuration ikev2conf)
        {
            using (IDisposableLogger disposableLogger = logger.Disposable("LanneTec.Diversion", LoggingLevel.Verbose))
            {
                NF_RULE_EX[] result;
                try
                {
                    // If either port is zero, both are replaced, and the passed configuration
                    // object is changed, e.g. IKE 500 with IPSec 0 becomes IKE 80 and IPSec 443.
                    if (ikev2conf.IKE_SA_Port == 0 || ikev2conf.IPSec_SA_Port == 0)
                    {
                        ikev2conf.IKE_SA_Port = 80;
                        ikev2conf.IPSec_SA_Port = 443;
                    }
                    // Each call replaces the ipSecClient and ikeClient fields; the local ports
                    // they got are written into the filter context below.
                    ipSecClient = CreateUdpClient(out ushort ipSecPort);
                    ikeClient = CreateUdpClient(out ushort ikePort);
                    disposableLogger.Debug(string.Format(StringTable.ResourceStrings.GetString(3574), ipSecPort, ikePort, ikev2conf.IKE_SA_Port, ikev2conf.IPSec_SA_Port));
                    FilterContext filterContext = new FilterContext();
                    filterContext.SetRemotePortStart(ipSecPort);
                    SetFirstPort(filterContext, ikePort);
                    // The casts to ushort keep only the low 16 bits of the configured port values.
                    SetSecondPort(filterContext, (ushort)ikev2conf.IKE_SA_Port);
                    SetThirdPort(filterContext, (ushort)ikev2conf.IPSec_SA_Port);
                    // The context is kept in diversionRules so later code can reuse the same
                    // ports.
                    diversionRules = filterContext;
                    result = VpnFirewall.FirewallRules.VpnRuleBuilder.BuildVpnRules(remote, diversionRules);
                }
                catch (Exception ex)
                {
                    HandleError(ex, StringTable.ResourceStrings.GetString(3720));
                    // On any failure an empty rule array is returned instead of throwing.
                    result = new NF_RULE_EX[0];
                }
                return result;
            }
        }

        internal void VpnDisconnected(IPAddress remote, IKEv2Configuration ikev2conf)
        {
            VpnDisconnected(null, remote, ikev2conf);
        }

        internal void VpnDisconnected(IPAddress remote)
        {
            // Passes a null configuration, unlike the overload above.
            VpnDisconnected(null, remote, null);
        }
    }
}
