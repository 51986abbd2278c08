/*
 * Starts a service asynchronously, reporting success, and stops it synchronously.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Vpn.Client.Sdk.Management
{
    [UsedImplicitly]
    internal interface IServiceLauncher
    {
        Task<bool> Launch();

        bool Stop();
    }
}
