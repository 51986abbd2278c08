using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SYSKIND = System.Runtime.InteropServices.ComTypes.SYSKIND;
using TYPELIBATTR = System.Runtime.InteropServices.ComTypes.TYPELIBATTR;

namespace Foundation.Common.Interop
{
    /// <summary>
    /// Type library look-ups and registrations through oleaut32.
    /// </summary>
    public static class OleAutomation
    {
        /// <summary>
        /// Returns true with the file of a registered type library of the given version, or false
        /// when that library is not registered.
        /// </summary>
        public static bool TryQueryPathOfTypeLib(Guid typeLibGuid, int majorVersion, int minorVersion, out string path)
        {
            var result = NativeMethods.QueryPathOfRegTypeLib(ref typeLibGuid, (ushort) majorVersion, (ushort) minorVersion, 0, out path);
            if (result < 0)
            {
                path = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the type library file without registering it; the result registers it for the
        /// current user on demand, so its interfaces are marshalled from the library.
        /// </summary>
        public static TypeLibMarshaller CreateTypeLibMarshaller(string typeLibraryPath)
        {
            Marshal.ThrowExceptionForHR(NativeMethods.LoadTypeLibEx(typeLibraryPath, RegKind.None, out var typeLib));

            return new TypeLibMarshaller(typeLib, typeLibraryPath);
        }

        /// <summary>
        /// The library id of a type library file, or Guid.Empty when the file can't be loaded.
        /// </summary>
        internal static Guid ReadTypeLibGuid(string typeLibraryPath)
        {
            if (NativeMethods.LoadTypeLibEx(typeLibraryPath, RegKind.None, out var typeLib) < 0)
            {
                return Guid.Empty;
            }

            try
            {
                return GetLibAttr(typeLib).guid;
            }
            finally
            {
                Marshal.ReleaseComObject(typeLib);
            }
        }

        internal static TYPELIBATTR GetLibAttr(ITypeLib typeLib)
        {
            typeLib.GetLibAttr(out var attributes);
            try
            {
                return (TYPELIBATTR) Marshal.PtrToStructure(attributes, typeof(TYPELIBATTR));
            }
            finally
            {
                typeLib.ReleaseTLibAttr(attributes);
            }
        }

        internal enum RegKind
        {
            None = 2,
        }

        internal static class NativeMethods
        {
            [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
            public static extern int QueryPathOfRegTypeLib(ref Guid guid, ushort majorVersion, ushort minorVersion, int lcid, [MarshalAs(UnmanagedType.BStr)] out string path);

            [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
            public static extern int LoadTypeLibEx(string file, RegKind regKind, out ITypeLib typeLib);

            [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
            public static extern int RegisterTypeLibForUser(ITypeLib typeLib, string fullPath, string helpDir);

            [DllImport("oleaut32.dll")]
            public static extern int UnRegisterTypeLibForUser(ref Guid libId, ushort majorVersion, ushort minorVersion, int lcid, SYSKIND sysKind);
        }
    }

    /// <summary>
    /// A loaded type library that Register makes the marshaller of its interfaces for the current
    /// user and Unregister withdraws again.
    /// </summary>
    public sealed class TypeLibMarshaller
    {
        private readonly ITypeLib _typeLib;
        private readonly string _path;

        internal TypeLibMarshaller(ITypeLib typeLib, string path)
        {
            _typeLib = typeLib;
            _path = path;
        }

        public void Register()
        {
            Marshal.ThrowExceptionForHR(OleAutomation.NativeMethods.RegisterTypeLibForUser(_typeLib, _path, null));
        }

        public void Unregister()
        {
            var attributes = OleAutomation.GetLibAttr(_typeLib);
            Marshal.ThrowExceptionForHR(OleAutomation.NativeMethods.UnRegisterTypeLibForUser(ref attributes.guid, (ushort) attributes.wMajorVerNum, (ushort) attributes.wMinorVerNum, attributes.lcid, attributes.syskind));
        }
    }
}
