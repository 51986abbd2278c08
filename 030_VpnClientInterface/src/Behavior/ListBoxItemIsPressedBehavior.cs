using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Vpn.Client.Interface.Behavior {
	/// <summary>
	/// Keeps <see cref="ListBoxItemProperties.IsPressedProperty"/> of the item true while the left
	/// mouse button is held down on it, so styles can show a pressed state.
	/// </summary>
	public sealed class ListBoxItemIsPressedBehavior : Behavior<ListBoxItem> {
		protected override void OnAttached() {
			base.OnAttached();

			AssociatedObject.PreviewMouseLeftButtonDown += HandleMouseLeftButtonDown;
			AssociatedObject.PreviewMouseLeftButtonUp += HandleMouseLeftButtonUp;
			AssociatedObject.MouseLeave += HandleMouseLeave;
		}

		protected override void OnDetaching() {
			base.OnDetaching();

			AssociatedObject.PreviewMouseLeftButtonDown -= HandleMouseLeftButtonDown;
			AssociatedObject.PreviewMouseLeftButtonUp -= HandleMouseLeftButtonUp;
			AssociatedObject.MouseLeave -= HandleMouseLeave;
			ListBoxItemProperties.SetIsPressed(AssociatedObject, false);
		}

		private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ListBoxItemProperties.SetIsPressed(AssociatedObject, true);
		}

		private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			ListBoxItemProperties.SetIsPressed(AssociatedObject, false);
		}

		private void HandleMouseLeave(object sender, MouseEventArgs e) {
			ListBoxItemProperties.SetIsPressed(AssociatedObject, false);
		}
	}
}
