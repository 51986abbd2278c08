/*
 * Turns a Uri, a System.Drawing Icon or a System.Drawing Bitmap into a WPF image source, trying
 * them in that order; any other value gives null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Calmedor.Common.GUI.Converters;

public class WpfBitmapConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture) {
        var uri = value as Uri;
        if (uri != null) {
            return new BitmapImage(uri);
        }

        var stream = new MemoryStream();
        var icon = value as Icon;
        if (icon != null) {
            icon.Save(stream);
            // The stream must be rewound after saving, or the decoder would start reading at its
            // end.
            stream.Seek(0, SeekOrigin.Begin);
            return BitmapFrame.Create(stream);
        }

        var bitmap = value as Bitmap;
        if (bitmap == null) {
            return null;
        }

        // Re-encoded as PNG for the WPF decoder; StreamSource may only be set between BeginInit
        // and EndInit.
        bitmap.Save(stream, ImageFormat.Png);
        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        stream.Seek(0, SeekOrigin.Begin);
        bitmapImage.StreamSource = stream;
        bitmapImage.EndInit();
        return bitmapImage;
    }

    public object? ConvertBack(
        object value,
        Type targetType,
        object? parameter,
        System.Globalization.CultureInfo culture
    ) => throw new NotSupportedException();
}
