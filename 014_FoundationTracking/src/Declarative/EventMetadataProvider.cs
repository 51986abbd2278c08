using System;
using System.Reflection;
using Foundation.Annotations;
using Foundation.Extensions;

namespace Foundation.Tracking.Declarative
{
    /// <summary>
    ///     Defines event metadata.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class EventMetadataAttribute : Attribute
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EventMetadataAttribute" /> class.
        /// </summary>
        /// <param name="name">Event name.</param>
        public EventMetadataAttribute(string name)
        {
            Name = Check.NotNull(name, nameof(name));
        }

        /// <summary>
        ///     Event name.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// Resolves event names from the attribute on the event interface if present, otherwise from
    /// the interface name.
    /// </summary>
    internal sealed class HeuristicEventMetadata : IEventMetadataProvider
    {
        /// <summary>
        ///     Default package-level singleton metadata provider object.
        /// </summary>
        public static readonly HeuristicEventMetadata Default = new HeuristicEventMetadata();

        private HeuristicEventMetadata()
        {
            /**/
        }

        private static string GetEventNameByInterfaceName(string name)
        {
            Check.NotEmpty(name, nameof(name));

            // A leading "I" is skipped, so the interface prefix does not appear in the snake_case
            // name.
            var offset = name[0] == 'I' ? 1 : 0;
            return name.ToSnakeCase(offset);
        }

        /// <summary>
        ///     Returns event name for event type.
        /// </summary>
        /// <typeparam name="T"><see cref="IMetaEvent{T}" /> type.</typeparam>
        /// <returns>Event name string.</returns>
        public string GetEventName<T>() where T : class, IMetaEvent<T>
        {
            // Not locked. Two threads may both compute the name, but they write the same value, so
            // the race is harmless.
            if (Cache<T>.EventName == null)
            {
                var info = typeof(T);
                var attribute = info.GetCustomAttribute<EventMetadataAttribute>();
                var eventName = attribute == null ? GetEventNameByInterfaceName(info.Name) : attribute.Name;
                Cache<T>.EventName = eventName;
            }

            return Cache<T>.EventName;
        }

        #region Nested type: Cache

        /// <summary>
        /// One static field per closed generic type, giving a lookup per event type without a
        /// dictionary.
        /// </summary>
        private static class Cache<T> where T : class, IMetaEvent<T>
        {
            // ReSharper disable once StaticMemberInGenericType
            public static volatile string EventName;
        }

        #endregion
    }
}
