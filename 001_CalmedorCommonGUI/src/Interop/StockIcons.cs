using System;
using System.Runtime.InteropServices;

namespace Calmedor.Common.GUI.Interop
{
    public abstract class StockIconTypes
    {
        /// <summary>The shell's stock icon ids (SHSTOCKICONID) that SystemImages shows.</summary>
        public enum StockIconId : uint
        {
            Help = 23,
            Shield = 77,
            Warning = 78,
            Info = 79,
            Error = 80
        }
    }

    public abstract class IconOptions
    {
        /// <summary>What SHGetStockIconInfo returns (SHGSI flags): an icon handle, large or small.</summary>
        [Flags]
        public enum IconFlags : uint
        {
            LargeIcon = 0x0,
            SmallIcon = 0x1,
            Icon = 0x100
        }
    }

    public abstract class NativeStructs
    {
        /// <summary>SHSTOCKICONINFO: filled in by SHGetStockIconInfo.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct StockIconInfo
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysImageIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }
    }
}
