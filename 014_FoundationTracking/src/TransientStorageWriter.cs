using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

using Foundation.Annotations;
using Foundation.Common.Serialization;
using Foundation.Sdk;

using JetBrains.Annotations;

namespace Foundation.Tracking
{
	/// <summary>
	///   Appends tracking data intended to sending later.
	/// </summary>
	public sealed class TransientStorageWriter : TransientStorageBase
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="TransientStorageWriter"/> class with the specified catalog.
		/// </summary>
		/// 
		/// <param name="pathCatalog">
		///   Path catalog.
		/// </param>
		/// 
		public TransientStorageWriter([NotNull] IPathCatalog pathCatalog)
			: this(new TransientStoragePathsProvider(pathCatalog))
		{
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="TransientStorageWriter"/> class with the specified paths provider.
		/// </summary>
		/// 
		/// <param name="pathProvider">
		///   Paths provider.
		/// </param>
		/// 
		public TransientStorageWriter([NotNull] ITransientStorageWriterPathProvider pathProvider)
		{
			// Fails fast on a null provider so that the public Append overloads can dereference it
			// without checking.
			_pathProvider = Check.NotNull(pathProvider, nameof(pathProvider));
		}

		/// <summary>
		/// Single-entry shortcut that writes one new file holding just this record.
		/// </summary>
		internal static void Append(DirectoryInfo directoryInfo, TrackMetadata entry)
		{
			Append(directoryInfo, Enumerable.Repeat(entry, 1));
		}

		internal static void Append(DirectoryInfo directoryInfo, IEnumerable<TrackMetadata> entries)
		{
			Check.NotNull(directoryInfo, nameof(directoryInfo));
			Check.NotNull(entries, nameof(entries));

			// Materializes the sequence once so that Count and the write loop see the same entries
			// and a lazy source is enumerated only once.
			ICollection<TrackMetadata> entriesCollection = entries as ICollection<TrackMetadata> ?? entries.ToArray();

			// Nothing is written for an empty input, so no empty file is ever created.
			if (entriesCollection.Count == 0)
			{
				return;
			}

			// A directory that cannot be created makes the whole call a silent no-op; the entries
			// are dropped rather than thrown back to the tracking caller.
			try
			{
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
				}
			}
			catch (IOException)
			{
				return;
			}

			try
			{
				// Every call opens its own freshly named file, so concurrent writers never share a
				// file and all entries of one call land together.
				using (Stream stream = NextTargetStream(directoryInfo.FullName))
				{
					foreach (var entryMetadata in entriesCollection)
					{
						// An IOException partway through leaves the records already written in the
						// file and silently drops the rest.
						Append(stream, entryMetadata);
					}
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		///   Appends specified tracking data.
		/// </summary>
		/// 
		/// <param name="entry">
		///   Tracking data entry.
		/// </param>
		/// 
		public void Append(TrackMetadata entry)
		{
			// A null storage path means persistence is unavailable, so the entry is dropped
			// without error.
			DirectoryInfo directoryInfo = _pathProvider.StoragePath;

			if (directoryInfo == null)
			{
				return;
			}

			Append(directoryInfo, Enumerable.Repeat(entry, 1));
		}

		/// <summary>
		///   Appends specified tracking data.
		/// </summary>
		/// 
		/// <param name="entries">
		///   Tracking data entries.
		/// </param>
		/// 
		public void Append(IEnumerable<TrackMetadata> entries)
		{
			// Checked before the path lookup so that a null sequence throws even when storage is
			// unavailable.
			Check.NotNull(entries, nameof(entries));

			DirectoryInfo directoryInfo = _pathProvider.StoragePath;

			if (directoryInfo == null)
			{
				return;
			}

			Append(directoryInfo, entries);
		}

		private static void Append([NotNull] Stream stream, [NotNull] TrackMetadata eventRecord)
		{
			// Each record is stored as a length prefix followed by its UTF-8 JSON; a reader must
			// take the prefix in the same BitConverter byte order.
			string formattedEventRecord = ObjectFormatter.FormatToJson(eventRecord);
			var buffer = System.Text.Encoding.UTF8.GetBytes(formattedEventRecord);
			// The prefix is the byte count rather than the character count, e.g. "é" is one
			// character but two bytes, so the prefix is 2.
			var size = BitConverter.GetBytes(buffer.Length);

			stream.Write(size, 0, size.Length);
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// 	Creates a new stream that targeted to store data.
		/// </summary>
		/// 
		/// <param name="path">
		/// 	Storage path.
		/// </param>
		/// 
		/// <returns>
		///   Stream that can be used to store transient data.
		/// </returns>
		/// 
		/// <exception cref="ArgumentException">
		///   The <paramref name="path"/> specified a file that is read-only.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		///   The <paramref name="path"/> is <see langword="null"/> reference.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///   The <paramref name="path"/> specified an invalid value.
		/// </exception>
		/// <exception cref="DirectoryNotFoundException">
		///   The directory specified by <paramref name="path"/> is invalid (for example, it is on an unmapped drive).
		/// </exception>
		/// 
		/// <exception cref="DirectoryNotFoundException">
		/// The specified path is invalid, such as being on an unmapped drive.
		/// </exception>
		/// 
		/// <exception cref="PathTooLongException">
		/// The specified path, file name, or both exceed the system-defined maximum length.
		/// For example, on Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.
		/// </exception>
		/// 
		/// <exception cref="ArgumentNullException">
		///   The file name is <see langword="null"/>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		///   The file name is empty, contains only white spaces, or contains invalid characters.
		/// </exception>
		/// 
		/// <exception cref="IOException">
		///   An I/O error, such as specifying FileMode.CreateNew when the file specified by path already exists, occurred. -or-The stream has been closed.
		/// </exception>
		/// 
		/// <exception cref="SecurityException">
		///   The caller does not have the required permission.
		/// </exception>
		private static Stream NextTargetStream([NotNull] string path)
		{
			// The random GUID in "N" format gives 32 hex digits with no dashes, which makes a name
			// collision in the directory practically impossible.
			string fullPath = Path.Combine(path, $"{Guid.NewGuid():N}.{StorageFileExt}");

			// Append mode creates the file when it is missing and positions the stream at its end.
			return File.Open(fullPath, FileMode.Append);
		}

		readonly ITransientStorageWriterPathProvider _pathProvider;
	}
}
