/*
 * Holds the "gpr" section's endpoints, split into direct and bypass lists. Default is one shared
 * instance built from the embedded direct and bypass resources, using the same direct resource as
 * GprDomains.Default.
 */
#region

using System.Runtime.Serialization;
using Foundation.ServiceDiscovery.Internal.Embedded;

#endregion

namespace Foundation.ServiceDiscovery.Gpr
{
    [DataContract(Name = "gpr", Namespace = "urn:sd")]
    public sealed class GprEndpoints
    {
        public static readonly GprEndpoints Default = new GprEndpoints
        {
            Endpoints =
                new WebServiceEndpoints(
                    ServiceDiscoveryResource.GprDirectEndpoints,
                    ServiceDiscoveryResource.GprBypassEndpoints)
        };

        [DataMember(Name = "endpoints", IsRequired = true)]
        public WebServiceEndpoints Endpoints { get; internal set; }
    }
}
