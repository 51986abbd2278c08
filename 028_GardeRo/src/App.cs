using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Common.Services;
using GardeRo.Helpers;
using GardeRo.Providers;
using GardeRo.UI;
using GardeRo.ViewModel;

namespace GardeRo
{
    /// <summary>
    /// The tray client: connects to the VPN service, loads the settings, opens the main window and
    /// shows the main view for a saved session, else the login page. A second launch shows the
    /// window of the first.
    /// </summary>
    public class App : AppBase
    {
        public App()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/lorlavik;component/UI/Styles/WindowStyle.xaml", UriKind.Relative) });
        }

        /// <summary>
        /// -debug writes the debug entries to the log too.
        /// </summary>
        public override void HandleArguments(string[] args, bool fromFirstInstance)
        {
            if (!fromFirstInstance)
            {
                Global.MainWindow.Dispatcher.Invoke(() => Global.MainWindow.ShowWindow());
                return;
            }

            GlobalInfo.IsDebugMode = args.Contains("-debug");
            GlobalInfo.ProviderInstance = new LorlaVikProvider();
            Directory.CreateDirectory(GlobalInfo.AppDataFolder);

            ServiceManager.CheckStartRequiredServices();
            ServiceInterface.Instance.InitServiceConnection();
            ServiceInterface.Instance.Configuration.SetAppDataFolder(GlobalInfo.AppDataFolder);
            RasHelper.Instance = new GardeRoRasHelper();
            Settings.InitSettings();

            GlobalInfo.APIInstance = new LorlaVikPLoginAPI();
            GlobalInfo.AllowedToConnect = true;

            new MainWindow().Show();
            MainViewConnectionPageViewModel.Instance.RefreshTrafficFromAPI();
            PageManager.Instance.ChangePage(PageManager.Page.LoginLoading);
            Task.Factory.StartNew(() => PageManager.Instance.ChangePage(
                Settings.HasToken() && LoginHelper.AfterLoginDataRefresh() ? PageManager.Page.MainView : PageManager.Page.Login));
        }
    }
}
