using Foundation.Annotations;
using Foundation.Composition;

namespace Vpn.Common.Rpc
{
    /// <summary>
    /// Registers what the client and the service share of the RPC link: its endpoint.
    /// </summary>
    [PublicAPI]
    public sealed class RpcCommonModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IRpcEndpoint, RpcEndpoint>();
        }
    }
}
