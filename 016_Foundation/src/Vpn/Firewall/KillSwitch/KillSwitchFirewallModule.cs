/*
 * Turns a broken VPN connection into a firewall block and lifts the block again on reconnect. Two
 * shared values, fetched by name from the value catalog, drive it: WasConnected decides whether a
 * break may block, and BlockFilterState holds whether blocking is on. Session events, changes to
 * the Enabled flag and changes to WasConnected only set BlockFilterState. Within this module only
 * HandleBlockFilterStateChanged rebuilds FilteringRules and pushes them through
 * Context.UpdateRules. Events are subscribed in OnInitialize and unsubscribed in OnCleanup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using Foundation.Networking;
using JetBrains.Annotations;
using NLog;

namespace Foundation.Vpn.Firewall.KillSwitch
{
    internal sealed class KillSwitchFirewallModule : FirewallModuleBase
    {
        // ReSharper disable once InconsistentNaming
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IVpnSessionEvents _vpnSessionEvents;

        public KillSwitchFirewallModule(IKillSwitchFirewallModulePropertiesInternal moduleProperties,
                                        IValueProviderCatalog valueProviderCatalog,
                                        IVpnSessionEvents vpnSessionEvents)
        {
            _vpnSessionEvents = Check.NotNull(vpnSessionEvents, nameof(vpnSessionEvents));
            ModuleProperties = Check.NotNull(moduleProperties, nameof(moduleProperties));

            Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));

            // The result of TryGetValuable is discarded, so the module depends on
            // VpnFirewallModule registering "BlockFilterState" under exactly this name.
            _ = valueProviderCatalog
                .Get<Bool>("BlockFilterState")
                .TryGetValuable(out var blockFilterState);
            BlockFilterState = blockFilterState;

            // Same lookup for WasConnected; this module reads the value and reacts to its changes
            // but never sets it.
            _ = valueProviderCatalog
                .Get<Bool>("WasConnected")
                .TryGetValuable(out var wasConnected);
            WasConnected = wasConnected;
        }

        public override FirewallModulePriority Priority => FirewallModulePriority.High;

        [UsedImplicitly]
        private IKillSwitchFirewallModulePropertiesInternal ModuleProperties { get; }

        private IValuable<Bool> WasConnected { get; }
        private IValuable<Bool> BlockFilterState { get; }

        protected override void OnInitialize()
        {
            Logger.Trace("OnInitialize");
            _vpnSessionEvents.SessionStarted += HandleConnected;
            _vpnSessionEvents.SessionRestarted += HandleConnected;
            _vpnSessionEvents.ConnectionBroken += HandleBroken;

            // Each subscription here has a matching removal in OnCleanup; adding a handler to one
            // method and not the other would leave that handler attached after cleanup.
            ModuleProperties.EnabledChanged += HandleKillSwitchEnabledChanged;
            BlockFilterState.ValueChanged += HandleBlockFilterStateChanged;
            WasConnected.ValueChanged += HandleWasConnectedChanged;
        }

        protected override void OnCleanup()
        {
            Logger.Trace("OnCleanup");
            _vpnSessionEvents.SessionStarted -= HandleConnected;
            _vpnSessionEvents.SessionRestarted -= HandleConnected;
            _vpnSessionEvents.ConnectionBroken -= HandleBroken;

            ModuleProperties.EnabledChanged -= HandleKillSwitchEnabledChanged;
            BlockFilterState.ValueChanged -= HandleBlockFilterStateChanged;
            WasConnected.ValueChanged -= HandleWasConnectedChanged;
        }

        /// <summary>
        /// Runs on both SessionStarted and SessionRestarted, so a new or restored session ends any
        /// block, but only while the kill switch is enabled.
        /// </summary>
        private void HandleConnected(object sender, ValueEventArgs<IVpnConnectionInfo> e)
        {
            Logger.Trace("HandleConnected");
            if (ModuleProperties.Enabled && BlockFilterState.Value)
            {
                Logger.Info(CultureInfo.InvariantCulture, "{0}: Disable Kill Switch.", nameof(HandleConnected));
                BlockFilterState.Value = Bool.False;
            }
        }

        /// <summary>
        /// Blocks only when the kill switch is enabled and a connection had been made; a break
        /// while WasConnected is still false, as it is before the first connection, leaves traffic
        /// alone.
        /// </summary>
        private void HandleBroken(object sender, EventArgs e)
        {
            Logger.Trace("HandleBroken");
            if (ModuleProperties.Enabled && WasConnected.Value)
            {
                Logger.Info(CultureInfo.InvariantCulture, "{0}: Enable Kill Switch.", nameof(HandleBroken));
                BlockFilterState.Value = Bool.True;
            }
        }

        /// <summary>
        /// Turning the kill switch off while blocking clears BlockFilterState, and the change
        /// handler then empties the rules; turning it on never blocks by itself but waits for the
        /// next broken connection.
        /// </summary>
        private void HandleKillSwitchEnabledChanged(object sender, ValueEventArgs<bool> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleKillSwitchEnabledChanged), nameof(e.Value), e.Value);
            bool enabled = e.Value;
            if (BlockFilterState.Value && !enabled)
            {
                BlockFilterState.Value = Bool.False;
            }
        }

        private void HandleBlockFilterStateChanged(object sender, ValueEventArgs<Bool> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleBlockFilterStateChanged), nameof(e.Value), e.Value);
            // Rules are built only when the kill switch is enabled and blocking is on; otherwise
            // an empty array removes this module's rules. For example, with both true the set is
            // three drop rules, then one allow rule per private network, then a final drop-all
            // rule.
            FilteringRules = !ModuleProperties.Enabled || !BlockFilterState.Value
                ? new FilteringRule[0]
                : CreateRules();

            // Context.UpdateRules also runs for the empty set, so clearing the rules takes effect
            // as well.
            UpdateRules();
        }

        /// <summary>
        /// If WasConnected falls to false while blocking, the block is lifted, so a block never
        /// outlasts the record of a prior connection.
        /// </summary>
        private void HandleWasConnectedChanged(object sender, ValueEventArgs<Bool> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleWasConnectedChanged), nameof(e.Value), e.Value);
            var wasConnected = e.Value;
            if (ModuleProperties.Enabled && BlockFilterState.Value && !wasConnected)
            {
                BlockFilterState.Value = Bool.False;
            }
        }

        private void UpdateRules()
        {
            Context.UpdateRules();
        }

        private IReadOnlyCollection<FilteringRule> CreateRules()
        {
            // Builds rules in a fixed order: drop ICMP and ICMPv6 (both with Callout), drop UDP
            // port 53, allow each private network, then drop everything.
            var rules = new List<FilteringRule>();

            //
            // Disable ICMP
            var disableIcmpEchoRule = Context.CreateFilteringRule("Block ICMP")
                .WithProtocol(ProtocolType.Icmp)
                .WithFilteringFlags(FilteringFlags.Drop | FilteringFlags.Callout)
                .Build();

            var disableIcmpEchoV6Rule = Context.CreateFilteringRule("Block ICMP IPv6")
                .WithProtocol(ProtocolType.IcmpV6)
                .WithFilteringFlags(FilteringFlags.Drop | FilteringFlags.Callout)
                .Build();

            //
            // Block DNS.
            var blockDnsRule = Context.CreateFilteringRule("Block DNS")
                .WithProtocol(ProtocolType.Udp)
                .WithRemotePort(53)
                .WithFilteringFlags(FilteringFlags.Drop)
                .Build();

            rules.Add(disableIcmpEchoRule);
            rules.Add(disableIcmpEchoV6Rule);
            rules.Add(blockDnsRule);

            //
            // Permit private traffic.
            foreach (var network in ReservedNetworks.PrivateNetworks)
            {
                // FilteringFlags.None means no Drop flag, so each private range is marked as
                // allowed rather than dropped.
                var permitPrivateRule = Context.CreateFilteringRule($"Allow private network {network}")
                    .WithAddressFamily(network.AddressFamily)
                    .WithRemoteIPNetworkPrefix(network)
                    .WithFilteringFlags(FilteringFlags.None)
                    .Build();

                rules.Add(permitPrivateRule);
            }

            //
            // Block everything else.
            var blockRule = Context.CreateFilteringRule("Block everything")
                .WithFilteringFlags(FilteringFlags.Drop)
                .Build();

            // The catch-all rule is added last and has no protocol, port or address condition.
            rules.Add(blockRule);

            return rules;
        }
    }
}
