/*
 * Provides an integer spinner: a text box with up and down buttons, bounded by MinValue and
 * MaxValue. The three values are dependency properties, registered in the static constructor with
 * defaults 0, 100 and 0. Clicks on the buttons step Value by one within the bounds. The Up and
 * Down keys in the text box raise those buttons' Click events and also show the buttons as pressed
 * until the key is released. Typed and pasted text is filtered so only digit characters reach the
 * text box.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Calmedor.Common.GUI.Controls
{
    public partial class NumberUpDown : UserControl
    {
        public static readonly DependencyProperty MinValueProperty;

        public static readonly DependencyProperty MaxValueProperty;

        public static readonly DependencyProperty ValueProperty;

        public int MinValue
        {
            get
            {
                return (int)base.GetValue(NumberUpDown.MinValueProperty);
            }
            set
            {
                base.SetValue(NumberUpDown.MinValueProperty, value);
            }
        }

        public int MaxValue
        {
            get
            {
                return (int)base.GetValue(NumberUpDown.MaxValueProperty);
            }
            set
            {
                base.SetValue(NumberUpDown.MaxValueProperty, value);
            }
        }

        public int Value
        {
            get
            {
                return (int)base.GetValue(NumberUpDown.ValueProperty);
            }
            set
            {
                base.SetValue(NumberUpDown.ValueProperty, value);
            }
        }

        public NumberUpDown()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Steps up only while below MaxValue, so with MaxValue 100 a Value of 99 becomes 100 and
        /// further clicks leave it at 100.
        /// </summary>
        private void NUDButtonUP_Click(object sender, RoutedEventArgs e)
        {
            if (this.Value < this.MaxValue)
            {
                this.Value = this.Value + 1;
            }
        }

        /// <summary>
        /// Mirrors the up handler: with MinValue 0 a Value of 1 becomes 0 and stays there.
        /// </summary>
        private void NUDButtonDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.Value > this.MinValue)
            {
                this.Value = this.Value - 1;
            }
        }

        /// <summary>
        /// Space is swallowed, and keys other than Up, Down and Space pass through untouched. For
        /// Up and Down, e.Handled stays false.
        /// </summary>
        private void NUDTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (key != Key.Space)
            {
                if (key != Key.Up)
                {
                    if (key != Key.Down)
                    {
                        return;
                    }
                    // Raising Click directly runs whatever Click handlers the button has, as a
                    // mouse click would.
                    this.NUDButtonDown.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    // IsPressed has no public setter, so it is set through reflection to show the
                    // pressed look while the key is held. PreviewKeyUp clears it again.
                    typeof(RepeatButton).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.NUDButtonDown, new object[]
                    {
                        true
                    });
                    return;
                }
                else
                {
                    this.NUDButtonUP.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    typeof(RepeatButton).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.NUDButtonUP, new object[]
                    {
                        true
                    });
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releases the pressed look set in PreviewKeyDown. Other keys are ignored.
        /// </summary>
        private void NUDTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                typeof(RepeatButton).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.NUDButtonUP, new object[]
                {
                    false
                });
                return;
            }
            if (e.Key == Key.Down)
            {
                typeof(RepeatButton).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.NUDButtonDown, new object[]
                {
                    false
                });
                return;
            }
        }

        private void NUDTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejecting non-digit input blocks signs and separators, so negative numbers cannot be
            // typed.
            e.Handled = !NumberUpDown.IsDigitsOnly(e.Text);
        }

        /// <summary>
        /// Paste is allowed only for string data made entirely of digits. Any other data format is
        /// cancelled.
        /// </summary>
        private void NUDTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!NumberUpDown.IsDigitsOnly((string)e.DataObject.GetData(typeof(string))))
                {
                    e.CancelCommand();
                }
                return;
            }
            e.CancelCommand();
        }

        /// <summary>
        /// Enumerable.All returns true for an empty string. char.IsDigit accepts any Unicode
        /// decimal digit, not only ASCII 0 to 9.
        /// </summary>
        private static bool IsDigitsOnly(string text)
        {
            return text.All(new Func<char, bool>(char.IsDigit));
        }

        static NumberUpDown()
        {
            // The registered names come from nameof, so they match the CLR wrapper properties that
            // forward to GetValue and SetValue.
            NumberUpDown.MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(int), typeof(NumberUpDown), new PropertyMetadata(0));
            NumberUpDown.MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(int), typeof(NumberUpDown), new PropertyMetadata(100));
            NumberUpDown.ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumberUpDown), new PropertyMetadata(0));
        }
    }
}
