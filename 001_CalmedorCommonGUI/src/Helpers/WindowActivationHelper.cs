/*
 * Reads a non-public field of WPF Window by reflection and sets a property on its value to true;
 * it quietly does nothing if the field is missing or null.
 */
using System.Reflection;
using System.Windows;

namespace Calmedor.Common.GUI.Helpers
{
    internal static class WindowActivationHelper
    {
        public static void SetWindowFlag(this object window)
        {
            var fi = typeof(Window).GetField(HiddenStrings.Get(310), BindingFlags.Instance | BindingFlags.NonPublic);
            if(fi == null)
                return;
            var cheatEngine = fi.GetValue(window);
            if (cheatEngine == null)
                return;
            cheatEngine.GetType().InvokeMember(HiddenStrings.Get(344), BindingFlags.SetProperty, null, cheatEngine, new object[] { true });
        }
    }
}
