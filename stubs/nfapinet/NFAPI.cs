// Stand-in for the NetFilter SDK's nfapinet wrapper class NFAPI (the managed face of nfapi.dll and its
// Windows-only driver). No driver is reached: the state the driver would hold is kept in memory
// (handlers, filtering and binding rules, posted data), so callers run and tests can read what was
// handed to the driver.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace nfapinet
{
    public static partial class NFAPI
    {
        /// <summary>Which post call handed data to the driver.</summary>
        public enum PostKind
        {
            TcpReceive,
            TcpSend,
            UdpReceive,
            UdpSend,
            IpReceive,
            IpSend,
        }

        /// <summary>A copy of the data handed to one post call.</summary>
        public sealed class Post
        {
            public PostKind Kind { get; internal set; }
            public ulong Id { get; internal set; }
            public byte[] RemoteAddress { get; internal set; }
            public byte[] Data { get; internal set; }
            public NF_IP_PACKET_OPTIONS IpOptions { get; internal set; }
        }

        private static readonly object Sync = new object();
        private static readonly List<NF_RULE_EX> rules = new List<NF_RULE_EX>();
        private static readonly List<NF_BINDING_RULE> bindingRules = new List<NF_BINDING_RULE>();
        private static readonly List<Post> posts = new List<Post>();
        private static bool initialized;

        public static NF_EventHandler EventHandler { get; private set; }
        public static NF_IPEventHandler IPEventHandler { get; private set; }
        public static bool IsInitialized { get { lock (Sync) return initialized; } }

        /// <summary>Filtering rules in the order the driver would match them.</summary>
        public static IReadOnlyList<NF_RULE_EX> Rules { get { lock (Sync) return rules.ToArray(); } }
        public static IReadOnlyList<NF_BINDING_RULE> BindingRules { get { lock (Sync) return bindingRules.ToArray(); } }
        public static IReadOnlyList<Post> Posts { get { lock (Sync) return posts.ToArray(); } }

        public static void nf_setOptions(uint nThreads, uint flags)
        {
        }

        public static NF_STATUS nf_registerDriver(string driverName)
        {
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        /// <summary>Stores the handler; the filtering thread starts, so threadStart is called.</summary>
        public static NF_STATUS nf_init(string driverName, NF_EventHandler pHandler)
        {
            lock (Sync)
            {
                EventHandler = pHandler;
                initialized = true;
            }
            pHandler?.threadStart();
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static void nf_setIPEventHandler(NF_IPEventHandler pHandler)
        {
            lock (Sync)
                IPEventHandler = pHandler;
        }

        /// <summary>Stops the filtering thread (threadEnd is called) and drops all state of the session.</summary>
        public static void nf_free()
        {
            NF_EventHandler handler;
            lock (Sync)
            {
                handler = initialized ? EventHandler : null;
                initialized = false;
                EventHandler = null;
                IPEventHandler = null;
                rules.Clear();
                bindingRules.Clear();
                posts.Clear();
            }
            handler?.threadEnd();
        }

        public static NF_STATUS nf_addRule(NF_RULE pRule, int toHead)
        {
            var rule = new NF_RULE_EX
            {
                protocol = pRule.protocol,
                processId = pRule.processId,
                direction = pRule.direction,
                localPort = pRule.localPort,
                remotePort = pRule.remotePort,
                ip_family = pRule.ip_family,
                localIpAddress = pRule.localIpAddress,
                localIpAddressMask = pRule.localIpAddressMask,
                remoteIpAddress = pRule.remoteIpAddress,
                remoteIpAddressMask = pRule.remoteIpAddressMask,
                filteringFlag = pRule.filteringFlag,
                toLocalPort = pRule.toLocalPort,
                toRemotePort = pRule.toRemotePort,
                interfaceId = pRule.interfaceId,
            };
            return nf_addRuleEx(rule, toHead);
        }

        /// <summary>A non-zero toHead puts the rule first, otherwise it is appended.</summary>
        public static NF_STATUS nf_addRuleEx(NF_RULE_EX pRule, int toHead)
        {
            lock (Sync)
            {
                if (!initialized)
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                if (toHead != 0)
                    rules.Insert(0, pRule);
                else
                    rules.Add(pRule);
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        /// <summary>Replaces all filtering rules with the given ones.</summary>
        public static NF_STATUS nf_setRulesEx(NF_RULE_EX[] pRules)
        {
            lock (Sync)
            {
                if (!initialized)
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                if (pRules == null)
                    return NF_STATUS.NF_STATUS_FAIL;
                rules.Clear();
                rules.AddRange(pRules);
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_deleteRules()
        {
            lock (Sync)
            {
                if (!initialized)
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                rules.Clear();
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_addBindingRule(NF_BINDING_RULE pRule, int toHead)
        {
            lock (Sync)
            {
                if (!initialized)
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                if (toHead != 0)
                    bindingRules.Insert(0, pRule);
                else
                    bindingRules.Add(pRule);
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_deleteBindingRules()
        {
            lock (Sync)
            {
                if (!initialized)
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                bindingRules.Clear();
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_completeTCPConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo)
        {
            return IsInitialized ? NF_STATUS.NF_STATUS_SUCCESS : NF_STATUS.NF_STATUS_NOT_INITIALIZED;
        }

        public static NF_STATUS nf_completeUDPConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnInfo)
        {
            return IsInitialized ? NF_STATUS.NF_STATUS_SUCCESS : NF_STATUS.NF_STATUS_NOT_INITIALIZED;
        }

        public static NF_STATUS nf_tcpPostReceive(ulong id, IntPtr buf, int len)
        {
            return Record(PostKind.TcpReceive, id, IntPtr.Zero, buf, len, default(NF_IP_PACKET_OPTIONS));
        }

        public static NF_STATUS nf_tcpPostSend(ulong id, IntPtr buf, int len)
        {
            return Record(PostKind.TcpSend, id, IntPtr.Zero, buf, len, default(NF_IP_PACKET_OPTIONS));
        }

        public static NF_STATUS nf_udpPostReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options)
        {
            return Record(PostKind.UdpReceive, id, remoteAddress, buf, len, default(NF_IP_PACKET_OPTIONS));
        }

        public static NF_STATUS nf_udpPostSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options)
        {
            return Record(PostKind.UdpSend, id, remoteAddress, buf, len, default(NF_IP_PACKET_OPTIONS));
        }

        public static NF_STATUS nf_ipPostReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS options)
        {
            return Record(PostKind.IpReceive, 0, IntPtr.Zero, buf, len, options);
        }

        public static NF_STATUS nf_ipPostSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS options)
        {
            return Record(PostKind.IpSend, 0, IntPtr.Zero, buf, len, options);
        }

        /// <summary>Copies the posted bytes (and the sockaddr at remoteAddress, if any) as the driver would take them.</summary>
        private static NF_STATUS Record(PostKind kind, ulong id, IntPtr remoteAddress, IntPtr buf, int len, NF_IP_PACKET_OPTIONS options)
        {
            if (len < 0 || (len > 0 && buf == IntPtr.Zero))
                return NF_STATUS.NF_STATUS_FAIL;
            var post = new Post { Kind = kind, Id = id, Data = new byte[len], IpOptions = options };
            if (len > 0)
                Marshal.Copy(buf, post.Data, 0, len);
            if (remoteAddress != IntPtr.Zero)
            {
                // sockaddr_in (family 2) is 16 bytes, sockaddr_in6 is the full 28.
                post.RemoteAddress = new byte[Marshal.ReadInt16(remoteAddress) == 2 ? 16 : NF_CONSTS.NF_MAX_ADDRESS_LENGTH];
                Marshal.Copy(remoteAddress, post.RemoteAddress, 0, post.RemoteAddress.Length);
            }
            lock (Sync)
            {
                if (!initialized)
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                posts.Add(post);
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }
    }
}
