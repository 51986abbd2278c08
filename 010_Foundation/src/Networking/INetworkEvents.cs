/*
 * Contract exposing a single parameterless event for connectivity changes.
 */
using System;

namespace Foundation.Networking
{
    public interface INetworkEvents
    {
        event EventHandler ConnectivityChanged;
    }
}
