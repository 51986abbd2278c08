using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Firewall.Events;
using JetBrains.Annotations;

namespace Foundation.Firewall
{
    /// <summary>
    /// Registers the firewall that joins the IFirewallModule collection to the rule consumers, and
    /// the mediator behind the firewall events. Firewall modules and consumers come from other
    /// modules (e.g. VpnFirewallModule, NetFilterSdkModule).
    /// </summary>
    [PublicAPI]
    public sealed class FirewallModule : ICompositionModule
    {
        public void Register(ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.AppendToSingletonCollection<IModuleScopeService, FirewallService>();

            registrar.RegisterSingleton(
                new[]
                {
                    typeof(IFilteringThreadEventsInternal), typeof(IFilteringThreadEvents),
                    typeof(ITcpEventsInternal), typeof(ITcpEvents),
                    typeof(IUdpEventsInternal), typeof(IUdpEvents),
                    typeof(IIPEventsInternal), typeof(IIPEvents)
                },
                typeof(FirewallEventsMediator));
        }
    }
}
