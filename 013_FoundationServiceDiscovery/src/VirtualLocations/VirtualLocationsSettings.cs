/*
 * Root of the "virtual_locations" section: the required list of top-level locations, each possibly
 * carrying nested sublocations.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.VirtualLocations
{
	[PublicAPI]
	[DataContract(Name = "virtual_locations", Namespace = "urn:vpn/sd")]
	public sealed class VirtualLocationsSettings
	{
		[DataMember(Name = "location_list", IsRequired = true)]
		public ICollection<VirtualLocation> Locations { get; internal set; }
	}
}
