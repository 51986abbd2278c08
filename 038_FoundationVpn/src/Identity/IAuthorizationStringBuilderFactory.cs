using System;
using System.Net;

namespace Foundation.Vpn.Identity
{
    /// <summary>
    /// Creates the builder of the authorization string a protocol sends to its server.
    /// </summary>
    public interface IAuthorizationStringBuilderFactory
    {
        IAuthorizationStringBuilder Create(VpnOptions options, VpnConnectionProperties properties);
    }

    /// <summary>
    /// Collects the connection's protocol and server, then Build gives the authorization string.
    /// </summary>
    public interface IAuthorizationStringBuilder : IDisposable
    {
        void Protocol(Protocol protocol);

        void ServerEndPoint(IPEndPoint endPoint);

        void ServerDomain(string domain);

        string Build();
    }

    /// <summary>
    /// The protocols an authorization string can name.
    /// </summary>
    public enum Protocol
    {
        Hydra,
        Ipsec,
    }
}
