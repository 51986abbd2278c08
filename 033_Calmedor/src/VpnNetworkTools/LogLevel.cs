using System;

namespace VpnNetworkTools
{
    /// <summary>
    /// The adapter bindings the adapter tool acts on, one run per flag set.
    /// </summary>
    [Flags]
    internal enum LogLevel
    {
        None = 0,
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
        All = Trace | Debug | Info | Warn | Error
    }
}
