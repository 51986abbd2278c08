/*
 * Keeps a WPF app to one running instance. The first launch creates the AppBase subclass from its
 * type, passes it the arguments and runs it. Later launches forward their arguments to that
 * running app. The app's Exit event triggers its final tasks.
 */
using System;
using System.Linq;

namespace BraroTor.Client.Controls.WPF
{
    public class SingleInstanceManager : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        AppBase _app;
        Type _appType;

        public SingleInstanceManager(Type appType)
        {
            this._appType = appType;
            this.IsSingleInstance = true;
            this.UnhandledException += SingleInstanceManager_UnhandledException;
        }

        void SingleInstanceManager_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            // Keeps the process alive after unhandled exceptions reported by this framework.
            e.ExitApplication = false;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            try
            {
                // The type needs a parameterless constructor. A type that is not an AppBase gives
                // null, so the next line throws and the catch logs it.
                _app = Activator.CreateInstance(_appType) as AppBase;
                _app.HandleArguments(e.CommandLine.ToArray(), true);

                this._app.Exit += this.OnAppAboutToExit;
                _app.Run();

            }
            catch (Exception ex)
            {
                this.Log.WriteEntry("Fatal startup error: " + ex.ToString());
                this.Log.WriteException(ex);
            }
            // By the time this runs, Run has returned, because it blocks until the WPF app shuts
            // down.
            return false;
        }

        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
        {
            // Relies on _app, which OnStartup sets in the first instance.
            _app.HandleArguments(e.CommandLine.ToArray(), false);
        }

        private void OnAppAboutToExit(object sender, System.Windows.ExitEventArgs e)
        {
            this._app.DoLastTimeTasks();
        }
    }
}
