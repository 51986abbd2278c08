/*
 * Holds the list of routes to delete, read and written through Newtonsoft.Json.
 */
using System.Collections.Generic;
using static NativeInterop.IpHelperApi;
using Newtonsoft.Json;

namespace App.Routing
{
	internal class RouteDeletionSettings
	{
		private List<RouteEntry> routesToDelete;

        public RouteDeletionSettings()
		{
			// Starting with an empty list keeps the property non-null when nothing is deserialized
			// into it.
			RoutesToDelete = new List<RouteEntry>();
		}

		[JsonProperty("RoutesToDelete")]
		public List<RouteEntry> RoutesToDelete
		{
			get
			{
				return routesToDelete;
			}
			set
			{
				routesToDelete = value;
			}
		}
	}
}
