/*
 * Base WPF application that runs until shut down explicitly, with overridable hooks for
 * command-line arguments and for tasks at exit.
 */
using System.Windows;

namespace GardeRo.UI
{
    public class AppBase : Application
    {
        public AppBase()
        {
            ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        }

        public virtual void HandleArguments(string[] args, bool fromFirstInstance)
        {

        }

        public virtual void DoLastTimeTasks()
        {

        }
    }
}
