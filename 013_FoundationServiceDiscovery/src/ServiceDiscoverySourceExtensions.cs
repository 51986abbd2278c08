/*
 * Offers convenience overloads for fetching one section by key. The full form wraps the key in a
 * one-item metadata list, queries the source, and throws ServiceDiscoveryException when the
 * response lacks that key. The shorter forms default to VpnLocation.Any and no cancellation.
 */
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Vpn;

namespace Foundation.ServiceDiscovery
{
	public static class ServiceDiscoverySourceExtensions
	{
		public static async Task<Section> QuerySection(this IServiceDiscoverySource serviceDiscoverySource,
													  VpnLocation virtualLocation, string sectionKey,
													  CancellationToken cancellationToken)
		{
			Check.NotNull(serviceDiscoverySource, "serviceDiscoverySource");
			var metadata = SectionMetadata.Create(sectionKey);
			var sections = await serviceDiscoverySource.QuerySections(virtualLocation, ImmutableList.Create(metadata), cancellationToken).ConfigureAwait(false);
			// Find yields null when the key is absent; the throw turns that into the exception
			// that discoverers fall back on.
			return sections.Find(sectionKey) ?? throw new ServiceDiscoveryException("Response did not contain section " + sectionKey);
		}

		public static Task<Section> QuerySection(this IServiceDiscoverySource serviceDiscoverySource, string sectionKey, CancellationToken cancellationToken)
		{
			return serviceDiscoverySource.QuerySection(VpnLocation.Any, sectionKey, cancellationToken);
		}

		public static Task<Section> QuerySection(this IServiceDiscoverySource serviceDiscoverySource, string sectionKey)
		{
			return serviceDiscoverySource.QuerySection(VpnLocation.Any, sectionKey, CancellationToken.None);
		}
	}
}
