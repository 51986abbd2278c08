/*
 * Logs each tracked event's name and property bag as camel-case JSON at trace level, then forwards
 * the call unchanged to the wrapped tracker.
 */
namespace Foundation.Tracking.Distribution {
    using System.Collections.Generic;
    using System.Globalization;

    using Foundation.Annotations;
    using Foundation.Common.Data;

    using JetBrains.Annotations;

    using NLog;

    public sealed class LoggingEventTrackerDecorator : IEventTracker {

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public LoggingEventTrackerDecorator(IEventTracker source) {
            NextSource = Check.NotNull(source, "source");
        }

        private IEventTracker NextSource { get; }

        public void Track(string eventName, [NotNull] IReadOnlyDictionary<string, object> propertyBag) {
            LogEvent(eventName, propertyBag);
            // Logging happens first, so even events that the inner tracker later rejects are
            // logged.
            NextSource.Track(eventName, propertyBag);
        }

        private static void LogEvent(string eventName, IReadOnlyDictionary<string, object> propertyBag) {
            // ToJson is an argument here, so it runs on every call even when trace logging is
            // disabled.
            Logger.Trace(CultureInfo.InvariantCulture, "Track event '{0}'. Payload: {1}", eventName, propertyBag.ToJson(camelCase: true));
        }
    }
}
