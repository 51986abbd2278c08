/*
 * Scrolls the associated ScrollViewer to its top whenever OnLoaded runs.
 */
using System.Windows.Controls;

namespace Vpn.Client.Interface.Behavior {
	public class ScrollToTopBehavior : BehaviorBase<ScrollViewer> {
		protected override void OnLoaded() {
			AssociatedObject.ScrollToTop();
		}
	}
}
