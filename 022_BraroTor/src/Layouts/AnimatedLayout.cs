using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace BraroTor.Layouts
{
    /// <summary>
    /// Shows a window's main view and lets a control button fade it in and out.
    /// </summary>
    public class AnimatedLayout
    {
        private static readonly Duration FadeDuration = new Duration(TimeSpan.FromMilliseconds(250));
        private UIElement _mainView;

        public void SetMainView(UIElement view)
        {
            _mainView = view;
            _mainView.Visibility = Visibility.Visible;
        }

        public void SetControlButton(ToggleButton button)
        {
            button.IsChecked = _mainView.Visibility == Visibility.Visible;
            button.Checked += delegate { Fade(true); };
            button.Unchecked += delegate { Fade(false); };
        }

        private void Fade(bool show)
        {
            var animation = new DoubleAnimation(show ? 1 : 0, FadeDuration);
            if (show)
                _mainView.Visibility = Visibility.Visible;
            else
                animation.Completed += delegate { _mainView.Visibility = Visibility.Collapsed; };
            _mainView.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
