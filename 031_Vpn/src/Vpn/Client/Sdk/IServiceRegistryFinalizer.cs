/*
 * Declares a single asynchronous Execute step with no inputs and no result.
 */
using JetBrains.Annotations;
using System.Threading.Tasks;

namespace Vpn.Client.Sdk
{
    [UsedImplicitly]
    public interface IServiceRegistryFinalizer
    {
        Task Execute();
    }
}
