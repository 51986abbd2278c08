/*
 * Returns a shallow copy of the bound values array, packing several bindings into one object; the
 * copy is a new array whose elements are the same objects.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

public class ObjectsToArrayConverter : IMultiValueConverter
{
    public object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture) {
        return values.Clone();
    }

    public object[] ConvertBack(
        object? value,
        Type[] targetTypes,
        object? parameter,
        CultureInfo culture
    ) => throw new NotSupportedException();
}
