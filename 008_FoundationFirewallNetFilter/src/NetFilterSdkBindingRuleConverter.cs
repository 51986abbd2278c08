/*
 * Converts one BindingRule into the NF_BINDING_RULE structures the NetFilter SDK takes. It fills
 * one template structure with the rule's flags, address family, protocol, local prefix and mask,
 * replacement local address, process filters and replacement port. It then returns either that
 * template alone or one copy of it for each local port.
 */
using System;
using System.Linq;
using System.Net;
using Foundation.Annotations;
using Foundation.Firewall.Rules;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkBindingRuleConverter : IBindingRuleConverter<NF_BINDING_RULE>
    {
        public NF_BINDING_RULE[] Convert([NotNull] BindingRule rule)
        {
            Check.NotNull(rule, nameof(rule));

            var result =
                new NF_BINDING_RULE
                {
                    filteringFlag = (uint)rule.FilteringFlags,
                    ip_family = (ushort)rule.AddressFamily,
                    protocol = (int)rule.ProtocolType,
                    localIpAddress = rule.LocalNetworkPrefix.Prefix?.GetAddressBytes(),
                    localIpAddressMask = rule.LocalNetworkPrefix.GetSubnetMaskBytes(),
                    newLocalIpAddress = rule.NewLocalIPAddress?.GetAddressBytes(),
                    processId = (uint)rule.ProcessId,
                    processName = rule.ProcessName,
                    newLocalPort = (ushort)IPAddress.HostToNetworkOrder((short)rule.NewLocalPort)
                };
            if (rule.LocalPorts.IsEmpty) return new[] { result };
            return rule.LocalPorts.Select(localPort =>
            {
                NF_BINDING_RULE r = result;
                // A port of 0 or less leaves localPort as the template has it. With LocalPorts
                // {80, 443} the result holds two entries that differ only in localPort: 0x5000 and
                // 0xBB01 on a little-endian host.
                if (localPort > 0) r.localPort = (ushort)IPAddress.HostToNetworkOrder((short)localPort);
                return r;
            }).ToArray();
        }
    }
}
