/*
 * Builds an UpdateConfig asynchronously, either by first querying the app configuration itself or
 * from an UpdateAppConfiguration the caller supplies.
 */
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.ServiceDiscovery.Update;

namespace Foundation.Update.Configuration
{
    internal interface IUpdateConfigurationFactory
    {
        [NotNull]
        Task<UpdateConfig> CreateAsync();

        [NotNull]
        Task<UpdateConfig> CreateAsync([NotNull] UpdateAppConfiguration config);
    }
}
