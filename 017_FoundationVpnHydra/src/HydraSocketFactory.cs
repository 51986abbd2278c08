/*
 * Implements ISocketFactory by handing socket creation and release to a HydraMelraDor host. Any
 * ExtProcException from the host is logged before it propagates, so callers still see the failure.
 */
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Common.Interop;
using Foundation.Networking.Sockets;
using Foundation.Vpn;
using JetBrains.Annotations;
using NLog;
using HydraMelraDor = Foundation.ExtProc.Hydra.MelraDor;

namespace Foundation.Vpn.Hydra
{
	internal sealed class HydraSocketFactory : ISocketFactory
	{
		[NotNull]
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		[NotNull]
		private readonly HydraMelraDor _host;

		public HydraSocketFactory([NotNull] HydraMelraDor host)
		{
			Check.NotNull(host, nameof(host));
			_host = host;
		}

		public Socket CreateSocket()
		{
			try
			{
				return _host.CreateProtectedSocket();
			}
			catch (ExtProcException e)
			{
				Logger.Error(e, "Failed to {0}", nameof(CreateSocket));
				// A bare throw keeps the original stack trace, so the log entry is added alongside
				// the failure rather than replacing it.
				throw;
			}
		}

		public void DestroySocket(Socket socket)
		{
			try
			{
				_host.ReleaseProtectedSocket(socket);
			}
			catch (ExtProcException e)
			{
				Logger.Error(e, "Failed to {0}", nameof(DestroySocket));
				throw;
			}
		}
	}
}
