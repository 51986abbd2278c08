using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xunit;

public class ContractTests
{
    static T RoundTrip<T>(T value)
    {
        var serializer = new DataContractSerializer(typeof(T));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, value);
        stream.Position = 0;
        return (T)serializer.ReadObject(stream);
    }

    [Fact]
    public void OldGenerationContractsLoadWithTheirCallbacks()
    {
        var connection = ContractDescription.GetContract(typeof(ComLib.IConnection));
        Assert.Equal(SessionMode.Required, connection.SessionMode);
        Assert.Equal(typeof(ComLib.IConnectionCallback), connection.CallbackContractType);
        Assert.NotNull(connection.Operations.Find("ConnectionStateChanged"));

        foreach (var type in new[] { typeof(ComLib.IConfiguration), typeof(ComLib.INetwork), typeof(ComLib.ILog), typeof(ComLib.IPhonebook) })
            Assert.NotEmpty(ContractDescription.GetContract(type).Operations);
    }

    [Fact]
    public void OldGenerationStateAndEntryOptionsCrossTheWire()
    {
        var state = RoundTrip(new ComLib.ConnectionStateChanged(ComLib.ConnectionState.Disconnected)
            { Reason = ComLib.DisconnectReason.TimeOut, Message = "lost", ErrorCode = 829 });
        Assert.Equal(ComLib.ConnectionState.Disconnected, state.NewState);
        Assert.Equal(ComLib.DisconnectReason.TimeOut, state.Reason);
        Assert.Equal(829, state.ErrorCode);

        var entry = RoundTrip(new ComLib.EntryOption
        {
            Server = "vpn.example",
            Protocol = ComLib.VPNProtocol.SSTP,
            LoginCredentials = new ComLib.CredentialOptions { PreSharedKeyType = ComLib.PreSharedKeyType.Client, PreSharedKey = "k" },
        });
        Assert.Equal("vpn.example", entry.Server);
        Assert.Equal(ComLib.PreSharedKeyType.Client, entry.LoginCredentials.PreSharedKeyType);
    }

    [Fact]
    public void NewGenerationContractsLoadAndConnectOptionsCrossTheWire()
    {
        var connection = ContractDescription.GetContract(typeof(Calmedor.ComLib.IConnection));
        Assert.Equal(typeof(Calmedor.ComLib.IConnectionCallback), connection.CallbackContractType);
        Assert.False(connection.Operations.Find("ApiResolve").IsOneWay);
        Assert.NotEmpty(ContractDescription.GetContract(typeof(Calmedor.ComLib.IConfiguration)).Operations);

        var options = RoundTrip(new Calmedor.ComLib.ConnectOptions
        {
            Protocol = Calmedor.ComLib.VpnProtocol.OpenVpn,
            Server = "vpn.example",
            DnsAddresses = new[] { IPAddress.Parse("10.0.0.1") },
        });
        Assert.Equal(Calmedor.ComLib.VpnProtocol.OpenVpn, options.Protocol);
        Assert.Equal(IPAddress.Parse("10.0.0.1"), options.DnsAddresses[0]);
    }
}
