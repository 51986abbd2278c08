/*
 * Lists domains for the "gpr" section; Default takes the embedded direct endpoint list, so missing
 * configuration gives the built-in direct endpoints.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Foundation.ServiceDiscovery.Internal.Embedded;

#endregion

namespace Foundation.ServiceDiscovery.Gpr
{
    [DataContract(Name = "gpr", Namespace = "urn:sd")]
    public sealed class GprDomains
    {
        public static readonly GprDomains Default = new GprDomains {Domains = ServiceDiscoveryResource.GprDirectEndpoints};

        [DataMember(Name = "domains", IsRequired = true)]
        public ICollection<Uri> Domains { get; internal set; }
    }
}
