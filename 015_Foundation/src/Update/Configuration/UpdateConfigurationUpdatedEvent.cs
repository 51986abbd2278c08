/*
 * Event carrying a newly created UpdateConfig from the configuration factory to subscribers such
 * as UpdateConfigProvider; its configuration must not be null.
 */
using Foundation.Annotations;
using Foundation.Common.Events;

namespace Foundation.Update.Configuration
{
    internal sealed class UpdateConfigurationUpdatedEvent : EventBase
    {
        public UpdateConfigurationUpdatedEvent([NotNull] UpdateConfig configuration)
        {
            Configuration = Check.NotNull(configuration, nameof(configuration));
        }

        [NotNull]
        public UpdateConfig Configuration { get; }
    }
}
