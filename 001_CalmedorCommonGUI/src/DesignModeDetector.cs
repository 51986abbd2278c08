using System.ComponentModel;
using System.Windows;

namespace Calmedor.Common.GUI
{
    /// <summary>
    /// Reads the flag from a new, unattached DependencyObject, so the answer reflects the
    /// designer's default and not any particular element.
    /// </summary>
    public static class DesignModeDetector
    {
        /// <summary>
        /// Gets a value indicating whether this instance is in design mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in design mode; otherwise, <c>false</c>.
        /// </value>
        public static bool IsDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
