using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common.Data;
using Foundation.Common.Data.Coding;
using Foundation.Common.Data.Declarative;
using Foundation.Common.Web;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Sdk;
using Foundation.Tracking.Declarative;
using Foundation.Tracking.Distribution;
using Foundation.Tracking.Distribution.Events;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.Tracking.Tests
{
    [EventMetadata("app_start")]
    public interface IAppStarted : IMetaEvent<IAppStarted>
    {
        [PropertyMetadata("m_reason")]
        string Reason { get; set; }

        int WindowCount { get; set; }

        [ToUnixTime(Kind = UnixTimeKind.Milliseconds)]
        TimeDuration Duration { get; set; }
    }

    public sealed class AppStarted : IAppStarted
    {
        public string Reason { get; set; }
        public int WindowCount { get; set; }
        public TimeDuration Duration { get; set; }
    }

    public sealed class PathCatalog : IPathCatalog
    {
        public PathCatalog(string path) => ApplicationCommonDataPath = WriteRootCommonDataPath = path;
        public string ApplicationCommonDataPath { get; }
        public string WriteRootCommonDataPath { get; }
    }

    public sealed class SettingsModule : ICompositionModule
    {
        private readonly Uri _endpoint;
        private readonly string _dataPath;

        public SettingsModule(Uri endpoint, string dataPath)
        {
            _endpoint = endpoint;
            _dataPath = dataPath;
        }

        public void Register(ICompositionRegistrar registrar)
        {
            var catalog = new ValueProviderCatalog();
            catalog.Register(SdkValueProvider.GprTopic, Valuable.Create("client"));
            catalog.Register(SdkValueProvider.IsTrafficDiverted, Valuable.Create(Bool.False));
            registrar.RegisterInstance<IValueProviderCatalog>(catalog);
            registrar.RegisterInstance<IPathCatalog>(new PathCatalog(_dataPath));
            registrar.RegisterInstance(new HttpChannel(_endpoint, new ChannelParameters()));
        }
    }

    public class TrackingTests : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "tracking-" + Guid.NewGuid().ToString("N"));
        private readonly Listener _listener = new Listener();

        public void Dispose()
        {
            _listener.Dispose();
            Directory.Delete(_dataPath, true);
        }

        private IServiceRegistry Start()
        {
            return Compositor.Create("root")
                .AddModule(new SettingsModule(_listener.Endpoint, _dataPath))
                .AddModule(new TrackingModule())
                .Build();
        }

        private static JObject[] Events(string body) =>
            body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToArray();

        [Fact]
        public async Task An_event_that_could_not_be_sent_is_kept_across_a_restart_and_sent_with_the_next_batch()
        {
            var first = Start();
            first.GetInstance<GlobalPropertiesEventBuilder>().AddGlobalProperty("user_type", "free");
            first.GetInstance<IMetaEventTracker>().Track<IAppStarted>(new AppStarted { Reason = "manual", WindowCount = 2, Duration = TimeSpan.FromSeconds(2) });
            await first.DisposeAsync();

            Assert.True(_listener.Requests.TryTake(out var refused, TimeSpan.FromSeconds(10)));
            Assert.Equal("/api/report/client", refused.Url.AbsolutePath);
            Assert.True(File.Exists(Path.Combine(_dataPath, TrackingModule.StorageFileName)));

            _listener.Answer = _ => "{}";
            var second = Start();
            second.GetInstance<IEventTracker>().Track("screen_view", new System.Collections.Generic.Dictionary<string, object> { ["screen"] = "home" });
            await second.DisposeAsync();

            Assert.True(_listener.Requests.TryTake(out var accepted, TimeSpan.FromSeconds(10)));
            Assert.Equal("/api/report/client", accepted.Url.AbsolutePath);
            Assert.True(long.Parse(accepted.Headers["X-AF-CLIENT-TS"]) > 0);

            var events = Events(accepted.Body).OrderBy(x => (string) x["event"]).ToArray();
            Assert.Equal(new[] { "app_start", "screen_view" }, events.Select(x => (string) x["event"]));

            var appStart = (JObject) events[0]["payload"];
            Assert.Equal("manual", (string) appStart["m_reason"]);
            Assert.Equal(2, (int) appStart["window_count"]);
            Assert.Equal(2000, (long) appStart["duration"]);
            Assert.Equal("free", (string) appStart["user_type"]);
            Assert.Equal(0, (long) appStart[TrackingModule.SequenceNumberPropertyName]);
            Assert.True((long) appStart[TrackingModule.TimestampPropertyName] > 0);
            Assert.Equal("home", (string) events[1]["payload"]["screen"]);
            Assert.Equal(1, (long) events[1]["payload"][TrackingModule.SequenceNumberPropertyName]);
        }

        [Fact]
        public async Task Enabled_filters_must_all_match_for_an_event_to_pass()
        {
            var registry = Start();
            var eventLog = registry.GetInstance<EventLog>();
            eventLog.AddEventFilter(new EventNameEventFilter("wanted"));
            eventLog.AddEventFilter(new EventNameEventFilter("other") { IsEnabled = false });

            var tracker = registry.GetInstance<IEventTracker>();
            tracker.Track("unwanted", new System.Collections.Generic.Dictionary<string, object>());
            tracker.Track("wanted", new System.Collections.Generic.Dictionary<string, object>());
            await registry.DisposeAsync();

            Assert.True(_listener.Requests.TryTake(out var request, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "wanted" }, Events(request.Body).Select(x => (string) x["event"]));
        }
    }
}
