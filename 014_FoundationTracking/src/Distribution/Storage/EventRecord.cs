using System;
using System.Runtime.Serialization;
using Foundation.Annotations;

namespace Foundation.Tracking.Distribution.Storage
{
    /// <summary>
    ///     Event.
    /// </summary>
    [DataContract(Namespace = "Foundation.Common.Tracking.Distribution.Storage")]
    public sealed class EventRecord
    {
        /// <summary>
        /// Shared empty array, so parameterless construction satisfies the non-null What rule
        /// without allocating.
        /// </summary>
        private static readonly byte[] EmptyByteArray = new byte[0];

        /// <summary>
        ///     Initializes a new instance of the <see cref="EventRecord" /> class.
        /// </summary>
        public EventRecord()
            : this(EmptyByteArray, DateTime.MinValue)
        {
        }


        /// <summary>
        ///     Initializes a new instance of the <see cref="EventRecord" /> class.
        /// </summary>
        /// <param name="what">Event data.</param>
        public EventRecord(byte[] what)
            : this(what, DateTime.Now)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EventRecord" /> class.
        /// </summary>
        /// <param name="what">Event data.</param>
        /// <param name="when">Event occurrence time.</param>
        public EventRecord(byte[] what, DateTime when)
        {
            What = Check.NotNull(what, nameof(what));
            When = when;
            // MinValue together with EmitDefaultValue false means an unset attempt time is not
            // serialized.
            LastSendAttempt = DateTime.MinValue;
            SendAttempts = 0;
        }

        /// <summary>
        ///     Event data.
        /// </summary>
        [DataMember(Order = 0)]
        public byte[] What { get; set; }

        /// <summary>
        ///     Event occurrence time.
        /// </summary>
        [DataMember(Order = 0, EmitDefaultValue = false, IsRequired = false)]
        public DateTime When { get; set; }

        /// <summary>
        ///     When the last event send attempt occurred.
        /// </summary>
        [DataMember(Order = 0, EmitDefaultValue = false, IsRequired = false)]
        public DateTime LastSendAttempt { get; set; }

        /// <summary>
        ///     Total number of send attempts that was performed.
        /// </summary>
        [DataMember(Order = 0, EmitDefaultValue = false, IsRequired = false)]
        public int SendAttempts { get; set; }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public EventRecord Clone()
        {
            // Shallow copy. The clone shares the What byte array with the original.
            return (EventRecord)MemberwiseClone();
        }
    }
}
