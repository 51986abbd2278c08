using System;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Foundation.Annotations;
using Foundation.Common.Debugging;
using Foundation.Sdk;

namespace Vpn.Common.Rpc
{
    /// <summary>
    /// The service listens on the named pipe "net.pipe://localhost/&lt;canonical name&gt;/ServiceManagement".
    /// The quirk "rpc"/"endpoint" overrides the address; a "net.tcp" address is reached over TCP.
    /// </summary>
    internal sealed class RpcEndpoint : IRpcEndpoint
    {
        public RpcEndpoint([NotNull] IStaticProductInfo productInfo)
        {
            Check.NotNull(productInfo, nameof(productInfo));

            Address = Quirks.Instance["rpc"].Get<Uri>("endpoint").Value
                      ?? new Uri(string.Format(CultureInfo.InvariantCulture, "net.pipe://localhost/{0}/ServiceManagement",
                          productInfo.PrimaryCanonicalName));
        }

        public Uri Address { get; }

        public Binding CreateBinding()
        {
            if (string.Equals(Address.Scheme, Uri.UriSchemeNetTcp, StringComparison.OrdinalIgnoreCase))
            {
                return new NetTcpBinding(SecurityMode.None);
            }

            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
        }
    }
}
