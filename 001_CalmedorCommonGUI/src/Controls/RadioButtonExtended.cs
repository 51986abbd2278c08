/*
 * Once the radio button has loaded, the first ellipse that FindVisualChildren yields from its
 * template is filled with the button's border brush.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Calmedor.Common.GUI.Helpers;

namespace Calmedor.Common.GUI.Controls
{
    public class RadioButtonExtended : System.Windows.Controls.RadioButton
    {
        public RadioButtonExtended()
        {
            Loaded += RadioButtonLoaded;
        }

        private static void RadioButtonLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject depSender)
            {
                // The search runs in Loaded because template children don't exist earlier; the
                // brush is copied once, so later BorderBrush changes aren't reflected, and
                // templates without an ellipse stay unchanged.
                var marker = depSender.FindVisualChildren<Ellipse>().FirstOrDefault();
                
                if (marker != null)
                    marker.Fill = ((System.Windows.Controls.RadioButton)sender).BorderBrush;
            }
        }
    }
}
