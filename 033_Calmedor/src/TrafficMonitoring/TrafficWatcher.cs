/*
 * Samples a traffic counter's inbound and outbound totals at a fixed interval on a long-running
 * task and raises TrafficUpdated with each interval's growth and a running total. Start launches
 * TaskRunner.Run, which calls Monitor and raises Stopped when Monitor returns. Monitor and
 * TryReadTotals share one cancellation token, so Dispose ends the loop at its next wait or retry.
 */
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TrafficMonitoring
{
	internal class TrafficWatcher : IDisposable
	{
		public event EventHandler<TrafficInfo> TrafficUpdated;

		public event EventHandler Stopped;

		private TrafficWatcher(TrafficCounter counter, TrafficMonitorParams parameters)
		{
			this.logger = LoggerFactory.Get(StringTable.ResourceStrings.GetString(10280));
			this.cancellation = new CancellationTokenSource();
			this.counter = counter;
			TrafficInfo info = new TrafficInfo();
			info.CurrentTrafficIn = parameters.CurrentTrafficIn;
			this.baseline = info;
			this.interval = parameters.Interval;
		}

		/// <summary>
		/// Both arguments are cast from object, so a wrong type throws InvalidCastException before
		/// any task starts. Monitoring runs until the returned watcher is disposed.
		/// </summary>
		public static TrafficWatcher Start(object counter, object parameters, out Task task)
		{
			TrafficWatcher.TaskRunner runner = new TrafficWatcher.TaskRunner();
			if (counter == null)
			{
				throw new ArgumentNullException(StringTable.ResourceStrings.GetString(10312));
			}
			if (parameters == null)
			{
				throw new ArgumentNullException(StringTable.ResourceStrings.GetString(10330));
			}
			runner.watcher = new TrafficWatcher((TrafficCounter)counter, (TrafficMonitorParams)parameters);
			TrafficMonitorParams monitorParams = (TrafficMonitorParams)parameters;
			runner.watcher.logger.Debug(string.Format(StringTable.ResourceStrings.GetString(10338), monitorParams.Interval, monitorParams.CurrentTrafficIn));
			task = Task.Factory.StartNew(new Action(runner.Run), TaskCreationOptions.LongRunning);
			// Logs a fault from the task in the background without blocking the caller.
			task.ContinueWith(new Action<Task>(runner.LogTaskFault));
			return runner.watcher;
		}

		/// <summary>
		/// Returns false only when cancellation is requested before a read succeeds. An exception
		/// from the counter is swallowed, and the read is retried after waiting up to 200 ms.
		/// </summary>
		private bool TryReadTotals(CancellationToken token, out TrafficWatcher.TrafficTotals totals)
		{
			TrafficWatcher.CancellationWaiter waiter = new TrafficWatcher.CancellationWaiter();
			waiter.token = token;
			while (!waiter.token.IsCancellationRequested)
			{
				try
				{
					TrafficWatcher.TrafficTotals read = default(TrafficWatcher.TrafficTotals);
					read.SetTotalIn((ulong)this.counter.GetTotalIn());
					read.SetTotalOut((ulong)this.counter.GetTotalOut());
					totals = read;
					return true;
				}
				catch (Exception)
				{
					SafeRunner.Catch<bool>(new Func<bool>(waiter.WaitBriefly), false);
				}
			}
			totals = default(TrafficWatcher.TrafficTotals);
			return false;
		}

		private void Monitor()
		{
			CancellationToken token;
			// If the source is already disposed, reading Token throws, and monitoring ends without
			// starting.
			try
			{
				token = this.cancellation.Token;
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			if (token.IsCancellationRequested)
			{
				return;
			}
			TrafficInfo start = this.baseline;
			TrafficWatcher.TrafficTotals totals;
			if (!this.TryReadTotals(token, out totals))
			{
				return;
			}
			// The first read becomes the zero point, so traffic counted before Start is not
			// reported as added.
			start.AddedTrafficSinceLastUpdateIn = totals.TotalIn();
			start.AddedTrafficSinceLastUpdateOut = totals.TotalOut();
			ulong previousIn = 0UL;
			ulong previousOut = 0UL;
			while (!token.IsCancellationRequested)
			{
				try
				{
					// Waits one interval but wakes early when Dispose cancels the token.
					token.WaitHandle.WaitOne(this.interval);
					if (token.IsCancellationRequested)
					{
						return;
					}
				}
				catch (Exception)
				{
					return;
				}
				TrafficInfo info = new TrafficInfo();
				if (!this.TryReadTotals(token, out totals))
				{
					return;
				}
				ulong totalIn = totals.TotalIn();
				ulong totalOut = totals.TotalOut();
				// Example: a first read of 1000 and then 1500 gives 500 added and previousIn 500.
				// A later 1800 gives 300 added and previousIn 800. CurrentTrafficIn is previousIn
				// plus the starting value.
				info.AddedTrafficSinceLastUpdateIn = totalIn - start.AddedTrafficSinceLastUpdateIn - previousIn;
				info.AddedTrafficSinceLastUpdateOut = totalOut - start.AddedTrafficSinceLastUpdateOut - previousOut;
				previousIn = totalIn - start.AddedTrafficSinceLastUpdateIn;
				previousOut = totalOut - start.AddedTrafficSinceLastUpdateOut;
				info.CurrentTrafficIn = previousIn + start.CurrentTrafficIn;
				info.CurrentTrafficOut = previousOut + start.CurrentTrafficOut;
				// Copying the handler first keeps a subscriber that unsubscribes between the check
				// and the call from causing a null call. Handlers run on the monitoring task.
				EventHandler<TrafficInfo> trafficUpdated = this.TrafficUpdated;
				if (trafficUpdated != null)
				{
					trafficUpdated(this, info);
				}
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			try
			{
				// Cancelling wakes Monitor so the task ends and Stopped is raised. On a second
				// Dispose, Cancel throws ObjectDisposedException, which is ignored.
				this.cancellation.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
			this.cancellation.Dispose();
		}

		private readonly ILogger logger;

		private readonly TrafficCounter counter;

		private readonly TrafficInfo baseline;

		private readonly int interval;

		private readonly CancellationTokenSource cancellation;

		private struct TrafficTotals
		{
			public ulong TotalIn()
			{
				return this.totalIn;
			}

			public void SetTotalIn(ulong value)
			{
				this.totalIn = value;
			}

			public ulong TotalOut()
			{
				return this.totalOut;
			}

			public void SetTotalOut(ulong value)
			{
				this.totalOut = value;
			}

			private ulong totalIn;

			private ulong totalOut;
		}

		private sealed class TaskRunner
		{
			internal void Run()
			{
				this.watcher.Monitor();
				// Raised once, when monitoring has ended.
				EventHandler stopped = this.watcher.Stopped;
				if (stopped != null)
				{
					stopped(this.watcher, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Runs however Run finished, but logs only a fault, using its innermost exception.
			/// </summary>
			internal void LogTaskFault(Task task)
			{
				if (task.IsFaulted)
				{
					this.watcher.logger.ErrorWithSentry(StringTable.ResourceStrings.GetString(28034), task.Exception.GetBaseException(), null, null);
				}
			}

			public TrafficWatcher watcher;
		}

		private sealed class CancellationWaiter
		{
			internal bool WaitBriefly()
			{
				return this.token.WaitHandle.WaitOne(200);
			}

			public CancellationToken token;
		}
	}
}
