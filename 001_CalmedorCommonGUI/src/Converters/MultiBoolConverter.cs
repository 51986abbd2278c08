/*
 * Combines several bound values with logical AND: the result is true only when there is at least
 * one value and every value is a bool that is true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

public class MultiBoolConverter : IMultiValueConverter
{
    public virtual object Convert(
        object[] values,
        Type targetType,
        object parameter,
        CultureInfo culture
    ) => values.Length > 0 ? values.All(
        value => value is bool ? (bool)value : false
    ) : false;

    public object[] ConvertBack(
        object value,
        Type[] targetTypes,
        object parameter,
        CultureInfo culture
    ) => throw new NotSupportedException();
}
