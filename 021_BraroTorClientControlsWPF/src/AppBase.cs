/*
 * WPF application base that only shuts down on an explicit call, with empty virtual hooks that
 * subclasses override for arguments and final tasks.
 */
using System.Windows.Forms;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;

namespace BraroTor.Client.Controls.WPF
{
    public class AppBase : System.Windows.Application
    {

        public AppBase()
        {
            // Closing the last window no longer ends the app.
            this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        }

        public virtual void HandleArguments(string[] args, bool fromFirstInstance)
        {

        }

        public virtual void DoLastTimeTasks()
        {

        }
    }
}
