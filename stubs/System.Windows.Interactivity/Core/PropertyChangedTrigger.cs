// Stand-in for Blend's PropertyChangedTrigger: invokes its actions whenever the value of its
// Binding changes.
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Core
{
    public class PropertyChangedTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register(
            "Binding", typeof(object), typeof(PropertyChangedTrigger), new PropertyMetadata(OnBindingChanged));

        public object Binding
        {
            get => GetValue(BindingProperty);
            set => SetValue(BindingProperty, value);
        }

        /// <summary>
        /// Called when the binding (or, in a DataTrigger, the value compared with it) changes.
        /// </summary>
        protected virtual void EvaluateBindingChange(object args)
        {
            InvokeActions(args);
        }

        private static void OnBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((PropertyChangedTrigger)sender).EvaluateBindingChange(args);
        }
    }
}
