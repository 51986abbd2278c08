using System.Net;
using Foundation.Annotations;
using Foundation.Sdk;
using Foundation.Vpn;
using Foundation.Vpn.Identity;

namespace Vpn.Service
{
    /// <summary>
    /// Builds the authorization string the protocols hand their servers. The client hands the
    /// service no credentials, so the string names the device: its hash. The protocol and server the
    /// protocols add do not change it.
    /// </summary>
    internal sealed class AuthorizationStringBuilderFactory : IAuthorizationStringBuilderFactory
    {
        private readonly IProductInstance _product;

        public AuthorizationStringBuilderFactory([NotNull] IProductInstance product)
        {
            _product = Check.NotNull(product, nameof(product));
        }

        public IAuthorizationStringBuilder Create(VpnOptions options, VpnConnectionProperties properties) => new Builder(_product.DeviceHash.Value);

        private sealed class Builder : IAuthorizationStringBuilder
        {
            private readonly string _deviceHash;

            public Builder(string deviceHash)
            {
                _deviceHash = deviceHash;
            }

            public void Protocol(Protocol protocol)
            {
            }

            public void ServerEndPoint(IPEndPoint endPoint)
            {
            }

            public void ServerDomain(string domain)
            {
            }

            public string Build() => _deviceHash;

            public void Dispose()
            {
            }
        }
    }
}
