/*
 * Code-behind for a WPF view whose DataContext is its view model, supplied by the Unity container.
 */
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Windows
{
    /// <summary>
    /// Interaction logic for UpdateFrameworkNagView.xaml
    /// </summary>
    public partial class UpdateFrameworkNagView
    {
        public UpdateFrameworkNagView()
        {
            InitializeComponent();
        }

	    /// <summary>
	    /// When Unity injects this property, the setter assigns DataContext; the getter's cast
	    /// throws if DataContext holds another type.
	    /// </summary>
	    [Dependency]
		internal UpdateFrameworkNagViewModel ViewModel
		{
			get { return (UpdateFrameworkNagViewModel)DataContext; }
			set { DataContext = value; }
		}
	}
}
