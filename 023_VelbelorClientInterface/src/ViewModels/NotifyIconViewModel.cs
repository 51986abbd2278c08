/*
 * Drives the system tray icon. Its image follows the connection state, its visibility can be
 * collapsed by an event, and its commands exit the app, open the menu or toggle the main window
 * through published events. The constructor only stores the container, so InitializeTray must run
 * afterwards to resolve the tracker and the navigation service and to attach the connection and
 * hide-icon handlers. Until then, click tracking and menu navigation are skipped because both go
 * through null-conditional calls.
 */
using NLog;

using Prism.Mvvm;

using System;

namespace Velbelor.Client.Interface.ViewModels
{
    using Velbelor.Client.Interface.ViewModels;
    using Velbelor.Client.Interface.Views;

    using Foundation.Common;

    using NLog;

    using Prism.Commands;
    using Prism.Events;
    using Prism.Ioc;
    using Prism.Regions;

    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Input;

    using Vpn.Client.Infrastructure.Navigation;
    using Vpn.Client.Interface.Events;
    using Vpn.Client.Interface.Events.MainWindow;
    using Vpn.Client.Interface.Extensions;
    using Vpn.Client.Interface.Tracking;
    using Vpn.Client.Services.Connection;

    /// <summary>
    /// Class that represents Notify Icon viewmodel.
    /// </summary>
    public sealed class NotifyIconViewModel : Vpn.Client.Infrastructure.ViewModelBase
    {
        #region Fields

        /// <summary>
        /// A static logger shared by all instances; only Exit writes to it.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created on the first read of TrayIconClickCommand and reused afterwards, like the other
        /// two command fields.
        /// </summary>
        private ICommand trayIconClickCommand;

        /// <summary>
        /// Left unset, this defaults to Visibility.Visible (enum value 0), so the icon shows until
        /// HideNotifyIconEvent arrives.
        /// </summary>
        private Visibility iconVisibility;

        private string notifyIconSource;

        private ICommand showMenuCommand;

        private ICommand exitCommand;

        private readonly IContainerProvider containerProvider;

        /// <summary>
        /// Both stay null until InitializeTray resolves them. Every use goes through ?., so calls
        /// made earlier do nothing.
        /// </summary>
        private Foundation.Tracking.IMetaEventTracker? eventTracker;
        private Vpn.Client.Infrastructure.Navigation.INavigationService? navigationService;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyIconViewModel"/> class.
        /// </summary>
        public NotifyIconViewModel(Prism.Ioc.IContainerProvider containerProvider)
        {
            // The icon starts as "Default", the same value used for every state other than
            // Connected.
            this.notifyIconSource = "Default";
            this.containerProvider = Guard.ArgumentNotNull(containerProvider, "containerProvider");
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the command that exits the app.
        /// </summary>
        public ICommand ExitCommand =>
            this.exitCommand ??=
            new DelegateCommand<UIEventDescription>(this.Exit);

        /// <summary>
        /// Gets the command that shows menu view.
        /// </summary>
        public ICommand ShowMenuCommand =>
            this.showMenuCommand ??=
            new DelegateCommand<UIEventDescription>(this.ShowMenu);

        /// <summary>
        /// Gets the command that will be called if the tray icon was clicked.
        /// </summary>
        public ICommand TrayIconClickCommand =>
            this.trayIconClickCommand ??=
            new DelegateCommand(this.OnTrayIconClick);

        /// <summary>
        /// Gets or sets the path to the current tray icon image.
        /// </summary>
        public string NotifyIconSource
        {
            get => this.notifyIconSource;
            set => this.SetProperty(ref this.notifyIconSource, value);
        }

        /// <summary>
        /// Gets or sets the visibility of tray icon.
        /// </summary>
        public Visibility IconVisibility
        {
            get => this.iconVisibility;
            set => this.SetProperty(ref this.iconVisibility, value);
        }

        /// <summary>
        /// Gets the container provider.
        /// </summary>
        private Prism.Ioc.IContainerProvider ContainerProvider => 
            this.containerProvider;

        /// <summary>
        /// These wrappers expose nullable fields under non-nullable types, but the getters still
        /// return null before InitializeTray has run.
        /// </summary>
        private Foundation.Tracking.IMetaEventTracker EventTracker { get => eventTracker; set => eventTracker = value; }
        private Vpn.Client.Infrastructure.Navigation.INavigationService NavigationService { get => navigationService; set => navigationService = value; }

        #endregion Properties

        #region Public methods.

        /// <summary>
        /// Initializes tray bindings.
        /// </summary>
        public void InitializeTray()
        {
            // Services are resolved here rather than in the constructor, so they must be
            // registered in the container by the time InitializeTray is called.
            this.EventTracker = this.ContainerProvider.Resolve<Foundation.Tracking.IMetaEventTracker>();

            this.NavigationService = this.ContainerProvider.Resolve<Vpn.Client.Infrastructure.Navigation.INavigationService>();

            var service = this.ContainerProvider.Resolve<IConnectionStateInfo>();
            // The icon reacts only to state changes; the state at the time of subscribing is not
            // read, so the image stays "Default" until the first change.
            service.StateChanged += this.OnConnectionStateChanged;

            // ThreadOption.UIThread delivers the handler on the UI thread, where the bound
            // IconVisibility is changed.
            this.EventAggregator.GetEvent<HideNotifyIconEvent>().Subscribe(this.OnHideNotifyIcon, ThreadOption.UIThread);
        }

        #endregion Public methods.

        #region Private methods.

        private void OnConnectionStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            // Only Connected maps to "ConnectedIcon"; any other ConnectionState value falls back
            // to "Default".
            this.NotifyIconSource = e.Value == ConnectionState.Connected ?
                                    "ConnectedIcon" :
                                    "Default";
        }

        private void Exit(UIEventDescription description)
        {
            // Logged with the invariant culture, so the trace text does not vary with the user's
            // locale.
            Log.Trace(
                CultureInfo.InvariantCulture,
                "[UI] {0} tray menu item clicked",
                "Exit");

            this.TrackUIClickEvent(description);

            // Exit shuts nothing down itself; subscribers to ApplicationExitEvent handle closing
            // the app.
            this.EventAggregator.GetEvent<ApplicationExitEvent>().Publish();
        }

        private void ShowMenu(UIEventDescription description)
        {
            this.TrackUIClickEvent(description);
            
            // The click's Action is passed as the navigation notes. The menu is requested before
            // the main window is shown and activated on the next line.
            this.NavigationService?.NavigateTo<MenuView>(description.Action);

            this.EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Publish();
        }

        private void OnTrayIconClick()
        {
            // Only publishes the toggle request; whether the window is shown or hidden is decided
            // by the event's subscriber.
            this.EventAggregator.GetEvent<SwitchMainWindowVisibilityEvent>().Publish();
        }

        private void OnHideNotifyIcon()
        {
            this.IconVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A null description skips tracking. Otherwise it becomes a click event that is sent only
        /// if the tracker has been resolved.
        /// </summary>
        private void TrackUIClickEvent(UIEventDescription? description)
        {
            if (description != null)
            {
                var uiClickEvent = description.CreateUIClickEvent();
                this.EventTracker?.Track(uiClickEvent);
            }
        }

        #endregion
    }

 
}
