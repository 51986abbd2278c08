/*
 * Opens a RAS phonebook file through DotRas and lets callers create, replace and look up VPN
 * entries by name or protocol. The constructor only accepts an absolute path in an existing
 * directory, then waits until the entry list has finished loading, so the other members can assume
 * the entries are complete. Lookups run over an array copy of the entries, and results are handed
 * out as RASEntry wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ComLib;
using DotRas;

namespace vpnlib.VPN.RAS
{
    /// <summary>
    /// Represents a phonebook containing VPN configurations
    /// this is a wrapper class for the DotRas RasPhonebook
    /// </summary>
    public class Phonebook : IDisposable
    {
        private readonly RasPhoneBook _book;

        public Phonebook(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                throw new ArgumentException("Relative paths are not allowed", "path");
            }
            var dirOfPath = Path.GetDirectoryName(path);
            if (dirOfPath == null || !Directory.Exists(dirOfPath))
            {
                throw new DirectoryNotFoundException();
            }
            _book = new RasPhoneBook();
            _book.Open(path);

            // Polls every 10 ms, with no timeout, until loading ends.
            while (AreEntriesInitializing())
                System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Names are matched case-insensitively in the current culture. For example, with an
        /// existing entry "Office", calling CreateEntry("office", options, false) returns without
        /// any change, while force=true removes that entry and builds a new one.
        /// </summary>
        public void CreateEntry(string entryName, EntryOption options, bool force)
        {
            RasEntry entry = GetEntriesInternal().FirstOrDefault(e => string.Equals(e.Name, entryName, StringComparison.CurrentCultureIgnoreCase));
            if (entry != null)
            {
                if (force)
                {
                    _book.Entries.Remove(entry);
                }
                else
                {
                    return;
                }
            }

            RasEntry newEntry;
            // Failures are logged and then passed on to the caller.
            try
            { 
                // The constructor hands back the DotRas entry through newEntry. It is added to the
                // book before UpdateConfig applies the options.
                RASEntry rasEntry = new RASEntry(entryName, options.Server,options.Protocol,out newEntry);
                _book.Entries.Add(newEntry);
                rasEntry.UpdateConfig(options);
            }
            catch (Exception e)
            {
                GlobalLog.LogMessage("Got exception in creating RASEntry: " + e.Message, LogLevel.Warning);
                throw;
            }
           
        }

        /// <summary>
        /// ToArray takes a snapshot, so callers enumerate a copy rather than the live collection.
        /// </summary>
        private RasEntry[] GetEntriesInternal()
        {
            return _book.Entries.ToArray();
        }

        public IEnumerable<RASEntry> GetEntries()
        {
            return GetEntriesInternal().Select(e => new RASEntry(e));
        }

        private bool AreEntriesInitializing()
        {
            // Reads the non-public _initializing flag declared two levels up the base-type chain
            // of the entries collection.
            FieldInfo listType = _book.Entries.GetType().BaseType.BaseType.GetField("_initializing",
                                                                                    BindingFlags.Instance |
                                                                                    BindingFlags.NonPublic);
            var val = listType.GetValue(_book.Entries);
            return (bool)val;
        }

        /// <summary>
        /// Returns the first entry whose strategy matches the protocol. First throws
        /// InvalidOperationException when none matches, while GetEntryName throws ArgumentException
        /// in that case.
        /// </summary>
        public RASEntry GetEntry(VPNProtocol protocol)
        {
            RasEntry entry;
            var strat = RASHelper.GetStrategy(protocol);
            entry = GetEntriesInternal().First(e => e.VpnStrategy == strat);
            return new RASEntry(entry);
        }

        public string GetEntryName(VPNProtocol protocol)
        {
            RasEntry entry;
            var strategy = RASHelper.GetStrategy(protocol);
            entry = GetEntriesInternal().FirstOrDefault(e => e.VpnStrategy == strategy);
            if (entry == null)
                throw new ArgumentException("no such protocol found");
            return entry.Name;
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Closes the underlying DotRas phonebook; nothing else is released.
            if (disposing)
            {
                _book.Dispose();
            }
        }

        #endregion
    }
}
