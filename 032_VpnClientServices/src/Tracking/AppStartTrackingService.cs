/*
 * Builds and sends one app-start tracking event per call to TrackAppStart, carrying the caller's
 * reason and a detail bag with the key "hash_alg_version". The version provider is created once in
 * the constructor from the system data container, and its Value is read again on every call, so
 * each event reports whatever the provider returns at that moment.
 */
namespace Vpn.Client.Services.Tracking
{
    using Foundation.Annotations;
    using Foundation.Common.Data;
    using Foundation.Common.Security.Instance;
    using Foundation.Sdk;
    using Foundation.Tracking;

    internal sealed class AppStartTrackingService : IAppStartTrackingService
    {
        private readonly IMetaEventTracker _eventTracker;
        private readonly IValueProvider<byte> _hashVersionProvider;

        public AppStartTrackingService(IDataContainerCatalog dataContainerCatalog, IMetaEventTracker eventTracker)
        {
            Check.NotNull(dataContainerCatalog, nameof(dataContainerCatalog));
            Check.NotNull(eventTracker, nameof(eventTracker));

            _eventTracker = eventTracker;
            // The data catalog is used only here to build the provider; the catalog itself is not
            // kept.
            _hashVersionProvider = InstanceIdVersionFactory.CreateVersionProvider(dataContainerCatalog.SystemDataContainer);
        }

        public void TrackAppStart(string reason)
        {
            var appStartEvent = DataContract.Create<IAppStartEvent>();
            appStartEvent.Reason = reason;
            appStartEvent.Details = new DynamicBag
            {
                ["hash_alg_version"] = _hashVersionProvider.Value
            };

            _eventTracker.Track(appStartEvent);
        }
    }
}
