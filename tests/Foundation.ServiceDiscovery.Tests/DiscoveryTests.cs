using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Vpn;
using Foundation.Composition;
using Foundation.ServiceDiscovery.Features;
using Foundation.ServiceDiscovery.NativeCrashReport;
using Foundation.ServiceDiscovery.Tracking;
using Foundation.ServiceDiscovery.Update;
using Foundation.Sdk.Composition;
using Foundation.Sdk.Features.Toggling;
using Foundation.Update.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.ServiceDiscovery.Tests
{
    public class DiscoveryTests : IDisposable
    {
        private const string UpdateValue =
            "{\"update-check-interval\":60,\"out-of-tunnel-check-interval\":7200,\"max-download-update-tries\":3,\"attempts-to-keep\":5,\"update-filename\":\"setup.exe\",\"thumbprints\":[\"ab12\"]}";

        private readonly Listener _listener = new Listener();
        private readonly IServiceRegistry _registry;

        public DiscoveryTests()
        {
            _registry = DiscoveryHost.Start(_listener.Endpoint, ServiceModule.Create(x => x.RegisterInstance<IDataContainer>(new MemoryContainer())));
        }

        public void Dispose()
        {
            _registry.Dispose();
            _listener.Dispose();
        }

        private IServiceConfigurationDiscoverer<T> Discoverer<T>() => _registry.GetInstance<IServiceConfigurationDiscoverer<T>>();

        [Fact]
        public async Task A_typed_section_is_fetched_over_http_from_the_configured_address_and_then_served_from_the_cache()
        {
            _listener.Answer = _ => DiscoveryHost.Document(("update", UpdateValue));

            var first = await Discoverer<UpdateAppConfiguration>().QueryConfigurationAsync(new VpnLocation("DE"), CancellationToken.None);
            var second = await Discoverer<UpdateAppConfiguration>().QueryConfigurationAsync(new VpnLocation("DE"), CancellationToken.None);

            Assert.Equal(TimeSpan.FromSeconds(60), first.UpdateCheckInterval);
            Assert.Equal("setup.exe", first.UpdateFilename);
            Assert.Equal(new[] { "ab12" }, first.CertificateThumbprints);
            Assert.Equal(TimeSpan.FromSeconds(60), second.UpdateCheckInterval);

            Assert.True(_listener.Requests.TryTake(out var request, TimeSpan.FromSeconds(5)));
            Assert.Equal("POST", request.Method);
            Assert.Equal("/v1/sdapi", request.Url.AbsolutePath);
            Assert.Contains("platform=windows", request.Url.Query);
            Assert.Contains("channel=sd-stable", request.Url.Query);
            Assert.Contains("version=2.3.4", request.Url.Query);
            Assert.Contains("vl=DE", request.Url.Query);
            Assert.Contains("package=free", request.Url.Query);
            Assert.Equal(0, JObject.Parse(request.Body)["update"].Value<long>("timestamp"));
            Assert.Empty(_listener.Requests);
        }

        [Fact]
        public async Task When_the_service_cannot_be_reached_the_embedded_section_is_used()
        {
            _listener.Dispose();

            var settings = await Discoverer<NativeCrashReportSettings>().QueryConfigurationAsync(CancellationToken.None);

            Assert.Equal(4, settings.Modules["hydra.exe"].DumpCount);
            Assert.NotEqual(Discoverer<NativeCrashReportSettings>().DefaultConfiguration.Modules["hydra.exe"].DumpCount, settings.Modules["hydra.exe"].DumpCount);
        }

        [Fact]
        public async Task A_crash_report_section_with_null_modules_keeps_its_other_members()
        {
            _listener.Answer = _ => DiscoveryHost.Document(("crash_rpt", "{\"modules\":null,\"refresh_seconds\":123}"));

            var settings = await Discoverer<NativeCrashReportSettings>().QueryConfigurationAsync(CancellationToken.None);

            Assert.Equal(123, settings.SettingsRefreshSeconds);
            Assert.Empty(settings.Modules);
        }

        [Fact]
        public async Task A_bad_section_in_the_answer_does_not_spoil_the_section_that_was_asked_for()
        {
            // "tracking" lacks its required member; the tracking discoverer is resolved so that it subscribes.
            _listener.Answer = _ => DiscoveryHost.Document(("update", UpdateValue), ("tracking", "{}"));
            Discoverer<TrackingSettings>();

            var configuration = await Discoverer<UpdateAppConfiguration>().QueryConfigurationAsync(new VpnLocation("DE"), CancellationToken.None);

            Assert.Equal(TimeSpan.FromSeconds(60), configuration.UpdateCheckInterval);
        }

        [Fact]
        public void Section_metadata_hashes_and_compares_alike_before_and_after_its_id_is_read()
        {
            var metadata = SectionMetadata.Create("update", JObject.Parse("{\"id\":\"7\",\"timestamp\":1600000000}"));
            var copy = metadata.Clone();
            var hash = metadata.GetHashCode();

            Assert.Equal("7", metadata.Id);
            Assert.Equal(hash, metadata.GetHashCode());
            Assert.Equal(metadata, copy);
            Assert.Null(SectionMetadata.Create("update").AsToken());
        }

        [Fact]
        public async Task Subscribers_are_told_of_a_section_that_arrives_with_another_query()
        {
            var changed = new TaskCompletionSource<UpdateInfo>();
            Discoverer<UpdateInfo>().ConfigurationChanged += (sender, e) => changed.TrySetResult(e.Value);
            _listener.Answer = _ => DiscoveryHost.Document(
                ("update", UpdateValue),
                ("update_info", "{\"critical\":false,\"version\":\"2.4.0\",\"size\":10,\"hash\":\"00\",\"uri\":\"http://127.0.0.1/u.exe\"}"));

            await Discoverer<UpdateAppConfiguration>().QueryConfigurationAsync(CancellationToken.None);

            Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(TimeSpan.FromSeconds(5))));
            Assert.Equal(new Version(2, 4, 0), (await changed.Task).Version);
        }

        [Fact]
        public async Task An_experiment_toggle_from_service_discovery_enables_its_feature_condition()
        {
            _listener.Answer = _ => DiscoveryHost.Document(("experiments", "{\"new-home\":\"true\",\"old-home\":\"false\"}"));

            var resolver = _registry.GetAllInstances(typeof(IFeatureConditionResolver)).Cast<IFeatureConditionResolver>().Single();
            var enabled = new ExperimentFeatureCondition("new-home", ExperimentFeatureConditionPolicy.EqualToTrue, ExperimentFeatureConditionKeyMatchPolicy.Equals);
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!resolver.Resolve(enabled) && DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
            }

            Assert.True(resolver.Resolve(enabled));
            Assert.False(resolver.Resolve(new ExperimentFeatureCondition("old-home", ExperimentFeatureConditionPolicy.EqualToTrue, ExperimentFeatureConditionKeyMatchPolicy.Equals)));
        }
    }
}
