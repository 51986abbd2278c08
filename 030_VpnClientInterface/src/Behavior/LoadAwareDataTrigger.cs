using System.Windows;
using Microsoft.Expression.Interactivity.Core;

namespace Vpn.Client.Interface.Behavior {
	/// <summary>
	/// A <see cref="DataTrigger"/> that does not fire on attaching to the visual tree, only when the element is loaded the first time. 
	/// </summary>
	public class LoadAwareDataTrigger : Microsoft.Expression.Interactivity.Core.DataTrigger {
		/// <summary>
		/// The Loaded handler re-runs the comparison once the element is in the tree, which is when
		/// this trigger is meant to fire.
		/// </summary>
		protected override void OnAttached() {
			base.OnAttached();
			
			if (AssociatedObject is FrameworkElement frameworkElement) {
				frameworkElement.Loaded += OnElementLoaded;
			}
		}

		protected override void OnDetaching() {
			base.OnDetaching();

			if (AssociatedObject is FrameworkElement frameworkElement) {
				frameworkElement.Loaded -= OnElementLoaded;
			}
		}

		/// <summary>
		/// Loaded can be raised again after an element is unloaded and reloaded, and each time the
		/// binding is evaluated afresh.
		/// </summary>
		private void OnElementLoaded(object sender, RoutedEventArgs e) {
			EvaluateBindingChange(null);
		}
	}
}
