/*
 * One-way binding converter that turns System.Drawing icons and bitmaps into WPF image sources. It
 * saves them to a memory stream and decodes them from there. Any other value becomes null, and
 * converting back throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace BraroTor.Client.Controls.WPF
{
    public class WPFBitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MemoryStream stm = new MemoryStream();

            if (value is System.Drawing.Icon)
            {
                System.Drawing.Icon icnIcon = (System.Drawing.Icon)value;
                icnIcon.Save(stm);
                // Rewinds after saving; otherwise decoding would start at the end of the stream.
                stm.Seek(0, SeekOrigin.Begin);
                return BitmapFrame.Create(stm);
            } 
            else if (value is System.Drawing.Bitmap)
            {
                System.Drawing.Bitmap bmpImage = (System.Drawing.Bitmap) value;
                // PNG keeps the bitmap's transparency.
                bmpImage.Save(stm, System.Drawing.Imaging.ImageFormat.Png);
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // The stream must sit at its start before EndInit decodes it.
                stm.Seek(0, SeekOrigin.Begin);
                result.StreamSource = stm;
                result.EndInit();
                return result;
            } 
            else
            {
                // Any other type, including a null value, yields no image.
                return null;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
