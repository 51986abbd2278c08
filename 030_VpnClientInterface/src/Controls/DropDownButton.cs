/*
 * Makes a toggle button that opens a ContextMenu as a drop-down and shows itself as checked while
 * that menu is open. The constructor binds IsChecked to the menu's IsOpen, and clicking only opens
 * the menu. When the Menu property is set, OnMenuChanged passes down the DataContext and attaches
 * a custom placement callback that reads FlowDirection and IsBottomPlacement each time the popup
 * is placed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Vpn.Client.Interface.Controls
{
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty IsBottomPlacementProperty = DependencyProperty.Register(
            "IsBottomPlacement", typeof(bool), typeof(DropDownButton), new PropertyMetadata(false));

        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(
            "Menu", typeof(ContextMenu), typeof(DropDownButton), new UIPropertyMetadata(null, OnMenuChanged));

        public DropDownButton()
        {
            // The checked state follows the menu through this binding rather than through
            // toggling, so the button is checked only while the menu is open.
            var isCheckedBinding = new Binding("Menu.IsOpen") { Source = this };
            SetBinding(IsCheckedProperty, isCheckedBinding);

            // A ContextMenu does not inherit DataContext from the button, so later DataContext
            // changes are copied to it here.
            DataContextChanged += (sender, args) =>
            {
                if (Menu != null)
                {
                    Menu.DataContext = DataContext;
                }
            };
        }

        public bool IsBottomPlacement
        {
            get { return (bool) GetValue(IsBottomPlacementProperty); }
            set { SetValue(IsBottomPlacementProperty, value); }
        }

        public ContextMenu Menu
        {
            get { return (ContextMenu) GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DropDownButton) d;
            var menu = (ContextMenu) e.NewValue;
            if (menu == null)
            {
                return;
            }

            menu.DataContext = control.DataContext;
            menu.PlacementTarget = control; // Need for specify position for popup.
            menu.Placement = PlacementMode.Custom;
            // A callback is attached to each menu assigned to Menu.
            menu.CustomPopupPlacementCallback += (size, targetSize, offset) =>
            {
                if (control.FlowDirection == FlowDirection.RightToLeft)
                {
                    // In right-to-left layout the x offset is the button width, negated.
                    var x = targetSize.Width * -1;
                    var y = control.IsBottomPlacement ? targetSize.Height : 0;
                    var placement = new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.Horizontal);
                    return new[] {placement};
                }
                else
                {

                    // Aligns the right edges. For example, a 100-wide button and a 150-wide menu
                    // give x = -50, and y is the button height when IsBottomPlacement is true.
                    var x = targetSize.Width - size.Width;
                    var y = control.IsBottomPlacement ? targetSize.Height : 0;
                    var placement = new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.Horizontal);
                    return new[] { placement };
                }
            };
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click" /> routed event
        /// reaches an element in its route that is derived from this class. Implement this method to add class handling
        /// for this event.
        /// </summary>
        protected override void OnClick()
        {
            // Base OnClick is not called, so the button does not toggle itself.
            if (Menu != null)
            {
                Menu.IsOpen = true;
            }
        }
    }
}
