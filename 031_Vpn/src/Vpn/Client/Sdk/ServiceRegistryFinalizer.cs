/*
 * Disposes the SDK service registry when Execute is called, and logs whether that worked. It tries
 * asynchronous disposal first and falls back to synchronous disposal. Exceptions are logged and
 * not rethrown, so callers never see a failure.
 */
using System;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;
using JetBrains.Annotations;
using NLog;
using ILogger = NLog.ILogger;

namespace Vpn.Client.Sdk
{
    internal sealed class ServiceRegistryFinalizer : IServiceRegistryFinalizer
    {
        public ServiceRegistryFinalizer([NotNull] IServiceRegistry registry) => Registry = registry.NotNull(nameof(registry));

        [NotNull]
        private IServiceRegistry Registry { get; }

        public async Task Execute()
        {
            Logger.Trace("{0}: Going to dispose service registry...", nameof(Execute));

            try
            {
                // Because of the short-circuit, TryDispose runs only when TryAsyncDispose returns
                // false. A warning is logged only when both return false.
                if (await Registry.TryAsyncDispose().ConfigureAwait(false) || Registry.TryDispose())
                {
                    Logger.Info("{0}: Service registry has been disposed successfully.", nameof(Execute));
                }
                else
                {
                    Logger.Warn("{0}: Failed to dispose service registry.", nameof(Execute));
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to dispose service registry.", nameof(Execute));
            }
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }
}
