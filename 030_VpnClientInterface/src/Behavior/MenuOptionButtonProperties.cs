/*
 * Defines an attached AdditionalData property of type object that lets XAML hang any extra value
 * on an element. It defaults to null and has no change callback, so reads and writes have no side
 * effects.
 */
using System.Windows;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Interface.Behavior {
	public static class MenuOptionButtonProperties {
		public static readonly DependencyProperty AdditionalDataProperty = DependencyProperty.RegisterAttached(
			"AdditionalData", typeof(object),
			typeof(MenuOptionButtonProperties));

		public static object GetAdditionalData([NotNull] DependencyObject element) {
			Check.NotNull(element, nameof(element));

			return element.GetValue(AdditionalDataProperty);
		}

		public static void SetAdditionalData([NotNull] DependencyObject element, object value) {
			Check.NotNull(element, nameof(element));

			element.SetValue(AdditionalDataProperty, value);
		}
	}
}
