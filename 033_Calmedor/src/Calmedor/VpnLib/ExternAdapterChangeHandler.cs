/*
 * Turns network adapter changes reported by the configuration's adapter collection into an
 * ExternAdapterChanged event carrying the new interface type and Wi-Fi info. Bind subscribes it. A
 * change is ignored when auto-connect is off, when the interface type is Unknown, or when an
 * existing inactive connection is already signaled or still not disconnected while reconnect or
 * binding is enabled. LastChange keeps the args of the last raised event, and
 * ExternAdapterChangeNotHandled follows when no handler sets Handled.
 */
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using Calmedor.VpnLib.Settings;
using Calmedor.VpnLib.Vpn;
using System;
using System.Net.NetworkInformation;
using AdapterData;
using ServiceCore;

namespace Calmedor.VpnLib
{
	using Configuration = Settings.Configuration;

	public partial class ExternAdapterChangeHandler
	{
		#region Private fields

		private readonly ILogger logger = LoggerFactory.Get("ExternAdapterChangeHandler");
		private readonly Configuration configuration;
		private readonly ServiceBase vpnManager;

		#endregion Private fields

		#region Events

		public event EventHandler<ExternAdapterChangeEventArgs> ExternAdapterChanged;
		public event EventHandler ExternAdapterChangeNotHandled;

		#endregion Events

		#region Properties

		public ExternAdapterChangeEventArgs LastChange { get; private set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// No change is reported to this handler until this runs.
		/// </summary>
		internal void Bind()
		{
			this.configuration.NetworkAdapters.AddAdapterChanged(this.OnNetworkAdapters_DnsConfigChanged);
		}

		private void OnNetworkAdapters_DnsConfigChanged(object sender, VpnAdapter e)
		{
			// Settings are fetched on every change rather than cached here.
			if (!this.configuration.GetServiceSettings().AutoConnect)
			{
				return;
			}
			if (e.GetInterfaceType() == NetworkInterfaceType.Unknown)
			{
				return;
			}

			var connection = vpnManager.Connection;

			// A null or active connection never suppresses the event; only an inactive one can.
			if (connection != null && !connection.IsActive)
			{
				if (connection.IsWorkerSignaled)
				{
					this.logger.Debug("No need to handle DNS change");
					return;
				}
				// Once the connection is Disconnected, the reconnect and BindVpn options no longer
				// suppress handling.
				if (connection.State != ConnectionState.Disconnected)
				{
					if (this.configuration.GetServiceSettings().ReconnectIfConnectionDrops)
					{
						this.logger.Debug("No need to handle DNS change");
						return;
					}
					if (this.configuration.GetServiceSettings().BindVpn)
					{
						this.logger.Debug("No need to handle DNS change");
						return;
					}
				}
			}

			this.logger.Debug(string.Format("Handling DNS change to '{0}' ('{1}')", e.GetInterfaceType(), e.GetWifiInfo()?.Ssid));
			var eventArgs = new ExternAdapterChangeEventArgs();
			eventArgs.NetworkChangeInfo.NetworkInterfaceType = e.GetInterfaceType();
			eventArgs.NetworkChangeInfo.WifiInfo = e.GetWifiInfo();
			// The delegate is copied first, so an unsubscribe after the null check cannot null it
			// before the call.
			var eventHandler = this.ExternAdapterChanged;
			eventHandler?.Invoke(this, eventArgs);
			// This is stored after all handlers ran, so it holds their final Handled value.
			this.LastChange = eventArgs;

			// Handled stays false when nobody subscribes, so this also fires when
			// ExternAdapterChanged has no handlers.
			if (!eventArgs.Handled)
			{
				this.logger.Debug("Change event not handled");
				var notHandled = this.ExternAdapterChangeNotHandled;
				notHandled?.Invoke(this, EventArgs.Empty);
			}
		}

		#endregion Methods
	}
}
