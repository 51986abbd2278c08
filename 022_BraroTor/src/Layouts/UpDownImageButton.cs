using System.Windows;
using System.Windows.Controls.Primitives;

namespace BraroTor.Layouts
{
    /// <summary>
    /// Opens (checked) and closes a layout's view; its arrow points the way the view will go.
    /// </summary>
    public class UpDownImageButton : ToggleButton
    {
        public UpDownImageButton()
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            Content = "\u25BC";
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            Content = "\u25B2";
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            Content = "\u25BC";
        }
    }
}
