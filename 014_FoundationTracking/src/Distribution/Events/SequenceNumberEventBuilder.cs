using System.Collections.Generic;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common.Data;

namespace Foundation.Tracking.Distribution.Events
{
    /// <summary>
    ///     Event builder that adds a sequence number to events.
    /// </summary>
    public class SequenceNumberEventBuilder : IEventBuilder
    {
        private readonly string _sequenceNumberPropertyName;
        private readonly long _startSequenceNumber;
        private long _currentSequenceNumber;

        private readonly string _initialEventName;
        /// <summary>
        ///     Initializes a new instance of the <see cref="SequenceNumberEventBuilder" /> class.
        /// </summary>
        /// <param name="initialEventName">Event name triggering the sequence reset.</param>
        /// <param name="sequenceNumberPropertyName">Sequence number property name.</param>
        public SequenceNumberEventBuilder(string initialEventName, string sequenceNumberPropertyName)
            : this(initialEventName, sequenceNumberPropertyName, 0)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SequenceNumberEventBuilder" /> class.
        /// </summary>
        /// <param name="initialEventName">Event name triggering the sequence reset.</param>
        /// <param name="sequenceNumberPropertyName">Sequence number property name.</param>
        /// <param name="startSequenceNumber">Sequence start number.</param>
        public SequenceNumberEventBuilder(string initialEventName, string sequenceNumberPropertyName, long startSequenceNumber)
        {
            _initialEventName = Check.NotEmpty(initialEventName, nameof(initialEventName));
            _sequenceNumberPropertyName = Check.NotEmpty(sequenceNumberPropertyName, nameof(sequenceNumberPropertyName));
            _startSequenceNumber = startSequenceNumber;
            _currentSequenceNumber = _startSequenceNumber;
        }

        /// <summary>
        ///     Adds event properties to a specified collection.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="propertiesBag">Target event parameter collection.</param>
        public IReadOnlyDictionary<string, object> UpdateProperties(string eventName, IReadOnlyDictionary<string, object> propertiesBag)
        {
            Check.NotEmpty(eventName, nameof(eventName));
            Check.NotNull(propertiesBag, nameof(propertiesBag));

            long newSequenceValue;
            // The initial event resets the sequence and gets the start number. Every other event
            // gets the next number. Example: start 0 gives 0 for the initial event, then 1, 2, and
            // so on.
            if (_initialEventName.Equals(eventName))
            {
                // The exchange and the increments are separate atomic steps, so concurrent events
                // around a reset may receive numbers from before or after it.
                Interlocked.Exchange(ref _currentSequenceNumber, _startSequenceNumber);
                newSequenceValue = _startSequenceNumber;
            }
            else
            {
                // The first non-initial event after construction gets start plus 1, not the start
                // number itself.
                newSequenceValue = Interlocked.Increment(ref _currentSequenceNumber);
            }

            var newProperties = new Dictionary<string, object> {{_sequenceNumberPropertyName, newSequenceValue}};
            return propertiesBag.Merge(newProperties, false);
        }
    }
}
