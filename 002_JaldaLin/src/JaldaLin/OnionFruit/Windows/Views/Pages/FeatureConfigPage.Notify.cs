using System.ComponentModel;
using System.Windows.Controls;

namespace JaldaLin.OnionFruit.Windows.Views.Pages
{
    /// <summary>
    /// Change notification for the page's binding properties (woven by PropertyChanged.Fody)
    /// </summary>
    public partial class FeatureConfigPage : Page, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
