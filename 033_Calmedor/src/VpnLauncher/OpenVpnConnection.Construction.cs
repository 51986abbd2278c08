using Calmedor.Common.Logging;
using ConnectionModel;
using VpnNetworkTools;

namespace VpnLauncher
{
	partial class OpenVpnConnection
	{
		internal OpenVpnConnection(ConnectionInfo connection)
			: base(LoggerFactory.Get("OpenVpnConnection"), connection)
		{
			tapInstaller = new TapAdapterInstaller();
		}
	}
}
