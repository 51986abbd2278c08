using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Rpc.Client.Faults;
using Xunit;

namespace Foundation.Rpc.Client.Tests
{
    public interface ITestServiceManagement
    {
        Task<string> Echo(string text);

        Task Fail(string kind);

        string Version();

        event EventHandler StateChanged;
    }

    public interface ITestChannel : IChannel
    {
        Task<string> Echo(string text);

        Task Fail(string kind);

        string Version();
    }

    /// <summary>
    /// The service's end as the test makes it: a channel that answers the calls itself.
    /// </summary>
    public sealed class TestChannel : ITestChannel, ICommunicationObject
    {
        public CommunicationState State { get; private set; } = CommunicationState.Created;
        public TimeSpan? OpenTimeout { get; private set; }
        public bool Subscribed { get; private set; }

        public Task<string> Echo(string text)
        {
            Assert.Equal(CommunicationState.Opened, State);
            Assert.True(Subscribed);
            return Task.FromResult("echo " + text);
        }

        public Task Fail(string kind)
        {
            switch (kind)
            {
                case "fault":
                    return Task.FromException(new FaultException<GenericOperationFault>(
                        new GenericOperationFault { Operation = "Fail", Problem = "refused" }, "refused"));
                case "untyped-fault":
                    return Task.FromException(new FaultException("refused"));
                case "communication":
                    return Task.FromException(new CommunicationException("pipe closed"));
                default:
                    return Task.FromException(new TimeoutException("no answer"));
            }
        }

        public string Version() => "1.0";

        public void SubscribeToEvents() => Subscribed = true;

        public void UnsubscribeFromEvents() => Subscribed = false;

        public void Open(TimeSpan timeout)
        {
            OpenTimeout = timeout;
            State = CommunicationState.Opened;
        }

        public void Close(TimeSpan timeout) => State = CommunicationState.Closed;
        public void Abort() => State = CommunicationState.Closed;
        public void Open() => Open(TimeSpan.Zero);
        public void Close() => Close(TimeSpan.Zero);
        public IAsyncResult BeginClose(AsyncCallback callback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
        public void EndClose(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginOpen(AsyncCallback callback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
        public void EndOpen(IAsyncResult result) => throw new NotSupportedException();
        public event EventHandler Closed;
        public event EventHandler Closing;
        public event EventHandler Faulted;
        public event EventHandler Opened;
        public event EventHandler Opening;
    }

    public sealed class TestChannelFactory : IChannelFactory
    {
        public TestChannel Channel { get; private set; }

        public IChannel Create(ICallbackChannel callbackInstance) => Channel = new TestChannel();

        public Type GetChannelType() => typeof(ITestChannel);
    }

    public sealed class TestCallbackChannel : ICallbackChannel, ICallbackEvents
    {
        public event EventHandler StateChanged;

        public void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class TestRpcClientModule : RpcClientModule
    {
        protected override Type ServiceManagementType => typeof(ITestServiceManagement);
        protected override Type ChannelFactoryType => typeof(TestChannelFactory);
        protected override Type CallbackChannelType => typeof(TestCallbackChannel);
    }

    public class RpcClientTests : IDisposable
    {
        private readonly IServiceRegistry _registry = Compositor.Create("rpc").AddModule(new TestRpcClientModule()).Build();

        private ITestServiceManagement Service => _registry.GetInstance<ITestServiceManagement>();

        public void Dispose() => _registry.Dispose();

        [Fact]
        public async Task A_call_opens_the_link_and_reaches_the_channel()
        {
            Assert.False(_registry.GetInstance<IServiceCommunication>().IsEstablished);

            Assert.Equal("echo hi", await Service.Echo("hi"));
            Assert.Equal("1.0", Service.Version());

            var channel = ((TestChannelFactory) _registry.GetInstance<IChannelFactory>()).Channel;
            Assert.Equal(TimeSpan.FromMilliseconds(100), channel.OpenTimeout);
            Assert.True(_registry.GetInstance<IServiceCommunication>().IsEstablished);
        }

        [Theory]
        [InlineData("fault", typeof(GenericOperationFaultException))]
        [InlineData("untyped-fault", typeof(ServiceFaultException))]
        [InlineData("communication", typeof(ServiceUnavailableException))]
        [InlineData("timeout", typeof(ServiceUnavailableException))]
        public async Task A_failure_comes_back_as_the_mapped_exception(string kind, Type expected)
        {
            var exception = await Record.ExceptionAsync(() => Service.Fail(kind));

            Assert.IsType(expected, exception);
        }

        [Fact]
        public void Event_subscriptions_on_the_proxy_go_to_the_callback_channel()
        {
            var raised = 0;
            Service.StateChanged += (s, e) => raised++;

            ((TestCallbackChannel) _registry.GetInstance<ICallbackEvents>()).RaiseStateChanged();

            Assert.Equal(1, raised);
        }

        [Fact]
        public async Task After_dispose_calls_fail_as_unavailable()
        {
            var service = Service;
            _registry.Dispose();

            await Assert.ThrowsAsync<ServiceUnavailableException>(() => service.Echo("late"));
        }
    }
}
