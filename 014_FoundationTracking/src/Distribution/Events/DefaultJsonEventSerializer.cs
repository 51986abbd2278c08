using System.Text;
using Foundation.Annotations;
using Foundation.Common.Serialization;

namespace Foundation.Tracking.Distribution.Events
{
    /// <summary>
    ///     JSON event serializer.
    /// </summary>
    public class DefaultJsonEventSerializer : IEventSerializer
    {
        private readonly Encoding _encoding;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DefaultJsonEventSerializer" /> class.
        /// </summary>
        public DefaultJsonEventSerializer()
            : this(Encoding.UTF8)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DefaultJsonEventSerializer" /> class.
        /// </summary>
        /// <param name="encoding">Event serialization encoding.</param>
        public DefaultJsonEventSerializer(Encoding encoding)
        {
            _encoding = Check.NotNull(encoding, nameof(encoding));
        }

        /// <summary>
        ///     Serializes an event.
        /// </summary>
        /// <param name="metadata">Event metadata.</param>
        /// <returns>Serialized event.</returns>
        public byte[] SerializeEvent(TrackMetadata metadata)
        {
            Check.NotNull(metadata, nameof(metadata));

            // The metadata is formatted to a JSON string first, then encoded. Any preamble of the
            // encoding is not written.
            var result = ObjectFormatter.FormatToJson(metadata);
            return _encoding.GetBytes(result);
        }
    }
}
