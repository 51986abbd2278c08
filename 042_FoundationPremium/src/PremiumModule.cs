using Foundation.Annotations;
using Foundation.Composition;

namespace Foundation.Premium
{
    /// <summary>
    /// Registers <see cref="IUserStatus"/>, which service discovery and the updater ask whether the
    /// user is premium.
    /// </summary>
    [PublicAPI]
    public sealed class PremiumModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IUserStatus, UserStatus>();
        }
    }
}
