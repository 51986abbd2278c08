/*
 * Tracks which network adapter the VPN should use: the selected one, the last real selection and
 * the most recently reported current one, with a PublicNetworkAdapter placeholder as the fallback.
 * SetSelectedAdapter changes the selection and notifies the handlers registered through
 * AddAdapterChanged. ProposedNetworkAdapter resolves the adapter to use by falling back from the
 * selection to the last real selection and then to the placeholder. RefreshAdapters only records
 * and logs the current adapter and leaves the selection alone.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using AdapterData;

namespace Calmedor.VpnLib.Settings
{
	public class NetworkAdapters
	{
		/// <summary>
		/// Only ever set to adapters other than publicAdapter, so it remembers the last real
		/// choice; it stays null until one is selected.
		/// </summary>
		private VpnAdapter lastSelectedAdapter;

		private VpnAdapter currentAdapter;

		private VpnAdapter selectedAdapter;
		
		private readonly ILogger logger = LoggerFactory.Get("NetworkAdapters");

		private readonly PublicNetworkAdapter publicAdapter = new PublicNetworkAdapter();

		private EventHandler<VpnAdapter> adapterChanged;

		public NetworkAdapters()
		{
			// Starting on the placeholder keeps selectedAdapter non-null, which SetSelectedAdapter
			// and ProposedNetworkAdapter dereference without checks.
			selectedAdapter = publicAdapter;
		}

		internal void AddAdapterChanged(EventHandler<VpnAdapter> handler)
		{
			EventHandler<VpnAdapter> current = adapterChanged;
			EventHandler<VpnAdapter> previous;
			// Lock-free add: the loop retries until no other thread replaced the delegate between
			// reading it and writing the combined one.
			do
			{
				previous = current;
				EventHandler<VpnAdapter> combined = (EventHandler<VpnAdapter>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref adapterChanged, combined, previous);
			}
			while (current != previous);
		}

		internal void RemoveAdapterChanged(EventHandler<VpnAdapter> handler)
		{
			EventHandler<VpnAdapter> current = adapterChanged;
			EventHandler<VpnAdapter> previous;
			do
			{
				previous = current;
				EventHandler<VpnAdapter> remaining = (EventHandler<VpnAdapter>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref adapterChanged, remaining, previous);
			}
			while (current != previous);
		}

		internal VpnAdapter NoNetworkAdapter()
		{
			return publicAdapter;
		}

		internal VpnAdapter GetCurrentAdapter()
		{
			return currentAdapter;
		}

		/// <summary>
		/// The external adapter the tunnel runs over, the one Configuration.PublicExternAdapter gives
		/// (never null). The current adapter is the tunnel's own, which the VPN client registers.
		/// </summary>
		internal VpnAdapter GetVpnAdapter()
		{
			return ProposedNetworkAdapter();
		}

		internal void RefreshAdapters(VpnAdapter networkAdapter)
		{
			currentAdapter = networkAdapter;
			if (networkAdapter == null)
			{
				logger.Debug("No network adapter is detected. Only calmedor Virtual Network adapter can work in this case.");
				return;
			}
			networkAdapter.Refresh();
			StringBuilder stringBuilder = new StringBuilder(string.Format("Detected network adapter: {0}, {1}, {2}", networkAdapter.GetInterfaceIndex(), networkAdapter, networkAdapter.GetAdapterGuid()));
			stringBuilder.AppendLine();
			foreach (UnicastIPAddressInformation current in networkAdapter.GetUnicastAddresses())
			{
				stringBuilder.AppendLine(", IPv4: " + ((current.Address.AddressFamily == AddressFamily.InterNetwork) ? current.Address.ToString() : string.Format("{0}, multicast: {1}, link local: {2}, site local: {3}, teredo: {4}", current.Address, current.Address.IsIPv6Multicast, current.Address.IsIPv6LinkLocal, current.Address.IsIPv6SiteLocal, current.Address.IsIPv6Teredo)));
			}
			logger.Debug(stringBuilder.ToString());
		}

		internal VpnAdapter GetSelectedAdapter()
		{
			return selectedAdapter;
		}

		internal void SetSelectedAdapter(VpnAdapter networkAdapter)
		{
			if (networkAdapter == null)
			{
				throw new ArgumentNullException("networkAdapter");
			}
			// The selection only changes if the GUID or the Wi-Fi SSID differs, so joining another
			// network on the same adapter still raises the event; otherwise nothing is stored or
			// raised.
			if (networkAdapter.GetAdapterGuid() == selectedAdapter.GetAdapterGuid() && networkAdapter.GetWifiInfo()?.Ssid == selectedAdapter.GetWifiInfo()?.Ssid)
			{
				return;
			}
			if (networkAdapter != publicAdapter)
			{
				lastSelectedAdapter = networkAdapter;
			}
			selectedAdapter = networkAdapter;
			logger.Debug(string.Format("Network adapter set ({0}) - {1} (using native api: {2})", networkAdapter.GetInterfaceIndex(), networkAdapter, networkAdapter.GetAdapterGuid(), networkAdapter.GetWifiInfo()?.Ssid, networkAdapter.CreateStatistics()));
			// Copying the delegate to a local means a concurrent RemoveAdapterChanged cannot set
			// it to null between the check and the call.
			EventHandler<VpnAdapter> handler = adapterChanged;
			handler?.Invoke(this, networkAdapter);
		}

		internal VpnAdapter ProposedNetworkAdapter()
		{
			VpnAdapter networkAdapter = GetSelectedAdapter();
			// For example, if the selected adapter reports an Unknown type, the last real
			// selection is returned instead, or the placeholder if none was ever chosen.
			if (networkAdapter.GetInterfaceType() != NetworkInterfaceType.Unknown)
			{
				return networkAdapter;
			}
			networkAdapter = lastSelectedAdapter;
			if (networkAdapter == null)
			{
				logger.Warn("There is no network adapter.");
				return publicAdapter;
			}
			return networkAdapter;
		}
	}
}
