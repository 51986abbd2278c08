/*
 * Switches a packet filter between network states: all traffic unblocked with IKE diverted, only
 * the VPN interface allowed, everything blocked, or safe connect. Most operations open a named
 * sub-logger and build rules, either through FirewallRuleManager or as an NF_RULE_EX list from
 * VpnRuleBuilder. They then apply the rules, record the resulting FilterAction in currentState,
 * and pass failures to HandleError. The stored state and isActive decide whether unblocking goes
 * ahead. IsFirstUdpOpen chooses between installing filters and rewriting rules, and between the
 * full VPN rule set and a single remote rule.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Exceptions;
using nfapinet;
using FilterAction = Calmedor.VpnLib.FilterAction;
using FirewallRuleManager = FirewallRules.FirewallRuleManager;
using VpnRuleBuilder = VpnFirewall.FirewallRules.VpnRuleBuilder;

namespace Calmedor.VpnLib
{
    public partial class LanneTec
    {
        private readonly Settings.Configuration configuration;
        private readonly Calmedor.Common.Logging.ILogger logger;
        private readonly byte[] ipv4Mask;
        private readonly byte[] ipv6Mask;
        private UdpClient ipSecClient;
        private UdpClient ikeClient;
        /// <summary>
        /// Filter context passed both to the IKE allowance when unblocking and to VpnRuleBuilder
        /// when building VPN rules.
        /// </summary>
        private FilterContext diversionRules;
        private List<string> limitToVpnApps;
        private bool limitConnectivityToVpn;
        private bool limitAppsToVpn;
        private readonly FilterEventHandler filterEventHandler;
        private EventHandler exceptionHandler;
        /// <summary>
        /// Last state recorded by SetState; it is only updated after its rules were applied without
        /// an exception.
        /// </summary>
        private FilterAction currentState;
        private bool isActive;

        internal static LanneTec Instance;

        public event EventHandler OnException
        {
            add
            {
                // Lock-free subscription: combine with a snapshot, then store only if the field
                // still holds that snapshot. If another thread changed it first, CompareExchange
                // returns the newer value and the loop retries with it.
                EventHandler current = exceptionHandler;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange(ref exceptionHandler, combined, snapshot);
                }
                while ((object)current != snapshot);
            }
            remove
            {
                EventHandler current = exceptionHandler;
                EventHandler snapshot;

                do
                {
                    snapshot = current;
                    // Delegate.Remove yields null once the last handler is removed, so the field
                    // goes back to empty.
                    EventHandler remaining = (EventHandler)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange(ref exceptionHandler, remaining, snapshot);
                }
                while ((object)current != snapshot);
            }
        }

        internal FilterAction GetState()
        {
            return currentState;
        }

        private void SetState(FilterAction state)
        {
            currentState = state;
        }

        internal void UnblockEverythingAndDivert(IPAddress remoteIp)
        {
            if (remoteIp == null)
            {
                throw new ArgumentNullException(ResolveString(1800));
            }
            // Before the first UDP socket is open, filters are installed instead and the stored
            // state is left as it was.
            if (!IsFirstUdpOpen)
            {
                InstallFilters();
                return;
            }
            // Rules are rewritten only when the state is None or the instance is active. For
            // example, VpnOnly with isActive false returns without changing anything.
            if (GetState() != FilterAction.None && !isActive)
            {
                return;
            }
            Calmedor.Common.Logging.IDisposableLogger disposableLogger = logger.GetSubLogger(ResolveString(1820));
            try
            {
                LogDebug(disposableLogger, FormatString(ResolveString(1876), GetState()));

                try
                {
                    FirewallRuleManager ruleManager = new FirewallRuleManager(disposableLogger);

                    // Existing rules are deleted first, so no earlier block rules remain alongside
                    // the IKE allowance.
                    ruleManager.DeleteRules(false);
                    AllowIkeTraffic(ruleManager, diversionRules, (byte[])GetIpAddressBytes(remoteIp));
                    LogDebug(disposableLogger, ResolveString(1958));
                    // If any step above throws, this is skipped and the previous state stays
                    // recorded.
                    SetState(FilterAction.None);
                }
                catch (Exception exception)
                {
                    HandleError(exception, ResolveString(1998));
                }
            }
            finally
            {
                if (disposableLogger != null)
                {
                    disposableLogger.Dispose();
                }
            }
        }

        /// <summary>
        /// Marks the exception that is then thrown as not recoverable, so listeners and callers
        /// see one error.
        /// </summary>
        private void ThrowIfInactive()
        {
            if (!isActive)
            {
                RecoverableException exception = new RecoverableException(ResolveString(2096));
                SetRecoverable(exception, false);
                throw exception;
            }
        }

        internal void AllowOnlyVpnInterface(IPAddress remote)
        {
            Calmedor.Common.Logging.IDisposableLogger disposableLogger = (Calmedor.Common.Logging.IDisposableLogger)GetSubLogger(logger, ResolveString(2146));

            try
            {
                AdapterData.VpnAdapter vpnAdapter = (AdapterData.VpnAdapter)GetCurrentAdapter(configuration.NetworkAdapters);
                // Without a current VPN adapter this only warns and returns, so the state is not
                // changed.
                if (vpnAdapter == null)
                {
                    LogWarning(disposableLogger, ResolveString(2192));
                    return;
                }
                // The proposed adapter is refreshed here only so that its interface index can be
                // logged.
                AdapterData.VpnAdapter adapter = (AdapterData.VpnAdapter)GetProposedAdapter(GetNetworkAdapters(configuration));
                adapter.Refresh();
                disposableLogger.Debug(FormatString(ResolveString(2236), GetInterfaceIndex(adapter)));
                RefreshAdapter(vpnAdapter);
                int tunnelIndex = (int)vpnAdapter.GetInterfaceIndex();
                LogDebug(disposableLogger, string.Format(ResolveString(2278), tunnelIndex, GetState()));
                // Base rules kept in every case: DHCP, ICMP and loopback.
                List<NF_RULE_EX> list = new List<NF_RULE_EX>
                {
                    VpnRuleBuilder.DhcpRuleFactory.DhcpRule,
                    VpnRuleBuilder.DhcpRuleFactory.IcmpRule,
                    VpnRuleBuilder.LoopbackRuleHolder.LoopbackRule
                };
                // Once UDP is open, the full VPN rule set goes to the front. Before that, only one
                // rule for the remote address is added.
                if (IsFirstUdpOpen)
                {
                    list.InsertRange(0, VpnRuleBuilder.BuildVpnRules(remote, diversionRules));
                }
                else
                {
                    list.Insert(0, VpnRuleBuilder.DhcpRuleFactory.BuildRemoteRule(remote, null));
                }
                // Inserted last at index 0, so the final order is interface rule, then VPN or
                // remote rules, then DHCP, ICMP and loopback.
                list.Insert(0, GetRuleByIndex((int)vpnAdapter.GetInterfaceIndex()));
                ApplyRules(disposableLogger, list, true);
                SetState(FilterAction.VpnOnly);
            }
            catch (Exception ex)
            {
                HandleError(ex, ResolveString(2356));
            }
            finally
            {
                DisposeObject(disposableLogger);
            }
        }

        /// <summary>
        /// Blocking passes no adapter, remote address or IKEv2 configuration.
        /// </summary>
        internal void BlockEverything()
        {
            ApplyFirewallRules(ResolveString(2416), FilterAction.BlockEverything, null, null, null);
        }

        internal void PrepareSafeConnect(
            AdapterData.VpnAdapter vpnAdapter, 
            IPAddress remote, 
            Calmedor.ComLib.IKEv2Configuration ikev2conf = null)
        {
            logger.Debug(string.Concat(ResolveString(2450), remote == null ? null : remote.ToString()));
            // A null remote is only logged; the safe-connect rules are still applied without it.
            if (remote == null)
            {
                LogDebug(logger, ResolveString(2470));
            }
            ApplyFirewallRules(ResolveString(2508), FilterAction.SafeConnect, vpnAdapter, remote, ikev2conf);

            // After the rules are applied, the proposed adapter is refreshed and its interface
            // index is logged.
            AdapterData.VpnAdapter adapter = (AdapterData.VpnAdapter)GetProposedAdapter(GetNetworkAdapters(configuration));
            RefreshAdapter(adapter);
            LogDebug(logger, string.Format(ResolveString(2236), GetInterfaceIndex(adapter)));
        }
    }
}
