using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Composition;
using Foundation.ServiceDiscovery.Tests;
using Foundation.Update.Configuration;
using Foundation.Update.History;
using Xunit;

namespace Foundation.Update.Tests
{
    public class UpdateTests : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        private readonly Listener _listener = new Listener();
        private readonly Containers _containers = new Containers();
        private readonly Version _version = new Version(2, 4, 0, new Random().Next(1, 100000));
        private readonly byte[] _file = Enumerable.Range(0, 64).Select(x => (byte) x).ToArray();
        private readonly IServiceRegistry _registry;

        public UpdateTests()
        {
            _containers.SystemDataContainer.TryWrite("update_dir", Path.Combine(_dataPath, "update"));
            _registry = DiscoveryHost.Start(_listener.Endpoint, new HostModule(_containers, _dataPath), new UpdateModule());
        }

        public void Dispose()
        {
            _registry.Dispose();
            _listener.Dispose();
            File.Delete(Path.Combine(Path.GetTempPath(), $"partupd_{_version}.part"));
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }

        private string UpdateFile => Path.Combine(_dataPath, "update", "setup.exe");

        /// <summary>
        /// Service discovery offers the version under test with the given size and hash; the file
        /// itself is served as _file.
        /// </summary>
        private void Offer(int size, byte[] hashOf)
        {
            string hash;
            using (var sha = SHA256.Create())
            {
                hash = BitConverter.ToString(sha.ComputeHash(hashOf)).Replace("-", string.Empty);
            }

            _listener.Files["/files/setup.exe"] = _file;
            _listener.Answer = _ => DiscoveryHost.Document(
                ("update", "{\"update-check-interval\":1,\"out-of-tunnel-check-interval\":1,\"max-download-update-tries\":1,\"attempts-to-keep\":5,\"update-filename\":\"setup.exe\"}"),
                ("update_info", $"{{\"critical\":false,\"version\":\"{_version}\",\"size\":{size},\"hash\":\"{hash}\",\"uri\":\"{_listener.Endpoint}files/setup.exe\"}}"));
        }

        /// <summary>
        /// The configuration is published (to the provider, which must exist to keep it) before
        /// the updater and its history exist, so no change of it reaches the history.
        /// </summary>
        private async Task<Updater> ConfiguredUpdater()
        {
            _registry.GetInstance<IUpdateConfigProvider>();
            await _registry.GetInstance<IUpdateConfigurationFactory>().CreateAsync();
            return (Updater) _registry.GetInstance<IUpdater>();
        }

        private int Downloads => _listener.Requests.Count(x => x.Method == "GET");

        [Fact]
        public async Task Initialize_starts_the_updater_which_downloads_a_newer_version_with_the_client_details()
        {
            Offer(_file.Length, _file);

            await _registry.GetInstance<IUpdateService>().Initialize();

            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (Downloads == 0 && DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
            }

            var download = _listener.Requests.First(x => x.Method == "GET").Url;
            Assert.Equal("/files/setup.exe", download.AbsolutePath);
            Assert.Contains("ver=2.3.4.5", download.Query);
            Assert.Contains("isel=0", download.Query);
            Assert.Contains("afu=hash-1", download.Query);
        }

        [Fact]
        public async Task A_downloaded_file_whose_hash_differs_is_refused_removed_and_not_fetched_again()
        {
            Offer(_file.Length, new byte[] { 1, 2, 3 });
            var updater = await ConfiguredUpdater();

            var refused = await Assert.ThrowsAsync<UpdateValidationException>(() => updater.CheckForUpdate(CancellationToken.None));

            Assert.Equal(UpdateError.InvalidUpdateFileHash, refused.Error);
            Assert.Equal(1, Downloads);
            Assert.False(File.Exists(UpdateFile));
            Assert.Null(_registry.GetInstance<IUpdateHistorian>().GetLastUpdateInfo());
            // The refused file is kept in the history, so the next check does not fetch it again.
            Assert.Equal(CheckUpdateResult.InvalidUpdateFile, await updater.CheckForUpdate(CancellationToken.None));
            Assert.Equal(1, Downloads);
        }

        [Fact]
        public async Task A_failed_download_is_kept_in_the_history_so_the_same_bad_update_is_not_fetched_again()
        {
            Offer(_file.Length + 1, _file);
            var updater = await ConfiguredUpdater();

            var failed = await Assert.ThrowsAsync<UpdateException>(() => updater.CheckForUpdate(CancellationToken.None));
            var attempt = _registry.GetInstance<IUpdateHistorian>().GetLastUpdateAttempt();
            var second = await updater.CheckForUpdate(CancellationToken.None);

            Assert.Equal(UpdateError.InvalidUpdateFileSize, failed.Error);
            Assert.Equal(UpdateError.InvalidUpdateFileSize, attempt.LastError);
            Assert.Equal(_version, attempt.UpdateVersion);
            Assert.Equal(new Version(2, 3, 4, 5), attempt.OldVersion);
            Assert.Equal(CheckUpdateResult.InvalidUpdateFile, second);
            Assert.Equal(1, Downloads);
        }
    }

    public class UpdateValidationExceptionTests
    {
        [Fact]
        public void A_validation_error_writes_its_code_once_when_serialized()
        {
            var info = new SerializationInfo(typeof(UpdateValidationException), new FormatterConverter());

            new UpdateValidationException(UpdateError.InvalidUpdateFileHash).GetObjectData(info, new StreamingContext());

            Assert.Equal(UpdateError.InvalidUpdateFileHash, (UpdateError) info.GetValue("Error", typeof(UpdateError)));
        }
    }
}
