using System;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Local COM type for the Windows Script Host shortcut; only these members are declared, so it
    /// is called through IDispatch and the DispIds must match the real interface.
    /// </summary>
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("FullName")]
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        string Description { [DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1001)] set; }

        string TargetPath { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1005)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1005)] set; }

        [DispId(2001)]
        void Save();
    }
}
