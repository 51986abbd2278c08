/*
 * Sessionful WCF contract for managing VPN phonebook entries: choose the phonebook file, create,
 * read and update entries, change servers and DNS for one or all entries, map protocols to entry
 * names, and install certificates. Most operations declare NotSupportedFault, ArgumentFault or
 * both; SetPhoneBookPath and the two certificate installers declare neither, the installers
 * reporting their outcome only as a Boolean.
 */
using System;
using System.ServiceModel;

namespace ComLib
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPhonebook
    {
        [OperationContract]
        void SetPhoneBookPath(String path);

        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        [FaultContract(typeof(ArgumentFault))]
        void CreateEntry(String connectionName, EntryOption options, Boolean force);

        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        [FaultContract(typeof(ArgumentFault))]
        void UpdateAllServer(String server);

        [OperationContract]
        [FaultContract(typeof(ArgumentFault))]
        [FaultContract(typeof(NotSupportedFault))]
        void UpdateServer(String entryname, String server);

        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        void UpdateAllDNS(DNSOptions options);

        [OperationContract]
        [FaultContract(typeof(ArgumentFault))]
        [FaultContract(typeof(NotSupportedFault))]
        void UpdateDNS(String entryname, DNSOptions options);

        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        String[] GetConnectionNames();

        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        [FaultContract(typeof(ArgumentFault))]
        String GetConnectionName(VPNProtocol protocol);

        /// <summary>
        /// Returns the options of the named entry.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        [FaultContract(typeof(ArgumentFault))]
        EntryOption GetConfiguration(String entryName);

        /// <summary>
        /// Counterpart of GetConfiguration: takes a whole EntryOption for the named entry.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ArgumentFault))]
        [FaultContract(typeof(NotSupportedFault))]
        void UpdateEntry(String entryName, EntryOption options);

        [OperationContract]
        Boolean InstallRootCertificate(String path);

        /// <summary>
        /// The private key password travels in the call alongside the certificate path.
        /// </summary>
        [OperationContract]
        Boolean InstallUserCertificate(String path, String privatePassword);

    }
}
