/*
 * Implements cache clearing by delegating to the static DnsCache.Clear.
 */
using Foundation.Common.Networking;

namespace Foundation.Networking.DomainName.Internal
{
    internal sealed class DnsCacheService : IDnsCacheService
    {
        public void ClearCache()
        {
            DnsCache.Clear();
        }
    }
}
