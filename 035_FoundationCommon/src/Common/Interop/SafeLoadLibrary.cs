using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Foundation.Common.Interop
{
    /// <summary>
    /// A native library loaded with LoadLibrary; disposing the handle frees it.
    /// </summary>
    public sealed class SafeLoadLibrary : SafeHandleZeroOrMinusOneIsInvalid
    {
        private const int ErrorModNotFound = 126;

        private SafeLoadLibrary()
            : base(true)
        {
        }

        /// <summary>
        /// Loads the library at <paramref name="path"/>. When it fails, the handle is invalid, or
        /// a Win32Exception is thrown if <paramref name="throwOnError"/> is set.
        /// </summary>
        public static SafeLoadLibrary LoadLibrary(string path, bool throwOnError)
        {
            // A full path to no file cannot load: that is LoadLibrary's ERROR_MOD_NOT_FOUND.
            if (Path.IsPathRooted(path) && !File.Exists(path))
            {
                if (throwOnError)
                {
                    throw new Win32Exception(ErrorModNotFound);
                }

                return new SafeLoadLibrary();
            }

            var handle = NativeMethods.LoadLibraryW(path);
            if (handle.IsInvalid && throwOnError)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return handle;
        }

        protected override bool ReleaseHandle() => NativeMethods.FreeLibrary(handle);

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern SafeLoadLibrary LoadLibraryW(string path);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FreeLibrary(IntPtr module);
        }
    }
}
