using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Foundation.Common.Interop
{
    /// <summary>
    /// A Windows activation context made from a manifest file; Activate makes it current on the
    /// calling thread until the result is disposed (on that thread).
    /// </summary>
    public sealed class ActCtx
    {
        private readonly IntPtr _handle;

        public ActCtx(string manifestPath)
        {
            var context = new ACTCTX { cbSize = Marshal.SizeOf(typeof(ACTCTX)), lpSource = manifestPath };
            _handle = NativeMethods.CreateActCtx(ref context);
            if (_handle == new IntPtr(-1))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public IDisposable Activate()
        {
            if (!NativeMethods.ActivateActCtx(_handle, out var cookie))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new Activation(cookie);
        }

        private sealed class Activation : IDisposable
        {
            private IntPtr _cookie;

            public Activation(IntPtr cookie)
            {
                _cookie = cookie;
            }

            public void Dispose()
            {
                if (_cookie != IntPtr.Zero)
                {
                    NativeMethods.DeactivateActCtx(0, _cookie);
                    _cookie = IntPtr.Zero;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ACTCTX
        {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public string lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr CreateActCtx(ref ACTCTX actctx);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool DeactivateActCtx(int dwFlags, IntPtr lpCookie);
        }
    }
}
