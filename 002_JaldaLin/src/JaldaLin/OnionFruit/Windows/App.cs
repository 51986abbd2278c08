using System;
using System.Windows;
using JaldaLin.OnionFruit.Windows.Components.Storage;
using JaldaLin.OnionFruit.Windows.Localisation;
using JaldaLin.OnionFruit.Windows.Views.Windows;
using MainWindowView = JaldaLin.OnionFruit.Windows.Views.Windows.Main;

namespace JaldaLin.OnionFruit.Windows
{
    /// <summary>
    /// The app: shows the splash while the user settings load, then opens the main window; saves the settings on exit
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var splash = new Splash { Status = Locale.UserConfigTask };
            splash.Show();
            SettingsStorage.Load();

            MainWindow = new MainWindowView();
            MainWindow.Show();
            splash.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SettingsStorage.Save();
            base.OnExit(e);
        }
    }
}
