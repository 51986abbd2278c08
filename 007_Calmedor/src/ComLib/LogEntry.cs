/*
 * Records one log message as a data contract, together with its level, time and sender.
 */
using System;
using System.Runtime.Serialization;

namespace ComLib
{
    [DataContract]
    public class LogEntry
    {
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public LogLevel Level { get; set; }
        [DataMember]
        public DateTime Time { get; set; }
        [DataMember]
        public string Sender { get; set; }
        public override string ToString()
        {
            // The text shows only the level and the message. Time and Sender are left out.
            return String.Format("{0}: {1}", this.Level, this.Message);
        }
    }
}
