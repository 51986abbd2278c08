using System;
using System.Runtime.InteropServices;
using Foundation.Annotations;

namespace Foundation.Common.Interop
{
    /// <summary>
    /// Authenticode checks through wintrust.dll (Windows only).
    /// </summary>
    public static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// True when the file carries an embedded signature that Windows trusts.
        /// </summary>
        public static bool IsEmbeddedSignatureValid([NotNull] string path)
        {
            Check.NotEmpty(path, nameof(path));

            var fileInfo = new WinTrustFileInfo
            {
                StructSize = (uint) Marshal.SizeOf<WinTrustFileInfo>(),
                FilePath = path
            };

            var fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);

                var data = new WinTrustData
                {
                    StructSize = (uint) Marshal.SizeOf<WinTrustData>(),
                    UIChoice = 2, // WTD_UI_NONE
                    RevocationChecks = 0, // WTD_REVOKE_NONE
                    UnionChoice = 1, // WTD_CHOICE_FILE
                    FileInfo = fileInfoPointer,
                    StateAction = 0, // WTD_STATEACTION_IGNORE
                    ProvFlags = 0x00000010 // WTD_SAFER_FLAG
                };

                var action = GenericVerifyV2;
                return WinVerifyTrust(new IntPtr(-1), ref action, ref data) == 0;
            }
            finally
            {
                Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPointer);
                Marshal.FreeHGlobal(fileInfoPointer);
            }
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr window, ref Guid action, ref WinTrustData data);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            [MarshalAs(UnmanagedType.LPWStr)] public string FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public uint UIChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr FileInfo;
            public uint StateAction;
            public IntPtr StateData;
            [MarshalAs(UnmanagedType.LPWStr)] public string UrlReference;
            public uint ProvFlags;
            public uint UIContext;
            public IntPtr SignatureSettings;
        }
    }
}
