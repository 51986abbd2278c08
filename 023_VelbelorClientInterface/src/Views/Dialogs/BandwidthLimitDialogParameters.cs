using Prism.Regions;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Services.Bandwidth;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    internal static class BandwidthLimitDialogParameters
    {
        /// <summary>
        /// The parameters that open <see cref="BandwidthLimitDialog"/> on <paramref name="state"/>.
        /// </summary>
        public static NavigationParameters Create(BandwidthLimitState state)
        {
            return PlusLimitWarnedViewModel.CreateData(state);
        }
    }
}
