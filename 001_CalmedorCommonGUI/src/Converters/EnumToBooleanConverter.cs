/*
 * Drives radio-style bools from an enum: Convert tests the bound value against the parameter, and
 * ConvertBack returns the parameter when checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture
    ) {
        if (value == null) {
            return false;
        }

        // On a miss the parameter is converted to the value's enum type, by name if it is a
        // string, else numerically, so XAML strings can match.
        if (!value.Equals(parameter)) {
            if (parameter == null) {
                return false;
            }
            return value.Equals(
                parameter is string name
                    ? Enum.Parse(value.GetType(), name)
                    : Enum.ToObject(value.GetType(), parameter)
            );
        }
        return true;
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture
    ) {
        if (value != null) {
            if (!value.Equals(true)) {
                // Unchecking leaves the source alone.
                return Binding.DoNothing;
            }
            return parameter;
        }
        return false;
    }
}
