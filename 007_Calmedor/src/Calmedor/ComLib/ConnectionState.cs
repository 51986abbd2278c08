/*
 * The four states a VPN connection moves through, including two transitional ones.
 */
namespace Calmedor.ComLib;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting
}
