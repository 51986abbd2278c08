/*
 * Makes a PasswordBox's text bindable through an attached Password property, since
 * PasswordBox.Password is not a dependency property. Setting IsEnabled to true subscribes to
 * PasswordChanged, which copies the box's text into the attached property. Changes to the attached
 * property are written back into the box. The private IsUpdating flag marks writes that came from
 * the box, so they are not pushed back into it.
 */
using System.Windows;
using System.Windows.Controls;
using Foundation.Annotations;

namespace Vpn.Client.Interface.Behavior {
	/// <summary>
	/// Behavior for binding the text content of a <see cref="PasswordBox"/>
	/// </summary>
	public static class PasswordBoxBehavior {
		public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password",
			typeof(string), typeof(PasswordBoxBehavior),
			new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

		public static readonly DependencyProperty IsEnabled = DependencyProperty.RegisterAttached("IsEnabled",
			typeof(bool), typeof(PasswordBoxBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

		private static readonly DependencyProperty IsUpdatingProperty =
			DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxBehavior));

		public static void SetIsEnabled(DependencyObject dp, bool value) {
			Check.NotNull(dp, nameof(dp));

			dp.SetValue(IsEnabled, value);
		}

		public static bool GetIsEnabled(DependencyObject dp) {
			Check.NotNull(dp, nameof(dp));

			return (bool) dp.GetValue(IsEnabled);
		}

		public static string GetPassword(DependencyObject dp) {
			Check.NotNull(dp, nameof(dp));

			return (string) dp.GetValue(PasswordProperty);
		}

		public static void SetPassword(DependencyObject dp, string value) {
			Check.NotNull(dp, nameof(dp));

			dp.SetValue(PasswordProperty, value);
		}

		private static bool GetIsUpdating(DependencyObject dp) {
			return (bool) dp.GetValue(IsUpdatingProperty);
		}

		private static void SetIsUpdating(DependencyObject dp, bool value) {
			dp.SetValue(IsUpdatingProperty, value);
		}

		private static void OnPasswordPropertyChanged(DependencyObject sender,
			DependencyPropertyChangedEventArgs e) {
			if (sender is PasswordBox passwordBox) {
				//Detach password change handler for preventing stack overflow exception.
				passwordBox.PasswordChanged -= PasswordChanged;
				// Skipped when the change came from PasswordChanged. Otherwise typing would
				// rewrite the box's own Password during its event.
				if (!GetIsUpdating(passwordBox)) {
					passwordBox.Password = (string) e.NewValue;
				}

				// Re-subscribes whether or not IsEnabled is true. The preceding removal keeps this
				// to a single handler.
				passwordBox.PasswordChanged += PasswordChanged;
			}
		}

		private static void OnIsEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			if (!(sender is PasswordBox password)) {
				return;
			}

			// Removing on an old true keeps toggling from stacking handlers.
			if ((bool) e.OldValue) {
				password.PasswordChanged -= PasswordChanged;
			}

			if ((bool) e.NewValue) {
				password.PasswordChanged += PasswordChanged;
			}
		}

		private static void PasswordChanged(object sender, RoutedEventArgs e) {
			if (sender is PasswordBox password) {
				// The flag is raised only around SetPassword, so OnPasswordPropertyChanged can
				// tell this write apart.
				SetIsUpdating(password, true);
				SetPassword(password, password.Password);
				SetIsUpdating(password, false);
			}
		}
	}
}
