/*
 * Maps a bool to a grid row height: false collapses the row to zero, true sizes it to its content,
 * and binding back yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

public sealed class BooleanToRowHeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture) {
        if (!(bool)value) {
            return new GridLength(0);
        }
        return GridLength.Auto;
    }

    public object? ConvertBack(
        object value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    ) => null;
}
