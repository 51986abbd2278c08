using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BraroTor.Client.Common;
using BraroTor.Client.Controls.WPF;
using BraroTor.Localization;

namespace BraroTor
{
    /// <summary>
    /// The application: one instance per user session; a later launch brings its window to the front
    /// (the service's relaunch after resume from sleep does not).
    /// </summary>
    public class App : AppBase
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceManager(typeof(App)).Run(args);
        }

        /// <summary>
        /// Runs the start-up steps on the UI thread and shows the main window when they let the
        /// program go on (minimized for a -tray start).
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The dialogs before the settings are read speak the default language.
            XamlLocalization.Set("en");

            if (!new AppStartup().Init(TaskScheduler.FromCurrentSynchronizationContext()))
                return;

            var window = new AppWindow();
            if (GlobalInfo.Settings.StartMinimized)
                window.WindowState = WindowState.Minimized;
            window.Show();
        }

        public override void HandleArguments(string[] args, bool fromFirstInstance)
        {
            if (fromFirstInstance || MainWindow == null || args.Contains("hibernation"))
                return;
            if (MainWindow.WindowState == WindowState.Minimized)
                MainWindow.WindowState = WindowState.Normal;
            MainWindow.Activate();
        }
    }
}
