/*
 * Declares an app_start tracking event whose Reason and Details map to the "m_reason" and "notes"
 * properties through metadata attributes. It also declares a service that tracks an app start for
 * a reason string marked not null.
 */
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Data.Declarative;
using Foundation.Tracking;
using Foundation.Tracking.Declarative;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Tracking
{
    [EventMetadata("app_start")]
    [UsedImplicitly]
    public interface IAppStartEvent : IMetaEvent<IAppStartEvent>
    {
        [PropertyMetadata("m_reason")]
        [CanBeNull]
        string Reason { get; set; }

        [PropertyMetadata("notes")]
        [CanBeNull]
        DynamicBag Details { get; set; }
    }

    public interface IAppStartTrackingService
    {
        void TrackAppStart([NotNull] string reason);
    }
}
