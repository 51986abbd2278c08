/*
 * On Loaded, reorders a panel's children by copying them into a list, shuffling it with the
 * Shuffle extension, and re-adding them.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Foundation.Extensions;

namespace Vpn.Client.Interface.Behavior {
	public class ShufflePanelBehavior : Behavior<Panel> {
		protected override void OnAttached() {
			base.OnAttached();

			AssociatedObject.Loaded += OnLoaded;
		}

		protected override void OnDetaching() {
			base.OnDetaching();

			AssociatedObject.Loaded -= OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
			var shuffled = AssociatedObject.Children.OfType<UIElement>().ToList().Shuffle();

			// Children are removed before re-adding, because an element can have only one parent.
			AssociatedObject.Children.Clear();

			foreach (var uiElement in shuffled) {
				AssociatedObject.Children.Add(uiElement);
			}
		}
	}
}
