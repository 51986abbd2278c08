using System.Windows;
using GardeRo.ViewModel;

namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Tells the user that the server cannot be changed while connected.
    /// </summary>
    public partial class SettingLockedDialog : Window
    {
        public SettingLockedDialog()
        {
            InitializeComponent();

            DataContext = new SettingLockedDialogViewModel(this);
        }
    }
}
