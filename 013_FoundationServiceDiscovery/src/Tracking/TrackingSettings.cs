/*
 * Holds the names of disabled trackers from the "tracking" section as an immutable set.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.Tracking
{
	[PublicAPI]
	[DataContract(Name = "tracking", Namespace = "urn:sd")]
	public sealed class TrackingSettings
	{
		[IgnoreDataMember]
		public ISet<string> DisabledTrackers { get; private set; }

		[DataMember(Name = "disabled", IsRequired = true)]
		internal ICollection<string> DisabledTrackersInternal
		{
			get { return DisabledTrackers; }
			// Builds an immutable hash set, so duplicate names in the payload collapse to one
			// entry.
			set { DisabledTrackers = ImmutableHashSet.CreateRange(value); }
		}
	}
}
