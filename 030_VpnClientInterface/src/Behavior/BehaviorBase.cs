using System.Windows;
using System.Windows.Interactivity;

namespace Vpn.Client.Interface.Behavior {
	/// <summary>
	/// Behavior of a framework element that is told when the element is loaded and when its
	/// visibility changes, for as long as it is attached.
	/// </summary>
	public abstract class BehaviorBase<T> : Behavior<T> where T : FrameworkElement {
		protected override void OnAttached() {
			base.OnAttached();

			AssociatedObject.Loaded += HandleLoaded;
			AssociatedObject.IsVisibleChanged += HandleIsVisibleChanged;
		}

		protected override void OnDetaching() {
			base.OnDetaching();

			AssociatedObject.Loaded -= HandleLoaded;
			AssociatedObject.IsVisibleChanged -= HandleIsVisibleChanged;
		}

		protected virtual void OnLoaded() {
		}

		protected virtual void OnIsVisibleChanged() {
		}

		private void HandleLoaded(object sender, RoutedEventArgs e) {
			OnLoaded();
		}

		private void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			OnIsVisibleChanged();
		}
	}
}
