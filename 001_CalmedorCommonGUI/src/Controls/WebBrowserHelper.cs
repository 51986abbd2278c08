using System.Reflection;
using System.Windows.Controls;

namespace Calmedor.Common.GUI.Controls
{
    public static class WebBrowserHelper
    {
        /// <summary>
        /// Script errors of the shown pages are not put up as dialogs: after each navigation the
        /// browser's ActiveX object is set Silent.
        /// </summary>
        public static void Configure(WebBrowser browser)
        {
            browser.Navigated += (sender, args) =>
            {
                var activeX = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(browser);
                activeX?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { true });
            };
        }
    }
}
