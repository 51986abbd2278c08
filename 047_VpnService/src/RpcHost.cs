using System;
using System.ServiceModel;
using Foundation.Annotations;
using Foundation.Composition;
using Vpn.Common.Rpc;

namespace Vpn.Service
{
    /// <summary>
    /// Opens the channel's host at the endpoint the client's channel factory reaches (Vpn.Common.Rpc's
    /// <see cref="IRpcEndpoint"/>) when the registry starts, and closes it when the registry is disposed.
    /// </summary>
    internal sealed class RpcHost : IModuleScopeService, IDisposable
    {
        private readonly IRpcEndpoint _endpoint;
        private readonly ServiceManagement _serviceManagement;
        private ServiceHost _host;

        public RpcHost([NotNull] IRpcEndpoint endpoint, [NotNull] ServiceManagement serviceManagement)
        {
            _endpoint = Check.NotNull(endpoint, nameof(endpoint));
            _serviceManagement = Check.NotNull(serviceManagement, nameof(serviceManagement));
        }

        public void Initialize()
        {
            var host = new ServiceHost(_serviceManagement);
            host.AddServiceEndpoint(typeof(IServiceManagementChannel), _endpoint.CreateBinding(), _endpoint.Address);
            host.Description.Behaviors.Add(new GenericOperationFaultBehavior());
            host.Open();
            _host = host;
        }

        public void Dispose()
        {
            try
            {
                _host?.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                _host.Abort();
            }
        }
    }
}
