/*
 * Maps each of the four backend connection states to the matching client state, and throws for any
 * other value.
 */
using System.ComponentModel;
using Vpn.Common.Rpc;

namespace Vpn.Client.Services.Connection
{
    internal static class ConnectionStateExtensions
    {
        public static ConnectionState ToConnectionState(this Common.Rpc.ConnectionState state)
        {
            switch (state)
            {
                case Common.Rpc.ConnectionState.Disconnected:
                    return ConnectionState.Disconnected;
                case Common.Rpc.ConnectionState.Connected:
                    return ConnectionState.Connected;
                case Common.Rpc.ConnectionState.Connecting:
                    return ConnectionState.Connecting;
                case Common.Rpc.ConnectionState.Disconnecting:
                    return ConnectionState.Disconnecting;
                default:
                    // A value outside the four named members, such as a cast integer, throws
                    // instead of being defaulted.
                    throw new InvalidEnumArgumentException("Unknown value " + state);
            }
        }
    }
}
