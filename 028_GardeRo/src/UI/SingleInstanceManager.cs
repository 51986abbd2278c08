/*
 * Keeps the program to one process using the Visual Basic application framework. The first launch
 * creates and runs the AppBase subclass given by type, and later launches hand their command lines
 * to that running app. HandleArguments is told whether the arguments come from the first instance,
 * and DoLastTimeTasks runs when the WPF application exits.
 */
using System;
using System.Linq;
using System.Windows;

namespace GardeRo.UI
{
    public class SingleInstanceManager : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        private AppBase _app;
        private Type _appType;

        public SingleInstanceManager(Type appType)
        {
            _appType = appType;
            IsSingleInstance = true;
            UnhandledException += SingleInstanceManager_UnhandledException;
        }

        private void SingleInstanceManager_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            // Unhandled exceptions reach this handler but do not end the process.
            e.ExitApplication = false;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            try
            {
                _app = Activator.CreateInstance(_appType) as AppBase;
                _app.HandleArguments(e.CommandLine.ToArray(), true);
                _app.Exit += OnAppAboutToExit;
                _app.Run();
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }
            // Returning false once Run has returned tells the framework not to start its own
            // Windows Forms message loop.
            return false;
        }

        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
        {
            _app.HandleArguments(e.CommandLine.ToArray(), false);
        }

        private void OnAppAboutToExit(object sender, ExitEventArgs e)
        {
            _app.DoLastTimeTasks();
        }
    }
}
