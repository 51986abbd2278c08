/*
 * Declares attached properties that let XAML put an image, its width and height, and a hover
 * foreground brush on any element, where a style or template can then read them. Each property is
 * registered on this class and paired with static Get and Set accessors whose names match the
 * registered name, which is how the XAML parser finds them. When nothing is set, the image and
 * brush fall back to null and both sizes fall back to 0.
 */
using System.Data;
using System.Windows;
using System.Windows.Media;

namespace GardeRo.UI.Styles
{
    /// <summary>
    /// Attached Properties for setting Image Src 
    /// </summary>
    public class FlatImageButtonExtension
    {
        public static DependencyProperty ImageSourceProperty =
           DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource),
           typeof(FlatImageButtonExtension), new PropertyMetadata(null));

        /// <summary>
        /// Typed int with a boxed int default of 0, so the getter's unboxing cast always finds an
        /// int, and SetValue rejects values of any other type.
        /// </summary>
        public static DependencyProperty ImageWidthProperty =
            DependencyProperty.RegisterAttached("ImageWidth", typeof (int),
                typeof (FlatImageButtonExtension), new PropertyMetadata(0));

        public static DependencyProperty ImageHeightProperty =
            DependencyProperty.RegisterAttached("ImageHeight", typeof (int),
                typeof (FlatImageButtonExtension), new PropertyMetadata(0));

        /// <summary>
        /// Holds a Brush rather than a Color, so it can be assigned straight to a Foreground
        /// property.
        /// </summary>
        public static DependencyProperty ForegroundHoverColorProperty =
            DependencyProperty.RegisterAttached("ForegroundHoverColor", typeof (Brush),
                typeof (FlatImageButtonExtension), new PropertyMetadata(null));

        public static ImageSource GetImageSource(DependencyObject target)
        {
            return (ImageSource)target.GetValue(ImageSourceProperty);
        }

        public static void SetImageSource(DependencyObject target, ImageSource value)
        {
            target.SetValue(ImageSourceProperty, value);
        }

        public static int GetImageWidth(DependencyObject target)
        {
            return (int) target.GetValue(ImageWidthProperty);
        }

        public static void SetImageWidth(DependencyObject target, int value)
        {
            target.SetValue(ImageWidthProperty, value);
        }

        public static int GetImageHeight(DependencyObject target)
        {
            return (int)target.GetValue(ImageHeightProperty);
        }

        public static void SetImageHeight(DependencyObject target, int value)
        {
            target.SetValue(ImageHeightProperty, value);
        }

        public static Brush GetForegroundHoverColor(DependencyObject target)
        {
            return (Brush)target.GetValue(ForegroundHoverColorProperty);
        }

        public static void SetForegroundHoverColor(DependencyObject target, Brush value)
        {
            target.SetValue(ForegroundHoverColorProperty, value);
        }
    }
}
