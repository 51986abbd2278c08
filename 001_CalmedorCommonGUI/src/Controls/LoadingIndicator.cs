/*
 * Shows or hides a loading indicator from one bool IsActive property, which sets PG.IsActive and
 * the control's own visibility together.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmedor.Common.GUI.Controls
{
    public partial class LoadingIndicator : UserControl
    {
        /// <summary>
        /// The callback runs only when the value changes, so it does not run for the default false.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(LoadingIndicator), new PropertyMetadata(false, (d, args) => ((LoadingIndicator) d).SetWaitingState((bool) args.NewValue)));

        public LoadingIndicator()
        {
            InitializeComponent();
        }

        public bool IsActive
        {
            set => SetValue(IsActiveProperty, value);
            get => (bool)GetValue(IsActiveProperty);
        }

        private void SetWaitingState(bool isLoading)
        {
            PG.IsActive = isLoading;
            // Collapsed, rather than Hidden, means an inactive indicator takes up no layout space.
            Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
