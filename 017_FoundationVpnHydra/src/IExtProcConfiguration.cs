/*
 * Supplies the tool directories for 32-bit and 64-bit builds, and an isolated storage directory
 * for a given key.
 */
using System;
using JetBrains.Annotations;

namespace Foundation.Vpn.Hydra
{
	public interface IExtProcConfiguration
	{
		[NotNull]
		String Tools32Directory { get; }

		[NotNull]
		String Tools64Directory { get; }

		[NotNull]
		String GetOrCreateIsolatedStorageDirectory([NotNull] String key);
	}
}
