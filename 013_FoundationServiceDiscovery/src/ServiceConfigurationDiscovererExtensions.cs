/*
 * Convenience overloads for querying a discoverer's configuration: each checks the discoverer for
 * null and forwards to its two-argument QueryConfigurationAsync, filling any omitted argument with
 * VpnLocation.Any or CancellationToken.None.
 */
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;

namespace Foundation.ServiceDiscovery
{
	public static class ServiceConfigurationDiscovererExtensions
	{
		public static async Task<TEntity> QueryConfigurationAsync<TEntity>([NotNull] this IServiceConfigurationDiscoverer<TEntity> serviceConfigurationDiscoverer)
		{
			// Because the method is async, a failed check surfaces as a faulted task rather than
			// at the call itself.
			Check.NotNull(serviceConfigurationDiscoverer, nameof(serviceConfigurationDiscoverer));

			// ConfigureAwait(false) resumes without capturing the caller's synchronization
			// context.
			return await serviceConfigurationDiscoverer.QueryConfigurationAsync(VpnLocation.Any, CancellationToken.None).ConfigureAwait(false);
		}

		/// <summary>
		/// Any location, with the caller's cancellation token.
		/// </summary>
		public static async Task<TEntity> QueryConfigurationAsync<TEntity>([NotNull] this IServiceConfigurationDiscoverer<TEntity> serviceConfigurationDiscoverer, CancellationToken cancellationToken)
		{
			Check.NotNull(serviceConfigurationDiscoverer, nameof(serviceConfigurationDiscoverer));

			return await serviceConfigurationDiscoverer.QueryConfigurationAsync(VpnLocation.Any, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Given location; the call cannot be cancelled.
		/// </summary>
		public static async Task<TEntity> QueryConfigurationAsync<TEntity>([NotNull] this IServiceConfigurationDiscoverer<TEntity> serviceConfigurationDiscoverer, VpnLocation location)
		{
			Check.NotNull(serviceConfigurationDiscoverer, nameof(serviceConfigurationDiscoverer));

			return await serviceConfigurationDiscoverer.QueryConfigurationAsync(location, CancellationToken.None).ConfigureAwait(false);
		}
	}
}
