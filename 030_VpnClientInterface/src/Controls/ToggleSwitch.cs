using System.Windows;
using System.Windows.Controls.Primitives;

namespace Vpn.Client.Interface.Controls
{
    public class ToggleSwitch : ToggleButton
    {
        private const string CheckedState = "CheckedVisual";
        private const string UncheckedState = "UncheckedVisual";

        public ToggleSwitch()
        {
            // The control template comes from the theme style keyed to this type, and it must
            // define the CheckedVisual and UncheckedVisual states.
            DefaultStyleKey = typeof(ToggleSwitch);
        }

        protected override void OnToggle()
        {
            // A null (indeterminate) state counts as unchecked, so toggling from null always gives
            // true and the switch never enters the three-state cycle.
            IsChecked = (IsChecked != true);
        }

        /// <summary>
        /// Called when the switch becomes checked.
        /// </summary>
        /// <param name="e"><see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            ChangeVisualState(true);
        }

        /// <summary>
        /// Called when the switch becomes unchecked.
        /// </summary>
        /// <param name="e"><see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            ChangeVisualState(true);
        }

        private void ChangeVisualState(bool useTransitions)
        {
            // If the template lacks the named state, GoToState returns false and the visual stays
            // as it was.
            VisualStateManager.GoToState(
                this,
                IsChecked == true ? CheckedState : UncheckedState,
                useTransitions);
        }
    }
}
