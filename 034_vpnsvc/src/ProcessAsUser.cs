using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace vpnsvc
{
    /// <summary>
    /// Launches a command line in the active console user's session from a service, using a primary
    /// token duplicated from that user's explorer process.
    /// </summary>
    internal static class ProcessAsUser
    {
        #region Interop stuff

        private const Int16 SW_SHOW = 5;
        private const UInt32 TOKEN_QUERY = 0x0008;
        private const UInt32 TOKEN_DUPLICATE = 0x0002;
        private const UInt32 TOKEN_ASSIGN_PRIMARY = 0x0001;
        private const Int32 STARTF_USESHOWWINDOW = 0x00000001;
        private const Int32 STARTF_FORCEONFEEDBACK = 0x00000040;
        private const UInt32 CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public UInt32 dwProcessId;
            public UInt32 dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public UInt32 nLength;
            public IntPtr lpSecurityDescriptor;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean bInheritHandle;
        }

        /// <summary>
        /// Field order and types must match the native STARTUPINFO layout, since cb is set from
        /// Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct STARTUPINFO
        {
            public UInt32 cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public UInt32 dwX;
            public UInt32 dwY;
            public UInt32 dwXSize;
            public UInt32 dwYSize;
            public UInt32 dwXCountChars;
            public UInt32 dwYCountChars;
            public UInt32 dwFillAttribute;
            public UInt32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Marshal.SizeOf of this struct is used as the stride when walking the native session
        /// array, so any field change shifts every entry after the first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String WinStationName;
            public ConnectionState State;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean CreateProcessAsUser(
            IntPtr hToken,
            String lpApplicationName,
            String lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            Boolean bInheritHandles,
            UInt32 dwCreationFlags,
            IntPtr lpEnvironment,
            String lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean DuplicateTokenEx(
            IntPtr hExistingToken,
            UInt32 dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            Int32 ImpersonationLevel,
            Int32 dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean OpenProcessToken(
            IntPtr ProcessHandle,
            UInt32 DesiredAccess,
            ref IntPtr TokenHandle);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern Boolean CreateEnvironmentBlock(
            ref IntPtr lpEnvironment,
            IntPtr hToken,
            Boolean bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern Boolean DestroyEnvironmentBlock(
            IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(
            IntPtr hObject);

        /// <summary>
        /// CharSet.Auto must agree with the LPTStr marshalling of WinStationName, or names come
        /// back garbled.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Int32 WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 version,
            ref IntPtr sessionInfo,
            ref Int32 count);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(
            IntPtr memory);

        private enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        private enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        private enum ConnectionState
        {
            Active,
            Connected,
            ConnectQuery,
            Shadowing,
            Disconnected,
            Idle,
            Listening,
            Reset,
            Down,
            Initializing,
        }
        #endregion

        /// <summary>
        /// Returns -1 when no active session or no explorer process is found; otherwise the new
        /// process id, which is 0 if CreateProcessAsUser failed.
        /// </summary>
        public static int Launch(string appCmdLine)
        {
            using (UserToken impToken = GetUserToken())
            {
                if (impToken.IsZero)
                    return -1;

                // Get the user's environment block
                var asyncDesktop = GetEnvironmentBlock(impToken.Handle);

                int processid = LaunchProcessAsUser(appCmdLine, impToken.Handle, asyncDesktop);

                // The block must be freed with DestroyEnvironmentBlock, not CloseHandle; the token
                // itself is closed when the using block disposes it.
                if (asyncDesktop != IntPtr.Zero)
                    DestroyEnvironmentBlock(asyncDesktop);

                return processid;
            }
        }

        private static int LaunchProcessAsUser(string cmdLine, IntPtr token, IntPtr envBlock)
        {
            var pi = new PROCESS_INFORMATION();
            var saProcess = new SECURITY_ATTRIBUTES();
            var saThread = new SECURITY_ATTRIBUTES();
            saProcess.nLength = (uint)Marshal.SizeOf(saProcess);
            saThread.nLength = (uint)Marshal.SizeOf(saThread);

            var si = new STARTUPINFO();
            si.cb = (uint)Marshal.SizeOf(si);
            // Without naming the interactive desktop the process would start on the service's own
            // non-visible desktop.
            si.lpDesktop = @"WinSta0\Default";
            si.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;
            si.wShowWindow = SW_SHOW;

            var result = CreateProcessAsUser(token,
                                             null,
                                             cmdLine,
                                             ref saProcess,
                                             ref saThread,
                                             false,
                                             CREATE_UNICODE_ENVIRONMENT,
                                             envBlock,
                                             null,
                                             ref si,
                                             out pi);

            if (!result)
            {
                int err = Marshal.GetLastWin32Error();
                string msg = String.Format("CreateProcessAsUser Error: {0}", err);
                Debug.WriteLine(msg);
            }

            // On failure pi is left zeroed, so callers see 0, not -1.
            return (int)pi.dwProcessId;
        }

        /// <summary>
        /// Picks the first session whose state is Active; with several active sessions, enumeration
        /// order decides which user is chosen. Returns UserToken.Zero on any miss, and the caller
        /// owns and must dispose the result.
        /// </summary>
        public static UserToken GetUserToken()
        {
            int sessionId = EnumerateSessions().Where(x => x.State == ConnectionState.Active).Select(e => e.SessionID).DefaultIfEmpty(-1).First();
            
            // No active sessions? Return empty token
            if (sessionId == -1)
            {
                return UserToken.Zero;
            }

            // The user's explorer process is the token source; until explorer has started in that
            // session, this returns Zero even though a session is active.
            var userProcess = Process.GetProcessesByName("explorer").FirstOrDefault(proc => proc.SessionId == sessionId);

            // Didn't find any processes? Return empty token
            if (userProcess == null)
            {
                return UserToken.Zero;
            }

            // Otherwise return token from that process
            return GetPrimaryToken(userProcess);
        }

        private static UserToken GetPrimaryToken(Process p)
        {
            IntPtr processHandle = IntPtr.Zero;
            IntPtr token = IntPtr.Zero;

            // Only TOKEN_DUPLICATE is needed on the source token, since it is used just to make a
            // copy.
            bool opened = OpenProcessToken(p.Handle, 
                                           TOKEN_DUPLICATE,
                                           ref processHandle);
            if (opened)
            {
                var sa = new SECURITY_ATTRIBUTES();

                sa.nLength = (uint) Marshal.SizeOf(sa);

                // A primary token is required by CreateProcessAsUser; the rights requested are
                // what that call and CreateEnvironmentBlock need.
                opened = DuplicateTokenEx(processHandle, 
                                          TOKEN_ASSIGN_PRIMARY | TOKEN_DUPLICATE | TOKEN_QUERY, 
                                          ref sa, 
                                          (int) SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
                                          (int) TOKEN_TYPE.TokenPrimary, 
                                          ref token);

                // The source token handle is closed here in every branch; only the duplicate is
                // handed back.
                CloseHandle(processHandle);

                if (!opened)
                {
                    string s = String.Format("DuplicateTokenEx Error: {0}", Marshal.GetLastWin32Error());
                    Debug.WriteLine(s);
                }
                
            }
            else
            {
                string msg = String.Format("OpenProcessToken Error: {0}", Marshal.GetLastWin32Error());
                Debug.WriteLine(msg);
            }

            // If either call failed, token is still IntPtr.Zero, so the caller sees IsZero.
            return new UserToken(token);
        }

        private static IntPtr GetEnvironmentBlock(IntPtr token)
        {
            var envBlock = IntPtr.Zero;
            var result = CreateEnvironmentBlock(ref envBlock, token, false);
            if (!result)
            {
                string s = String.Format("CreateEnvironmentBlock Error: {0}", Marshal.GetLastWin32Error());
                Debug.WriteLine(s);
            }

            return envBlock;
        }

        /// <summary>
        /// Lazy iterator: the native buffer is freed only when enumeration ends or is disposed, so
        /// callers must finish or dispose it. A zero return from WTSEnumerateSessions yields an
        /// empty sequence.
        /// </summary>
        private static IEnumerable<WTS_SESSION_INFO> EnumerateSessions()
        {
            var pSessionInfo = IntPtr.Zero;
            var count = 0;
            var si = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
            var retval = WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref pSessionInfo, ref count);
            var data_offset = pSessionInfo.ToInt64();

            if (retval != 0)
            {
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        var dataPtr = (IntPtr)data_offset;
                        WTS_SESSION_INFO wts;
                        try
                        {
                            wts = (WTS_SESSION_INFO)Marshal.PtrToStructure(dataPtr, typeof(WTS_SESSION_INFO));
                            // Advance by the managed struct size; for example with 3 sessions of
                            // 24 bytes each, the entries start at offsets 0, 24 and 48.
                            data_offset += si;
                        }
                        //mostly to address 32-bit vs. 64-bit environments - but may indicate other structural layout errors
                        catch (Exception)
                        {
                            // Stops at the first entry that fails to marshal and yields only the
                            // sessions before it.
                            break;
                        }

                        yield return wts;
                    }
                }
                finally
                {
                    WTSFreeMemory(pSessionInfo);
                }
            }
        }
    }
}
