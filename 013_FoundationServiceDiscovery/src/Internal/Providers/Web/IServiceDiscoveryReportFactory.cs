/*
 * Supplies service discovery report instances for callers to fill in.
 */
namespace Foundation.ServiceDiscovery.Internal.Providers.Web
{
    public interface IServiceDiscoveryReportFactory
    {
        IServiceDiscoveryReport Create();
    }
}
