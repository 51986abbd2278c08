/*
 * Checks for an update using an UpdateConfig, or checks an update file against that config and a
 * given UpdateInfo.
 */
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.ServiceDiscovery.Update;
using Foundation.Update.Configuration;

namespace Foundation.Update
{
    internal interface IUpdateFileChecker
    {
        [NotNull]
        Task CheckUpdate([NotNull] UpdateConfig updateConfig);

        [NotNull]
        Task CheckUpdateFile([NotNull] UpdateConfig updateConfig, UpdateInfo updateInfo);
    }
}
