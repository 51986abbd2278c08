/*
 * Bundles the inputs of one VPN connection attempt behind IVpnConnectionAttemptInfo. The
 * constructor rejects null arguments and stores them, and the interface members expose them
 * alongside a fixed protocol name and a fixed unified service-discovery flag.
 */
using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.ExtProc.Hydra;
using JetBrains.Annotations;

namespace Foundation.Vpn.Hydra
{
	internal sealed class HydraConnectionAttemptInfo : IVpnConnectionAttemptInfo
	{
		[NotNull]
		private readonly HydraConfiguration _configuration;

		/// <summary>
		/// All four arguments are checked for null before any member is assigned, so a failed check
		/// leaves no half-built instance.
		/// </summary>
		public HydraConnectionAttemptInfo([NotNull] HydraConfiguration configuration, [NotNull] VpnOptions options, [NotNull] VpnConnectionProperties properties, [NotNull] IReadOnlyCollection<NetworkAdapter> adaptersToUse)
		{
			Check.NotNull(configuration, nameof(configuration));
			Check.NotNull(options, nameof(options));
			Check.NotNull(properties, nameof(properties));
			Check.NotNull(adaptersToUse, nameof(adaptersToUse));
			_configuration = configuration;
			Options = options;
			Properties = properties;
			NetworkAdapters = adaptersToUse;
		}

		[NotNull]
		public HydraConfiguration HydraConfiguration => _configuration;

		#region IVpnConnectionAttemptInfo implementation

		public VpnOptions Options { get; }
		public string Protocol => "hydra";
		public VpnConnectionProperties Properties { get; }
		/// <summary>
		/// Each read calls CreateServiceDiscoveryContent on the stored configuration again instead
		/// of caching one result.
		/// </summary>
		public DynamicBag Configuration => _configuration.CreateServiceDiscoveryContent();
		public bool UnifiedSd => true;
		public IReadOnlyCollection<NetworkAdapter> NetworkAdapters { get; }

		#endregion
	}
}
