using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using ComLib;
using vpnlib;
using vpnlib.VPN.RAS;

namespace vpnsvc.Service
{
    /// <summary>
    /// RAS phonebook entries of the path that the session set first. Wrong arguments come back as
    /// ArgumentFault where the operation declares it, unsupported protocols as NotSupportedFault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class PhonebookSvc : IPhonebook
    {
        private string _path;

        public void SetPhoneBookPath(string path)
        {
            _path = path;
        }

        public void CreateEntry(string connectionName, EntryOption options, bool force)
        {
            Run(book => book.CreateEntry(connectionName, options, force));
        }

        public void UpdateAllServer(string server)
        {
            Run(book =>
            {
                foreach (var entry in book.GetEntries())
                    entry.UpdateServer(server);
            });
        }

        public void UpdateServer(string entryname, string server)
        {
            Run(book => GetEntry(book, entryname).UpdateServer(server));
        }

        public void UpdateAllDNS(DNSOptions options)
        {
            Run(book =>
            {
                foreach (var entry in book.GetEntries())
                    entry.UpdateDNS(options);
            }, false);
        }

        public void UpdateDNS(string entryname, DNSOptions options)
        {
            Run(book => GetEntry(book, entryname).UpdateDNS(options));
        }

        public string[] GetConnectionNames()
        {
            return Run(book => book.GetEntries().Select(e => e.EntryName).ToArray(), false);
        }

        public string GetConnectionName(VPNProtocol protocol)
        {
            return Run(book => book.GetEntryName(protocol));
        }

        public EntryOption GetConfiguration(string entryName)
        {
            return Run(book => GetEntry(book, entryName).GetConfiguration());
        }

        public void UpdateEntry(string entryName, EntryOption options)
        {
            Run(book => GetEntry(book, entryName).UpdateConfig(options));
        }

        public bool InstallRootCertificate(string path)
        {
            return AddCertificate(StoreName.Root, () => new X509Certificate2(path));
        }

        public bool InstallUserCertificate(string path, string privatePassword)
        {
            return AddCertificate(StoreName.My,
                () => new X509Certificate2(path, privatePassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
        }

        /// <summary>
        /// Certificates go to the machine's stores, where the service's dials find them.
        /// </summary>
        private static bool AddCertificate(StoreName storeName, Func<X509Certificate2> load)
        {
            try
            {
                var store = new X509Store(storeName, StoreLocation.LocalMachine);
                try
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(load());
                }
                finally
                {
                    store.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalLog.LogMessage("Certificate not installed: " + ex.Message, LogLevel.Warning);
                return false;
            }
        }

        private static RASEntry GetEntry(Phonebook book, string entryName)
        {
            var entry = book.GetEntries().FirstOrDefault(e => string.Equals(e.EntryName, entryName, StringComparison.CurrentCultureIgnoreCase));
            if (entry == null)
                throw new ArgumentException("No such entry", "entryName");
            return entry;
        }

        private void Run(Action<Phonebook> action, bool argumentFault = true)
        {
            Run<object>(book =>
            {
                action(book);
                return null;
            }, argumentFault);
        }

        /// <summary>
        /// argumentFault: the operation's contract declares ArgumentFault.
        /// </summary>
        private T Run<T>(Func<Phonebook, T> func, bool argumentFault = true)
        {
            try
            {
                using (var book = new Phonebook(_path))
                    return func(book);
            }
            catch (ArgumentException ex) when (argumentFault)
            {
                throw new FaultException<ArgumentFault>(new ArgumentFault(ex.ParamName), ex.Message);
            }
            catch (NotSupportedException ex)
            {
                throw new FaultException<NotSupportedFault>(new NotSupportedFault(), ex.Message);
            }
        }
    }
}
