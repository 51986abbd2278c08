/*
 * Wraps two Windows API calls: the shell stock-icon lookup and the thread execution state that
 * keeps the system from sleeping. PreventSleep and AllowSleep are meant as a pair.
 */
using System.Runtime.InteropServices;

namespace Calmedor.Common.GUI.Interop
{
    /// <summary>P/Invoke helper methods.</summary>
    public abstract class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("Shell32.dll")]
        internal static extern int SHGetStockIconInfo(StockIconTypes.StockIconId p0, IconOptions.IconFlags p1, ref NativeStructs.StockIconInfo p2);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

        public static void PreventSleep()
        {
            // The continuous flag keeps the system-required request in force after this call
            // returns, until the next call changes it.
            SetThreadExecutionState(
               ExecutionState.EsContinuous |
               ExecutionState.EsSystemRequired);
        }

        public static void AllowSleep()
        {
            // Sending only the continuous flag clears the system-required request that
            // PreventSleep set, so the system may sleep again.
            SetThreadExecutionState(ExecutionState.EsContinuous);
        }
    }
}
