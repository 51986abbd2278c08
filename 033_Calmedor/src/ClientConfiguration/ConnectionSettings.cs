namespace ClientConfiguration
{
	using Calmedor.ComLib;
	using System.Net;

	/// <summary>
	/// Plain property bag with no validation in any setter, so any reference property may hold
	/// null.
	/// </summary>
	class ConnectionSettings
	{
		public string Endpoint { get; set; }

		public string DisplayName { get; set; }

		public string Hostname { get; set; }

		public NetworkCredential Credential { get; set; }

		public string AccessToken { get; set; }

		public IPAddress[] DnsServers { get; set; }

		public IPAddress[] ExcludedAddresses { get; set; }

		public SplitTunnelMode TunnelRouting { get; set; }
	}
}
