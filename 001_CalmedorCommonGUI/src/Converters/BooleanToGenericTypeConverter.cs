/*
 * Maps a bool to one of two values of type T, held in the True and False dependency properties so
 * XAML can set or bind them; subclasses fix T.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Calmedor.Common.GUI.Converters
{
    public abstract class BooleanToGenericTypeConverter<T> : DependencyObject, IValueConverter
    {
        #region Dependency Properties

        /// <summary>
        /// Both values default to default(T), which is null for reference types, until they are
        /// set.
        /// </summary>
        public static readonly DependencyProperty TrueProperty =
        DependencyProperty.Register("True", typeof(T), typeof(BooleanToGenericTypeConverter<T>), new PropertyMetadata(default(T)));

        public static readonly DependencyProperty FalseProperty =
        DependencyProperty.Register("False", typeof(T), typeof(BooleanToGenericTypeConverter<T>), new PropertyMetadata(default(T)));
        #endregion
        #region Public Properties

        public T True
        {
            get { return (T)GetValue(TrueProperty); }
            set { SetValue(TrueProperty, value); }
        }

        public T False
        {
            get { return (T)GetValue(FalseProperty); }
            set { SetValue(FalseProperty, value); }
        }
        #endregion
        #region Method Impl

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true selects True. Null, false or a non-bool such as the string "True"
            // all yield False.
            if ((value is bool) && ((bool)value))
                return True;

            return False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, so a TwoWay binding fails when it tries to write back.
            throw new NotSupportedException();
        }
        #endregion
    }
}
