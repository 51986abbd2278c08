/*
 * Two-value enum that picks left or right placement, stored as 0 and 1.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Calmedor.Common.GUI.Controls.Quicoly
{
    public enum IconPlacement
    {
        Left = 0,
        
        Right = 1
    }
}
