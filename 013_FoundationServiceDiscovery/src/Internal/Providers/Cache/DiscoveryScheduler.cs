using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Vpn;
using Foundation.Composition;
using NLog;

namespace Foundation.ServiceDiscovery.Internal.Providers.Cache
{
    /// <summary>
    /// Asks the service discovery source again for each scheduled section when it expires,
    /// sending back the section's version, so that news reach the cache and the subscribers. A
    /// section without an expiry is not asked for again. A failed refresh is logged; the section is
    /// asked for again at its next query.
    /// </summary>
    internal sealed class DiscoveryScheduler : IDiscoveryScheduler, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IServiceRegistry _registry;
        private readonly object _lock = new object();
        private readonly Dictionary<string, (VpnLocation Location, Dictionary<string, SectionMetadata> Items)> _pending =
            new Dictionary<string, (VpnLocation, Dictionary<string, SectionMetadata>)>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Timer _timer;

        /// <param name="registry">Gives the source chain at refresh time; the source itself
        /// depends on this scheduler.</param>
        public DiscoveryScheduler([NotNull] IServiceRegistry registry)
        {
            _registry = Check.NotNull(registry, nameof(registry));
            _timer = new Timer(HandleTimerTick);
        }

        public void Schedule([NotNull] VpnLocation virtualLocation, [NotNull] IReadOnlyCollection<SectionMetadata> items)
        {
            Check.NotNull(virtualLocation, nameof(virtualLocation));
            Check.NotNull(items, nameof(items));

            lock (_lock)
            {
                if (!_pending.TryGetValue(virtualLocation.Code, out var entry))
                {
                    entry = (virtualLocation, new Dictionary<string, SectionMetadata>(StringComparer.OrdinalIgnoreCase));
                    _pending.Add(virtualLocation.Code, entry);
                }

                foreach (var item in items.Where(x => x.ExpiresAt != null))
                {
                    entry.Items[item.Key] = item;
                }

                ArmTimer();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _cancellation.Cancel();
                _timer.Dispose();
            }
        }

        private void ArmTimer()
        {
            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            var next = _pending.Values.SelectMany(x => x.Items.Values).Select(x => (DateTimeOffset) x.ExpiresAt).DefaultIfEmpty(DateTimeOffset.MaxValue).Min();
            if (next == DateTimeOffset.MaxValue)
            {
                return;
            }

            var dueTime = next - DateTimeOffset.UtcNow;
            _timer.Change(dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime, Timeout.InfiniteTimeSpan);
        }

        private async void HandleTimerTick(object state)
        {
            var now = DateTimeOffset.UtcNow;
            var due = new List<(VpnLocation Location, IReadOnlyCollection<SectionMetadata> Items)>();
            lock (_lock)
            {
                foreach (var entry in _pending.Values)
                {
                    var items = entry.Items.Values.Where(x => (DateTimeOffset) x.ExpiresAt <= now).ToList();
                    foreach (var item in items)
                    {
                        entry.Items.Remove(item.Key);
                    }

                    if (items.Count > 0)
                    {
                        due.Add((entry.Location, items));
                    }
                }
            }

            foreach (var (location, items) in due)
            {
                try
                {
                    var source = (IServiceDiscoverySource) _registry.GetInstance(typeof(IServiceDiscoverySource));
                    await source.QuerySections(location, items, _cancellation.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (_cancellation.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception, "[{0}]: Refresh of {1} section(s) failed.", location, items.Count);
                }
            }

            lock (_lock)
            {
                ArmTimer();
            }
        }
    }
}
