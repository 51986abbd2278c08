/*
 * Holds the backup part of the saved settings: a collection of profile records and a
 * route-deletion settings object. Json.NET writes and reads both under fixed names, and the
 * constructor fills each with an empty instance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using App.Routing;
using App.Profiles;
namespace Backups
{
	internal class SettingsBackup
	{
		private IReadOnlyCollection<ProfileRecord> networkAdaptersBackup;

		private RouteDeletionSettings lanneTecBackup;

		/// <summary>
		/// JsonProperty lets Json.NET include these internal properties, which it would otherwise
		/// skip as non-public.
		/// </summary>
		[JsonProperty("NetworkAdaptersBackup")]
		internal IReadOnlyCollection<ProfileRecord> NetworkAdaptersBackup
		{
			get
			{
				return networkAdaptersBackup;
			}
			set
			{
				networkAdaptersBackup = value;
			}
		}

		[JsonProperty("LanneTecBackup")]
		internal RouteDeletionSettings LanneTecBackup
		{
			get
			{
				return lanneTecBackup;
			}
			set
			{
				lanneTecBackup = value;
			}
		}

		public SettingsBackup()
		{
			// With these defaults, a JSON document that lacks either key still yields non-null
			// members after deserialization.
			NetworkAdaptersBackup = new List<ProfileRecord>();
			LanneTecBackup = new RouteDeletionSettings();
		}
	}
}
