/*
 * Builds packet-filter and process-binding rules for the VPN and hands each one to the firewall
 * rule manager, either through ApplyRule or by calling AddRule and AddBindingRule directly. Port
 * rules convert every port to network byte order first. The two binding methods mirror each other:
 * one sends the listed processes to an address, the other sends everything except them. TrimPath
 * is a separate string helper.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Calmedor.ComLib;
using nfapinet;

namespace Calmedor.VpnLib
{
	public partial class LanneTec
	{
		private void AddPortRule(FirewallRules.FirewallRuleManager ruleManager, NF_DIRECTION direction, ushort localPort, ushort remotePort, ushort toLocalPort, ushort toRemotePort, byte[] remoteAddress, byte[] remoteMask = null)
		{
			NF_RULE rule = default(NF_RULE);
			// The ushort is widened to int before swapping. Port 53 (0x00000035) becomes
			// 0x35000000 on a little-endian host, and shifting right 16 bits leaves 0x3500, the
			// port in network order.
			rule.localPort = (ushort)(IPAddress.HostToNetworkOrder(localPort) >> 16);
			rule.remotePort = (ushort)(IPAddress.HostToNetworkOrder(remotePort) >> 16);
			rule.toLocalPort = (ushort)(IPAddress.HostToNetworkOrder(toLocalPort) >> 16);
			rule.toRemotePort = (ushort)(IPAddress.HostToNetworkOrder(toRemotePort) >> 16);
			rule.remoteIpAddress = remoteAddress;
			// A null mask falls back to the shared IPv4 mask.
			rule.remoteIpAddressMask = remoteMask ?? ipv4Mask;
			rule.ip_family = 2;
			rule.direction = (byte)direction;
			rule.filteringFlag = 32768U;
			ApplyRule(ruleManager, rule, 0);
		}

		internal static string TrimPath(object path, int maxLength = 260)
		{
			// When the marker occurs, everything before it is dropped and the marker itself is
			// kept.
			int index = ((string)path).IndexOf("#file-journal-", StringComparison.OrdinalIgnoreCase);
			if (index >= 0)
			{
				path = SubstringRange(path, index, ((string)path).Length - index);
			}
			// A 300-character path with maxLength 260 starts at index 40, so only the last 260
			// characters survive.
			if (GetStringLength(path) > maxLength)
			{
				return (string)SubstringFrom(path, GetStringLength(path) - maxLength);
			}
			return (string)path;
		}

		private static void BindProcessesToAddress(FirewallRules.FirewallRuleManager ruleManager, IPAddress address, ICollection<string> processNames)
		{
			ruleManager.GetLogger().Debug(string.Format(Resources.ANY_isroaming_CFG, address.AddressFamily));
			NF_BINDING_RULE bindingRule = new NF_BINDING_RULE
			{
				ip_family = (ushort)address.AddressFamily,
				newLocalIpAddress = address.GetAddressBytes(),
				filteringFlag = 2UL
			};
			// The same struct is reused, and each iteration changes only the process name, so
			// every per-process rule shares the address and flag set above. An empty collection
			// adds only the final rule.
			foreach (string processName in processNames)
			{
				bindingRule.processName = processName;
				ruleManager.AddBindingRule(bindingRule, 0);
			}
			// The catch-all rule, with no process name and no address, is added after every named
			// one.
			bindingRule.filteringFlag = 0UL;
			bindingRule.processName = "";
			bindingRule.newLocalIpAddress = null;
			ruleManager.AddBindingRule(bindingRule, 0);
		}

		private static void BindAllExceptProcesses(FirewallRules.FirewallRuleManager ruleManager, IPAddress address, ICollection<string> processNames)
		{
			ruleManager.GetLogger().Debug(string.Format(Resources.ANY_notroaming_CFG, address.AddressFamily));
			NF_BINDING_RULE bindingRule = new NF_BINDING_RULE
			{
				ip_family = (ushort)address.AddressFamily,
				filteringFlag = 0UL
			};
			foreach (string processName in processNames)
			{
				bindingRule.processName = processName;
				ruleManager.AddBindingRule(bindingRule, 0);
			}
			// This reverses BindProcessesToAddress: named processes get the flag 0 rule without an
			// address, and only the trailing unnamed rule carries the address.
			bindingRule.filteringFlag = 2UL;
			bindingRule.processName = "";
			bindingRule.newLocalIpAddress = address.GetAddressBytes();
			ruleManager.AddBindingRule(bindingRule, 0);
		}

		private static void BlockIpv6Interface(FirewallRules.FirewallRuleManager ruleManager, int interfaceId)
		{
			LogDebug(GetRuleManagerLogger(ruleManager), StringTable.ResourceStrings.GetString(4896));
			NF_RULE rule = default(NF_RULE);
			rule.filteringFlag = 1U;
			rule.ip_family = 23;
			rule.interfaceId = interfaceId;
			ApplyRule(ruleManager, rule, 1);
		}

		private void AllowDns(FirewallRules.FirewallRuleManager ruleManager, IPAddress address, byte[] mask = null)
		{
			LogDebug(GetRuleManagerLogger(ruleManager), Resources.ANY_allowDns_CFG);
			NF_RULE rule = default(NF_RULE);
			rule.filteringFlag = 0U;
			rule.remotePort = (ushort)(IPAddress.HostToNetworkOrder(53) >> 16);
			rule.ip_family = (ushort)GetAddressFamily(address);
			rule.remoteIpAddress = (byte[])GetIpAddressBytes(address);
			byte[] remoteMask = mask;
			// Without a caller mask, the shared mask for the address's family is used, and any
			// family other than InterNetwork gets the IPv6 mask.
			if (mask == null)
				remoteMask = GetAddressFamily(address) == AddressFamily.InterNetwork ? ipv4Mask : ipv6Mask;
			rule.remoteIpAddressMask = remoteMask;
			// Unlike AddPortRule and BlockIpv6Interface, this calls AddRule directly rather than
			// going through ApplyRule.
			ruleManager.AddRule(rule, 1);
		}
	}
}
