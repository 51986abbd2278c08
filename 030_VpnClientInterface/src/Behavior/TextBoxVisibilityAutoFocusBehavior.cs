/*
 * When the associated TextBox becomes visible, focuses it and places the caret after its last
 * character.
 */
using System.Windows.Controls;

namespace Vpn.Client.Interface.Behavior {
	public class TextBoxVisibilityAutoFocusBehavior : BehaviorBase<TextBox> {
		protected override void OnIsVisibleChanged() {
			if (AssociatedObject.IsVisible) {
				AssociatedObject.Focus();
				AssociatedObject.CaretIndex = AssociatedObject.Text.Length;
			}
		}
	}
}
