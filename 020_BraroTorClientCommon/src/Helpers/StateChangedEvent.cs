/*
 * Declares the handler signature for events that report a sender and its new connection state.
 */
using ComLib;

namespace BraroTor.Client.Common.Helpers
{
    public delegate void StateChangedEventHandler(object sender, ConnectionState newState);
}
