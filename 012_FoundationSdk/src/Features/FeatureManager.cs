/*
 * Public entry point for feature queries: IsFeatureEnabled logs the request, delegates to
 * FeatureStateResolver and logs the answer. It also relays the tracker's FeatureChanged
 * notifications, re-raising them with itself as sender and the same arguments.
 */
using JetBrains.Annotations;
using NLog;

using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;

namespace Foundation.Sdk.Features
{
    internal sealed class FeatureManager : IFeatureManager, System.IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly FeatureStateResolver _featureStateResolver;
        private readonly MutableFeaturesStateTracker _mutableFeaturesStateTracker;

        public FeatureManager(
            [NotNull] FeatureStateResolver featureStateResolver,
            [NotNull] MutableFeaturesStateTracker mutableFeaturesStateTracker)
        {
            Check.NotNull(featureStateResolver, nameof(featureStateResolver));
            Check.NotNull(mutableFeaturesStateTracker, nameof(mutableFeaturesStateTracker));

            _featureStateResolver = featureStateResolver;
            _mutableFeaturesStateTracker = mutableFeaturesStateTracker;

            // Subscribed in the constructor and removed only in Dispose; until then the tracker
            // holds a reference to this manager through the handler.
            _mutableFeaturesStateTracker.FeatureChanged += HandleFeatureChanged;
        }

        public event System.EventHandler<FeatureChangedEventArgs> FeatureChanged;

        public void Dispose()
        {
            _mutableFeaturesStateTracker.FeatureChanged -= HandleFeatureChanged;
        }

        public bool IsFeatureEnabled(FeatureKey featureKey)
        {
            Logger.Trace("{0}: {1}", nameof(IsFeatureEnabled), featureKey);

            var result = _featureStateResolver.IsFeatureEnabled(featureKey);

            // Every query, including one for an unknown key that resolves to false, produces an
            // info-level log entry.
            Logger.Info("Requested feature `{0}` state is `{1}`", featureKey, result);

            return result;
        }

        private void HandleFeatureChanged([CanBeNull] object sender, FeatureChangedEventArgs e)
        {
            Logger.Info("Feature `{0}` changed to {1}", e.FeatureKey, e.IsFeatureEnabled);

            // With no subscribers the change is only logged.
            FeatureChanged?.Invoke(this, e);
        }
    }
}
