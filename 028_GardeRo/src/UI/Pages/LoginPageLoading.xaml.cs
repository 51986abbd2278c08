/*
 * Code-behind for a loading-state login view that only builds its XAML-defined visual tree; it
 * sets no data context, so its bindings inherit one from the parent element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for LoginPageLoading.xaml
    /// </summary>
    public partial class LoginPageLoading : UserControl
    {
        public LoginPageLoading()
        {
            InitializeComponent();
            
        }
    }
}
