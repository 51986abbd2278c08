using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.Vpn.Identity;

namespace Foundation.Vpn.Ipsec;

/// <summary>
/// One IKEv2 connection attempt: the next server domain of the location's rotation and the
/// credentials that the authorization string gives for it.
/// </summary>
internal sealed class IpsecConnectionConfiguration : IVpnConnectionAttemptInfo
{
    private readonly IAuthorizationStringBuilderFactory _authorizationStringBuilderFactory;
    private readonly IpsecServerCatalog _serverCatalog;
    private IServerDomains _serverDomains;

    public IpsecConnectionConfiguration([NotNull] IAuthorizationStringBuilderFactory authorizationStringBuilderFactory,
        [NotNull] IpsecServerCatalog serverCatalog, ImmutableArray<NetworkAdapter> networkAdapters)
    {
        _authorizationStringBuilderFactory = Check.NotNull(authorizationStringBuilderFactory, nameof(authorizationStringBuilderFactory));
        _serverCatalog = Check.NotNull(serverCatalog, nameof(serverCatalog));
        NetworkAdapters = networkAdapters;
    }

    public string Domain { get; private set; }

    /// <summary>
    /// The authorization string stands for both the EAP user name and password.
    /// </summary>
    public NetworkCredential Credentials { get; private set; }

    public VpnOptions Options { get; private set; }

    public string Protocol => IpsecProtocol.ProtocolName;

    public VpnConnectionProperties Properties { get; private set; }

    public DynamicBag Configuration => _serverDomains?.ConfigData ?? new DynamicBag();

    public bool UnifiedSd => false;

    public IReadOnlyCollection<NetworkAdapter> NetworkAdapters { get; }

    /// <summary>
    /// Throws VpnException when the location has no IPsec servers.
    /// </summary>
    public async Task LoadConfigurationAsync([NotNull] VpnOptions options, [NotNull] VpnConnectionProperties properties, CancellationToken cancellationToken)
    {
        Options = Check.NotNull(options, nameof(options));
        Properties = Check.NotNull(properties, nameof(properties));

        _serverDomains = await _serverCatalog.GetServerDomains(options.VirtualLocation, cancellationToken).ConfigureAwait(false);
        Domain = _serverDomains.GetNextDomain();

        var authorizationString = options.AuthorizationString ?? BuildAuthorizationString();
        Credentials = new NetworkCredential(authorizationString, authorizationString);
    }

    private string BuildAuthorizationString()
    {
        using var builder = _authorizationStringBuilderFactory.Create(Options, Properties);
        builder.Protocol(Identity.Protocol.Ipsec);
        builder.ServerDomain(Domain);

        return builder.Build();
    }
}
