/*
 * Defines the "client_overrides" contract, which has an optional product_links member, and its
 * discoverer, which maps that section key.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.PropertyOverrides
{
	[DataContract(Name = "client_overrides", Namespace = "urn:sd")]
	public sealed class ClientOverrides
	{
		[DataMember(Name = "product_links")]
		public ProductLinks ProductLinks { get; private set; }
	}

	[UsedImplicitly]
	internal sealed class ClientOverridesDiscoverer : ServiceConfigurationDiscoverer<ClientOverrides>
	{
		/// <summary>
		/// Created once per discoverer; its ProductLinks stays null.
		/// </summary>
		public override ClientOverrides DefaultConfiguration { get; } = new ClientOverrides();
		protected override string SectionKey => "client_overrides";

		public ClientOverridesDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
			IServiceConfigurationNotification notification)
			: base(serviceDiscoverySource, notification) { }
	}
}
