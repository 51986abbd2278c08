/*
 * Maps a bool to a Visibility, treating any non-bool value as false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

public sealed class BooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture) {
        var isTrue = false;
        if (value is bool) {
            isTrue = (bool)value;
        }

        var falseValue = Visibility.Collapsed;
        // A true bool parameter picks Hidden, which keeps the element's layout space, instead of
        // Collapsed, which frees it.
        if (parameter is bool && (bool)parameter) {
            falseValue = Visibility.Hidden;
        }

        if (!isTrue) {
            return falseValue;
        }

        return Visibility.Visible;
    }

    public object? ConvertBack(
        object value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    ) {
        // Only Visible converts back to true; Hidden, Collapsed and non-Visibility values all give
        // false, whatever the parameter.
        var trueValue = Visibility.Visible;
        return value is Visibility visibility && visibility == trueValue;
    }
}
