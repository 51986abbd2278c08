/*
 * Logs each event written to the backlog as camel-case JSON at trace level, then passes it on
 * unchanged to the wrapped backlog through the base decorator.
 */
namespace Foundation.Tracking.Distribution {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;

    using Foundation.Annotations;
    using Foundation.Common;
    using Foundation.Common.Data;

    using JetBrains.Annotations;

    using NLog;

    public sealed class LoggingEventBacklogDecorator : EventBacklogDecoratorBase {

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public LoggingEventBacklogDecorator(IEventBacklog source) : base(source) { }

        private static void LogEvent(TrackMetadata eventObject) {
            // Returning early skips the sorting and JSON work when trace logging is off.
            if (!Logger.IsTraceEnabled) {
                return;
            }
            var isoDate = eventObject.ConstructionTime;
            // The properties are sorted by key so the logged payload has a stable order.
            var properties = eventObject.Properties.OrderBy(x => x.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
            var details = new Dictionary<string, object> {
                { "event", eventObject.EventName },
                { "ts", Chrono.ToUnixTimeMilliseconds(isoDate) },
                { "payload", properties }
            };
            // The construction time is logged with the R format specifier alongside the JSON.
            Logger.Trace(CultureInfo.InvariantCulture, "Track event:\r\ntimestamp: {0:R}\r\n{1}", eventObject.ConstructionTime, details.ToJson(camelCase: true));
        }

        public override Task Write([NotNull] TrackMetadata eventObject) {
            // The null check runs before logging, so a null event throws before anything reaches
            // the wrapped backlog.
            eventObject.NotNull("eventObject");
            LogEvent(eventObject);
            return base.Write(eventObject);
        }
    }
}
