using System.Windows;
using System.Windows.Controls;

namespace JaldaLin.OnionFruit.Windows.Views.Common
{
    public partial class FrameController : UserControl
    {
        /// <summary>
        /// The dependency property behind <see cref="Tab"/> (what PostSharp's [DependencyProperty] weaves); setting it shows the tab
        /// </summary>
        public static readonly DependencyProperty TabProperty = DependencyProperty.Register(nameof(Tab), typeof(TabModel), typeof(FrameController),
            new PropertyMetadata(null, (d, e) => ((FrameController)d).Show((TabModel)e.NewValue)));

        public FrameController()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the tab's page, built on first use and then taken from the shared cache
        /// </summary>
        private void Show(TabModel tab)
        {
            Tab = tab;
            if (tab == null)
            {
                PageHost.Content = null;
                return;
            }

            if (!Windows.TryGetValue(tab.Id, out var page))
            {
                page = tab.Window();
                Windows[tab.Id] = page;
            }

            PageHost.Content = page;
        }
    }
}
