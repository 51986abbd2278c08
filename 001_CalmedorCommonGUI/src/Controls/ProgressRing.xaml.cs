using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calmedor.Common.GUI.Controls
{
    /// <summary>
    /// A turning ring that shows work in progress while IsActive (true by default).
    /// </summary>
    public partial class ProgressRing : UserControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, (d, args) => ((ProgressRing) d).Animate((bool) args.NewValue)));

        public ProgressRing()
        {
            InitializeComponent();
            Loaded += (sender, args) => Animate(IsActive);
        }

        public bool IsActive
        {
            set => SetValue(IsActiveProperty, value);
            get => (bool)GetValue(IsActiveProperty);
        }

        private void Animate(bool active)
        {
            Arc.Visibility = active ? Visibility.Visible : Visibility.Hidden;
            Rotation.BeginAnimation(RotateTransform.AngleProperty,
                active ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null);
        }
    }
}
