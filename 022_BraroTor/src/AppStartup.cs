/*
 * Drives the client's startup sequence. Init checks that the background service is installed and
 * reachable, offering to install or start it. It then opens the service connection, points the
 * service at the app data folder, logs the environment and settings, applies command-line
 * switches, checks internet access and starts a background watchdog. The constructor runs the
 * first binding stage and Init runs the second, so the constructor must come first. When startup
 * cannot continue, Application.Current.Shutdown is called and Init returns false. Unhandled
 * exceptions are queued for reporting and written to the global log, or to error.log, which the
 * next Init replays and deletes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Common.Services;
using BraroTor.Client.Controls.WPF;
using BraroTor.Common;
using BraroTor.Helpers;
using BraroTor.Localization;
using System.Windows.Threading;
using ComLib;

namespace BraroTor
{
    public class AppStartup
    {
        /// <summary>
        /// Path of error.log in the app data folder; the dispatcher exception handler writes here
        /// when the service log is unavailable, and Init replays and deletes the file on the next
        /// run.
        /// </summary>
        private string _fallbackLogFile;
        /// <summary>
        /// Assigned in Init only after the service connection is set up; the logging handlers write
        /// through it.
        /// </summary>
        private GlobalLog _globalLog;
        private readonly ServiceInterface _serviceInterface = ServiceInterface.Instance;

        /// <summary>
        /// Runs the first binding stage; Init2 at the start of Init completes it, so the two must
        /// run in this order.
        /// </summary>
        public AppStartup()
        {
            NinjectBindings.Init1();
            _fallbackLogFile = Path.Combine(GlobalInfo.AppDataFolder, "error.log");
        }

        /// <summary>
        /// Inits the whole application
        /// </summary>
        /// <returns>bool value how to proceed</returns>
        public bool Init(TaskScheduler uiScheduler)
        {
            NinjectBindings.Init2();

            string[] cmdLineParams = Environment.GetCommandLineArgs();

            // Both handlers are attached before any service work, so failures during the rest of
            // startup are reported.
            Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Makes sure the app data folder exists before error.log, log.txt or the service
            // configuration refer to it.
            Directory.CreateDirectory(GlobalInfo.AppDataFolder);
            SentryLogger.Me.OnSentryExceptionOccurred += OnSentryExceptionOccurred;

            // Make sure the service is present
            if (!ServiceManager.IsVPNServiceInstalled())
            {
                // If the user declines installation, execution falls through to the ordinary start
                // and connect attempt below, whose failure leads to
                // HandleServiceNotRunningSituation.
                if (MessageDlg.Question(XamlLocalization.Dynamic["ERROR_Service_Not_Installed_Text"], XamlLocalization.Dynamic["ERROR_Service_Not_Installed_Title"]))
                {
                    ServiceManager.InstallAndStartService();

                    // Gives the newly installed service half a second before its state is checked.
                    Thread.Sleep(500);

                    if (!ServiceManager.CheckStartRequiredServices(false))
                    {
                        MessageDlg.Error(XamlLocalization.Dynamic["ERROR_Could_Not_Start_Service_Text"], XamlLocalization.Dynamic["ERROR_Could_Not_Start_Service_Title"]);
                        Application.Current.Shutdown();
                        return false;
                    }
                }
            }

            // Called on the normal path as well; its result is ignored here because a failed
            // connection is handled by the catch below.
            ServiceManager.CheckStartRequiredServices(false);
            
            try
            {
                _serviceInterface.InitServiceConnection();
            }
            catch 
            {
                // A false result means the helper has already requested shutdown, either because
                // the user declined or because the retry failed.
                if (!HandleServiceNotRunningSituation()) return false;
            }

            _serviceInterface.Configuration.SetAppDataFolder(GlobalInfo.AppDataFolder);

            // Reapplies the folder setting to each configuration the service renews.
            _serviceInterface.ConfigurationRenewed += delegate
            {
                _serviceInterface.Configuration.SetAppDataFolder(GlobalInfo.AppDataFolder);
            };

            _globalLog = GlobalLog.Instance;
            _globalLog.WriteToLog("Program startup", LogLevel.Info);

            // A leftover error.log is moved into the log and the file is removed, so each saved
            // error is reported once.
            if (File.Exists(_fallbackLogFile))
            {
                var exc = File.ReadAllText(_fallbackLogFile);
                _globalLog.WriteToLog("Previous error: " + exc, LogLevel.Error);
                File.Delete(_fallbackLogFile);
            }

            Settings.InitSettings();

            _globalLog.WriteToLog("Settings inited", LogLevel.Info);

            _globalLog.WriteToLog(string.Format("OSVersion: {0}", Environment.OSVersion.Version), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Client Version: {0}", GlobalInfo.Version), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Service Version: {0}", _serviceInterface.Configuration.GetVersion()), LogLevel.Info);

            _globalLog.WriteToLog(string.Format("Selected Protocol: {0}", GlobalInfo.Settings.VpnType), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Autostart enabled: {0}", GlobalInfo.Settings.AutosStart), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Autoconnect enabled: {0}", GlobalInfo.Settings.ConnectAfterStart), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Avoid DNS Leak enabled: {0}", GlobalInfo.Settings.AvoidDnsLeaks), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Bind VPN enabled: {0}", GlobalInfo.Settings.BindVpn), LogLevel.Info);
            _globalLog.WriteToLog(string.Format("Start Minimized enabled: {0}", GlobalInfo.Settings.StartMinimized), LogLevel.Info);

            _globalLog.WriteToLog("Primary DNS: " + GlobalInfo.Settings.Dns, LogLevel.Info);
            _globalLog.WriteToLog("Secundary DNS: " + GlobalInfo.Settings.Dns2, LogLevel.Info);
            _globalLog.WriteToLog("Username: " + GlobalInfo.Settings.Username, LogLevel.Info);
            _globalLog.WriteToLog("Arguments: " + Environment.CommandLine, LogLevel.Info);

            // A launch with the exact argument hibernation ends the app at once unless autostart
            // is enabled.
            if (cmdLineParams.Contains("hibernation") && !GlobalInfo.Settings.AutosStart)
            {
                Application.Current.Shutdown();
                return false;
            }

            // Switches are matched exactly and case-sensitively. A switch's value is the next
            // argument, taken only if it exists, is not blank and does not start with a dash. For
            // example, -u abc sets UUID to abc, while -u -debug leaves UUID unchanged and -debug
            // is still handled on the next pass. The value itself is also run through the switch
            // and matches nothing unless it equals a switch name.
            for (int i = 0; i < cmdLineParams.Length; i++)
            {
                switch (cmdLineParams[i])
                {
                    case "-debug":
                        GlobalInfo.IsDebugMode = true;
                        break;

                    case "-i":
                        // Applied only when the settings were newly created on this run. The value
                        // is Base64 decoded to ASCII text and passed to SignatureEOFReader.
                        // AdditionalJson receives the extracted key on success and an empty string
                        // otherwise, and the settings are saved in both cases.
                        if (cmdLineParams.Length > i + 1 && Settings.IsNewCreated && !cmdLineParams[i + 1].StartsWith("-") && (cmdLineParams[i + 1].Trim().Length != 0))
                        {
                            try
                            {
                                var val = Encoding.ASCII.GetString(Convert.FromBase64String(cmdLineParams[i + 1]));
                                string key;
                                GlobalInfo.Settings.AdditionalJson = SignatureEOFReader.ReadEOFSignatureData(val, out key)
                                    ? key
                                    : "";

                                Settings.SaveSettings();
                            }
                            catch (Exception exc)
                            {
                                // Invalid Base64 or a reader failure lands here; the settings are
                                // left unsaved and startup continues.
                                SentryLogger.Me.QueueException(exc);
                                _globalLog.WriteToLog("Failed to read appended data passing by -i: " + exc.Message, LogLevel.Warning);
                            }
                        }
                        break;

                    case "-a":
                        if (cmdLineParams.Length > i + 1 && !cmdLineParams[i + 1].StartsWith("-") && (cmdLineParams[i + 1].Trim().Length != 0))
                        {
                            GlobalInfo.Settings.AdditionalJson = cmdLineParams[i + 1];
                            Settings.SaveSettings();
                        }
                        break;

                    case "-u":
                        if (cmdLineParams.Length > i + 1 && !cmdLineParams[i + 1].StartsWith("-") && (cmdLineParams[i + 1].Trim().Length != 0))
                        {
                            GlobalInfo.Settings.UUID = cmdLineParams[i + 1];
                            Settings.SaveSettings();
                        }
                        break;

                    case "-tray":
                        // The change stays in memory only, because no SaveSettings call follows
                        // it.
                        if (Settings.HasToken())
                        {
                            GlobalInfo.Settings.StartMinimized = true;
                        }
                        break;

                    case "-iap":
                        GlobalInfo.Settings.IAP = true;
                        Settings.SaveSettings();
                        break;
                }
            }
            
            // Without internet, the service is asked to enable networking and turn off DNS-leak
            // avoidance. After a three-second wait the connection is checked again, and the app
            // ends if it is still down.
            if (!NetworkHelper.HasInternetConnection())
            {
                bool hadVPN = RasHelper.Instance.HasActiveConnection();

                _serviceInterface.Network.EnableNetwork();
                
                _serviceInterface.Configuration.AvoidDNSLeak(false);
                // To ensure network adapter is ready to establish connections
                Thread.Sleep(3000);
                if (!HandleInternetDisconnectionSituation()) return false;
            }
            _globalLog.WriteToLog("Checking and creating shortcut", LogLevel.Info);

            // The shortcut sits beside the executable and points to log.txt in the app data
            // folder; it is created only if it does not already exist.
            string shortcutPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\debuglog.lnk";

            if (!File.Exists(shortcutPath))
            {
                Tools.CreateShortcut("debuglog", Path.GetDirectoryName(shortcutPath), Path.Combine(GlobalInfo.AppDataFolder, "log.txt"));
            }

            // The watchdog loop runs on the default pool scheduler, while its follow-up runs on
            // uiScheduler because it shows message boxes and may shut the app down.
            CheckServiceAndNetStatusInThread(TaskScheduler.Default, uiScheduler);

            return true;
        }

        private void OnSentryExceptionOccurred(Exception exc)
        {
            _globalLog.WriteToLog("Sentry exception: " + exc.Message, LogLevel.Error);
        }

        /// <summary>
        /// Asks the user whether to start the service. On yes it calls
        /// CheckStartRequiredServices(true), waits one second and reconnects, returning true only
        /// if reconnecting does not throw. Declining, or any failure, shuts the app down and
        /// returns false.
        /// </summary>
        private bool HandleServiceNotRunningSituation()
        {
            if (MessageDlg.Question(XamlLocalization.Dynamic["ERROR_Service_Not_Started_Text"], XamlLocalization.Dynamic["ERROR_Service_Not_Started_Title"]))
            {
                try
                {
                    ServiceManager.CheckStartRequiredServices(true);
                    System.Threading.Thread.Sleep(1000);
                    _serviceInterface.InitServiceConnection();
                    return true;
                }
                catch
                {
                    MessageDlg.Error(XamlLocalization.Dynamic["ERROR_Could_Not_Start_Service_Text"], XamlLocalization.Dynamic["ERROR_Could_Not_Start_Service_Title"]);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                Application.Current.Shutdown();
            }
            return false;
        }

        /// <summary>
        /// Internet is checked both before and after the warning dialog, so a connection that
        /// returns while the dialog is open lets startup continue. Otherwise an ARP cache flush is
        /// requested if a VPN connection is active, any error from that is ignored, and the app
        /// shuts down.
        /// </summary>
        private bool HandleInternetDisconnectionSituation()
        {
            if (NetworkHelper.HasInternetConnection()) return true;
            
            MessageDlg.Warn(XamlLocalization.Dynamic["UI_program_NoInternet"], XamlLocalization.Dynamic["UI_program_NoInternetTitle"]);

            if (NetworkHelper.HasInternetConnection()) return true;
            
            try
            {
                if (RasHelper.Instance.IsConnectedToVPN())
                {
                    _serviceInterface.Connection.FlushARPCache();
                }
            }
            catch { }

            Application.Current.Shutdown();

            return false;
        }

        private void CheckServiceAndNetStatusInThread(TaskScheduler backScheduler, TaskScheduler uiScheduler)
        {
            // Status codes are 0 for all fine, 1 for service unreachable and 2 for no internet.
            // The loop pings the service and checks internet once a second and exits with the
            // first non-zero code; after a failed ping it first waits for the service to reach
            // Stopped.
            var pullTask = new Task<int>(() =>
            {
                int status = 0;

                while (true)
                {
                    try
                    {
                        _serviceInterface.Log.Ping();
                    }
                    catch
                    {
                        ServiceManager.WaitForServiceState(ServiceControllerStatus.Stopped);
                        status = 1;
                    }

                    // Internet is checked only if the ping succeeded, so code 1 takes precedence
                    // over code 2.
                    if (status == 0)
                        status = NetworkHelper.HasInternetConnection() ? 0 : 2;

                    if (status != 0) break;

                    Thread.Sleep(1000);
                }

                return status;
            });

            pullTask.Start(backScheduler);
            // Runs on the UI scheduler. When the handler returns true a new watchdog is started,
            // so monitoring resumes after recovery; otherwise no further check runs.
            pullTask.ContinueWith(status =>
            {
                bool retry = false;
                if (status.Result == 1)
                {
                    retry = HandleServiceNotRunningSituation();
                }
                else if (status.Result == 2)
                {
                    retry = HandleInternetDisconnectionSituation();
                }

                if (retry)
                {
                    CheckServiceAndNetStatusInThread(backScheduler, uiScheduler);
                }

            }, uiScheduler);
        }

        /// <summary>
        /// Attaches the client version to the data sent with each reported exception.
        /// </summary>
        private IDictionary<string, string> PrepareDataForSentryForException(Exception exc)
        {
            return SentryLogger.PrepareDataForSentryForException(exc, GlobalInfo.Version.ToString());
        }

        /// <summary>
        /// Reports the exception, then writes it to the global log if the service log exists or to
        /// error.log otherwise. It then ends the process with exit code 0, so the dispatcher never
        /// resumes.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            SentryLogger.Me.QueueException(e.Exception, PrepareDataForSentryForException);
            if (_serviceInterface.Log != null)
                _globalLog.WriteToLog(e.Exception.ToString(), LogLevel.Error);
            else File.WriteAllText(_fallbackLogFile, e.Exception.ToString());
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs the updater with false and only then sets AllowedToConnect, so connecting is
        /// allowed once the update call returns.
        /// </summary>
        private void UpdateProgram()
        {
            _globalLog.WriteToLog("Background Update Check...", LogLevel.Info);

            BraroTor.Helpers.Updater.Update(false);

            GlobalInfo.AllowedToConnect = true;
        }

        /// <summary>
        /// Only Exception objects are reported and logged as warnings with their message; other
        /// thrown objects are ignored, and this handler does not end the process itself.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exc = e.ExceptionObject as Exception;

            if (exc != null)
            {
                SentryLogger.Me.QueueException(exc, PrepareDataForSentryForException);
                _globalLog.WriteToLog(String.Format("Unhandled exception in client side: {0}",exc.Message), LogLevel.Warning);
            }
        }
    }
}
