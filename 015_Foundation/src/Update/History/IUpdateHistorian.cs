/*
 * Records update info and update attempts and returns the latest of each; both getters yield null
 * when nothing has been recorded.
 */
using Foundation.Annotations;
using Foundation.ServiceDiscovery.Update;

namespace Foundation.Update.History
{
    internal interface IUpdateHistorian
    {
        void ClearUpdateInfos();

        void SaveUpdateInfo([NotNull] UpdateInfo updateInfo);
        
        void SaveUpdateAttempt([NotNull] UpdateAttempt updateAttempt);

        [CanBeNull]
        UpdateInfo GetLastUpdateInfo();

        [CanBeNull]
        UpdateAttempt GetLastUpdateAttempt();
    }
}
