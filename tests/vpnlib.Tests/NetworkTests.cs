using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using ComLib;
using vpnlib;
using vpnlib.Network;
using vpnlib.Utils;
using Xunit;

public class NetworkTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public NetworkTests()
    {
        Directory.CreateDirectory(_folder);
        Configuration.AppDataFolder = _folder;
    }

    public void Dispose()
    {
        GlobalLog.Dispose();
        Configuration.AppDataFolder = null;
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void SavedDefaultRoutesAreRestoredOnceAndThenForgotten()
    {
        var route = new NativeMethods.MIB_IPFORWARDROW
        {
            dwForwardNextHop = BitConverter.ToUInt32(IPAddress.Parse("192.168.1.1").GetAddressBytes(), 0),
            dwForwardIfIndex = 7,
            dwForwardType = NativeMethods.ForwardType.Indirect,
            dwForwardProto = NativeMethods.ForwardProtocol.Local
        };
        string path = Path.Combine(_folder, "savedRoutes.txt");
        using (var stream = File.Create(path))
            new XmlSerializer(typeof(NativeMethods.MIB_IPFORWARDROW[])).Serialize(stream, new[] { route });
        Assert.True(RoutingTable.HasRoutesToRestore);

        // Re-creating the route is a Windows call; a failed route is logged and not retried.
        RoutingTable.UnblockInternet();

        Assert.False(RoutingTable.IsInternetBlocked);
        Assert.False(File.Exists(path));
        Assert.False(RoutingTable.HasRoutesToRestore);
    }

    [Fact]
    public void AnUnreadableRoutesFileCountsAsNothingToRestore()
    {
        File.WriteAllText(Path.Combine(_folder, "savedRoutes.txt"), "<not routes");
        Assert.False(RoutingTable.HasRoutesToRestore);
    }

    [Fact]
    public void TrafficIsCountedFromStartPlusTheOffset()
    {
        Configuration.MonitorOffset = new TrafficInfo { CurrentTrafficIn = 1000, CurrentTrafficOut = 10 };
        var monitor = new TrafficMonitor(null);
        TrafficInfo reported = null;
        monitor.TrafficUpdated += (s, e) => reported = e.TrafficInfo;
        monitor.Reset(500, 50);

        monitor.Update(700, 80);
        TrafficInfo second = monitor.Update(750, 90);
        Configuration.MonitorOffset = null;

        Assert.Same(second, reported);
        Assert.Equal(1250UL, second.CurrentTrafficIn);
        Assert.Equal(50UL, second.CurrentTrafficOut);
        Assert.Equal(50UL, second.AddedTrafficSinceLastUpdateIn);
        Assert.Equal(10UL, second.AddedTrafficSinceLastUpdateOut);
    }

    [Theory]
    [InlineData(new[] { "10.0.0.1", "10.0.0.2" }, false)]
    [InlineData(new[] { "10.0.0.1", null }, true)]
    [InlineData(new string[0], true)]
    [InlineData(null, true)]
    public void AddressListsWithGapsCountAsEmpty(string[] addresses, bool empty)
    {
        IPAddress[] list = addresses == null ? null : Array.ConvertAll(addresses, a => a == null ? null : IPAddress.Parse(a));
        Assert.Equal(empty, list.IsEmpty());
    }

    [Fact]
    public void SafeDeleteRemovesFilesAndTreesAndIgnoresWhatIsMissing()
    {
        string tree = Path.Combine(_folder, "tree");
        Directory.CreateDirectory(Path.Combine(tree, "sub"));
        File.WriteAllText(Path.Combine(tree, "sub", "f"), "x");
        string file = Path.Combine(_folder, "file");
        File.WriteAllText(file, "x");

        IOTools.SafeDelete(tree);
        IOTools.SafeDelete(file);
        IOTools.SafeDelete(Path.Combine(_folder, "missing"));

        Assert.False(Directory.Exists(tree));
        Assert.False(File.Exists(file));
    }
}
