/*
 * Keeps the service's current settings and backup state behind one lock, loads them from a
 * configuration store and saves them back as a single JSON envelope. SetAppDataFolder starts file
 * logging and the Sentry backup folder, then replaces both parts with what the store returns. The
 * store must be assigned before that call, because loading calls it without a null check.
 * SetSettings swaps the settings, which raises the settings-changed event, and then saves. Saving
 * does nothing while no store is set.
 */
using System;
using System.Threading;
using Calmedor.ComLib;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.Common.Sentry;
using Newtonsoft.Json;
using Backups;

namespace Calmedor.VpnLib.Settings
{
	public class Configuration
	{
		/// <summary>
		/// Root object of the stored JSON, so settings and backups are always written and read
		/// together.
		/// </summary>
		private class SettingsEnvelope
		{
			private SettingsBackup backups;

			private ServiceSettings settings;

			public SettingsEnvelope()
			{
				Settings = new ServiceSettings();
				Backups = new SettingsBackup();
			}

			[Newtonsoft.Json.JsonProperty("Backups")]
			public SettingsBackup Backups
			{
				get
				{
					return backups;
				}
				set
				{
					backups = value;
				}
			}

			[Newtonsoft.Json.JsonProperty("Settings")]
			public ServiceSettings Settings
			{
				get
				{
					return settings;
				}
				set
				{
					settings = value;
				}
			}
		}

		private string appDataFolder;

		private readonly object syncRoot;

		private ServiceSettings serviceSettings;

		private EventHandler settingsChanged;

		private TrafficMonitorParams trafficMonitorParams;

		private SettingsBackup backupState;

		private readonly NetworkAdapters networkAdapters;

		private IConfigurationStore store;

		internal Configuration()
		{
			syncRoot = new object();
			networkAdapters = new NetworkAdapters();
			SetServiceSettings(new ServiceSettings());
			SetBackupState(new SettingsBackup());
		}

		/// <summary>
		/// Lock-free subscribe: it combines the handler into the delegate it last read and
		/// publishes the result with CompareExchange. If another thread changed the field in
		/// between, CompareExchange returns that newer delegate, and the loop retries on top of it.
		/// </summary>
		internal void AddSettingsChanged(EventHandler handler)
		{
			EventHandler eventHandler = settingsChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref settingsChanged, value, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same retry loop as AddSettingsChanged. Delegate.Remove leaves the list unchanged when
		/// the handler is not in it.
		/// </summary>
		internal void RemoveSettingsChanged(EventHandler handler)
		{
			EventHandler eventHandler = settingsChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)System.Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref settingsChanged, value, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}

		public TrafficMonitorParams TrafficMonitorParams
		{
			get
			{
				return trafficMonitorParams;
			}
			set
			{
				trafficMonitorParams = value;
			}
		}

		internal ServiceSettings GetServiceSettings()
		{
			return serviceSettings;
		}

		private void SetServiceSettings(ServiceSettings settings)
		{
			// This is a reference comparison. Passing the same instance raises no event, but an
			// equal copy still replaces the settings and notifies.
			if (settings == serviceSettings)
			{
				return;
			}
			serviceSettings = settings;
			// Reading the field into a local avoids a race with a concurrent unsubscribe that sets
			// it to null. Handlers run synchronously, and under syncRoot when called from
			// SetSettings or SetAppDataFolder.
			EventHandler eventHandler = settingsChanged;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		internal SettingsBackup GetBackupState()
		{
			return backupState;
		}

		private void SetBackupState(SettingsBackup backup)
		{
			backupState = backup;
		}

		internal NetworkAdapters NetworkAdapters
		{
			get
			{
				return networkAdapters;
			}
		}

		public IPublicNetworkAdapter PublicExternAdapter
		{
			get
			{
				return NetworkAdapters.ProposedNetworkAdapter();
			}
		}

		public IConfigurationStore ConfigurationStore
		{
			get
			{
				return store;
			}
			set
			{
				store = value;
			}
		}

		public void SetAppDataFolder(string folderPath)
		{
			if (folderPath == null)
			{
				throw new ArgumentNullException("folderPath");
			}
			object obj = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(obj, ref lockTaken);
				// Repeating the current path returns early, and the finally still releases the
				// lock, so logging is not restarted and settings are not reloaded.
				if (folderPath == appDataFolder)
				{
					return;
				}
				appDataFolder = folderPath;
				if (!System.IO.Directory.Exists(folderPath))
				{
					System.IO.Directory.CreateDirectory(folderPath);
				}
				// From here on the service's log entries are written to a file in the folder.
				LoggerWorkers.GetOrAdd(() => new LoggerWorker(folderPath, "service", LogLevel.Debug)).Start();
				SentryLogger.Instance.InitBackupFolder(folderPath);
				SentryLogger.Instance.OnGetUserSettings = GetUserSettingsText;
				// Loading replaces any settings given earlier through SetSettings with the stored
				// ones, raising the changed event if the instance differs.
				SettingsEnvelope envelope = LoadEnvelope();
				SetServiceSettings(envelope.Settings);
				SetBackupState(envelope.Backups);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		public void SetSettings(ServiceSettings serviceSettings)
		{
			object obj = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(obj, ref lockTaken);
				SetServiceSettings(serviceSettings);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
			// Runs after the lock is released. SaveConfiguration takes the lock itself and
			// serializes whatever settings are current at that moment.
			SaveConfiguration();
		}

		internal void SaveConfiguration()
		{
			object obj = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(obj, ref lockTaken);
				IConfigurationStore configurationStore = ConfigurationStore;
				if (configurationStore == null)
				{
					return;
				}
				SettingsEnvelope envelope = new SettingsEnvelope
				{
					Settings = GetServiceSettings(),
					Backups = GetBackupState()
				};
				string json = JsonHelper.SerializeToString(envelope);
				configurationStore.Save(json);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		private SettingsEnvelope LoadEnvelope()
		{
			string json = ConfigurationStore.Load();
			// A null result, including JSON text that is just null, falls through to a default
			// envelope, so callers always receive non-null settings and backups.
			SettingsEnvelope result = SafeRunner.Catch<SettingsEnvelope>(() => JsonHelper.DeserializeFromString<SettingsEnvelope>(json), null);
			if (result != null)
			{
				return result;
			}
			return new SettingsEnvelope();
		}

		private string GetUserSettingsText()
		{
			// Sentry calls this to attach the raw client settings text to its reports.
			return GetServiceSettings().ClientSettings;
		}
	}
}
