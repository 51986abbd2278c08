using System.Windows;

namespace Calmedor.Common.GUI.Helpers
{
    /// <summary>
    /// A resource that holds one bound value; DataResourceBindingExtension pushes it into a target
    /// property and again on each Changed.
    /// </summary>
    public class DataResource : Freezable
    {
        public static readonly DependencyProperty BindingTargetProperty =
            DependencyProperty.Register(nameof(BindingTarget), typeof(object), typeof(DataResource), new UIPropertyMetadata(null));

        public object BindingTarget
        {
            get => GetValue(BindingTargetProperty);
            set => SetValue(BindingTargetProperty, value);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new DataResource();
        }
    }
}
