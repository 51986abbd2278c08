using System;
using System.IO;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Web;
using Foundation.Composition;
using Foundation.Sdk;
using Foundation.Tracking.Distribution;
using Foundation.Tracking.Distribution.Channel;
using Foundation.Tracking.Distribution.Events;
using Foundation.Tracking.Distribution.Storage;

namespace Foundation.Tracking
{
    /// <summary>
    /// Registers event tracking: <see cref="IEventTracker"/> and <see cref="IMetaEventTracker"/> over
    /// an <see cref="EventLog"/> that numbers, timestamps and enriches each event with the global
    /// properties, and a backlog that batches the events, posts them through the registered
    /// <see cref="HttpChannel"/> to the topic named by the value provider "GprTopic", and keeps what
    /// could not be sent in "events.dat" under the common data root. The channel's address is the
    /// application's (service discovery's GPR endpoints, which this assembly cannot reference), so the
    /// application registers the channel.
    /// </summary>
    [PublicAPI]
    public sealed class TrackingModule : ICompositionModule
    {
        public const string StorageFileName = "events.dat";
        public const string InitialEventName = "app_start";
        public const string SequenceNumberPropertyName = "seq_no";
        public const string TimestampPropertyName = "client_ts";

        private const long StorageCapacity = 1024 * 1024;
        private static readonly TimeSpan SendArchivedEventsPeriod = TimeSpan.FromMinutes(5);

        private static readonly DistributionPolicy Policy = new DistributionPolicy
        {
            BatchLimit = 100,
            MaxSendAttempts = 5,
            MaxBufferQuiescence = TimeSpan.FromSeconds(30),
            Longevity = TimeSpan.FromDays(7)
        };

        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<GlobalPropertiesEventBuilder>();
            registrar.RegisterSingleton(typeof(DefaultEventRecordSerializationStrategy), _ => new DefaultEventRecordSerializationStrategy(StorageCapacity));
            registrar.RegisterSingleton(typeof(EventBacklog), CreateEventBacklog);
            registrar.RegisterSingleton(typeof(EventLog), CreateEventLog);
            registrar.RegisterSingleton(typeof(IEventTracker), registry => new LoggingEventTrackerDecorator(registry.GetInstance<EventLog>()));
            registrar.RegisterSingleton<IMetaEventTracker, MetaEventTracker>();
        }

        private static object CreateEventBacklog(IServiceRegistry registry)
        {
            var valueProviders = registry.GetInstance<IValueProviderCatalog>();
            var directory = registry.GetInstance<IPathCatalog>().WriteRootCommonDataPath;
            Directory.CreateDirectory(directory);

            var storage = new FileEventStorage(
                registry.GetInstance<DefaultEventRecordSerializationStrategy>(),
                Path.Combine(directory, StorageFileName));

            return new EventBacklog(
                Policy,
                registry.GetInstance<HttpChannel>(),
                valueProviders.Get<string>(SdkValueProvider.GprTopic),
                valueProviders.Get<Bool>(SdkValueProvider.IsTrafficDiverted),
                storage,
                new JsonLinesBatchAdapterFactory());
        }

        private static object CreateEventLog(IServiceRegistry registry)
        {
            var eventLog = new EventLog(new LoggingEventBacklogDecorator(registry.GetInstance<EventBacklog>()), SendArchivedEventsPeriod);
            eventLog.AddEventBuilder(new SequenceNumberEventBuilder(InitialEventName, SequenceNumberPropertyName));
            eventLog.AddEventBuilder(new UnixTimestampEventBuilder(TimestampPropertyName));
            eventLog.AddEventBuilder(registry.GetInstance<GlobalPropertiesEventBuilder>());
            return eventLog;
        }
    }
}
