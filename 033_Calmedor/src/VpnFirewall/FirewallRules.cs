/*
 * Builds nfapinet.NF_RULE_EX filter rules for processes, remote addresses, VPN port pairs, DHCP,
 * ICMPv6 and loopback traffic. Each nested factory fills a default struct and sets only the fields
 * its rule needs, leaving every other field zero or null. Addresses arrive as object and are cast
 * to IPAddress, so any other type throws InvalidCastException, and null throws when its members
 * are read. Ports are converted to network byte order before storing. Static constructors call the
 * embedded assembly loader and Bootstrap.PreparationHook.Prepare before any rule is built.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceProcess;

namespace VpnFirewall {
    internal static class FirewallRules {

        /// <summary>
        /// Runs on first use of FirewallRules, so the embedded assembly loader is set up before any
        /// member of the outer class is used.
        /// </summary>
        static FirewallRules() {
            Initialize();
        }
        internal static void Initialize() {
            Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
        }

        internal abstract class ProcessRuleFactory {
            internal static readonly nfapinet.NF_RULE_EX ProcessRule;
            internal static readonly nfapinet.NF_RULE_EX AddressRule;
            internal static readonly nfapinet.NF_RULE_EX FilterRule;
            /// <summary>
            /// The path passes through LanneTec.TrimPath with 260 before it is stored. The result goes
            /// into processName.
            /// </summary>
            internal static nfapinet.NF_RULE_EX BuildProcessRule(object processPath) {
                nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                rule.filteringFlag = 0u;
                rule.processName = Calmedor.VpnLib.LanneTec.TrimPath(processPath, 260);
                return rule;
            }
            /// <summary>
            /// Builds the rule from the address's family and its raw bytes: 4 bytes for IPv4, 16
            /// for IPv6.
            /// </summary>
            internal static nfapinet.NF_RULE_EX BuildAddressRule(object address, System.Net.IPAddress mask = null) {
                nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                rule.filteringFlag = 0u;
                rule.ip_family = (ushort)GetAddressFamily(address);
                rule.remoteIpAddress = ((System.Net.IPAddress)address).GetAddressBytes();
                // With no mask the mask field stays null, so the rule carries only the address;
                // with a mask it gets the mask's bytes, which should match the address length.
                rule.remoteIpAddressMask = (byte[])(mask != null ? GetRawAddressBytes(mask) : null);
                return rule;
            }
            internal static System.Net.Sockets.AddressFamily GetAddressFamily(object address) {
                return ((System.Net.IPAddress)address).AddressFamily;
            }
            internal static void EnsureNativeLoaded() {
                Bootstrap.PreparationHook.Prepare();
            }
            /// <summary>
            /// IPAddress.HostToNetworkOrder reverses the bytes on a little-endian host and leaves
            /// them unchanged on a big-endian one.
            /// </summary>
            internal static short ToNetworkOrder(short value) {
                return System.Net.IPAddress.HostToNetworkOrder(value);
            }
            internal static object GetRawAddressBytes(object address) {
                return ((System.Net.IPAddress)address).GetAddressBytes();
            }
        }

        internal abstract class BlockRuleFactory {
            internal static readonly nfapinet.NF_RULE_EX BlockRule;
            /// <summary>
            /// Same process-path handling as BuildProcessRule; only the filteringFlag differs, 1
            /// here instead of 0.
            /// </summary>
            internal static nfapinet.NF_RULE_EX BuildBlockRule(object processPath) {
                nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                rule.filteringFlag = 1u;
                rule.processName = Calmedor.VpnLib.LanneTec.TrimPath(processPath, 260);
                return rule;
            }
            /// <summary>
            /// Runs on first access to BlockRuleFactory: first the assembly loader, then Prepare,
            /// and only then is BlockRule built, with filteringFlag 1 and every other field left at
            /// its default.
            /// </summary>
            static BlockRuleFactory() {
                LoadConfiguration();
                PrepareNativeLibrary();
                nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                rule.filteringFlag = 1u;
                BlockRule = rule;
            }
            internal static void LoadConfiguration() {
                Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
            }
            internal static void PrepareNativeLibrary() {
                Bootstrap.PreparationHook.Prepare();
            }
        }

        internal abstract class ReservedRuleFactory {
            internal static readonly nfapinet.NF_RULE_EX ReservedRule;
            internal static void LoadReservedConfiguration() {
                Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
            }
            internal static void PrepareReservedLibrary() {
                Bootstrap.PreparationHook.Prepare();
            }
        }

        internal abstract class VpnRuleBuilder {
            /// <summary>
            /// Returns four rules in mirrored pairs for the given address. Pair one: an inbound
            /// rule with local and remote ports from the context's RemotePortStart and
            /// LocalPortStart, redirected to 500/500, and an outbound rule that maps 500/500 back
            /// to those two start ports. Pair two does the same with RemotePortEnd and LocalPortEnd
            /// and 4500. The context must be a LanneTec.FilterContext, or the cast throws.
            /// </summary>
            internal static nfapinet.NF_RULE_EX[] BuildVpnRules(object address, object context) {
                return new nfapinet.NF_RULE_EX[] { CreateFilterRule(nfapinet.NF_DIRECTION.NF_D_IN, GetFirstPort(context), GetSecondPort(context), 500, 500, address), CreateFilterRule(nfapinet.NF_DIRECTION.NF_D_OUT, 500, 500, GetFirstPort(context), GetSecondPort(context), address), CreateFilterRule(nfapinet.NF_DIRECTION.NF_D_IN, GetThirdPort(context), GetFourthPort(context), 4500, 4500, address), CreateFilterRule(nfapinet.NF_DIRECTION.NF_D_OUT, 4500, 4500, GetThirdPort(context), ((Calmedor.VpnLib.LanneTec.FilterContext)context).GetLocalPortEnd(), address) };
            }
            /// <summary>
            /// Every field not set here, including protocol and the masks, stays at its default, so
            /// the rule matches on direction, address family, remote address and the four ports.
            /// </summary>
            private static nfapinet.NF_RULE_EX BuildFilterRule(nfapinet.NF_DIRECTION direction, ushort localPort, ushort remotePort, ushort toLocalPort, ushort toRemotePort, object address) {
                nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                rule.filteringFlag = 32768u;
                rule.ip_family = (ushort)GetRemoteAddressFamily(address);
                rule.direction = (byte)direction;
                rule.remoteIpAddress = (byte[])GetRemoteAddressBytes(address);
                // Each port is cast to short before the byte swap and back to ushort after, which
                // keeps the bit pattern. For example, 500 (0x01F4) becomes 0xF401, that is 62465,
                // on a little-endian host. Ports above 32767 also survive the round trip.
                rule.localPort = (ushort)System.Net.IPAddress.HostToNetworkOrder((short)localPort);
                rule.remotePort = (ushort)ToNetworkPort((short)remotePort);
                rule.toLocalPort = (ushort)ToNetworkPort((short)toLocalPort);
                rule.toRemotePort = (ushort)ToNetworkPort((short)toRemotePort);
                return rule;
            }
            static VpnRuleBuilder() {
                LoadSettings();
            }
            internal static ushort GetFirstPort(object context) {
                return ((Calmedor.VpnLib.LanneTec.FilterContext)context).GetRemotePortStart();
            }
            internal static ushort GetSecondPort(object context) {
                return ((Calmedor.VpnLib.LanneTec.FilterContext)context).GetLocalPortStart();
            }
            /// <summary>
            /// Forwards to BuildFilterRule unchanged, so both entry points produce identical rules.
            /// </summary>
            internal static nfapinet.NF_RULE_EX CreateFilterRule(nfapinet.NF_DIRECTION direction, ushort localPort, ushort remotePort, ushort toLocalPort, ushort toRemotePort, object address) {
                return BuildFilterRule(direction, localPort, remotePort, toLocalPort, toRemotePort, address);
            }
            internal static ushort GetThirdPort(object context) {
                return ((Calmedor.VpnLib.LanneTec.FilterContext)context).GetRemotePortEnd();
            }
            internal static ushort GetFourthPort(object context) {
                return ((Calmedor.VpnLib.LanneTec.FilterContext)context).GetLocalPortEnd();
            }
            internal static System.Net.Sockets.AddressFamily GetRemoteAddressFamily(object address) {
                return ((System.Net.IPAddress)address).AddressFamily;
            }
            internal static object GetRemoteAddressBytes(object address) {
                return ((System.Net.IPAddress)address).GetAddressBytes();
            }
            internal static short ToNetworkPort(short port) {
                return System.Net.IPAddress.HostToNetworkOrder(port);
            }
            internal static void LoadSettings() {
                Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
            }

            internal abstract class DhcpRuleFactory {
                internal static readonly nfapinet.NF_RULE_EX DhcpRule;
                internal static readonly nfapinet.NF_RULE_EX IcmpRule;
                /// <summary>
                /// Works like BuildAddressRule in ProcessRuleFactory, but sets filteringFlag to
                /// 384: the address family and bytes come from the address, and the mask stays null
                /// when none is given.
                /// </summary>
                internal static nfapinet.NF_RULE_EX BuildRemoteRule(object address, System.Net.IPAddress mask = null) {
                    nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                    rule.filteringFlag = 384u;
                    rule.ip_family = (ushort)GetAddressFamilyOf(address);
                    rule.remoteIpAddress = (byte[])GetAddressBytesOf(address);
                    rule.remoteIpAddressMask = (byte[])(mask != null ? GetMaskBytes(mask) : null);
                    return rule;
                }
                /// <summary>
                /// Sets only the interface id, so the rule is keyed to that interface and carries
                /// no address or port.
                /// </summary>
                internal static nfapinet.NF_RULE_EX BuildInterfaceRule(int interfaceId) {
                    nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                    rule.filteringFlag = 384u;
                    rule.interfaceId = interfaceId;
                    return rule;
                }
                /// <summary>
                /// Runs on first access to DhcpRuleFactory: the loader and Prepare run first, then
                /// the two shared rules are built once and kept read-only.
                /// </summary>
                static DhcpRuleFactory() {
                    Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
                    InitializeDhcpNative();
                    nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                    rule.filteringFlag = 384u;
                    // The value 2 equals AddressFamily.InterNetwork, so this is IPv4, and protocol
                    // 17 is UDP.
                    rule.ip_family = 2;
                    rule.protocol = 17;
                    rule.direction = 3;
                    // Ports 68 and 67 are the standard DHCP client and server ports, and they are
                    // swapped to network order like every other port here.
                    rule.localPort = (ushort)ToNetworkPort(68);
                    rule.remotePort = (ushort)ToNetworkPort(67);
                    DhcpRule = rule;
                    rule = default(nfapinet.NF_RULE_EX);
                    rule.filteringFlag = 384u;
                    // The value 23 equals AddressFamily.InterNetworkV6 and protocol 58 is ICMPv6;
                    // no address or port is set, so the rule covers all ICMPv6 traffic.
                    rule.ip_family = 23;
                    rule.protocol = 58;
                    IcmpRule = rule;
                }
                internal static System.Net.Sockets.AddressFamily GetAddressFamilyOf(object address) {
                    return ((System.Net.IPAddress)address).AddressFamily;
                }
                internal static object GetAddressBytesOf(object address) {
                    return ((System.Net.IPAddress)address).GetAddressBytes();
                }
                internal static object GetMaskBytes(object mask) {
                    return ((System.Net.IPAddress)mask).GetAddressBytes();
                }
                internal static void InitializeDhcpNative() {
                    Bootstrap.PreparationHook.Prepare();
                }
                internal static short ToNetworkPort(short port) {
                    return System.Net.IPAddress.HostToNetworkOrder(port);
                }
            }

            internal abstract class LoopbackRuleHolder {
                internal static readonly nfapinet.NF_RULE_EX LoopbackRule;
                /// <summary>
                /// Builds LoopbackRule once, on first access, after the loader and Prepare. Only
                /// filteringFlag is set, to 129, and every other field stays at its default.
                /// </summary>
                static LoopbackRuleHolder() {
                    LoadSettingsData();
                    Bootstrap.PreparationHook.Prepare();
                    nfapinet.NF_RULE_EX rule = default(nfapinet.NF_RULE_EX);
                    rule.filteringFlag = 129u;
                    LoopbackRule = rule;
                }
                internal static void LoadSettingsData() {
                    Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
                }
            }
        }
    }
}
