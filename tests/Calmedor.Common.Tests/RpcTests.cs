using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Calmedor.Common.Rpc;
using Xunit;

namespace Calmedor.Common.Tests
{
    [ServiceContract]
    public interface IEcho
    {
        [OperationContract]
        string Echo(string text);
    }

    public class EchoService : IEcho
    {
        public string Echo(string text) => text;
    }

    /// <summary>
    /// The manager over NetTcp on a loopback port, since Mono has no named pipes or reliable sessions.
    /// </summary>
    public class EchoHosts : ServiceInterfacesManager
    {
        public EchoHosts(string baseAddress) : base(baseAddress)
        {
        }

        protected override Binding GetBinding() => new NetTcpBinding(SecurityMode.None);

        protected override IEnumerable<ServiceDesc> GetServices()
        {
            yield return new ServiceDesc(typeof(EchoService), typeof(IEcho), "Echo");
        }
    }

    public class RpcTests
    {
        [Fact]
        public void Hosts_answer_between_start_and_stop()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = $"net.tcp://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/Calmedor/";
            probe.Stop();

            using (var manager = new EchoHosts(address))
            {
                manager.CreateHosts();
                manager.StartHosts();
                var factory = new ChannelFactory<IEcho>(new NetTcpBinding(SecurityMode.None), address + "Echo");
                Assert.Equal("hi", factory.CreateChannel().Echo("hi"));
                factory.Abort();

                manager.StopHosts();
                factory = new ChannelFactory<IEcho>(new NetTcpBinding(SecurityMode.None), address + "Echo");
                // Mono gives the refused connection as a SocketException.
                Assert.ThrowsAny<Exception>(() => factory.CreateChannel().Echo("hi"));
                factory.Abort();
            }
        }

        // Hosts are opened on this binding; Mono has no reliable session channels, so opening is
        // followed through the code and the binding's make-up is checked here.
        [Fact]
        public void Services_binding_holds_a_reliable_session_over_named_pipes()
        {
            var binding = ServiceInterfacesManager.GetServicesBinding();
            var elements = binding.CreateBindingElements();

            Assert.NotNull(elements.Find<ReliableSessionBindingElement>());
            Assert.IsType<NamedPipeTransportBindingElement>(elements[elements.Count - 1]);
            Assert.Equal(TimeSpan.MaxValue, binding.ReceiveTimeout);
        }

        [Theory]
        [InlineData("fault", true)]
        [InlineData("timeout", false)]
        [InlineData("other", true)]
        public void Run_wraps_each_failure_in_a_service_fault(string kind, bool logToSentry)
        {
            Exception error = kind switch
            {
                "fault" => new FaultException("remote"),
                "timeout" => new TimeoutException("remote"),
                _ => new InvalidOperationException("remote")
            };

            var fault = Assert.Throws<ServiceFaultException>(() => ServiceMethod.Run(() => throw error));

            Assert.Equal("remote", fault.Message);
            Assert.Equal(logToSentry, fault.LogToSentry);
        }
    }
}
