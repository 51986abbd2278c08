using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using Calmedor.Common.Logging;

namespace NetworkAdapterDetection
{
  using Configuration = Calmedor.VpnLib.Settings.Configuration;

  internal partial class NetworkAdapterDetector
  {
    public NetworkAdapterDetector(Configuration configuration)
    {
      this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
      this.logger = LoggerFactory.Get("NetworkAdapterDetector");
      NetworkChange.NetworkAddressChanged += this.OnNetworkChanged;
    }

    /// <summary>
    /// Selects the adapter that routes to the destination (the VPN servers' domain when none is
    /// given) as the external adapter; when none is found, the placeholder adapter. Adapters of the
    /// excluded kinds (the tunnels themselves) leave the selection as it is.
    /// </summary>
    public void RefreshNetworkAdapters(string destinationHost, string reason)
    {
      using (IDisposableLogger subLogger = this.logger.GetSubLogger("RefreshNetworkAdapters " + reason))
      {
        string host = destinationHost ?? global::Configuration.GlobalConfig.Get("ServerDomain");
        AdapterData.NetworkAdapter adapter = null;
        try
        {
          adapter = this.GetAdapterForTarget(host);
        }
        catch (Exception ex)
        {
          subLogger.Warn(string.Format("No adapter routes to {0}: {1}", host, ex.Message));
        }

        this.lastRefreshTimestamp = Stopwatch.GetTimestamp();
        if (adapter != null && excludedAdapterNames.Any(name => name.Length > 0 && adapter.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
        {
          subLogger.Debug("Route goes through an excluded adapter: " + adapter.Name);
          return;
        }

        subLogger.Debug(string.Format("External adapter: {0}, before: {1}", adapter, this.lastAdapter));
        this.lastAdapter = adapter;
        this.configuration.NetworkAdapters.SetSelectedAdapter(adapter ?? this.configuration.NetworkAdapters.NoNetworkAdapter());
      }
    }
  }
}
