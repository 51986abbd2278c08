using Foundation.Annotations;
using Foundation.ServiceDiscovery.Update;

namespace Foundation.Update
{
    /// <summary>
    /// Allows to intercept updates that would normally be applied and interrupt them, e.g. pending update could be at conflict
    /// with user configuration (application policy), user could prefer older version of the product or an outgate of 
    /// an app would override the update with an internal mirror.
    /// </summary>
    public interface IUpdateGuard
    {
        /// <summary>
        /// Decide whether an update should be applied or not.
        /// </summary>
        /// <param name="updateInfo">Details of the pending update.</param>
        /// <returns><c>True</c> if the update is allowed, otherwise <c>false</c>.</returns>
        bool Check([NotNull] UpdateInfo updateInfo);
    }
}
