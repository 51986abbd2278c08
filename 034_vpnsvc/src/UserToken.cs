using System;
using System.Runtime.InteropServices;

namespace vpnsvc
{
    /// <summary>
    /// Owns a token handle and closes it on Dispose; Zero stands for "no token" and disposing it
    /// does nothing.
    /// </summary>
    internal class UserToken : IDisposable
    {
        #region Interop stuff


        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean CloseHandle(IntPtr hObject);

        #endregion

        public static UserToken Zero
        {
            get { return new UserToken(IntPtr.Zero); }
        }

        public UserToken(IntPtr handle)
        {
            this.Handle = handle;
        }

        private IntPtr _handle;

        public IntPtr Handle
        {
            get { return _handle; }
            private set { _handle = value; }
        }

        public bool IsZero
        {
            get { return Handle == IntPtr.Zero; }
        }

        public void Dispose()
        {
            if (!IsZero)
                CloseHandle(Handle);
        }
    }
}
