/*
 * Reports whether communication is established and raises establish and drop events.
 */
using System;

namespace Foundation.Rpc.Client
{
    public interface IServiceCommunication
    {
        bool IsEstablished { get; }

        event EventHandler Establish;

        event EventHandler<DropEventArgs> Drop;
    }
}
