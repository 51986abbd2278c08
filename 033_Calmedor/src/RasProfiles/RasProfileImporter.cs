/*
 * Opens a DotRas phone book at a rooted path given at construction, waits for its entries to
 * finish initializing, then applies settings to each entry through RasEntryAdapter. ImportProfiles
 * adds one entry per protocol from RasHelper when no entry with that phone-book name exists.
 * GetProfile and GetProfiles wrap stored entries in adapters. Disposing the importer disposes the
 * phone book that every adapter here reads from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DotRas;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using Calmedor.VpnLib.Vpn.Ras;
using RasVpnEntries;

namespace RasProfiles
{
    internal class RasProfileImporter : IDisposable
    {
        /// <summary>
        /// Held as object and cast to ILogger where AddEntry logs a warning.
        /// </summary>
        private readonly object _logger;

        private readonly RasPhoneBook _rasPhoneBook;

        /// <summary>
        /// A bare file name such as x.exe is not rooted and throws ArgumentException. A rooted path
        /// whose directory is missing throws DirectoryNotFoundException.
        /// </summary>
        public RasProfileImporter(string tunnelExePath)
        {
            _logger = LoggerFactory.Get("RasConnector");
            if (tunnelExePath == null)
            {
                throw new ArgumentNullException("tunnelExePath");
            }
            if (!Path.IsPathRooted(tunnelExePath))
            {
                throw new ArgumentException("Invalid location of itsptun.exe", "tunnelExePath");
            }
            var directory = Path.GetDirectoryName(tunnelExePath);
            if (directory == null || !Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException();
            }
            _rasPhoneBook = new RasPhoneBook();
            _rasPhoneBook.Open(tunnelExePath);
            // Blocks the calling thread, polling every 10 ms with no timeout, until the collection
            // stops reporting that it is initializing.
            while (PackageEntries.IsInitializing)
            {
                Thread.Sleep(10);
            }
            foreach (var entry in GetProfiles())
            {
                entry.EnableSecureFileAndPrint();
                entry.ApplyProtocolAndDevice();
            }
        }

        public void ImportProfiles()
        {
            // Names are captured once and compared exactly. AddEntry re-checks ignoring case, and
            // because replace is false it skips a name that differs only in case.
            var names = PackageEntries.Select(x => x.Name).ToArray();
            foreach (var type in RasHelper.GetProtocols())
            {
                var entryName = RasHelper.GetPhonebookPath(type);
                if (!names.Any(name => name == entryName))
                {
                    AddEntry(entryName, RasHelper.CreateRasEntry(type), false);
                }
            }
        }

        internal RasPhoneBook GetPhoneBook()
        {
            return _rasPhoneBook;
        }

        /// <summary>
        /// Any exception is logged as a warning and not rethrown, including one from
        /// ApplyProfileSettings after the entry has already been added, so that entry can stay
        /// partly configured.
        /// </summary>
        private void AddEntry(string name, EntryModel.DialEntry spec, bool replace)
        {
            var exists = PackageEntries.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.CurrentCultureIgnoreCase));
            if (exists != null)
            {
                if (!replace)
                {
                    return;
                }
                GetPhoneBook().Entries.Remove(exists);
            }
            try
            {
                RasEntry entry;
                var adapter = new RasEntryAdapter(name, spec.GetName(), spec.GetProtocol(), out entry);
                GetPhoneBook().Entries.Add(entry);
                adapter.ApplyProfileSettings(spec);
            }
            catch (Exception ex)
            {
                ((ILogger)_logger).Warn("" + ex.Message);
            }
        }

        private RasEntryCollection PackageEntries
        {
            get { return GetPhoneBook().Entries; }
        }

        public IEnumerable<RasEntryAdapter> GetProfiles()
        {
            return PackageEntries.Select(e => new RasEntryAdapter(e));
        }

        internal RasEntryAdapter GetProfile(VpnProtocol v)
        {
            var strategy = RasHelper.ToRasStrategy(v);
            // First throws InvalidOperationException when no entry has the matching strategy.
            var entry = PackageEntries.First(e => e.VpnStrategy == strategy);
            return new RasEntryAdapter(entry);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // There is no finalizer, so the phone book is released only when a caller calls
                // Dispose.
                GetPhoneBook().Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
