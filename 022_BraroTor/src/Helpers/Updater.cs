using BraroTor.Client.Common;
using ComLib;

namespace BraroTor.Helpers
{
    /// <summary>
    /// Stands in for the provider's update component: no update source is known to this program, so
    /// a check finds nothing and the running version stays.
    /// </summary>
    public static class Updater
    {
        public static void Update(bool force)
        {
            GlobalLog.Instance.WriteToLog("No update source: keeping version " + GlobalInfo.Version, LogLevel.Info);
        }
    }
}
