using Vpn.Client.Interface.Tracking;

namespace Vpn.Client.Interface.ViewModels.Common
{
    /// <summary>
    /// Base of the small panels shown in the dialog region (rating, reconnect).
    /// </summary>
    internal abstract class ControlViewModel : ClientViewModelBase
    {
        /// <summary>
        /// Dismisses the panel once the reconnect it offered has run.
        /// </summary>
        protected void DismissReconnect(UIEventDescription description)
        {
            DialogService.DismissDialog();
        }
    }
}
