using Foundation.Annotations;
using Foundation.Backend.Elite;
using Foundation.Composition;

namespace Foundation.Backend
{
    /// <summary>
    /// Registers the backend API client and its configuration; the configuration is initialized
    /// when the registry creates it.
    /// </summary>
    [PublicAPI]
    public sealed class BackendModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton(new[] { typeof(IApiClientConfiguration), typeof(IApiClientConfigurationInternal) }, typeof(ApiClientConfiguration));
            registrar.RegisterSingleton<IApiClient, ApiClient>();
        }
    }
}
