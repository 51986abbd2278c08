using System;
using System.Collections.Generic;
using Foundation.Annotations;

namespace Foundation.Tracking.Distribution.Events
{
    /// <summary>
    ///     Default event filter implementation.
    /// </summary>
    public sealed class EventNameEventFilter : IEventFilter
    {
        private readonly string _eventName;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EventNameEventFilter" /> class.
        /// </summary>
        public EventNameEventFilter(string eventName)
        {
            // The filter is enabled by default. Only IsEnabled turns it off.
            _eventName = Check.NotEmpty(eventName, nameof(eventName));
            IsEnabled = true;
        }

        #region implemented interfaces

        /// <summary>
        ///     Indicates whether the filter is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        ///     Determines whether an event matches the filter pattern.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="propertyBag">Event parameters.</param>
        /// <returns>Boolean value indicating whether the event matches the pattern.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="eventName" /> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="eventName" /> is empty.</exception>
        public bool Match(string eventName, IEnumerable<KeyValuePair<string, object>> propertyBag)
        {
            Check.NotEmpty(eventName, nameof(eventName));
            // The match uses the event name only, with ordinal, case-sensitive comparison. The
            // property bag is ignored.
            return string.Equals(_eventName, eventName, StringComparison.Ordinal);
        }

        #endregion
    }
}
