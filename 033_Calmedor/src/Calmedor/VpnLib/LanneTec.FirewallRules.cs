/*
 * Builds and applies packet-filter rules for the VPN: a DNS override answer handed to the filter
 * event handler, an ordered rule set applied on a state change, and port-53 blocking tied to the
 * VPN adapter. Each method takes a named sub-logger, disposes it in a finally block, and sends any
 * exception to HandleError instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using Calmedor.ComLib;
using Calmedor.Common.Logging;
using System.Net;
using System.IO;
using Calmedor.VpnLib.Settings;
using nfapinet;
using NetworkParsing;

namespace Calmedor.VpnLib
{
	public partial class LanneTec
	{
		internal void OverrideDNS(string hostname = null, IPAddress remote = null)
		{
			IDisposableLogger log = (IDisposableLogger)GetSubLogger(this.logger, "DnsOverride");
			try
			{
				// If either argument is null, the override is cleared: empty host name,
				// unspecified family and no payload.
				if (hostname == null || remote == null)
				{
					this.filterEventHandler.HostName = string.Empty;
					this.filterEventHandler.Family = AddressFamily.Unspecified;
					this.filterEventHandler.Payload = null;
					log.Debug("Disable dns override");
				}
				else
				{
					this.filterEventHandler.HostName = hostname;
					this.filterEventHandler.Family = remote.AddressFamily;
					var isIPv4 = remote.AddressFamily == AddressFamily.InterNetwork;
					var bufSize = isIPv4 ? 4 : 16;
					// The payload is one DNS answer record: 12 fixed bytes, then the address, so
					// IPv4 gives 16 bytes and IPv6 gives 28.
					this.filterEventHandler.Payload = new byte[12 + bufSize];
					var data = this.filterEventHandler.Payload;

					// Bytes 0-1 point the record name at message offset 12, byte 3 is type A (1)
					// or AAAA (28), byte 5 is class 1, the TTL bytes stay zero, and byte 11 is the
					// address length.
					data[0] = 0xC0;
					data[1] = 0x0C;
					data[3] = (byte)(isIPv4 ? 0x1 : 0x1C);
					data[5] = 1;
					data[11] = (byte)bufSize;
					Buffer.BlockCopy(remote.GetAddressBytes(), 0, data, 12, bufSize);
					// Flushing the system DNS cache drops earlier answers for the host, so new
					// lookups go through the filter.
					NativeInterop.IpHelperApi.FlushDnsCache();
					log.Debug(string.Format("Single dns override: {0} -> {1}", hostname, remote));
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, "Failing to restore DNS");
			}
			finally
			{
				if (log != null)
					log.Dispose();
			}
		}

		private void ApplyFirewallRules(string caller = null, FilterAction action = default(FilterAction), AdapterData.VpnAdapter adapter = null, IPAddress serverAddress = null, IKEv2Configuration ikev2Config = null)
		{
			IDisposableLogger logger = (IDisposableLogger)GetSubLogger(this.logger, caller);
			try
			{
				logger.Debug(string.Format("GetType().Name {0}", GetState()));

				var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Configuration.GlobalConfig.Get("DriverInstallPath"));

				// Later rules are each inserted at index 0, so the final order is IKEv2 diversion,
				// server address, adapter, whitelist, divert addresses, and then this base list.
				var rules = new List<NF_RULE_EX>
					{
						ConvertToRule(path),
						VpnFirewall.FirewallRules.ReservedRuleFactory.ReservedRule,
						VpnFirewall.FirewallRules.ProcessRuleFactory.FilterRule,
						VpnFirewall.FirewallRules.ProcessRuleFactory.ProcessRule,
						VpnFirewall.FirewallRules.ProcessRuleFactory.AddressRule,
						VpnFirewall.FirewallRules.BlockRuleFactory.BlockRule
					};

				var divertHelper = Configuration.GlobalConfig.Get<string[]>("DivertProcessName");
				if (divertHelper != null && divertHelper.Length != 0)
				{
					foreach (string entry in divertHelper)
					{
						IPAddress address;
						// Entries that do not parse as IP addresses are skipped, and parsed ones
						// end up at the front in reverse of their configured order.
						if (IPAddress.TryParse(entry, out address))
							rules.Insert(0, VpnFirewall.FirewallRules.ProcessRuleFactory.BuildAddressRule(address, null));
					}
				}

				var settings = (ServiceSettings)GetServiceSettings(this.configuration);
				if (settings.KillSwitchWhitelist.Length != 0)
				{
					foreach (IPNetwork network in IpNetworkExtensions.ToIpNetworks(settings.KillSwitchWhitelist))
					{
						rules.Insert(0, VpnFirewall.FirewallRules.ProcessRuleFactory.BuildAddressRule(network.Network, network.Netmask));
					}
				}

				if (adapter != null)
				{
					// The adapter is refreshed first, so the rule uses its current interface
					// index.
					RefreshAdapter(adapter);
					rules.Insert(0, GetRuleByIndex((int)GetInterfaceIndex(adapter)));
				}
				if (serverAddress != null)
					rules.Insert(0, VpnFirewall.FirewallRules.ProcessRuleFactory.BuildAddressRule(serverAddress, null));
				if (ikev2Config != null)
					rules.InsertRange(0, Diversion(serverAddress, ikev2Config));

				ApplyRules(logger, rules, false);
				// The state changes only after ApplyRules returns, so a throw leaves the previous
				// state in place.
				SetState(action);
			}
			catch (System.Exception ex)
			{
				HandleError(ex, caller + ": Failing to set diversion rules");
			}
			finally
			{
				if (logger != null)
					logger.Dispose();
			}
		}

		internal void BlockDNS(AdapterData.VpnAdapter vpnAdapter)
		{
			try
			{
				// ThrowIfInactive is outside the inner try, so its exception goes straight to
				// HandleError before any logger is created.
				ThrowIfInactive();
				IDisposableLogger logger = (IDisposableLogger)GetSubLogger(this.logger, "DnsFilter");
				try
				{
					NF_RULE rule = default(NF_RULE);
					rule.filteringFlag = 1;
					// The port is stored in network byte order: on a little-endian host, 53
					// becomes 0x3500 (13568).
					rule.remotePort = (ushort)IPAddress.HostToNetworkOrder((short)53);
					// The same rule is used twice: first with family 2 (IPv4) through AddRule,
					// then with family 23 (IPv6) through ApplyRule.
					rule.ip_family = 2;
					var manager = new global::FirewallRules.FirewallRuleManager(logger);
					manager.AddRule(rule, 1);
					rule.ip_family = 23;
					ApplyRule(manager, rule, 1);
					AddAddressRules(manager, vpnAdapter);
					NativeInterop.IpHelperApi.FlushDnsCache();
				}
				finally
				{
					if (logger != null)
					{
						logger.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, "FailingToEnableDnsFiltereing");
			}
		}
	}
}
