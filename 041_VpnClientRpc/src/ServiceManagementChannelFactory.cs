using System;
using System.ServiceModel;
using Foundation.Annotations;
using Foundation.Rpc;
using Foundation.Rpc.Client;
using Vpn.Common.Rpc;

namespace Vpn.Client.Rpc
{
    /// <summary>
    /// Creates duplex channels to the endpoint of <see cref="IRpcEndpoint"/>, all bound to the one
    /// callback instance.
    /// </summary>
    internal sealed class ServiceManagementChannelFactory : IChannelFactory, IDisposable
    {
        private readonly IRpcEndpoint _endpoint;
        private readonly object _lock = new object();
        private DuplexChannelFactory<IServiceManagementChannel> _factory;

        public ServiceManagementChannelFactory([NotNull] IRpcEndpoint endpoint)
        {
            _endpoint = Check.NotNull(endpoint, nameof(endpoint));
        }

        public IChannel Create([NotNull] ICallbackChannel callbackInstance)
        {
            Check.NotNull(callbackInstance, nameof(callbackInstance));

            lock (_lock)
            {
                if (_factory == null)
                {
                    _factory = new DuplexChannelFactory<IServiceManagementChannel>(new InstanceContext(callbackInstance),
                        _endpoint.CreateBinding(), new EndpointAddress(_endpoint.Address));
                }

                return _factory.CreateChannel();
            }
        }

        public Type GetChannelType() => typeof(IServiceManagementChannel);

        public void Dispose()
        {
            lock (_lock)
            {
                _factory?.Abort();
            }
        }
    }
}
