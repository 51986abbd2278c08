/*
 * Code-behind for the main user control. It takes an injected MainViewModel as its data context,
 * and it shows notification messages from the event aggregator through the Character element.
 */
using System.Windows.Controls;
using Prism.Events;
using Unity;
using Vpn.Client.Interface.Events;
using Velbelor.Client.Interface.ViewModels;

namespace Velbelor.Client.Interface.Views
{
    public sealed partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal MainViewModel ViewModel
        {
            get
            {
                return (MainViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// The aggregator is never stored. Injecting it only subscribes the handler, and the
        /// UIThread option lets the handler touch a UI element.
        /// </summary>
        [Dependency]
        internal IEventAggregator EventAggregator
        {
            set
            {
                value.GetEvent<NotificationMessageEvent>().Subscribe(OnNotificationMessageRequested, ThreadOption.UIThread);
            }
        }

        private void OnNotificationMessageRequested(string details)
        {
            Character.Say(details);
        }
    }
}
