using System.ComponentModel;
using System.Windows.Controls;

namespace JaldaLin.OnionFruit.Windows.Views.Pages
{
    /// <summary>
    /// Change notification for the page's binding properties (woven by PropertyChanged.Fody)
    /// </summary>
    public partial class DnsConfigPage : Page, INotifyPropertyChanged
    {
        public DnsConfigPage()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
