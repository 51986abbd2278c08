using System.Windows.Controls;

namespace GardeRo.UI.Controls
{
    /// <summary>
    /// The login page's busy image: an image element; the loading page sets no picture of its own.
    /// </summary>
    public class GifImage : Image
    {
    }
}
