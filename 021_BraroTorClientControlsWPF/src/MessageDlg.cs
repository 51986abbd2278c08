using System;
using System.Windows;
using Calmedor.Common.GUI.Dialogs;

namespace BraroTor.Client.Controls.WPF
{
    /// <summary>
    /// The clients' modal message boxes, shown with the common message box window on the UI
    /// thread, over the given window or else the main window.
    /// </summary>
    public static class MessageDlg
    {
        public static Window DefaultMainWindow { get; set; }

        /// <summary>
        /// Yes/No; true for Yes.
        /// </summary>
        public static bool Question(string text, string title, Window owner = null)
        {
            return Show(text, title, MessageType.Question, owner);
        }

        public static void Error(string text, string title, Window owner = null)
        {
            Show(text, title, MessageType.Error, owner);
        }

        public static void Warn(string text, string title, Window owner = null)
        {
            Show(text, title, MessageType.Warn, owner);
        }

        public static void Success(string text, string title, Window owner = null)
        {
            Show(text, title, MessageType.Success, owner);
        }

        private static bool Show(string text, string title, MessageType type, Window owner)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new MessageBoxWindow(type == MessageType.Question ? MessageBoxButton.YesNo : MessageBoxButton.OK, GetImage(type))
                {
                    Title = title,
                    Text = text,
                    OKButtonText = "OK",
                    YesButtonText = "Yes",
                    NoButtonText = "No"
                };
                // Only a shown window can own a dialog (the tray client's main window may be hidden).
                var parent = owner ?? DefaultMainWindow;
                if (parent != null && parent.IsVisible)
                    dlg.Owner = parent;
                var result = dlg.ShowDialogResult();
                return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
            });
        }

        private static MessageBoxImage GetImage(MessageType type)
        {
            switch (type)
            {
                case MessageType.Error:
                    return MessageBoxImage.Error;
                case MessageType.Warn:
                    return MessageBoxImage.Warning;
                case MessageType.Question:
                    return MessageBoxImage.Question;
                default:
                    return MessageBoxImage.Information;
            }
        }
    }
}
