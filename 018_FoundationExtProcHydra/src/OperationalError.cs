using System;

namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Explicit error codes: 180–186 general, 190–197 off-net, and 0x1001 upward (4097+) for errors
    /// raised on this side, such as COM failures.
    /// </summary>
    public enum OperationalError
    {
        /// <summary>No error</summary>
        [Obsolete("Not supported.")]
        None = 0,

        /// <summary>configuration bundle error</summary>
        Config = 180,

        /// <summary>fatal error</summary>
        Broken = 181,

        /// <summary>connection error</summary>
        Connect = 182,

        /// <summary>VPN internal error</summary>
        Internal = 183,

        /// <summary>server authentication error</summary>
        ServerAuth = 184,

        /// <summary>communication error</summary>
        CannotSend = 185,

        /// <summary>client system time is wrong</summary>
        TimeSkew = 186,

        /// <summary>off-net error switching server</summary>
        DcnSrvSwitch = 190,

        /// <summary>off-net error user exceeded bandwidth</summary>
        DcnBlockedBw = 191,

        /// <summary>off-net error user is excessive user</summary>
        DcnBlockedAbuse = 192,

        /// <summary>off-net error malware found</summary>
        DcnBlockedMalware = 193,

        /// <summary>off-net error user blocked for other reason</summary>
        DcnBlockedMisc = 194,

        /// <summary>off-net error user requested</summary>
        DcnReqByCliapp = 195,

        /// <summary>off-net error authentication error</summary>
        DcnBlockedAuth = 196,

        /// <summary>off-net error server full</summary>
        DcnSrvFull = 197,

        /// <summary>invalid state transition error</summary>
        InvalidState = 0x1001,

        /// <summary>access denied error</summary>
        AccessDenied = 0x1002,

        /// <summary>Caused by a COM exception</summary>
        ComException = 0x1003,

        /// <summary>Caused by a invalid cast com exception</summary>
        ComInvalidCastException = 0x1004,
    }
}
