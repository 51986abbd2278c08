using System.Net;
using Calmedor.VpnLib;
using Calmedor.VpnLib.Settings;

namespace ConnectionModel
{
    /// <summary>
    /// What a tunnel client reads from the connection that owns it.
    /// </summary>
    internal interface ConnectionInfo
    {
        LanneTec LanneTec { get; }

        NetworkAdapters NetworkAdapters { get; }

        IPAddress RemoteAddress { get; }
    }
}
