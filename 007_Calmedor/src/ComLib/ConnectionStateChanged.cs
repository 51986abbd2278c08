/*
 * Describes one change in connection state as a data contract whose four marked members get
 * serialized. The constructor sets the new state and starts the reason at None.
 */
using System.Runtime.Serialization;

namespace ComLib
{
    [DataContract]
    public class ConnectionStateChanged
    {
        [DataMember]
        public ConnectionState NewState { get; set; }
        [DataMember]
        public DisconnectReason Reason { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int ErrorCode { get; set; }

        public ConnectionStateChanged(ConnectionState state)
        {
            this.NewState = state;
            this.Reason = DisconnectReason.None;
        }
    }
}
