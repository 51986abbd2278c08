using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using BraroTor.Common;
using vpnsvc.Service;
using vpnlib;
using System.Diagnostics.Contracts;
using System.ServiceModel.Channels;

namespace vpnsvc
{
    partial class VPNService : ServiceBase
    {
        private InterfaceManager _manager;

        public VPNService()
        {
            InitializeComponent();
            ServiceName = CommonNinjectBindings.ProviderServiceInfo.ServiceName;

            CanHandlePowerEvent = true;

            _manager = new InterfaceManager();
        }

        /// <summary>
        /// Host start runs synchronously; user-dependent setup waits on a background task for a
        /// signed-in user, so OnStart returns without blocking.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _manager.StartHosts();

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep (500);

                UserToken token;
                // Polls every 100 ms with no limit, so the app-data folder, logging, Sentry and
                // DNS restore all wait until some user has an active session with explorer
                // running.
                do
                {
                    Thread.Sleep(100);
                    token = ProcessAsUser.GetUserToken();
                }
                while (token.IsZero);


                // The token is disposed right after InitAppDataFolder, so that call must not keep
                // the handle.
                using (token)
                {
                    ConfigurationSvc.InitAppDataFolder(token.Handle);
                }

                GlobalLog.LogMessage("VPN Service started");
                SentryLogger.Me.Init();

                NetworkSvc.RestoreSavedDNS();
            });
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
            {
                // Work runs on its own thread so the power event returns promptly; the 4 s delay
                // gives the session time to come back after resume.
                new Thread(ResumeHibernationThread).Start();
            }

            return base.OnPowerEvent(powerStatus);
        }

        private void ResumeHibernationThread()
        {
            try
            {
                Thread.Sleep(4000);

                string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "brarotor.exe");

                // Retries only while no user token is available (-1); a failed CreateProcessAsUser
                // returns 0 and ends the loop without a launch.
                while (ProcessAsUser.Launch("\"" + p + "\" hibernation") == -1)
                {
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                GlobalLog.LogMessage(new ComLib.LogEntry { Level = ComLib.LogLevel.Error, Message = ex.Message });
            }
        }

        protected override void OnStop()
        {
            _manager.StopHosts();
            
            GlobalLog.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_manager != null)
                {
                    _manager.Dispose();
                    _manager = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
