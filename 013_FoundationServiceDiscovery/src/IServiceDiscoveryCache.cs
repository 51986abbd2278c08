/*
 * Typed get and update of cached objects by key, plus lookup of a separate cache for a VPN
 * location.
 */
#region

using Foundation.Common.Vpn;

#endregion

namespace Foundation.ServiceDiscovery
{
    public interface IServiceDiscoveryCache
    {
        bool TryGetObject<T>(string key, out T cachedObject);

        void UpdateObject<T>(string key, T cachedObject);

        bool TryGetForLocation(VpnLocation location, out IServiceDiscoveryCache result);
    }
}
