/*
 * Bridges the event bus to the discoverers: from construction until Dispose it listens for
 * SectionsArrivedEvent and re-raises each non-empty batch as ConfigurationChanged, which each
 * discoverer filters by its own section key.
 */
using System;
using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Common.Events;
using NLog;

namespace Foundation.ServiceDiscovery
{
    internal sealed class ServiceConfigurationNotification : IServiceConfigurationNotification, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IDisposable _subscription;

        public ServiceConfigurationNotification([NotNull] IEventBus eventBus)
        {
            Check.NotNull(eventBus, "eventBus");
            _subscription = eventBus.Subscribe<SectionsArrivedEvent>(HandleSectionsArrivedEvent);
        }

        public event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;

        public void Dispose()
        {
            // Ends the event bus subscription; events published afterwards are no longer
            // forwarded.
            _subscription.Dispose();
        }

        private void HandleSectionsArrivedEvent([NotNull] SectionsArrivedEvent evt)
        {
            Logger.Trace("HandleSectionsArrivedEvent");
            Check.NotNull(evt, "evt");

            // An empty batch carries no change, so no event is raised for it.
            if (evt.Sections.Length == 0)
            {
                return;
            }

            ConfigurationChanged?.Invoke(this, new ConfigurationChangedEventArgs(evt.Sections));
        }
    }
}
