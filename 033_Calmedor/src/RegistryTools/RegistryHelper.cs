using System;
using System.Linq;
using Microsoft.Win32;
using Routing;

namespace RegistryTools;

internal abstract class RegistryHelper
{
		private static readonly object SyncRoot = new object();

		public static void SyncRegistryMarker(bool remove)
		{
			RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringTable.ResourceStrings.GetString(25086), writable: true);
			try
			{
				if (registryKey == null)
				{
					throw new Exception(StringTable.ResourceStrings.GetString(25170));
				}
				// The lock only serialises callers in this process; the existence check and delete
				// are not atomic against other processes.
				lock (SyncRoot)
				{
					if (remove)
					{
						if (System.Linq.Enumerable.Contains(registryKey.GetSubKeyNames(), StringTable.ResourceStrings.GetString(25268)))
						{
							registryKey.DeleteSubKey(StringTable.ResourceStrings.GetString(25268));
						}
					}
					else
					{
						registryKey.CreateSubKey(StringTable.ResourceStrings.GetString(25268));
					}
				}
			}
			finally
			{
				if (registryKey != null)
				{
					registryKey.Dispose();
				}
			}
		}

		public static void WriteRegistryValue(object interfaceId, object values, RouteFlags family)
		{
			using RegistryKey registryKey = GetRegistryKey(interfaceId, family, writable: true);
			// An empty or null-containing collection is written as an empty string, which
			// ReadTokens then returns as an empty array.
			string s = ((!Calmedor.Common.CollectionExtensions.IsEmptyOrWithNulls((System.Collections.Generic.ICollection<string>)values)) ? string.Join(StringTable.ResourceStrings.GetString(9360), (string[])values) : "");
			registryKey.SetValue(StringTable.ResourceStrings.GetString(25310), s, RegistryValueKind.String);
		}

		public static string[] ReadRegistryTokens(object interfaceId, RouteFlags family)
		{
			return ReadTokens(interfaceId, family, StringTable.ResourceStrings.GetString(25310));
		}

		public static string[] ReadRegistryTokensFromKey(object interfaceId, RouteFlags family)
		{
			return ReadTokens(interfaceId, family, StringTable.ResourceStrings.GetString(25334));
		}

		private static string[] ReadTokens(object interfaceId, RouteFlags family, string valueName)
		{
			string text;
			using (RegistryKey registryKey = GetRegistryKey(interfaceId, family, writable: false))
			{
				// A missing key gives null, a missing value gives an empty string; both end as an
				// empty array.
				text = ((registryKey != null) ? ((string)registryKey.GetValue(valueName, "")) : null);
			}
			if (!string.IsNullOrWhiteSpace(text))
			{
				// A value holding "a, b" yields an empty token between the comma and the space;
				// empty entries are not removed.
				return text.Split(' ', ',');
			}
			return new string[0];
		}

		public static void DeleteMatchingUninstallKeys(object displayName)
		{
			RegistryView[] array = new RegistryView[2]
			{
				RegistryView.Registry32,
				RegistryView.Registry64
			};
			for (int i = 0; i < array.Length; i++)
			{
				RegistryView view = array[i];
				try
				{
					// Each view is tried separately, so a failure in the 32-bit view does not stop
					// the 64-bit pass.
					using (RegistryKey registryKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, view))
					using (RegistryKey uninstallKey = registryKey.OpenSubKey(StringTable.ResourceStrings.GetString(25366), writable: true))
					{
						if (uninstallKey == null)
						{
							continue;
						}
						string[] subKeyNames = uninstallKey.GetSubKeyNames();
						foreach (string subKeyName in subKeyNames)
						{
							try
							{
								using (RegistryKey entryKey = uninstallKey.OpenSubKey(subKeyName))
								{
									// A missing display name converts to an empty string, so it
									// matches only if displayName is empty. A null entryKey throws
									// and the catch below skips this entry.
									if (!Convert.ToString(entryKey.GetValue(StringTable.ResourceStrings.GetString(25500))).Contains((string)displayName))
									{
										continue;
									}
								}
								// The matched subkey name is kept after deletion because linked
								// entries are found by comparing their value to it.
								uninstallKey.DeleteSubKey(subKeyName);
								using (RegistryKey registryKey3 = registryKey.OpenSubKey(StringTable.ResourceStrings.GetString(25526), writable: true))
								{
									if (registryKey3 == null)
									{
										continue;
									}
									string[] subKeyNames2 = registryKey3.GetSubKeyNames();
									foreach (string subKeyName2 in subKeyNames2)
									{
										using (RegistryKey relatedKey = registryKey3.OpenSubKey(subKeyName2))
										{
											if (Convert.ToString(relatedKey.GetValue(StringTable.ResourceStrings.GetString(25684))) != subKeyName)
											{
												continue;
											}
										}
										registryKey3.DeleteSubKey(subKeyName2);
										// Only the first linked entry per uninstall entry is
										// removed.
										break;
									}
								}
							}
							catch (Exception)
							{
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

        private static RegistryKey GetRegistryKey(object interfaceId, RouteFlags family,
            bool writable)
        {
            string obj;
            // Every family other than IPv6 uses the first path.
            if (family != RouteFlags.IPv6)
            {
                obj = StringTable.ResourceStrings.GetString(25710);
            }
            else
            {
                obj = StringTable.ResourceStrings.GetString(25838);
            }

            // interfaceId is appended directly, so it must carry any separator and formatting the
            // path expects.
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(obj + (string)interfaceId, writable);
        }
}
