/*
 * Turns a zero-based onboarding page index from a binding into a relative image URI. It also acts
 * as a markup extension that returns itself, so XAML can use it inline without declaring it as a
 * resource. Only the forward conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Velbelor.Client.Interface.Converters
{
    [ValueConversion(typeof(int), typeof(Uri))]
    public sealed class OnboardingIndexToImageSourceConverter : MarkupExtension, IValueConverter
    {
        #region Public methods

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;
                // Index 0 maps to image1.png and index 2 to image3.png; negative indexes and
                // non-int values return Binding.DoNothing, which leaves the target unchanged.
                if (index >= 0)
                    return CreateImageUri(String.Format(CultureInfo.InvariantCulture, "image{0}.png", index + 1));
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private methods

        private static Uri CreateImageUri(string fileName)
        {
            // For index 0 this gives the relative URI ../Images/Onboarding/image1.png, which
            // resolves against the base of the element that uses it.
            return new Uri(String.Format(CultureInfo.InvariantCulture, "../Images/Onboarding/{0}", fileName), UriKind.Relative);
        }

        #endregion
    }
}
