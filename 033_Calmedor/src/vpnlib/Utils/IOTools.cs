/*
 * Deletes a directory tree or a file at a path, swallowing every exception so callers never see a
 * failure.
 */
using System;
using System.IO;

namespace vpnlib.Utils
{
	internal class IOTools
	{
		public static void SafeDelete(string fileOrDirectory)
		{
			try
			{
				if (Directory.Exists(fileOrDirectory))
				{
					Directory.Delete(fileOrDirectory, true);
				}
				else
				{
					File.Delete(fileOrDirectory);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
