using System;
using System.IO;
using BraroTor.Common;
using BraroTor.Common.Providers;
using vpnsvc.Service;
using vpnsvc.Tests;

internal partial class TcpInterfaceManager : InterfaceManager
{
}

/// <summary>
/// What the client sets up before it talks to vpnsvc: the provider and the app-data folder.
/// </summary>
public sealed partial class LoopbackHosts
{
    public readonly string AppData = Path.Combine(Path.GetTempPath(), "vpnsvc-tests-" + Guid.NewGuid().ToString("N"));

    partial void Start()
    {
        Directory.CreateDirectory(AppData);
        vpnlib.Configuration.AppDataFolder = AppData;
        CommonNinjectBindings.ProviderServiceInfo = new LoopbackServiceInfo();
    }

    partial void Stop()
    {
        vpnlib.GlobalLog.Dispose();
        vpnlib.Configuration.AppDataFolder = null;
        Directory.Delete(AppData, true);
    }
}

namespace vpnsvc.Tests
{
    internal class LoopbackServiceInfo : IVPNProviderServiceInfo
    {
        public string ServiceBasePath { get { return "net.tcp://localhost/LorlaVikService"; } }
        public string ServiceName { get { return "lorlaviksvc"; } }
        public string ServiceDisplayName { get { return "Valvidex VPN Service"; } }
        public string ServiceDescription { get { return "Provides network services for LorlaVik."; } }
    }
}
