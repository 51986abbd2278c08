/*
 * Shows a bitmap in grayscale by wrapping it in a FormatConvertedBitmap; non-bitmap values give
 * null and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calmedor.Common.GUI.Converters;

public class GrayScaleImageConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object? parameter,
        CultureInfo culture) {
        var bitmapSource = value as BitmapSource;
        if (bitmapSource == null) {
            return null;
        }

        // A gray float format needs no palette, so null is passed along with a zero alpha
        // threshold.
        return new FormatConvertedBitmap(
            bitmapSource,
            PixelFormats.Gray32Float,
            null,
            0);
    }

    public object? ConvertBack(
        object value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    ) => throw new NotSupportedException();
}
