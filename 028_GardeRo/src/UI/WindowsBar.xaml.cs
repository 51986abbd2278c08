/*
 * Window bar control that gets its own new view model instance, unlike the pages bound to shared
 * singletons, so each bar has separate state.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Point = System.Drawing.Point;
using GardeRo.ViewModel;

namespace GardeRo.UI
{
    /// <summary>
    /// Interaction logic for WindowsBar.xaml
    /// </summary>
    public partial class WindowsBar : UserControl
    {
        public WindowsBar()
        {
            InitializeComponent();

            DataContext = new WindowsBarViewModel();
        }
    }
}
