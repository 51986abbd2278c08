/*
 * Gathers connection logs in the background. The constructor starts one task that fills the log
 * three times and then completes the consumer. Disposal cancels that task and awaits it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Interop;

namespace Foundation.Vpn.Hydra
{
	internal sealed class HydraFinalConnectionLogCollector : IAsyncDisposable
	{
		private static readonly TimeSpan HydraSucceededDelay = TimeSpan.FromSeconds(5);
		private static readonly TimeSpan HydraFailedDelay = TimeSpan.FromSeconds(30);
		private readonly Task _task;
		private readonly CancellationTokenSource _cancellationTokenSource;

		public HydraFinalConnectionLogCollector([NotNull] ExtProc.Hydra.MelraDor host, [NotNull] IVpnConnectionLogConsumer connectionLogConsumer)
		{
			Check.NotNull(host, nameof(host));
			Check.NotNull(connectionLogConsumer, nameof(connectionLogConsumer));
			_cancellationTokenSource = new CancellationTokenSource();
			// The task starts at construction, so logging begins immediately with no separate
			// start call.
			_task = Task.Run(() => GatherInfoAsync(host, connectionLogConsumer, _cancellationTokenSource.Token));
		}

		private static async Task GatherInfoAsync(
			[NotNull] ExtProc.Hydra.MelraDor host,
			[NotNull] IVpnConnectionLogConsumer connectionLogConsumer,
			CancellationToken token)
		{
			// Exceptions of the listed types, including any thrown by Complete, end the task
			// quietly, so awaiting it in DisposeAsync does not rethrow them.
			try
			{
				// Samples are taken at 0 s, 5 s and 35 s. Cancelling during either delay skips the
				// remaining samples but still reaches Complete below.
				HydraConnectionLogHelper.FillConnectionLog(host, connectionLogConsumer);
				try
				{
					await Task.Delay(HydraSucceededDelay, token).ConfigureAwait(continueOnCapturedContext: false);
					HydraConnectionLogHelper.FillConnectionLog(host, connectionLogConsumer);
					await Task.Delay(HydraFailedDelay, token).ConfigureAwait(continueOnCapturedContext: false);
					HydraConnectionLogHelper.FillConnectionLog(host, connectionLogConsumer);
				}
				catch (OperationCanceledException)
				{
				}
				connectionLogConsumer.Complete();
			}
			catch (OperationCanceledException)
			{
			}
			catch (ExtProcException)
			{
			}
			catch (VpnException)
			{
			}
		}

		public async ValueTask DisposeAsync()
		{
			// Cancelling first ends the delays early. The task is then awaited before the token
			// source it still reads is disposed.
			_cancellationTokenSource.Cancel();
			await _task.ConfigureAwait(continueOnCapturedContext: false);
			Dispose();
		}

		public void Dispose()
		{
			_cancellationTokenSource.Dispose();
		}
	}
}
