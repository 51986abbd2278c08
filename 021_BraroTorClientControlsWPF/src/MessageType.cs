/*
 * Enumerates five message kinds: info, error, warning, success, question.
 */
using System.Windows;

namespace BraroTor.Client.Controls.WPF
{
    public enum MessageType
    {
        Info,
        Error,
        Warn,
        Success,
        Question
    }
}
