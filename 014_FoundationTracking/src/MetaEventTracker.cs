using System;
using System.Collections.Generic;
using System.Reflection;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Coding;
using Foundation.Common.Data.Declarative;
using Foundation.Extensions;
using Foundation.Tracking.Declarative;

namespace Foundation.Tracking
{
    /// <summary>
    /// Turns a typed event into a name and a property bag and hands them to the event tracker. A
    /// property is named by PropertyMetadataAttribute, else by the snake_case of its name; ToString
    /// and ToUnixTime convert its value; null values are left out.
    /// </summary>
    internal sealed class MetaEventTracker : IMetaEventTracker
    {
        private readonly IEventTracker _eventTracker;
        private readonly IEventMetadataProvider _metadataProvider;

        public MetaEventTracker([NotNull] IEventTracker eventTracker)
        {
            _eventTracker = Check.NotNull(eventTracker, nameof(eventTracker));
            _metadataProvider = HeuristicEventMetadata.Default;
        }

        public void Track<TEvent>(TEvent instance)
            where TEvent : class, IMetaEvent<TEvent>
        {
            Check.NotNull(instance, nameof(instance));

            var properties = new Dictionary<string, object>();
            foreach (var property in typeof(TEvent).GetProperties())
            {
                var value = property.GetValue(instance);
                if (value == null)
                {
                    continue;
                }

                var name = property.GetCustomAttribute<PropertyMetadataAttribute>()?.Name ?? property.Name.ToSnakeCase(0);
                properties[name] = Convert(property, value);
            }

            _eventTracker.Track(_metadataProvider.GetEventName<TEvent>(), properties);
        }

        private static object Convert(PropertyInfo property, object value)
        {
            if (property.GetCustomAttribute<ToStringAttribute>() != null)
            {
                return value.ToString();
            }

            var unixTime = property.GetCustomAttribute<ToUnixTimeAttribute>();
            if (unixTime != null)
            {
                if (value is TimeDuration duration)
                {
                    return unixTime.Kind == UnixTimeKind.Milliseconds
                        ? (long) duration.Value.TotalMilliseconds
                        : (long) duration.Value.TotalSeconds;
                }

                var time = value is DateTime dateTime ? new DateTimeOffset(dateTime) : (DateTimeOffset) value;
                return unixTime.Kind == UnixTimeKind.Milliseconds
                    ? Chrono.ToUnixTimeMilliseconds(time)
                    : Chrono.ToUnixTimeSeconds(time);
            }

            return value;
        }
    }
}
