/*
 * User control with no code of its own beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace GardeRo.UI.Controls
{
    /// <summary>
    /// Interaction logic for TransparencyOverlay.xaml
    /// </summary>
    public partial class TransparencyOverlay : UserControl
    {
        public TransparencyOverlay()
        {
            InitializeComponent();
        }
    }
}
