/*
 * Creates channels around a callback instance and reports the channel type.
 */
using System;

namespace Foundation.Rpc.Client
{
    public interface IChannelFactory
    {
        IChannel Create( ICallbackChannel callbackInstance );

        Type GetChannelType();
    }
}
