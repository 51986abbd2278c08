/*
 * Contract for starting the helper process and reporting where its isolated storage lives.
 */
using System.Threading.Tasks;

namespace Foundation.ExtProc.Hydra
{
    public interface IHydraLauncher
    {
        Task<MelraDorConnectParameters> Launch();

        string GetIsolatedStoragePath();
    }
}
