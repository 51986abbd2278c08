/*
 * Makes the named bypass processes send outbound traffic from a local address of the primary
 * adapter while traffic is being diverted. Initialization subscribes to three events, and cleanup
 * removes the same three handlers. Each handler rebuilds the rule sets its change affects and then
 * asks the context to refresh its rules. Filtering rules depend only on the process list. Binding
 * rules also need the module to be enabled and the diversion flag to be set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.Firewall;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using Foundation.Networking;
using Foundation.Networking.Vpn;
using Foundation.Vpn.Networking;
using NLog;

namespace Foundation.Vpn.Firewall.BypassProcesses
{
    /// <summary>
    ///     Firewall module that hijacks traffic for processes for transmission over the real network interface.
    /// </summary>
    internal sealed class BypassProcessesFirewallModule : FirewallModuleBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly INetworkInterfaceCatalog       _networkInterfaceCatalog;
        private readonly INetworkStateAwareness         _networkStateAwareness;

        /// <summary>
        /// Set only by the diversion event. It starts false, so binding rules stay empty until that
        /// event reports true.
        /// </summary>
        private bool _connected;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public BypassProcessesFirewallModule(
            [NotNull]   IBypassProcessesFirewallModulePropertiesInternal    moduleProperties,
            [NotNull]   INetworkAdapterInfoService                          networkAdapterInfo,
            [NotNull]   INetworkStateAwareness                              networkStateAwareness,
            [NotNull]   INetworkInterfaceCatalog                            networkInterfaceCatalog)
        {
            _networkInterfaceCatalog = Check.NotNull(networkInterfaceCatalog, nameof(networkInterfaceCatalog));
            _networkStateAwareness = Check.NotNull(networkStateAwareness, nameof(networkStateAwareness));

            ModuleProperties = Check.NotNull(moduleProperties, nameof(moduleProperties));
            NetworkAdapterInfo = Check.NotNull(networkAdapterInfo, nameof(networkAdapterInfo));
        }

        /// <summary>
        ///     Firewall module priority.
        /// </summary>
        public override FirewallModulePriority Priority => FirewallModulePriority.Normal;

        private IBypassProcessesFirewallModulePropertiesInternal ModuleProperties { get; }

        private INetworkAdapterInfoService NetworkAdapterInfo { get; }

        /// <summary>
        /// Both conditions must hold: enabled but not yet diverted gives false and an empty binding
        /// set.
        /// </summary>
        private bool IsActive => _connected && ModuleProperties.Enabled;

        /// <summary>
        ///     Abstract logic for Initialize.
        /// </summary>
        protected override void OnInitialize()
        {
            Logger.Trace(nameof(OnInitialize));

            _networkStateAwareness.IsTrafficDivertedChanged +=
                OnIsTrafficDivertedChanged;
            ModuleProperties.BypassProcessesChanged +=
                HandleBypassProcessesChanged;
            ModuleProperties.EnabledChanged +=
                HandleEnabledChanged;

            // Fire initial rule creation/switching.
            UpdateBindingRules();
            // Runs while _connected is still false, so the binding call above yields an empty set,
            // while filtering rules are built from the current list. UpdateRules then pushes both.
            UpdateFilteringRules();
            UpdateRules();
        }

        /// <summary>
        ///     Abstract logic for Cleanup.
        /// </summary>
        protected override void OnCleanup()
        {
            Logger.Trace(nameof(OnCleanup));

            // Only detaches handlers; the rule arrays keep whatever they last held.
            _networkStateAwareness.IsTrafficDivertedChanged -=
                OnIsTrafficDivertedChanged;
            ModuleProperties.BypassProcessesChanged -=
                HandleBypassProcessesChanged;
            ModuleProperties.EnabledChanged -=
                HandleEnabledChanged;
        }

        private void OnIsTrafficDivertedChanged(object sender, ValueEventArgs<bool> e)
        {
            Logger.Trace(nameof(OnIsTrafficDivertedChanged));

            // Stored even when disabled, so a later enable sees the current diversion state
            // through IsActive.
            _connected = e.Value;

            // When disabled, each earlier rebuild already produced an empty binding set, so
            // rebuilding is skipped.
            if (ModuleProperties.Enabled)
            {
                UpdateBindingRules();
                UpdateRules();
            }
        }

        private void HandleEnabledChanged(object sender, ValueEventArgs<bool> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleEnabledChanged), nameof(e.Value), e.Value);

            // IsActive reads ModuleProperties.Enabled rather than e.Value to decide whether
            // bindings exist.
            UpdateBindingRules();
            UpdateRules();
        }

        private void HandleBypassProcessesChanged(object sender, ValueEventArgs<IReadOnlyCollection<string>> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleBypassProcessesChanged), nameof(e.Value.Count), e.Value.Count);

            // Filtering and binding are both rebuilt from the same updated list before the context
            // refresh.
            UpdateFilteringRules();
            UpdateBindingRules();
            UpdateRules();
        }

        private void UpdateFilteringRules()
        {
            // Creates one rule per listed name, so duplicate names give duplicate rules and an
            // empty list gives an empty array. This does not depend on IsActive.
            FilteringRules = ModuleProperties.BypassProcesses.Select(processName =>
                Context    .CreateFilteringRule($"Process bypass {processName}")
                            .WithProcessName(processName)
                            .WithFilteringFlags(FilteringFlags.None)
                            .Build()).ToArray();
        }

        private void UpdateBindingRules()
        {
            if (!IsActive)
            {
                // An inactive module clears all binding rules.
                BindingRules = new BindingRule[0];
                return;
            }

            var interfaceIndex = NetworkAdapterInfo.PrimaryAdapterInterfaceIndex;

            // BindingRules is reassigned only when the primary interface index resolves to a
            // catalog entry.
            if (_networkInterfaceCatalog.TryGetNetworkInterface(interfaceIndex, out var interface_))
            {
                var interfaceAddresses = interface_.GetIpAddresses()
                                                   .Where(x => !x.IsAny())
                                                   .Select(x => x.Address)
                                                   .ToArray();

                var bypassV4Address = interfaceAddresses.FirstOrDefault(x => x.IsIpV4());
                var bypassV6Address = interfaceAddresses.FirstOrDefault(x => x.IsIpV6());

                // Emits one rule per process for each family that has an address. Three processes
                // with both families give six rules, and a family with no address gives none.
                IEnumerable<BindingRule> GetBindingRules()
                {
                    if (bypassV4Address != null)
                    {
                        foreach (var processName in ModuleProperties.BypassProcesses)
                        {
                            yield return Context.CreateBindingRule()
                                .WithProcessName(processName)
                                .WithAddressFamily(AddressFamily.InterNetwork)
                                .WithNewLocalIPAddress(bypassV4Address)
                                .WithFilteringFlags(FilteringFlags.Outbound)
                                .Build();
                        }
                    }

                    if (bypassV6Address != null)
                    {
                        foreach (var processName in ModuleProperties.BypassProcesses)
                        {
                            yield return Context.CreateBindingRule()
                                .WithProcessName(processName)
                                .WithAddressFamily(AddressFamily.InterNetworkV6)
                                .WithNewLocalIPAddress(bypassV6Address)
                                .WithFilteringFlags(FilteringFlags.Outbound)
                                .Build();
                        }
                    }
                }

                // ToArray runs the iterator immediately, so the process list and addresses are
                // read now rather than later by the context.
                BindingRules = GetBindingRules().ToArray();
            }
        }

        private void UpdateRules()
        {
            // Every handler and initialization ends here after reassigning the rule arrays.
            Context.UpdateRules();
        }
    }
}
