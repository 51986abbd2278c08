using System;
using System.IO;
using System.Net;
using ComLib;
using DotRas;
using vpnlib.VPN.RAS;
using Xunit;

public class PhonebookTests
{
    [Theory]
    [InlineData(VPNProtocol.IKEV2, RasVpnStrategy.IkeV2Only)]
    [InlineData(VPNProtocol.PPTP, RasVpnStrategy.PptpOnly)]
    [InlineData(VPNProtocol.L2TP, RasVpnStrategy.L2tpOnly)]
    [InlineData(VPNProtocol.SSTP, RasVpnStrategy.SstpOnly)]
    public void EachProtocolHasItsOwnRasStrategy(VPNProtocol protocol, RasVpnStrategy strategy)
    {
        Assert.Equal(strategy, RASHelper.GetStrategy(protocol));
        Assert.Equal(protocol, RASHelper.GetProtocol(strategy));
    }

    [Fact]
    public void MixedStrategiesAreNotSupported()
    {
        Assert.Throws<NotSupportedException>(() => RASHelper.GetProtocol(RasVpnStrategy.SstpFirst));
    }

    [Fact]
    public void PhonebooksOpenOnlyFromAnExistingAbsoluteFolder()
    {
        Assert.Throws<ArgumentException>(() => new Phonebook("rasphone.pbk"));
        Assert.Throws<DirectoryNotFoundException>(() => new Phonebook(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "rasphone.pbk")));
    }

    [Fact]
    public void EntryKeepsTheFirstTwoIPv4DnsServersAndAnEmptyListClearsThem()
    {
        var entry = new RASEntry(new RasEntry("vpn") { VpnStrategy = RasVpnStrategy.SstpOnly });

        entry.UpdateDNS(new DNSOptions { DNSServer = new[] { IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.3") }, RegisterIPWithDNS = true, DNSSuffix = "corp" });
        EntryOption config = entry.GetConfiguration();
        Assert.Equal(new[] { IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.2") }, config.DNS.DNSServer);
        Assert.True(config.DNS.RegisterIPWithDNS);
        Assert.Equal("corp", config.DNS.DNSSuffix);
        Assert.Equal(VPNProtocol.SSTP, config.Protocol);

        entry.UpdateDNS(new DNSOptions { DNSServer = new[] { IPAddress.Parse("10.0.0.9") } });
        Assert.Equal(new[] { IPAddress.Parse("10.0.0.9"), null }, entry.DnsAddresses);

        entry.UpdateDNS(new DNSOptions { DNSServer = new IPAddress[0] });
        Assert.Equal(new IPAddress[] { null, null }, entry.DnsAddresses);

        Assert.Throws<ArgumentException>(() => entry.UpdateDNS(new DNSOptions { DNSServer = new[] { IPAddress.Parse("::1") } }));
    }

    [Theory]
    [InlineData(PreSharedKeyType.None, false)]
    [InlineData(PreSharedKeyType.Client, true)]
    public void APreSharedKeyIsUsedOnlyWhenItsTypeIsSet(PreSharedKeyType type, bool used)
    {
        var rasEntry = new RasEntry("vpn") { VpnStrategy = RasVpnStrategy.L2tpOnly };
        new RASEntry(rasEntry).UpdateCredentials(new CredentialOptions { PreSharedKeyType = type, PreSharedKey = "k", RequireMSChap2 = true });

        Assert.Equal(used, rasEntry.Options.UsePreSharedKey);
        Assert.True(rasEntry.Options.RequireMSChap2);
    }
}
