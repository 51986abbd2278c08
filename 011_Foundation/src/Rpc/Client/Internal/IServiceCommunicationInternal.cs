/*
 * Internal notice that service communication is beginning to dispose.
 */
using System;

namespace Foundation.Rpc.Client.Internal
{
    internal interface IServiceCommunicationInternal
    {
        event EventHandler Disposing;
    }
}
