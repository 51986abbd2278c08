/*
 * Adds an extension that returns a process's full executable path by having kernel32's
 * QueryFullProcessImageName fill a StringBuilder of the given capacity, or null when that call
 * fails.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Calmedor.Common {
    public static class ProcessExtensions {
		[DllImport("kernel32.dll")]
		private static extern bool QueryFullProcessImageName([In] IntPtr hProcess, [In] uint dwFlags, [Out] StringBuilder lpExeName, [In] [Out] ref uint lpdwSize);

        public static string GetMainModuleFileName(this Process p, int capacity = 1024)
        {
			StringBuilder sb = new StringBuilder(capacity);
			uint size = (uint)(sb.Capacity + 1);

			if (QueryFullProcessImageName(p.Handle, 0, sb, ref size)) 
            {
				return sb.ToString();
			} else 
            {
				return null;
			}
		}
	}
}
