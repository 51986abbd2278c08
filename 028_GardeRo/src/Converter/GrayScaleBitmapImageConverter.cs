using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GardeRo.Converter
{
    /// <summary>
    /// Greys an image (the flags of servers the account may not use); no image stays none.
    /// </summary>
    public class GrayScaleBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var source = value as BitmapSource;
            if (source == null)
                return null;
            return new FormatConvertedBitmap(source, PixelFormats.Gray8, null, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
