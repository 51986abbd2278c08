using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Helpers;
using BraroTor.Providers;

namespace BraroTor
{
    /// <summary>
    /// The brand the program runs as: the Valvidex provider and its login API. The service it talks
    /// to is named by BraroTor.Common.CommonNinjectBindings.ProviderServiceInfo, the same brand's.
    /// </summary>
    internal static class NinjectBindings
    {
        /// <summary>
        /// Before anything reads the app-data folder, which is named after the provider.
        /// </summary>
        public static void Init1()
        {
            GlobalInfo.ProviderInstance = new LorlaVikProvider();
            GlobalInfo.APIInstance = new LorlaVikPLoginAPI();
        }

        /// <summary>
        /// The program's answers to connection events (fallback, network blocked).
        /// </summary>
        public static void Init2()
        {
            RasHelper.Instance = new CalmeDorRasHelper();
        }
    }
}
