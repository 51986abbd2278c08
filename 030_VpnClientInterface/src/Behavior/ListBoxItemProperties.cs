/*
 * Defines two boolean attached properties for list box items. Setting IsPressedBehaviorAttached on
 * a ListBoxItem adds a ListBoxItemIsPressedBehavior to its Interaction behaviors when set to true,
 * and removes it when set to false. IsPressed is a separate attached flag with no change callback
 * here, so storing it has no side effect. XAML can read it from styles or bindings.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Interface.Behavior {
	public static class ListBoxItemProperties {
		public static readonly DependencyProperty IsPressedBehaviorAttachedProperty =
			DependencyProperty.RegisterAttached(
				"IsPressedBehaviorAttached", typeof(bool),
				typeof(ListBoxItemProperties), new PropertyMetadata(false, HandleIsPressedBehaviorAttachedPropertyChanged));

		/// <summary>
		/// No metadata is passed, so an unset element reads false.
		/// </summary>
		[PublicAPI]
		public static readonly DependencyProperty IsPressedProperty = DependencyProperty.RegisterAttached(
			"IsPressed", typeof(bool), typeof(ListBoxItemProperties));

		public static bool GetIsPressed([NotNull] DependencyObject element) {
			Check.NotNull(element, nameof(element));

			return (bool) element.GetValue(IsPressedProperty);
		}

		public static void SetIsPressed([NotNull] DependencyObject element, bool value) {
			Check.NotNull(element, nameof(element));

			element.SetValue(IsPressedProperty, value);
		}

		public static bool GetIsPressedBehaviorAttached([NotNull] DependencyObject element) {
			Check.NotNull(element, nameof(element));

			return (bool) element.GetValue(IsPressedBehaviorAttachedProperty);
		}

		public static void SetIsPressedBehaviorAttached([NotNull] DependencyObject element, bool value) {
			Check.NotNull(element, nameof(element));

			element.SetValue(IsPressedBehaviorAttachedProperty, value);
		}

		private static void HandleIsPressedBehaviorAttachedPropertyChanged(DependencyObject element,
			DependencyPropertyChangedEventArgs args) {
			// On any element other than a ListBoxItem, the flag is stored but nothing is attached.
			if (element is ListBoxItem listBoxItem) {
				var attached = (bool) args.NewValue;

				var attachedBehaviors = Interaction.GetBehaviors(listBoxItem);
				// Only the first matching behavior is looked up. Setting true twice therefore adds
				// no duplicate, and setting false removes that one instance.
				var matchingBehavior = attachedBehaviors.FirstOrDefault(x => x is ListBoxItemIsPressedBehavior);

				if (!attached && matchingBehavior != null) {
					attachedBehaviors.Remove(matchingBehavior);
				} else if (attached && matchingBehavior == null) {
					attachedBehaviors.Add(new ListBoxItemIsPressedBehavior());
				}
			}
		}
	}
}
