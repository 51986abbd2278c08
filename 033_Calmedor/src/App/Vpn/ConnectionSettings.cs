/*
 * Holds the settings for one VPN connection as plain mutable properties. Each property reads and
 * writes its own private field with no validation, conversion or change notification, so callers
 * can fill it in and read it back in any order.
 */
using System.Net;
using System.Net.NetworkInformation;
using Calmedor.ComLib;

namespace App.Vpn
{
    internal class ConnectionSettings
    {
        private string login;
        private IPAddress ip;
        private VpnProtocol protocol;
        /// <summary>
        /// Both address arrays stay null until assigned. The getters return the stored array
        /// itself, so later edits to its elements show up here.
        /// </summary>
        private IPAddress[] allowedRemoteIPs = null;
        private IPAddress[] appsIPs = null;
        private SplitTunnelMode splitTunnelMode;
        /// <summary>
        /// Stays null until Ikev2Settings is set, and nothing here ties it to Protocol.
        /// </summary>
        private IKEv2Configuration ikev2ProtocolConfiguration = null;
        private bool redirectGateway;

        public string ServerName
        {
            get { return login; }
            set { login = value; }
        }

        public IPAddress LocalAddress
        {
            get { return ip; }
            set { ip = value; }
        }

        public VpnProtocol Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        public IPAddress[] DnsServers
        {
            get { return allowedRemoteIPs; }
            set { allowedRemoteIPs = value; }
        }

        public IPAddress[] RouteAddresses
        {
            get { return appsIPs; }
            set { appsIPs = value; }
        }

        public SplitTunnelMode SplitTunnel
        {
            get { return splitTunnelMode; }
            set { splitTunnelMode = value; }
        }

        public IKEv2Configuration Ikev2Settings
        {
            get { return ikev2ProtocolConfiguration; }
            set { ikev2ProtocolConfiguration = value; }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool AutoConnect
        {
            get { return redirectGateway; }
            set { redirectGateway = value; }
        }
    }
}
