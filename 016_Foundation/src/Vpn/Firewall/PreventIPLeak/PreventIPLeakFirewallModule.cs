/*
 * Blocks plain DNS while traffic is reported as diverted and the feature is enabled. Changes to
 * traffic diversion and to Enabled each call UpdateRules. UpdateRules recomputes FilteringRules
 * from both conditions and pushes them through Context.UpdateRules. Unlike the kill switch, this
 * module keeps no shared values and adds no catch-all block.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using Foundation.Networking;
using Foundation.Vpn.Networking;
using JetBrains.Annotations;
using NLog;

namespace Foundation.Vpn.Firewall.PreventIPLeak
{
    internal sealed class PreventIPLeakFirewallModule : FirewallModuleBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly INetworkStateAwareness _networkStateAwareness;
        /// <summary>
        /// Starts false and is set only from IsTrafficDivertedChanged, so no rules exist until that
        /// event reports true.
        /// </summary>
        private bool _isConnected;

        public PreventIPLeakFirewallModule(IPreventIPLeakFirewallModulePropertiesInternal moduleProperties, INetworkStateAwareness networkStateAwareness)
        {
            _networkStateAwareness = Check.NotNull(networkStateAwareness, nameof(networkStateAwareness));
            ModuleProperties = Check.NotNull(moduleProperties, nameof(moduleProperties));
        }

        public override FirewallModulePriority Priority => FirewallModulePriority.High;

        [UsedImplicitly]
        private IPreventIPLeakFirewallModulePropertiesInternal ModuleProperties { get; }

        protected override void OnInitialize()
        {
            Logger.Trace("OnInitialize");
            _networkStateAwareness.IsTrafficDivertedChanged += OnIsTrafficDivertedChanged;
            ModuleProperties.EnabledChanged += HandlePreventIPLeakChanged;
        }

        protected override void OnCleanup()
        {
            Logger.Trace("OnCleanup");
            _networkStateAwareness.IsTrafficDivertedChanged -= OnIsTrafficDivertedChanged;
            ModuleProperties.EnabledChanged -= HandlePreventIPLeakChanged;
        }

        /// <summary>
        /// The event value is cached because UpdateRules needs it when Enabled changes later.
        /// </summary>
        private void OnIsTrafficDivertedChanged(object sender, ValueEventArgs<bool> e)
        {
            Logger.Trace("OnIsTrafficDivertedChanged");
            _isConnected = e.Value;

            UpdateRules();
        }

        /// <summary>
        /// Ignores e.Value and lets UpdateRules reread ModuleProperties.Enabled, so both events go
        /// through one decision.
        /// </summary>
        private void HandlePreventIPLeakChanged(object sender, ValueEventArgs<bool> e)
        {
            Logger.Trace("HandlePreventIPLeakChanged");
            UpdateRules();
        }

        private void UpdateRules()
        {
            // For example, diverted true with Enabled false gives an empty array, which removes
            // this module's rules; with both true the set is one DNS drop rule plus one allow rule
            // per private network.
            FilteringRules = _isConnected && ModuleProperties.Enabled
                ? CreateRules()
                : new FilteringRule[0];

            Context.UpdateRules();
        }

        /// <summary>
        /// Only UDP to remote port 53 is dropped; no rule here matches TCP or any other protocol.
        /// </summary>
        private IReadOnlyCollection<FilteringRule> CreateRules()
        {
            var rules = new List<FilteringRule>();

            //
            // Block DNS.
            var blockDnsRule = Context.CreateFilteringRule("Block DNS")
                .WithProtocol(ProtocolType.Udp)
                .WithRemotePort(53)
                .WithFilteringFlags(FilteringFlags.Drop)
                .Build();

            rules.Add(blockDnsRule);

            //
            // Permit private traffic.
            foreach (var network in ReservedNetworks.PrivateNetworks)
            {
                var permitPrivateRule = Context.CreateFilteringRule($"Allow private network {network}")
                    .WithAddressFamily(network.AddressFamily)
                    .WithRemoteIPNetworkPrefix(network)
                    .WithFilteringFlags(FilteringFlags.None)
                    .Build();

                rules.Add(permitPrivateRule);
            }

            return rules;
        }
    }
}
