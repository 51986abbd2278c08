/*
 * Firewall hooks that permit or forbid a single socket, and permit a network adapter or a process
 * path, each of the latter returning a disposable handle.
 */
using System;
using Foundation.Common.Networking;
using JetBrains.Annotations;

namespace Foundation.Vpn.Hydra
{
	internal interface IHydraConsumeFirewallRules
	{
		void PermitSocket([NotNull] SocketInfo socketInfo);

		void ForbidSocket([NotNull] SocketInfo socketInfo);

		[NotNull]
		IDisposable PermitNetworkAdapter(NetworkInterfaceIndex networkAdapterIndex);

		[NotNull]
		IDisposable PermitProcess([NotNull] String path);
	}
}
