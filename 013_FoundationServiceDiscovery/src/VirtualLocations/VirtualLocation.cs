/*
 * Represents one node of the virtual location tree: a code, an availability flag and optional
 * nested sublocations of the same type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.VirtualLocations
{
	[PublicAPI]
	[DataContract]
	public class VirtualLocation
	{
		[DataMember(Name = "code", IsRequired = true)]
		public string Code { get; internal set; }

		[DataMember(Name = "available", IsRequired = true)]
		public bool IsAvailable { get; internal set; }

		[DataMember(Name = "sublocations")]
		public ICollection<VirtualLocation> Children { get; internal set; }
	}
}
