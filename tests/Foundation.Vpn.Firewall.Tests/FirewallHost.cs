using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Firewall;
using Foundation.Firewall.Rules;
using Foundation.Networking;
using Foundation.Networking.Vpn;
using Foundation.Sdk.Composition;
using Foundation.Vpn;
using Foundation.Vpn.Firewall;
using Foundation.Vpn.Networking;

// Composes the firewall (FirewallModule) with the VPN firewall modules (VpnFirewallModule) the way
// the service does, with the session, network and adapter sources as test doubles and a consumer
// that records what each UpdateRules publishes.
public sealed class FirewallHost : IDisposable
{
    public FirewallHost()
    {
        Registry = Compositor.Create("service")
            .AddModule(ServiceModule.Create(r =>
            {
                r.RegisterInstance<IValueProviderCatalog>(Values);
                r.RegisterInstance<IVpnSessionEvents>(Session);
                r.RegisterInstance<INetworkStateAwareness>(Network);
                r.RegisterInstance<INetworkAdapterInfoService>(Adapters);
                r.RegisterInstance<INetworkInterfaceCatalog>(Adapters);
                r.AppendToSingletonCollection<IFilteringRuleConsumer, RecordingConsumer>();
                r.AppendToSingletonCollection<IBindingRuleConsumer, RecordingConsumer>();
            }))
            .AddModule(new FirewallModule())
            .AddModule(new VpnFirewallModule(Values))
            .Build();
        Consumer = Registry.GetAllInstances(typeof(IFilteringRuleConsumer)).OfType<RecordingConsumer>().Single();
    }

    public ValueProviderCatalog Values { get; } = new ValueProviderCatalog();
    public SessionEvents Session { get; } = new SessionEvents();
    public NetworkState Network { get; } = new NetworkState();
    public LoopbackAdapter Adapters { get; } = new LoopbackAdapter();
    public IServiceRegistry Registry { get; }
    public RecordingConsumer Consumer { get; }

    public T Get<T>() where T : class => Registry.GetInstance<T>();

    public IValuable<Bool> Value(string name)
    {
        Values.Get<Bool>(name).TryGetValuable(out var valuable);
        return valuable;
    }

    public void Dispose() => Registry.Dispose();

    public sealed class RecordingConsumer : IFilteringRuleConsumer, IBindingRuleConsumer
    {
        public IReadOnlyList<FilteringRule> FilteringRules { get; private set; } = new FilteringRule[0];
        public IReadOnlyList<BindingRule> BindingRules { get; private set; } = new BindingRule[0];

        public void Consume(IEnumerable<FilteringRule> rules) => FilteringRules = rules.ToArray();
        public void Consume(IEnumerable<BindingRule> rules) => BindingRules = rules.ToArray();
        void IFilteringRuleConsumer.Clear() => FilteringRules = new FilteringRule[0];
        void IBindingRuleConsumer.Clear() => BindingRules = new BindingRule[0];
    }

    public sealed class SessionEvents : IVpnSessionEvents
    {
        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionStarted;
        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionRestarted;
        public event EventHandler ConnectionBroken;

        public void Start() => SessionStarted?.Invoke(this, new ValueEventArgs<IVpnConnectionInfo>(null));
        public void Break() => ConnectionBroken?.Invoke(this, EventArgs.Empty);
    }

    public sealed class NetworkState : INetworkStateAwareness
    {
        public event EventHandler<ValueEventArgs<bool>> IsTrafficDivertedChanged;

        public void Divert(bool isDiverted) => IsTrafficDivertedChanged?.Invoke(this, new ValueEventArgs<bool>(isDiverted));
    }

    // The primary adapter is this machine's loopback interface.
    public sealed class LoopbackAdapter : INetworkAdapterInfoService, INetworkInterfaceCatalog
    {
        private static readonly NetworkInterface Loopback = NetworkInterface.GetAllNetworkInterfaces()
            .First(x => x.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        public event EventHandler InfoChanged;
        public NetworkInterfaceIndex PrimaryAdapterInterfaceIndex => (NetworkInterfaceIndex)1;
        public NetworkInterfaceIndex TunnelAdapterInterfaceIndex => NetworkInterfaceIndex.Unknown;
        public IEnumerable<NetworkInterface> GetAllNetworkInterfaces() => new[] { Loopback };
        public bool HasActiveTunnelConnections() => false;

        public bool TryGetNetworkInterface(NetworkInterfaceIndex index, out NetworkInterface networkInterface)
        {
            networkInterface = index == PrimaryAdapterInterfaceIndex ? Loopback : null;
            return networkInterface != null;
        }
    }
}
