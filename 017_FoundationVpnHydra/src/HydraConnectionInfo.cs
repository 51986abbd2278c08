/*
 * Captures the identity of an established connection and tracks its traffic. The constructor
 * queries the host once for session, version, server address and adapter indexes, then subscribes
 * to the host's traffic event. GetStatistics returns the latest counters from that event until
 * Dispose unsubscribes.
 */
using System;
using System.Linq;
using System.Net;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.ExtProc.Hydra;
using NetworkInterfaceIndex = Foundation.Common.Networking.NetworkInterfaceIndex;
using TrafficCounters = Foundation.ExtProc.Hydra.TrafficCounters;

namespace Foundation.Vpn.Hydra
{
	internal sealed class HydraConnectionInfo : IVpnConnectionInfo
	{
		[NotNull]
		private readonly MelraDor _host;

		// Helper field.
		private VpnConnectionCounters _statistics;

		public HydraConnectionInfo([NotNull] MelraDor host, NetworkDeviceInfo info)
		{
			Check.NotNull(host, nameof(host));
			_host = host;
			PrimaryNetworkAdapterId = (NetworkInterfaceIndex)info.PrimaryAdapterIndex;
			// A null virtual adapter index maps to NetworkInterfaceIndex.Unknown.
			VirtualNetworkAdapterId = (NetworkInterfaceIndex)(info.VirtualAdapterIndex ?? (int)NetworkInterfaceIndex.Unknown);
			SessionId = host.QuerySessionId();
			VersionInfo = host.QueryVersionInfo();
			var connectionInfo = host.QueryConnectionInfo();
			// Takes the first address across the connected domains in order, falls back to
			// IPAddress.Any when that yields a null address, and always pairs it with port 443.
			var address = connectionInfo.Connected.SelectMany(domainInfo => domainInfo.Addresses).FirstOrDefault().Address ?? IPAddress.Any;
			ServerEndPoint = new IPEndPoint(address, 443);
			_host.TrafficChanged += HostOnTrafficChanged;
		}

		#region IVpnConnectionInfo implementation

		public Version VersionInfo { get; }
		public Guid SessionId { get; }
		public NetworkInterfaceIndex PrimaryNetworkAdapterId { get; }
		public NetworkInterfaceIndex VirtualNetworkAdapterId { get; }
		public IPEndPoint ServerEndPoint { get; }

		#endregion

		#region IDisposable implementation

		/// <summary>
		/// After unsubscribing, the host no longer updates this instance, so GetStatistics keeps
		/// returning the last value received.
		/// </summary>
		public void Dispose()
		{
			_host.TrafficChanged -= HostOnTrafficChanged;
		}

		#endregion

		public VpnConnectionCounters GetStatistics()
		{
			return _statistics;
		}

		private void HostOnTrafficChanged(object sender, ValueEventArgs<TrafficCounters> e)
		{
			_statistics = new VpnConnectionCounters(e.Value.Rx, e.Value.Tx);
		}
	}
}
