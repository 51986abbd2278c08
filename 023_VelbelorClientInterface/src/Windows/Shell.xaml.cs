/*
 * Code-behind for the main window. An injected ShellViewModel becomes its data context, and an
 * injected event aggregator lets other code hide, minimize, show or toggle the window. The window
 * subscribes to these events when it loads and unsubscribes when it closes, so the aggregator must
 * be injected before Loaded fires. Pressing the left mouse button on the window lets the user drag
 * it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Events;
using Unity;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Interface.Events.MainWindow;

namespace Velbelor.Client.Interface.Windows
{
    public sealed partial class Shell
    {
        [Dependency]
        internal ShellViewModel ViewModel
        {
            get
            {
                return (ShellViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// This is kept in a property because OnLoaded subscribes through it and OnClosed later
        /// unsubscribes through it.
        /// </summary>
        [Dependency]
        internal IEventAggregator EventAggregator { get; set; }

        public Shell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window is placed near the bottom-right of the work area, which excludes the taskbar.
        /// For example, with a work-area right edge of 1920 and a width of 300, Left is 1920 − 340
        /// = 1580.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var r = SystemParameters.WorkArea;
            Left = r.Right - (Width + 40);
            Top = r.Bottom - (Height + 20);

            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            EventAggregator.GetEvent<HideMainWindowEvent>().Subscribe(OnHideMainWindowRequested, ThreadOption.UIThread);
            EventAggregator.GetEvent<MinimizeMainWindowEvent>().Subscribe(OnMinimizeMainWindowRequested, ThreadOption.UIThread);
            EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Subscribe(OnShowAndActivateMainWindowRequested, ThreadOption.UIThread);
            EventAggregator.GetEvent<SwitchMainWindowVisibilityEvent>().Subscribe(OnSwitchMainWindowVisibilityRequested, ThreadOption.UIThread);
        }

        private void OnMinimizeMainWindowRequested()
        {
            WindowState = WindowState.Minimized;
        }

        private void OnHideMainWindowRequested()
        {
            Hide();
        }

        /// <summary>
        /// Setting Topmost and then clearing it brings the window in front of other windows without
        /// leaving it pinned above them.
        /// </summary>
        private void OnShowAndActivateMainWindowRequested()
        {
            this.Show();
            WindowState = WindowState.Normal;
            Activate();
            Topmost = true;
            Topmost = false;
        }

        private void OnSwitchMainWindowVisibilityRequested()
        {
            // The choice depends on IsVisible, so a window that is minimized but still shown gets
            // hidden rather than restored.
            if (IsVisible)
                OnHideMainWindowRequested();
            else
                OnShowAndActivateMainWindowRequested();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            UnsubscribeToEvents();
        }

        private void UnsubscribeToEvents()
        {
            EventAggregator.GetEvent<HideMainWindowEvent>().Unsubscribe(OnHideMainWindowRequested);
            EventAggregator.GetEvent<MinimizeMainWindowEvent>().Unsubscribe(OnMinimizeMainWindowRequested);
            EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Unsubscribe(OnShowAndActivateMainWindowRequested);
            EventAggregator.GetEvent<SwitchMainWindowVisibilityEvent>().Unsubscribe(OnSwitchMainWindowVisibilityRequested);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further, and DragMove then moves the
            // window until the button is released.
            e.Handled = true;
            DragMove();
        }
    }
}
