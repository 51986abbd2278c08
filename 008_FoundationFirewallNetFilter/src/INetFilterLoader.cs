/*
 * Loads the SDK and registers both given callback sinks with it.
 */
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal interface INetFilterLoader
    {
        void Load(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler);
    }
}
