// Stand-in for DotRas: the members Calmedor.VpnLib uses beyond vpnlib's: an entry's IPv6 DNS servers
// and framing protocol (kept in its RASENTRY), the phonebook of a connection, the connection a
// watcher reports gone, and whether a collection is being filled.
using System.Net;

namespace DotRas
{
    public enum RasFramingProtocol
    {
        Ppp = 1,
        Slip = 2
    }

    public partial class RasEntry
    {
        public IPAddress IPv6DnsAddress
        {
            get { return ToAddress6(_native.ipv6DnsAddress); }
            set { _native.ipv6DnsAddress = ToNative6(value); }
        }

        public IPAddress IPv6DnsAddressAlt
        {
            get { return ToAddress6(_native.ipv6DnsAddressAlt); }
            set { _native.ipv6DnsAddressAlt = ToNative6(value); }
        }

        public RasFramingProtocol FramingProtocol
        {
            get { return (RasFramingProtocol)_native.framingProtocol; }
            set { _native.framingProtocol = (int)value; }
        }

        private static IPAddress ToAddress6(NativeMethods.RASIPV6ADDR address)
        {
            return address.addr == null ? IPAddress.IPv6Any : new IPAddress(address.addr);
        }

        private static NativeMethods.RASIPV6ADDR ToNative6(IPAddress address)
        {
            return new NativeMethods.RASIPV6ADDR { addr = (address ?? IPAddress.IPv6Any).GetAddressBytes() };
        }
    }

    public partial class RasCollection<TItem>
    {
        /// <summary>
        /// True while the collection is filled from the phonebook file.
        /// </summary>
        public bool IsInitializing
        {
            get { return Initializing; }
        }
    }

    public partial class RasConnectionEventArgs
    {
        /// <summary>
        /// The connection that went away.
        /// </summary>
        public RasConnection Connection { get; internal set; }
    }

    public partial class RasConnection
    {
        /// <summary>
        /// The phonebook file of the entry this connection was dialed with; null when the
        /// connection is gone.
        /// </summary>
        public string PhoneBookPath
        {
            get
            {
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.RASCONN));
                int cb = size, count = 0;
                var connections = new NativeMethods.RASCONN[1];
                connections[0].size = size;
                int result = NativeMethods.RasEnumConnections(connections, ref cb, ref count);
                if (result == NativeMethods.ERROR_BUFFER_TOO_SMALL)
                {
                    connections = new NativeMethods.RASCONN[cb / size];
                    connections[0].size = size;
                    result = NativeMethods.RasEnumConnections(connections, ref cb, ref count);
                }
                NativeMethods.Check(result);
                for (int i = 0; i < count; i++)
                {
                    if (connections[i].handle == Handle.Value)
                        return connections[i].phoneBook;
                }
                return null;
            }
        }
    }
}
