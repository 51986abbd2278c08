/*
 * Chains converters held as list items, passing the bound value through each in list order, every
 * output feeding the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Calmedor.Common.GUI.Converters;

public class ValueConverterGroup :
    List<IValueConverter>,
    IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture
    ) {
        // An empty group returns the value unchanged; all converters get the same targetType and
        // parameter.
        return this.Aggregate<IValueConverter, object>(
            value,
            (current, converter) => converter.Convert(current, targetType, parameter, culture)
        );
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture
    ) => throw new NotSupportedException();
}
