/*
 * Contract for clearing a DNS cache on demand.
 */
namespace Foundation.Networking.DomainName
{
    public interface IDnsCacheService
    {
        void ClearCache();
    }
}
