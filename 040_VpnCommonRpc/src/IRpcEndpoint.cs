using System;
using System.ServiceModel.Channels;

namespace Vpn.Common.Rpc
{
    /// <summary>
    /// Where the VPN service listens and how to reach it; the client's channels and the service's
    /// host take both from here so they agree.
    /// </summary>
    public interface IRpcEndpoint
    {
        Uri Address { get; }

        Binding CreateBinding();
    }
}
