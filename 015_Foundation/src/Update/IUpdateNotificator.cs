using System.Threading.Tasks;
using Foundation.Annotations;

namespace Foundation.Update
{
    /// <summary>
    /// Interface to notify end-user about update being ready.
    /// </summary>
    [PublicAPI]
    public interface IUpdateNotificator
    {
        /// <summary>
        /// Closes current notification.
        /// </summary>
        Task CloseNotification();

        /// <summary>
        /// Shows the update notification.
        /// </summary>
        Task ShowNotification();
    }
}
