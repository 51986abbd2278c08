/*
 * Code-behind for the main window, which also owns the tray icon, its notification balloon and its
 * menu of servers. The constructor registers the window in Global, binds it to the shared
 * MainWindowViewModel, picks the UI language and routes frame navigation to PageManager. Closing
 * the window only hides it, so the process ends only through the tray Exit item, which calls
 * Environment.Exit. Other code drives the tray through FillTrayServerList and the SetTray methods,
 * which switch the icons and the enabled state of the Connect and Disconnect items. ChangePage,
 * IsHidden and FillTrayServerList wrap their work in Dispatcher.Invoke, so worker threads can call
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Text;
using BraroTor.Client.Controls.WPF;
using GardeRo.Converter;
using GardeRo.Localization;
using GardeRo.UI;
using GardeRo.UI.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Image = System.Windows.Controls.Image;
using BraroTor.Client.Common;
using ComLib;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Interop;
using GardeRo.ViewModel;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using Point = System.Drawing.Point;
using System.Runtime.CompilerServices;
using System.Runtime;
using BraroTor.Client.Common.API;
using Timer = System.Timers.Timer;
using System.Globalization;
using GardeRo.Helpers;

namespace GardeRo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
     
        /// <summary>
        /// Keeps the "running in background" notice to once per session; a saved settings flag
        /// keeps it to once across runs.
        /// </summary>
        bool runningInTrayNoticeShown = false;

        public MainWindow()
        {
         
            InitializeComponent();

            // Makes the Window style found in this window's resources the default style for
            // Window, so dialogs created later get it without setting it themselves.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata {DefaultValue = this.FindResource(typeof(Window))});

            Global.MainWindow = this;

            runningInTrayNoticeShown = false;
            DataContext = MainWindowViewModel.Instance;

            MainWindowViewModel.Instance.CurrentTrayIcon = @"Resources\tl_ico_disconnected.ico";

            this.Title = GlobalInfo.ProviderInstance.AppTitle;

            MessageDlg.DefaultMainWindow = this;

            // With no saved language, the current culture's two-letter code is used, so "en-US"
            // becomes "en"; it is stored in the settings object but not saved here.
            if (string.IsNullOrEmpty(GlobalInfo.Settings.LanguageCodeTwoLetter))
                GlobalInfo.Settings.LanguageCodeTwoLetter = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();

            XamlLocalization.Set(GlobalInfo.Settings.LanguageCodeTwoLetter);

            this.MainFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(PageManager.Instance.MainFrameOnNavigated);

            // Init FillTrayServerList
            this.FillTrayServerList(new List<MainViewConnectionPageViewModel.VPNServerVM>());                            
        }

        #region TRAY ACTION SUPPORT

        private void TrayIcon_OnTrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            GlobalLog.Instance.WriteToLog("Tray Icon Double Click. Changing state...");
            ShowWindow();
        }

        /// <summary>
        /// The balloon is closed after 600 ms on a separate thread, so the UI thread is not
        /// blocked. The tray icon belongs to the UI thread, so the close goes through the
        /// Dispatcher.
        /// </summary>
        private void TrayIcon_OnTrayBalloonTipShown(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                Thread.Sleep(600);
                this.Dispatcher.Invoke((Action) (() =>
                {
                    trayIcon.CloseBalloon();
                    // A non-null Tag is the marker set by ShowTrayIconMessage when it made a
                    // hidden icon visible; the marker is cleared here.
                    if (trayIcon.Tag != null)
                    {
                        trayIcon.Visibility = Visibility.Visible;
                        trayIcon.Tag = null;
                    }
                }));
            }).Start();
        }

        private void Tray_DisconnectClick(object sender, RoutedEventArgs e)
        {
            ConnectionHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
        }

        internal void ShowTrayIconMessage(string message, string title)
        {
            // A notification needs a visible icon, so a hidden icon is shown and tagged, and the
            // balloon-shown handler clears that tag afterwards.
            if (trayIcon.Visibility == Visibility.Hidden)
            {
                trayIcon.Tag = "hide";
                trayIcon.Visibility = Visibility.Visible;
            }

            lock (trayIcon)
                trayIcon.ShowNotification(title, message, NotificationIcon.None, trayIcon.Icon.Handle, true);
        }

        

        private void Tray_ExitClick(object sender, RoutedEventArgs e)
        {
            bool clear;
            // Only text that parses as "false" leads to a drop of the connection, a logout and
            // cleared user settings before exit. Text that parses as "true", or text that is not a
            // boolean, leaves them untouched.
            bool parsed = bool.TryParse(GlobalInfo.Settings.AdditionalJson, out clear);      

            switch (BraroTor.Client.Common.Helpers.RasHelper.Instance.CurrentState)
            {
                case ConnectionState.Connected:
                    {
                        // While connected, the user is asked first. Only a result of false exits.
                        // Any other result breaks out and the app keeps running.
                        if (DialogHelper.ShowDialog(new ExitDialog()) == false)
                        {
                            if (parsed && !clear)
                            {
                                Task.Factory.StartNew(() => BraroTor.Client.Common.Helpers.RasHelper.Instance.Disconnect());
                                Task.Factory.StartNew(() => { (GlobalInfo.APIInstance).Logout(); });
                                Utility.ClearUserSettings();
                            }
                            System.Environment.Exit(0);                            
                        }
                        break;
                    }
                default:
                    {
                        if (parsed && !clear)
                        {
                            Task.Factory.StartNew(() => BraroTor.Client.Common.Helpers.RasHelper.Instance.Disconnect());
                            Task.Factory.StartNew(() => { (GlobalInfo.APIInstance).Logout(); });
                            Utility.ClearUserSettings();
                        }
                        System.Environment.Exit(0);
                        break;
                    }
            }
        }

        #endregion TRAY ACTION SUPPORT

        // Takes frame content and navigates with based on the Uri
        public Frame ChangePage(string uriToChangeTo)
        {
            // Runs on the UI thread and waits for it, so any thread can call this and receive the
            // frame.
            return this.Dispatcher.Invoke(() =>
            {
                MainFrame.Navigate(new Uri(uriToChangeTo, UriKind.Relative));

                // Loading the main view also asks its view model to set up its UI data.
                if(uriToChangeTo.Contains("MainViewParentPage.xaml"))
                {
                    MainViewConnectionPageViewModel.Instance.InitUIData(false);
                }

                return MainFrame;
            });
        }

        public void HideWindow()
        {
            this.Hide();
            trayIcon.Visibility = Visibility.Visible;
            // The notice is shown on the first hide only. The session field covers this run, and
            // the saved setting covers later runs.
            if (!runningInTrayNoticeShown && !GlobalInfo.Settings.IsTrayTextRunningBackgroundShown)
            {
                ShowTrayIconMessage(XamlLocalization.Dynamic["UI_trayIcon_BallonTipText"], "");
                runningInTrayNoticeShown = true;

                GlobalInfo.Settings.IsTrayTextRunningBackgroundShown = true;
                BraroTor.Client.Common.Settings.SaveSettings();
            }
        }

        public void MinimizeToTaskbar()
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        public bool IsHidden()
        {
            // Asked by the traffic refresh on a worker thread; the window is read on its own thread.
            return this.Dispatcher.Invoke(() => this.Visibility != Visibility.Visible);
        }

        /// <summary>
        /// With the default of Page.Current, the page stays as it is. WindowState is set to Normal,
        /// so a minimized window is restored as well as shown.
        /// </summary>
        public void ShowWindow(PageManager.Page pageToShow = PageManager.Page.Current)
        {
            trayIcon.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
            this.Show();

            // User data is refreshed only when the main view is the current page, before any page
            // change asked for by the caller.
            if (PageManager.Instance.CurrentPage == PageManager.Page.MainView)
                MainViewConnectionPageViewModel.Instance.UpdateUserData();

            if (pageToShow != PageManager.Page.Current)
                PageManager.Instance.ChangePage(pageToShow);
        }

        // Takes a list of VPNServerVMs and adds items to the tray
        #region TRAY SERVER LIST SUPPORT
        public void FillTrayServerList(List<MainViewConnectionPageViewModel.VPNServerVM> serverlist)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The menu is rebuilt from scratch, so each call replaces all earlier items.
                trayConnect.Items.Clear();
                
                // Load converters
                WPFBitmapConverter wpfAdapter = new WPFBitmapConverter();
                GrayScaleBitmapImageConverter grayScaleConverter = new GrayScaleBitmapImageConverter();

                foreach (MainViewConnectionPageViewModel.VPNServerVM server in serverlist)
                {
                    MenuItem item = new MenuItem()
                    {
                        Header = server.Server.DisplayName,
                    };

                    // Handle the creation of the flag icon
                    Image icon = new Image()
                    {
                        Stretch = Stretch.Uniform,
                        Width = 16,
                        Height = 12
                    };
                    
                    // The converters turn the server's flag into an ImageSource. An unusable
                    // server gets a greyscale copy, and its item is also disabled below, so it
                    // can't be clicked.
                    ImageSource source = (ImageSource)wpfAdapter.Convert(server.Flag, null, null, null);
                    if (!server.Server.CanUse)
                    {
                        // Grey out the flag if the server can't be used
                        source = (ImageSource)grayScaleConverter.Convert(source, null, null, null);
                    }

                    icon.Source = source;
                    RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
                    
                    item.Icon = icon;

                    // The server object is kept in Tag, which trayConnect_Click reads back to know
                    // which server to connect to.
                    item.Tag = server.Server;
                    item.IsEnabled = server.Server.CanUse;
                    item.Click += this.trayConnect_Click;

                    trayConnect.Items.Add(item);
                }
            });
        }

        private void trayConnect_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            API_NetworkInfo server = (API_NetworkInfo)item.Tag;

            // The work runs on a task so the menu click returns at once; only the view model
            // update goes back to the UI thread.
            Task.Factory.StartNew(() =>
            {
                // Country is the host name up to its first dot, so "nl.srv" gives "nl". HostName
                // must contain a dot: otherwise IndexOf gives -1 and Remove throws inside the
                // task.
                GlobalInfo.Settings.SelectedServer = new VPNServerInfo()
                {
                    Country = server.HostName.Remove(server.HostName.IndexOf(".")),
                    Host = server.HostName
                };

                // FirstOrDefault gives null when the host is not in the current list. The saved
                // selection above is still set, and connecting goes on anyway.
                this.Dispatcher.Invoke(() =>
                    MainViewConnectionPageViewModel.Instance.SelectedServer = (
                        MainViewConnectionPageViewModel.Instance.ServerList
                        .FirstOrDefault(m => m.Server.HostName == server.HostName)
                    )
                );
                ConnectionHelper.Instance.Connect(ConnectionHelper.ConnectReason.User);
            });
                
        }
        #endregion TRAY SERVER LIST SUPPORT

        #region TRAY ICON SUPPORT
        /// <summary>
        /// Connected state: only Disconnect is enabled. The window needs an ImageSource and the
        /// tray needs a System.Drawing.Icon, so the same resource is loaded twice.
        /// </summary>
        public void SetTrayConnected()
        {
            MainWindowViewModel.Instance.TrayConnectEnabled = false;
            MainWindowViewModel.Instance.TrayDisconnectEnabled = true;
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/lorlavik;component/Resources/tl_ico_connected.ico"));

            Stream iconStream = Application.GetResourceStream(new Uri(@"pack://application:,,,/lorlavik;component/Resources/tl_ico_connected.ico")).Stream;
            trayIcon.Icon = new Icon(iconStream);
        }

        /// <summary>
        /// Disconnected state: only Connect is enabled, and both icons show the disconnected image.
        /// </summary>
        public void SetTrayDisconnected()
        {
            MainWindowViewModel.Instance.TrayConnectEnabled = true;
            MainWindowViewModel.Instance.TrayDisconnectEnabled = false;
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/lorlavik;component/Resources/tl_ico_disconnected.ico"));

            Stream iconStream = Application.GetResourceStream(new Uri(@"pack://application:,,,/lorlavik;component/Resources/tl_ico_disconnected.ico")).Stream;
            trayIcon.Icon = new Icon(iconStream);
        }

        /// <summary>
        /// While connecting or disconnecting, both tray actions are disabled, so no second request
        /// starts during the change.
        /// </summary>
        public void SetTrayConnectingDisconnecting()
        {
            MainWindowViewModel.Instance.TrayConnectEnabled = false;
            MainWindowViewModel.Instance.TrayDisconnectEnabled = false;

            Stream iconStream = Application.GetResourceStream(new Uri(@"pack://application:,,,/lorlavik;component/Resources/tl_ico_connecting.ico")).Stream;
            trayIcon.Icon = new Icon(iconStream);

            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/lorlavik;component/Resources/tl_ico_connecting.ico"));
        }

        #endregion TRAY ICON SUPPORT

        /// <summary>
        /// The close is cancelled and the window is hidden to the tray, so the process keeps
        /// running. Exit happens only through Tray_ExitClick.
        /// </summary>
        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Don't close window - just hide it
            e.Cancel = true;
            HideWindow();
        }
    }
}
