/*
 * A modal message box window. Its visible buttons and icon are picked in the constructor from the
 * WPF MessageBoxButton and MessageBoxImage enums, and its text and button captions are dependency
 * properties that markup can bind. A button click records a MessageBoxResult and sets
 * DialogResult, which ends ShowDialog, so ShowDialogResult returns the recorded choice. A
 * window-procedure hook is attached once the native window exists and removed on closing. Each
 * time the window receives WM_SHOWWINDOW, the hook greys the Close command of its system menu.
 */
#pragma warning disable 1591

namespace Calmedor.Common.GUI.Dialogs
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// These are registered without metadata, so the strings start as null and
        /// YesButtonElevated starts as false.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(MessageBoxWindow));
        public static readonly DependencyProperty OKButtonTextProperty = DependencyProperty.Register(nameof(OKButtonText), typeof(string), typeof(MessageBoxWindow));
        public static readonly DependencyProperty YesButtonTextProperty = DependencyProperty.Register(nameof(YesButtonText), typeof(string), typeof(MessageBoxWindow));
        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register(nameof(CancelButtonText), typeof(string), typeof(MessageBoxWindow));
        public static readonly DependencyProperty NoButtonTextProperty = DependencyProperty.Register(nameof(NoButtonText), typeof(string), typeof(MessageBoxWindow));
        public static readonly DependencyProperty YesButtonElevatedProperty = DependencyProperty.Register(nameof(YesButtonElevated), typeof(bool), typeof(MessageBoxWindow));

        /// <summary>
        /// Flags for EnableMenuItem. MF_BYCOMMAND marks the item argument as a command ID, and
        /// MF_GRAYED disables the item and draws it greyed.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        /// <summary>
        /// The system-menu command ID of Close.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;

        /// <summary>
        /// Sent to a window when it is about to be shown or hidden.
        /// </summary>
        private const int WM_SHOWWINDOW = 0x18;

        /// <summary>
        /// Stays MessageBoxResult.None unless a button handler runs before the dialog ends.
        /// </summary>
        private MessageBoxResult result;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        public MessageBoxWindow(MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage? image = null)
        {
            // Must run first, because the helpers below use the named elements (btnOK, img and so
            // on) that it creates.
            InitializeComponent();

            this.SetVisibleButtons(buttons);
            this.SetImageBoxContent(image);
        }

        private void SetImageBoxContent(MessageBoxImage? image)
        {
            // With no image the img element keeps its markup state.
            if (image == null)
            {
                return;
            }
            System.Drawing.Icon icon;
            switch (image)
            {
                // Hand and Stop share Error's value, Exclamation shares Warning's and Asterisk
                // shares Information's. Only None or an undefined value reaches default, which
                // still shows the information icon.
                case MessageBoxImage.Information:
                    icon = SystemIcons.Information;
                    break;
                case MessageBoxImage.Error:
                    icon = SystemIcons.Error;
                    break;
                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Warning:
                    icon = SystemIcons.Warning;
                    break;
                default:
                    icon = SystemIcons.Information;
                    break;
            }

            // The GDI icon is turned into a WPF ImageSource through its handle; see ToImageSource.
            this.img.Source = MessageBoxWindow.ToImageSource(icon);
            this.img.Visibility = Visibility.Visible;
        }

        private void SetVisibleButtons(MessageBoxButton buttons)
        {
            // Each case sets all four buttons. IsDefault makes Enter click that button and
            // IsCancel makes Escape click it, so in YesNo Escape answers No. A value outside these
            // four cases leaves the buttons as the markup declares them.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    {
                        this.btnOK.Visibility = Visibility.Visible;
                        this.btnOK.IsDefault = true;
                        this.btnOK.Focus();
                        this.btnYes.Visibility = Visibility.Collapsed;
                        this.btnNo.Visibility = Visibility.Collapsed;
                        this.btnCancel.Visibility = Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.OKCancel:
                    {
                        this.btnOK.Visibility = Visibility.Visible;
                        this.btnOK.IsDefault = true;
                        this.btnOK.Focus();
                        this.btnYes.Visibility = Visibility.Collapsed;
                        this.btnNo.Visibility = Visibility.Collapsed;
                        this.btnCancel.Visibility = Visibility.Visible;
                        this.btnCancel.IsCancel = true;
                        break;
                    }
                case MessageBoxButton.YesNoCancel:
                    {
                        this.btnOK.Visibility = Visibility.Collapsed;
                        this.btnYes.Visibility = Visibility.Visible;
                        this.btnYes.IsDefault = true;
                        this.btnYes.Focus();
                        this.btnNo.Visibility = Visibility.Visible;
                        this.btnCancel.Visibility = Visibility.Visible;
                        this.btnCancel.IsCancel = true;
                        break;
                    }
                case MessageBoxButton.YesNo:
                    {
                        this.btnOK.Visibility = Visibility.Collapsed;
                        this.btnYes.Visibility = Visibility.Visible;
                        this.btnYes.IsDefault = true;
                        this.btnYes.Focus();
                        this.btnNo.Visibility = Visibility.Visible;
                        this.btnNo.IsCancel = true;
                        this.btnCancel.Visibility = Visibility.Collapsed;
                        break;
                    }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the window closes. Its bool? result is ignored in favour of the
        /// MessageBoxResult recorded by CloseWindow.
        /// </summary>
        public MessageBoxResult ShowDialogResult()
        {
            this.ShowDialog();

            return this.Result;
        }
        /// <summary>
        /// Only CloseWindow writes this, through the private setter.
        /// </summary>
        public MessageBoxResult Result
        {
            get { return this.result; }
            private set
            {
                this.result = value;
            }
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }
        public string OKButtonText
        {
            get { return (string)this.GetValue(OKButtonTextProperty); }
            set { this.SetValue(OKButtonTextProperty, value); }
        }
        public string YesButtonText
        {
            get { return (string)this.GetValue(YesButtonTextProperty); }
            set { this.SetValue(YesButtonTextProperty, value); }
        }
        public string CancelButtonText
        {
            get { return (string)this.GetValue(CancelButtonTextProperty); }
            set { this.SetValue(CancelButtonTextProperty, value); }
        }
        public string NoButtonText
        {
            get { return (string)this.GetValue(NoButtonTextProperty); }
            set { this.SetValue(NoButtonTextProperty, value); }
        }
        public bool YesButtonElevated
        {
            get { return (bool)this.GetValue(YesButtonElevatedProperty); }
            set { this.SetValue(YesButtonElevatedProperty, value); }
        }


        /// <summary>
        /// Throws InvalidCastException if the argument is not a System.Drawing.Icon.
        /// Int32Rect.Empty takes the whole icon.
        /// </summary>
        internal static System.Windows.Media.ImageSource ToImageSource(object icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(((Icon)icon).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        /// <summary>
        /// Yes and OK give DialogResult true, while No and Cancel give false.
        /// </summary>
        void OnButtonClickYes(object sender, RoutedEventArgs e)
        {
            this.CloseWindow(MessageBoxResult.Yes, true);
        }
        void OnButtonClickNo(object sender, RoutedEventArgs e)
        {
            this.CloseWindow(MessageBoxResult.No, false);
        }
        void OnButtonClickOK(object sender, RoutedEventArgs e)
        {
            this.CloseWindow(MessageBoxResult.OK, true);
        }
        void OnButtonClickCancel(object sender, RoutedEventArgs e)
        {
            this.CloseWindow(MessageBoxResult.Cancel, false);
        }
        void CloseWindow(MessageBoxResult messageBoxResult, bool dialogResult)
        {
            // Result is assigned before DialogResult, because setting DialogResult on a window
            // opened with ShowDialog closes it and lets ShowDialog return. On a window opened with
            // Show, setting it throws InvalidOperationException.
            this.Result = messageBoxResult;
            this.DialogResult = dialogResult;
        }

        private void messageBox_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point at which the native HwndSource exists, so the
            // hook can be attached here. If there is no HwndSource the window runs without the
            // hook.
            if (!(PresentationSource.FromVisual(this) is HwndSource hwndSource))
            {
                return;
            }
            hwndSource.AddHook(new HwndSourceHook(MessageBoxWindow.WndProc));
        }

        private void messageBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!(PresentationSource.FromVisual(this) is HwndSource hwndSource))
            {
                return;
            }
            // A new delegate for the same static method is equal to the one added, so RemoveHook
            // finds and removes that one.
            hwndSource.RemoveHook(new HwndSourceHook(MessageBoxWindow.WndProc));
        }

        /// <summary>
        /// Static and stateless, so it acts on whatever window handle it is given. It never sets
        /// handled and returns zero, so WPF still processes every message normally.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SHOWWINDOW:
                    // With bRevert false, GetSystemMenu returns the window's own modifiable copy
                    // of the system menu.
                    var systemMenu = GetSystemMenu(hwnd, false);
                    if (systemMenu != IntPtr.Zero)
                    {
                        // This runs on every WM_SHOWWINDOW, so the Close command is greyed again
                        // each time the window is shown or hidden.
                        EnableMenuItem(systemMenu, SC_CLOSE, MF_BYCOMMAND | MF_GRAYED);
                    }
                    break;
            }

            return IntPtr.Zero;
        }
    }
}
