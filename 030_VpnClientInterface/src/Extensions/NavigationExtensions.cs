using Prism.Regions;
using Vpn.Client.Common.Enums;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.ViewModels;

namespace Vpn.Client.Interface.Extensions {
	/// <summary>
	/// Navigation of the main region to a view by its type; the view is registered for navigation
	/// under its type's short name.
	/// </summary>
	public static class NavigationExtensions {
		public static void NavigateTo<TView>(this INavigationService navigationService) {
			navigationService.NavigateTo<TView>(new NavigationParameters());
		}

		/// <summary>
		/// Hands <paramref name="notes"/> to the view under <see cref="ViewModelParameters.Notes"/>.
		/// </summary>
		public static void NavigateTo<TView>(this INavigationService navigationService, string notes) {
			navigationService.NavigateTo<TView>(new NavigationParameters { { ViewModelParameters.Notes, notes } });
		}

		public static void NavigateTo<TView>(this INavigationService navigationService, NavigationParameters parameters) {
			navigationService.Navigate(ViewPath.BasePath, typeof(TView).Name, parameters);
		}

		/// <summary>
		/// The parameter's value, or the default of <typeparamref name="T"/> when it is missing.
		/// </summary>
		public static T GetOrDefault<T>(this NavigationParameters parameters, string key) {
			return parameters.TryGetValue(key, out T value) ? value : default(T);
		}
	}
}
