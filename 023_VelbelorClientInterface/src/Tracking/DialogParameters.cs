namespace Velbelor.Client.Interface.Tracking
{
    /// <summary>
    /// Navigation parameter keys of the account dialogs.
    /// </summary>
    internal static class DialogParameters
    {
        /// <summary>
        /// The clicked control's action, the dialog's tracking notes.
        /// </summary>
        public const string Action = "Notes";
    }
}
