// Stand-in for Blend's DataTrigger: invokes its actions when its Binding equals Value; evaluated
// whenever the binding or the value changes while the trigger is attached.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Microsoft.Expression.Interactivity.Core
{
    public class DataTrigger : PropertyChangedTrigger
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(DataTrigger), new PropertyMetadata(OnConditionChanged));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void EvaluateBindingChange(object args)
        {
            if (AssociatedObject != null && Compare(Binding, Value))
            {
                InvokeActions(args);
            }
        }

        private static void OnConditionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((DataTrigger)sender).EvaluateBindingChange(args);
        }

        /// <summary>
        /// The value (a string when written in XAML) is first converted to the binding's type.
        /// </summary>
        private static bool Compare(object left, object right)
        {
            if (left != null && right != null && !left.GetType().IsInstanceOfType(right))
            {
                var converter = TypeDescriptor.GetConverter(left.GetType());
                if (converter.CanConvertFrom(right.GetType()))
                {
                    try
                    {
                        right = converter.ConvertFrom(null, CultureInfo.InvariantCulture, right);
                    }
                    catch (Exception e) when (e is FormatException || e is NotSupportedException || e.InnerException is FormatException)
                    {
                        // Left as it is: the values then compare as unequal.
                    }
                }
            }

            return Equals(left, right);
        }
    }
}
