/*
 * Translates a FilteringRule into NF_RULE_EX structures for the NetFilter SDK. It fills one
 * template with flags, direction, family, protocol, local and remote prefixes and masks, and
 * process filters. It then expands the template across the rule's local and remote port lists.
 * Ports are written in network byte order, and a port of 0 or less leaves that field as it is in
 * the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Firewall.Rules;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkFilteringRuleConverter : IFilteringRuleConverter<NF_RULE_EX>
    {
        public IEnumerable<NF_RULE_EX> Convert([NotNull]FilteringRule rule)
        {
            Check.NotNull(rule, nameof(rule));

            // An Unknown protocol is sent as ProtocolType.IP, which has the value 0. The process
            // name is lower-cased so that matching does not depend on case.
            var result =
                new NF_RULE_EX
                {
                    filteringFlag = (uint)rule.FilteringFlags,
                    direction = (byte)rule.Direction,
                    ip_family = (ushort)rule.AddressFamily,
                    protocol = (int)(rule.ProtocolType == ProtocolType.Unknown ? ProtocolType.IP : rule.ProtocolType),
                    localIpAddress = rule.LocalNetworkPrefix.Prefix?.GetAddressBytes(),
                    localIpAddressMask = rule.LocalNetworkPrefix.GetSubnetMaskBytes(),
                    remoteIpAddress = rule.RemoteNetworkPrefix.Prefix?.GetAddressBytes(),
                    remoteIpAddressMask = rule.RemoteNetworkPrefix.GetSubnetMaskBytes(),
                    processId = (uint)rule.ProcessId,
                    processName = rule.ProcessName?.ToLowerInvariant() //lowering case since NF sdk uses string comparison
                };

            // When both lists are empty, the template alone is returned and no port fields are
            // set.
            if (rule.LocalPorts.IsEmpty && rule.RemotePorts.IsEmpty) return new[] { result };
            if (rule.LocalPorts.Any() && rule.RemotePorts.IsEmpty) return rule.LocalPorts.Select(x => Convert(x, 0));
            if (rule.LocalPorts.IsEmpty && rule.RemotePorts.Any()) return rule.RemotePorts.Select(x => Convert(0, x));

            // The result is the cross product of the two port lists. Local ports {80, 443} with
            // remote ports {53} give two rules: (80, 53) and (443, 53). This sequence and the two
            // above are lazy and are rebuilt on every enumeration.
            return rule.LocalPorts.SelectMany(x => rule.RemotePorts.Select(y => Convert(x, y)));

            // The local function starts from the shared template and fills in only the positive
            // ports. HostToNetworkOrder on a short reverses the byte order on little-endian hosts,
            // so 53 (0x0035) becomes 0x3500.
            NF_RULE_EX Convert(int localPort, int remotePort)
            {
                NF_RULE_EX r = result;
                if (localPort > 0) r.localPort = (ushort)IPAddress.HostToNetworkOrder((short)localPort);
                if (remotePort > 0) r.remotePort = (ushort)IPAddress.HostToNetworkOrder((short)remotePort);
                return r;
            }
        }
    }
}
