using System;
using ServiceCore;

namespace Calmedor.VpnLib
{
	using Configuration = Settings.Configuration;

	public partial class ExternAdapterChangeHandler
	{
		internal ExternAdapterChangeHandler(Configuration configuration, ServiceBase vpnManager)
		{
			this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			this.vpnManager = vpnManager ?? throw new ArgumentNullException(nameof(vpnManager));
		}

		/// <summary>
		/// From now on every change of the external adapter is handled.
		/// </summary>
		public void MonitorNetworkChanges()
		{
			this.logger.Debug("Monitoring network changes");
			Bind();
		}
	}
}
