using System;
using System.Windows;
using Foundation.Composition;
using Foundation.Update;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Velbelor.Client.Interface.CustomProtocol;
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.Product;
using Velbelor.Client.Interface.ViewModels;
using Velbelor.Client.Interface.Windows;
using Vpn.Client.Dialogs;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Interface;
using Vpn.Client.Interface.Events;
using Vpn.Client.Sdk;
using Vpn.Client.Sdk.Diagnostics;
using Vpn.Client.Services;
using Vpn.Client.Services.Power;
using Vpn.Client.Services.Tracking;

namespace Velbelor.Client.Interface
{
    /// <summary>
    /// The client: one instance; a later launch hands its link (or an activation request) to the
    /// running one. It composes the SDK and the product, the dialogs, the client services and the
    /// screens, opens the shell and runs the launch chain.
    /// </summary>
    public partial class App
    {
        private static Uri _startUri;

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                Uri.TryCreate(args[0], UriKind.Absolute, out _startUri);

            // A second instance hands its link to the running one and exits inside this call.
            CustomUriProcessor.Process(_startUri);

            var app = new App();
            // An exception that reaches the dispatcher (the start, navigation, a binding) is reported instead of ending the client.
            DispatcherExceptionPolicy.Attach(app.Dispatcher);
            app.InitializeComponent();
            app.Run();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One shell and one shell view model, which also tells the dialogs' region when to show.
            containerRegistry.RegisterSingleton<ShellViewModel, ShellViewModel>();
            containerRegistry.RegisterSingleton<NotifyIconViewModel, NotifyIconViewModel>();
            containerRegistry.RegisterSingleton<Shell, Shell>();
            containerRegistry.GetContainer().RegisterFactory<IDialogVisibility>(c => c.Resolve<ShellViewModel>());
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<Shell>();
        }

        /// <summary>
        /// Each module finds registered what the ones before it registered.
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<VelbelorModule>();
            moduleCatalog.AddModule<InterfaceModule>();
            moduleCatalog.AddModule<DialogsModule>();
            moduleCatalog.AddModule<ServicesModule>();
            moduleCatalog.AddModule<VelbelorInterfaceModule>();
        }

        protected override void OnInitialized()
        {
            Container.Resolve<NotifyIconViewModel>().InitializeTray();
            Container.Resolve<IPowerModeService>().Initialize();
            Container.Resolve<IServiceRegistry>().GetInstance<IUpdateService>().Initialize();
            Container.Resolve<IAppStartTrackingService>().TrackAppStart(_startUri != null ? "link" : "user");
            Container.Resolve<IEventAggregator>().GetEvent<ApplicationExitEvent>().Subscribe(OnApplicationExit, ThreadOption.UIThread);

            Container.Resolve<IApplicationLaunchStrategy>(VelbelorInterfaceModule.RootLaunchStrategy).Execute();
        }

        /// <summary>
        /// Hides the tray icon, stops watching power events, disposes the SDK's services and ends
        /// the application.
        /// </summary>
        private async void OnApplicationExit()
        {
            Container.Resolve<IEventAggregator>().GetEvent<HideNotifyIconEvent>().Publish();
            Container.Resolve<IPowerModeService>().Teardown();
            await Container.Resolve<IServiceRegistryFinalizer>().Execute();
            Shutdown();
        }
    }
}
