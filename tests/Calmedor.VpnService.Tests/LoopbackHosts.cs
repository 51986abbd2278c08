using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Calmedor.Common.Rpc;
using Xunit;

// The service classes, the statics they work on and the log are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A service's own hosts over NetTcp on loopback ports picked at run time: Mono's WCF has no
/// reliable sessions, no named-pipe clients and no port sharing, so each host gets a port. Each
/// test project's part names the service's InterfaceManager as the base class. Shared by the
/// Calmedor.VpnService and vpnsvc tests.
/// </summary>
internal partial class TcpInterfaceManager
{
    private static readonly Binding Binding = new NetTcpBinding(SecurityMode.None);
    private readonly Dictionary<Type, int> ports = new Dictionary<Type, int>();

    protected override Binding GetBinding()
    {
        return Binding;
    }

    protected override IEnumerable<ServiceDesc> GetServices()
    {
        foreach (var desc in base.GetServices())
        {
            ports[desc.Contract] = FreePort();
            yield return new ServiceDesc(desc.ServiceType, desc.Contract, AddressOf(desc.Contract).Uri.ToString());
        }
    }

    private EndpointAddress AddressOf(Type contract)
    {
        return new EndpointAddress("net.tcp://localhost:" + ports[contract] + "/" + contract.Name.Substring(1));
    }

    public T Open<T>()
    {
        return new ChannelFactory<T>(Binding, AddressOf(typeof(T))).CreateChannel();
    }

    public T Open<T>(object callback)
    {
        return new DuplexChannelFactory<T>(new InstanceContext(callback), Binding, AddressOf(typeof(T))).CreateChannel();
    }

    private static readonly Random Ports = new Random();

    /// <summary>
    /// A free port below the ephemeral range (32768 and up), so that no outgoing connection
    /// takes it before the host binds it.
    /// </summary>
    private static int FreePort()
    {
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, Ports.Next(20000, 32000));
            try
            {
                listener.Start();
                listener.Stop();
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            catch (SocketException)
            {
            }
        }
    }
}

/// <summary>
/// The service's contracts served on loopback, after what the service's start does (each test
/// project's part: Start before the hosts open, Stop after they close).
/// </summary>
public sealed partial class LoopbackHosts : IDisposable
{
    internal readonly TcpInterfaceManager Manager;

    public LoopbackHosts()
    {
        Start();
        Manager = new TcpInterfaceManager();
        Manager.StartHosts();
    }

    partial void Start();

    partial void Stop();

    /// <summary>
    /// Mono's duplex channels hang in Close, so the tests abort them.
    /// </summary>
    public static void Drop(object channel)
    {
        ((ICommunicationObject)channel).Abort();
    }

    public void Dispose()
    {
        Manager.Dispose();
        Stop();
    }
}
