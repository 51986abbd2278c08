using System;
using Foundation.Rpc.Client;
using JetBrains.Annotations;

namespace Vpn.Client.Rpc
{
    /// <summary>
    /// Registers <see cref="IServiceManagement"/>, the proxy over the duplex channel to the VPN
    /// service, with Foundation.Rpc.Client's IServiceCommunication. Needs Vpn.Common.Rpc's
    /// RpcCommonModule for the endpoint.
    /// </summary>
    [PublicAPI]
    public sealed class ServiceManagementModule : RpcClientModule
    {
        protected override Type ServiceManagementType => typeof(IServiceManagement);

        protected override Type ChannelFactoryType => typeof(ServiceManagementChannelFactory);

        protected override Type CallbackChannelType => typeof(ServiceManagementCallbackChannel);
    }
}
