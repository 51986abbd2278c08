using System;
using System.Windows;
using BraroTor.Client.Common.Helpers;
using GardeRo.UI;

namespace GardeRo.Helpers
{
    /// <summary>
    /// Asks the user, when the service has blocked the internet after a drop (kill switch),
    /// whether to let it through again.
    /// </summary>
    public class GardeRoRasHelper : RasHelper
    {
        protected override void OnNetworkDisabled()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (DialogHelper.ShowDialog(new NetworkBlocked()) == true)
                {
                    IsNetworkBlocked = false;
                    _serviceInterface.Network.EnableNetwork();
                }
            }));
        }
    }
}
