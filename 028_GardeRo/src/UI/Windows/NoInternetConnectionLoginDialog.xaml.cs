using System.Windows;

namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Tells the user that the login could not reach the provider's server.
    /// </summary>
    public partial class NoInternetConnectionLoginDialog : Window
    {
        public NoInternetConnectionLoginDialog()
        {
            InitializeComponent();
        }
    }
}
