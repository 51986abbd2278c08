/*
 * Holds the most recent UpdateConfig published on the event bus and hands it out through a single
 * lazily created value provider. The constructor subscribes to UpdateConfigurationUpdatedEvent;
 * the handler swaps the stored config under a write lock and reads take a read lock. Until the
 * first event arrives, the provider yields null. Dispose removes the subscription before disposing
 * the lock.
 */
using System;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Events;
using JetBrains.Annotations;

namespace Foundation.Update.Configuration
{
    internal sealed class UpdateConfigProvider : IDisposable, IUpdateConfigProvider
    {
        [NotNull]
        private readonly ReaderWriterLockSlim _configLock = new ReaderWriterLockSlim();

        [NotNull]
        private readonly ISubscription _subscription;

        private IValueProvider<UpdateConfig> _valueProvider;

        private UpdateConfig _updateConfig;

        public UpdateConfigProvider([NotNull] IEventBus eventBus)
        {
            Check.NotNull(eventBus, nameof(eventBus));
            _subscription = eventBus.Subscribe<UpdateConfigurationUpdatedEvent>(HandleUpdateConfigurationChanged);
        }

        public void Dispose()
        {
            _subscription.Dispose();
            _configLock.Dispose();
        }

        [NotNull]
        public IValueProvider<UpdateConfig> CreateValueProvider()
        {
            // Creates the value provider on first call and returns that same instance on every
            // later call; each read goes through GetValue.
            return _valueProvider ?? (_valueProvider = ValueProvider.Create(GetValue));
        }

        [CanBeNull]
        private UpdateConfig GetValue()
        {
            _configLock.EnterReadLock();
            var updateConfig = _updateConfig;
            _configLock.ExitReadLock();
            return updateConfig;
        }

        private void HandleUpdateConfigurationChanged([NotNull] UpdateConfigurationUpdatedEvent evt)
        {
            // A null event is ignored, so the previously stored configuration stays in place.
            if (evt == null)
            {
                return;
            }

            _configLock.EnterWriteLock();
            _updateConfig = evt.Configuration;
            _configLock.ExitWriteLock();
        }
    }
}
