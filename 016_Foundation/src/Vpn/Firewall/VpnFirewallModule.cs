/*
 * Registers the VPN firewall pieces with the composition container: two shared Bool values, three
 * properties singletons, four firewall modules appended to the IFirewallModule collection, and two
 * bypass routing services.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Composition;
using Foundation.Firewall.Modules;
using Foundation.Vpn.Firewall.BypassDomains;
using Foundation.Vpn.Firewall.BypassProcesses;
using Foundation.Vpn.Firewall.KillSwitch;
using Foundation.Vpn.Firewall.PreventIPLeak;
using JetBrains.Annotations;

namespace Foundation.Vpn.Firewall
{
    [PublicAPI]
    public sealed class VpnFirewallModule : ICompositionModule
    {
        private readonly IValueProviderRegistrar _valueProviderRegistrar;

        public VpnFirewallModule(IValueProviderRegistrar valueProviderRegistrar)
        {
            _valueProviderRegistrar = Check.NotNull(valueProviderRegistrar, nameof(valueProviderRegistrar));
        }

        public void Register(ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            // The name must match the one KillSwitchFirewallModule looks up; because the value
            // starts false, there are no kill-switch rules until a broken connection sets it.
            _valueProviderRegistrar.Register("BlockFilterState", Valuable.Create(Bool.False));
            // WasConnected, which the kill switch also reads, starts false: nothing is blocked
            // until a connection was made.
            _valueProviderRegistrar.Register("WasConnected", Valuable.Create(Bool.False));

            // One implementation type is registered under both the public and the internal
            // interface, so Enabled set through the public one can reach the EnabledChanged
            // handler the module subscribed through the internal one.
            registrar.RegisterSingleton(new[] { typeof(IKillSwitchFirewallModuleProperties), typeof(IKillSwitchFirewallModulePropertiesInternal) }, typeof(DefaultKillSwitchFirewallModuleProperties));
            registrar.AppendToSingletonCollection<IFirewallModule, KillSwitchFirewallModule>();

            registrar.RegisterSingleton(new[] { typeof(IPreventIPLeakFirewallModuleProperties), typeof(IPreventIPLeakFirewallModulePropertiesInternal) }, typeof(DefaultPreventIPLeakFirewallModuleProperties));
            registrar.AppendToSingletonCollection<IFirewallModule, PreventIPLeakFirewallModule>();

            registrar.RegisterSingleton(new[] { typeof(IBypassProcessesFirewallModuleProperties), typeof(IBypassProcessesFirewallModulePropertiesInternal) }, typeof(DefaultBypassProcessesFirewallModuleProperties));
            registrar.AppendToSingletonCollection<IFirewallModule, BypassProcessesFirewallModule>();

            // Unlike the other three modules, BypassDomainsFirewallModule gets no properties
            // registration here.
            registrar.AppendToSingletonCollection<IFirewallModule, BypassDomainsFirewallModule>();

            // The bypass domain routing and route services are plain singletons keyed by their
            // interface.
            registrar.RegisterSingleton<IBypassDomainRoutingService, BypassDomainRoutingService>();
            registrar.RegisterSingleton<IBypassRouteService, BypassRouteService>();
        }
    }
}
