/*
 * Turns the host's per-domain connection report into log entries. Connected domains are written
 * first, then failed ones. Each domain gets one entry per address, or a single placeholder entry
 * when it has no addresses. An external-process error or a released COM object ends the pass
 * silently: entries already added stay, and the caller sees no exception.
 */
using System.Net;
using System.Runtime.InteropServices;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Interop;
using Foundation.ExtProc.Hydra;

namespace Foundation.Vpn.Hydra
{
	internal static class HydraConnectionLogHelper
	{
		public static void FillConnectionLog([NotNull] MelraDor host, [NotNull] IVpnConnectionLogConsumer connectionLogConsumer)
		{
			Check.NotNull(host, nameof(host));
			Check.NotNull(connectionLogConsumer, nameof(connectionLogConsumer));
			try
			{
				var connectionInfo = host.QueryConnectionInfo();
				// ReSharper disable once PossibleNullReferenceException
				// ReSharper disable once AssignNullToNotNullAttribute
				foreach (var domainInfo in connectionInfo.Connected)
				{
					// A domain with a null or empty address list still gets one entry, using
					// IPAddress.Any, the domain error as both error and state, and detail 0.
					if (domainInfo.Addresses == null || domainInfo.Addresses.Count == 0)
					{
						connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(domainInfo.HostName, (int)domainInfo.Error, IPAddress.Any, 443, (int)domainInfo.Error, 0));
						continue;
					}
					// Per-address entries keep the domain error but take state and error detail
					// from each address, with the port fixed at 443.
					foreach (var ipConnInfo in domainInfo.Addresses)
					{
						connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(domainInfo.HostName, (int)domainInfo.Error, ipConnInfo.Address, 443, (int)ipConnInfo.State, ipConnInfo.ErrorDetail));
					}
				}
				// ReSharper disable once PossibleNullReferenceException
				// ReSharper disable once AssignNullToNotNullAttribute
				foreach (var domainInfo in connectionInfo.Failed)
				{
					if (domainInfo.Addresses == null || domainInfo.Addresses.Count == 0)
					{
						connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(domainInfo.HostName, (int)domainInfo.Error, IPAddress.Any, 443, (int)domainInfo.Error, 0));
						continue;
					}
					foreach (var ipConnInfo in domainInfo.Addresses)
					{
						connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(domainInfo.HostName, (int)domainInfo.Error, ipConnInfo.Address, 443, (int)ipConnInfo.State, ipConnInfo.ErrorDetail));
					}
				}
			}
			catch (ExtProcException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
		}
	}
}
