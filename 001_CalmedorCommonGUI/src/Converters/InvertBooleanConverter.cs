/*
 * Negates a bool in both directions, so binding back restores the original; the value must be a
 * bool, as the cast throws otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

[ValueConversion(typeof(bool), typeof(bool))]
public class InvertBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return !(bool)value;
    }
}
