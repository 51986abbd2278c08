/*
 * Internal access to the channel of an established communication.
 */
namespace Foundation.Rpc.Client.Internal
{
    internal interface IEstablishedChannelProvider
    {
        IChannel GetChannel();
    }
}
