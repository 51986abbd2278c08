/*
 * Exposes Windows shell stock icons as WPF Image elements. SystemImages holds one static
 * SystemImage per icon, and each of these stores only an icon id until a size is requested. On
 * first request, SHGetStockIconInfo returns an icon handle. That handle becomes a GDI+ bitmap, is
 * encoded as PNG into memory, and is decoded as a WPF BitmapImage.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace Calmedor.Common.GUI.Interop
{
    public abstract class SystemImages
    {
        /// <summary>
        /// These static fields cost no native call at type initialisation; the shell is queried
        /// only when Small or Large is first read.
        /// </summary>
        public static readonly SystemImage Shield = new SystemImage(StockIconTypes.StockIconId.Shield);
        public static readonly SystemImage Error = new SystemImage(StockIconTypes.StockIconId.Error);
        public static readonly SystemImage Warning = new SystemImage(StockIconTypes.StockIconId.Warning);
        public static readonly SystemImage Info = new SystemImage(StockIconTypes.StockIconId.Info);
        public static readonly SystemImage Help = new SystemImage(StockIconTypes.StockIconId.Help);
    }

    /// <summary>
    /// Wraps one stock shell icon. Each size is built on first access and then cached, and every
    /// caller gets a new Image that shares the cached source.
    /// </summary>
    public class SystemImage
    {
        private readonly StockIconTypes.StockIconId _id;
        private Image _small;
        private Image _large;

        internal SystemImage(StockIconTypes.StockIconId id)
        {
            _id = id;
        }

        public Image Small
        {
            get
            {
                if (_small == null)
                {
                    _small = CreateImage(_id, IconOptions.IconFlags.Icon | IconOptions.IconFlags.SmallIcon);
                }
                // A WPF element can have only one parent. Handing out a fresh Image lets the same
                // icon appear in several places at once.
                return new Image { Source = _small.Source };
            }
        }

        public Image Large
        {
            get
            {
                if (_large == null)
                {
                    _large = CreateImage(_id, IconOptions.IconFlags.Icon | IconOptions.IconFlags.LargeIcon);
                }
                return new Image { Source = _large.Source };
            }
        }

        private static Image CreateImage(StockIconTypes.StockIconId id, IconOptions.IconFlags iconFlags)
        {
            NativeStructs.StockIconInfo iconInfo = new NativeStructs.StockIconInfo();
            // cbSize must hold the structure's size before the call, because the shell API checks
            // it to recognise the structure layout.
            iconInfo.cbSize = (uint)Marshal.SizeOf(iconInfo);

            NativeMethods.SHGetStockIconInfo(id, iconFlags, ref iconInfo);

            Bitmap iconBitmap = Bitmap.FromHicon(iconInfo.hIcon);
            iconBitmap.MakeTransparent();
            return new Image
            {
                Source = CreateBitmapImageFromBitmap(iconBitmap, System.Drawing.Imaging.ImageFormat.Png)
            };
        }

        private static BitmapImage CreateBitmapImageFromBitmap(System.Drawing.Image bitmap, System.Drawing.Imaging.ImageFormat format)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, format);
                // Save leaves the stream positioned at its end; without rewinding, BitmapImage
                // would read no data.
                memoryStream.Position = 0;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = memoryStream;
                // OnLoad makes EndInit read the whole stream at once, so the image stays usable
                // after the using block disposes the MemoryStream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
        }
    }
}
