/*
 * WPF one-way value converter that upper-cases the first character of a bound string; converting
 * back always throws, so it suits only one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Text;

namespace Calmedor.Common.GUI.Helpers
{
    public class CapitalizeFirstLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // The as cast turns any non-string value into null, which comes back as null instead
            // of raising an exception.
            return StringCapitalizer.FirstCharToUpper(value as string);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
