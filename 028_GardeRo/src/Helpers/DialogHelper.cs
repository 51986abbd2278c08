using System.Windows;

namespace GardeRo.Helpers
{
    public static class DialogHelper
    {
        /// <summary>
        /// Shows the dialog modally, over the main window while that is shown.
        /// </summary>
        public static bool? ShowDialog(Window dialog)
        {
            var owner = Global.MainWindow;
            if (owner != null && owner.IsVisible)
                dialog.Owner = owner;
            return dialog.ShowDialog();
        }
    }
}
