/*
 * Holds the unified API section's endpoints, split into direct and bypass lists; Default builds
 * them from the embedded unified API resources. Its contract namespace differs from the other
 * sections.
 */
#region

using System.Runtime.Serialization;
using Foundation.ServiceDiscovery.Internal.Embedded;

#endregion

namespace Foundation.ServiceDiscovery.Gpr
{
    [DataContract(Name = "uapi", Namespace = "urn:vpn/sd")]
    public sealed class UApi
    {
        public static readonly UApi Default = new UApi
        {
            Endpoints =
                new WebServiceEndpoints(
                    ServiceDiscoveryResource.UnifiedApiDirectEndpoints,
                    ServiceDiscoveryResource.UnifiedApiBypassEndpoints)
        };

        [DataMember(Name = "endpoints", IsRequired = true)]
        public WebServiceEndpoints Endpoints { get; internal set; }
    }
}
