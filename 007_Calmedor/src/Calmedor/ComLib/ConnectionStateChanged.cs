/*
 * Data contract the service sends when the connection state changes, carrying the new state plus
 * an optional disconnect reason, message, extra text and access token.
 */
namespace Calmedor.ComLib;

using System.Runtime.Serialization;

[DataContract]
public class ConnectionStateChanged
{
    public ConnectionStateChanged(ConnectionState state)
    {
        State = state;
    }

    /// <summary>
    /// Defaults to None, so a message built through the constructor carries no force mode unless
    /// the sender sets one.
    /// </summary>
    [DataMember] public ConnectionStateForceMode ForceMode { get; set; } = ConnectionStateForceMode.None;
    [DataMember] public ConnectionState State { get; set; }
    /// <summary>
    /// Nullable, so a state other than a disconnect can leave the reason unset.
    /// </summary>
    [DataMember] public DisconnectReason? DisconnectReason { get; set; }
    [DataMember] public string Message { get; set; }
    [DataMember] public bool ExternAdapterWatcherRunning { get; set; }
    [DataMember] public string Extra { get; set; }
    [DataMember] public string AccessToken { get; set; }
}
