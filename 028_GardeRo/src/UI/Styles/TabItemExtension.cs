/*
 * Adds two attached image properties to an element, one for its selected state and one for its
 * unselected state, and both default to null. The static Get and Set pairs follow the naming the
 * XAML parser needs to set them as attributes, so a template or trigger can choose between the two
 * images.
 */
using System.Windows;
using System.Windows.Media;

namespace GardeRo.UI.Styles
{
    /// <summary>
    /// Attached Properties for setting Image Src 
    /// </summary>
    public class TabItemExtension
    {
        public static DependencyProperty ImageSourceSelectedProperty =
           DependencyProperty.RegisterAttached("ImageSourceSelected", typeof(ImageSource),
           typeof(TabItemExtension), new PropertyMetadata(null));

        public static DependencyProperty ImageSourceNotSelectedProperty =
            DependencyProperty.RegisterAttached("ImageSourceNotSelected", typeof(ImageSource),
                typeof(TabItemExtension), new PropertyMetadata(null));

        /// <summary>
        /// Returns null when nothing was set, so any consumer must cope with a missing image.
        /// </summary>
        public static ImageSource GetImageSourceSelected(DependencyObject target)
        {
            return (ImageSource)target.GetValue(ImageSourceSelectedProperty);
        }

        public static void SetImageSourceSelected(DependencyObject target, ImageSource value)
        {
            target.SetValue(ImageSourceSelectedProperty, value);
        }

        public static ImageSource GetImageSourceNotSelected(DependencyObject target)
        {
            return (ImageSource)target.GetValue(ImageSourceNotSelectedProperty);
        }

        public static void SetImageSourceNotSelected(DependencyObject target, ImageSource value)
        {
            target.SetValue(ImageSourceNotSelectedProperty, value);
        }
    }
}
