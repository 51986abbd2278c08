using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Vpn;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery
{
	public static class ServiceConfigurationValueHolderExtensions
	{
		/// <summary>
		/// Holds the configuration for VpnLocation.Any: the default until the first query answers,
		/// then each changed configuration.
		/// </summary>
		public static SynchronousValueHolder<TEntity> ToValueHolder<TEntity>([NotNull] this IServiceConfigurationDiscoverer<TEntity> serviceConfigurationDiscoverer)
		{
			Check.NotNull(serviceConfigurationDiscoverer, nameof(serviceConfigurationDiscoverer));

			return new SynchronousValueHolder<TEntity>(serviceConfigurationDiscoverer.DefaultConfiguration,
				cancellationToken => serviceConfigurationDiscoverer.QueryConfigurationAsync(VpnLocation.Any, cancellationToken),
				handler => serviceConfigurationDiscoverer.ConfigurationChanged += handler,
				handler => serviceConfigurationDiscoverer.ConfigurationChanged -= handler);
		}
	}
}
