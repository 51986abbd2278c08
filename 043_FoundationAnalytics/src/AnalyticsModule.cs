using Foundation.Analytics.GA;
using Foundation.Annotations;
using Foundation.Composition;

namespace Foundation.Analytics
{
    /// <summary>
    /// Registers the analytics hit factory and the property trackers' factory. The parameters
    /// (IGoogleAnalyticsParameters) are the application's and come from its own module.
    /// </summary>
    [PublicAPI]
    public sealed class AnalyticsModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IAnalyticsHitFactory, AnalyticsHitFactory>();
            registrar.RegisterSingleton<IPropertyTrackerFactory, PropertyTrackerFactory>();
        }
    }
}
