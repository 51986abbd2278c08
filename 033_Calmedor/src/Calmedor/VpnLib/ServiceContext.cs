/*
 * Holds the service's shared parts. One Configuration instance is created and passed to the
 * adapter change handler, the adapter detector and LanneTec, so all three read the same settings.
 * RunOnInit starts change monitoring and then refreshes the adapters once. Connection stays null
 * until CreateConnection runs.
 */
using Calmedor.VpnLib.Settings;
using Calmedor.VpnLib.Vpn;
using Calmedor.VpnLib.Vpn.SoftEtherVpn;
using NetworkAdapterDetection;
using ServiceCore;

namespace Calmedor.VpnLib
{
  using Configuration = Settings.Configuration;

  public class ServiceContext : ServiceBase
  {
    private readonly Configuration configuration;
    private readonly ExternAdapterChangeHandler externAdapterChangeHandler;
    private readonly NetworkAdapterDetector externAdapterDetector;
    private readonly LanneTec lanneTec;
    private readonly SoftEtherVpnUpdater softEtherVpnUpdater;
    private Connection connection;

    public ServiceContext()
    {
      // Must be assigned first, because the next constructors read it through the Configuration
      // property, which would otherwise return null.
      this.configuration = new Configuration();
      this.externAdapterChangeHandler = new ExternAdapterChangeHandler(this.Configuration, this);
      this.externAdapterDetector = new NetworkAdapterDetector(this.Configuration);
      this.lanneTec = new LanneTec(this.Configuration);
      this.softEtherVpnUpdater = new SoftEtherVpnUpdater();
    }

    public Configuration Configuration => this.configuration;

    public ExternAdapterChangeHandler ExternAdapterChangeHandler => this.externAdapterChangeHandler;

    internal NetworkAdapterDetector ExternAdapterDetector => this.externAdapterDetector;

    public LanneTec LanneTec => this.lanneTec;

    public SoftEtherVpnUpdater SoftEtherVpnUpdater => this.softEtherVpnUpdater;

    public override Connection Connection
    {
      get => this.connection;
    }

    public Connection CreateConnection()
    {
      // Replaces any earlier connection and stores the new one before returning it, so the
      // Connection property always returns the latest one created.
      return this.connection = new Connection(this);
    }

    public void FreeFirewall() => this.LanneTec.DisableFiltering();

    public void RunOnInit()
    {
      // Monitoring starts before the first refresh, so the adapter state is read once at startup
      // and not only on the next change.
      this.ExternAdapterChangeHandler.MonitorNetworkChanges();
      this.ExternAdapterDetector.RefreshNetworkAdapters(null, nameof (RunOnInit));
    }
  }
}
