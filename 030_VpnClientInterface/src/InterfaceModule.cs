using Prism.Ioc;
using Prism.Modularity;
using Vpn.Client.Infrastructure.Navigation;

namespace Vpn.Client.Interface {
	/// <summary>
	/// Prism module of the shared client interface: region navigation by region and view name,
	/// over the application's region manager.
	/// </summary>
	public sealed class InterfaceModule : IModule {
		public void RegisterTypes(IContainerRegistry containerRegistry) {
			containerRegistry.RegisterSingleton<INavigationService, NavigationService>();
		}

		public void OnInitialized(IContainerProvider containerProvider) {
		}
	}
}
