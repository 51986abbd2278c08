using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    /// <summary>
    /// Class containing structure definitions and P/Invoke bindings for RasApi32.dll
    /// </summary>
    internal static class RasBindings
    {
        /// <summary>
        /// RasDialFunc2 must match the native callback exactly in parameter order and widths.
        /// callbackId and handle are pointer-sized; the other parameters are 4-byte values, and
        /// RasDialState is marshalled as its underlying integer. The bool return is marshalled as a
        /// 4-byte BOOL, the default for bool in a delegate signature. Once an instance is handed to
        /// NativeMethods.RasDial, nothing in managed code refers to it unless the caller keeps it
        /// in a field. It must be kept until the callback reports a final state or the dial is
        /// cancelled; if the garbage collector reclaims it earlier, the next native call into it
        /// has no target. The callback may run on a thread other than the one that called RasDial,
        /// so handlers must not assume they are on the dialing thread. An exception escaping it
        /// would unwind into native code, so it should be caught inside the callback. callbackId
        /// echoes RASDIALPARAMS.callbackId, so one callback can tell several dials apart. errorCode
        /// stays zero unless the dial failed.
        /// </summary>
        public static class Delegates
        {
            /// <summary>
            /// Extended RAS dial callback.
            /// </summary>
            /// <param name="callbackId">The callback id provided in the dial parameters, used if multiple connections are in play and differentiaon needed.</param>
            /// <param name="subEntryId">The system's user associated sub-entry.</param>
            /// <param name="handle">The connection handle, which is also the connection id returned from the dial command.</param>
            /// <param name="message">The message passed from windows.</param>
            /// <param name="state">The raw RAS connection state.</param>
            /// <param name="errorCode">The non-zero error code when there is an error, otherwise zero.</param>
            /// <param name="extendedErrorCode">Any extended error code.</param>
            /// <returns>True to stop notification and clean up; otherwise false.</returns>
            public delegate bool RasDialFunc2(IntPtr callbackId, int subEntryId, IntPtr handle, int message, RasDialState state, int errorCode, int extendedErrorCode);

            /// <summary>
            /// The notifier type RasDial is given: which callback form the notifier is.
            /// </summary>
            public enum RasDialVersion
            {
                /// <summary>
                /// The notifier is a RasDialFunc2.
                /// </summary>
                Version2 = 2,
            }
        }

        #region Enumerations

        /// <summary>
        /// These values are copied into native structures and flag words unchanged, so every member
        /// must keep its exact number. Renumbering a member or reusing a bit changes what the
        /// operating system reads. The [Flags] enums are bit sets combined with |; for example,
        /// RASCM.UserName | RASCM.Password | RASCM.Domain = 0x7. RASTUNNELENDPOINTTYPE,
        /// RasEncryptionType, RasEntryType, RasPhoneBookType and RasVpnStrategy each hold a single
        /// value and are not meant to be combined. RASEO and RASEO2 are based on uint because
        /// RASEO.CustomScript is 0x80000000, which is outside the range of int.
        /// RasPhoneBookType.Custom is -1, so that enum needs a signed base. Every enum here is
        /// still 4 bytes wide, matching the 4-byte fields it fills in RASENTRY, RASCONN,
        /// RASCREDENTIALS and RASDIALEXTENSIONS. Changing an underlying type to long would shift
        /// every later field in those structures. RASCN is passed to RasConnectionNotification as
        /// dwFlags; Connection | Disconnection = 3 asks for both events on one registration.
        /// </summary>
        public static class Enums
        {
            /// <summary>
            /// Return codes of the RAS functions.
            /// </summary>
            public enum RasErrors
            {
                /// <summary>
                /// The call succeeded.
                /// </summary>
                SUCCESS = 0,
            }

            /// <summary>
            /// Connection configuration flags.  
            /// </summary>
            [Flags]
            public enum RASCF
            {
                /// <summary>
                /// No flags set.
                /// </summary>
                None = 0,

                /// <summary>
                /// The entry is all user.
                /// </summary>
                AllUsers = 0x00000001,

                /// <summary>
                /// Credentials are global (same when system logged off).
                /// </summary>
                GlobalCredentials = 0x00000002,

                /// <summary>
                /// The owner of the entry is known.
                /// </summary>
                OwnerKnown = 0x00000004,

                /// <summary>
                /// Matches the security context of the entry owner.
                /// </summary>
                OwnerMatch = 0x00000008
            }

            /// <summary>
            /// Before dialing with credentials set this flags determines which options to apply.
            /// </summary>
            [Flags]
            public enum RASCM
            {
                /// <summary>
                /// No flags set.
                /// </summary>
                None = 0,

                /// <summary>
                /// Set credentials for user name.
                /// </summary>
                UserName = 0x00000001,

                /// <summary>
                /// Set credentials for the password.
                /// </summary>
                Password = 0x00000002,

                /// <summary>
                /// Set credentials for the domain.
                /// </summary>
                Domain = 0x00000004,

                /// <summary>
                /// Default credentials.
                /// </summary>
                DefaultCredentials = 0x00000008,

                /// <summary>
                /// Set the pre-shared key.
                /// </summary>
                PreSharedKey = 0x00000010,

                /// <summary>
                /// Set th server pre-shared key.
                /// </summary>
                ServerPreSharedKey = 0x00000020,

                /// <summary>
                /// Set the DDM pre-shared key.
                /// </summary>
                DdmPreSharedKey = 0x00000040
            }

            /// <summary>
            /// Watch for these events.
            /// </summary>
            [Flags]
            public enum RASCN
            {
                /// <summary>
                /// A connection has been established.
                /// </summary>
                Connection = 1,

                /// <summary>
                /// A connection has been dropped.
                /// </summary>
                Disconnection = 2,

                /// <summary>
                /// A link was added to a multilink entry.
                /// </summary>
                BandwidthAdded = 4,

                /// <summary>
                /// A link was removed from a multilink entry.
                /// </summary>
                BandwidthRemoved = 8,

                /// <summary>
                /// Bandwidth saving mode was entereind.
                /// </summary>
                Dormant = 0x00000010,

                /// <summary>
                /// Reconnected from dormant mode.
                /// </summary>
                Reconnection = 0x00000020,
            }

            /// <summary>
            /// Entry configuration flags.
            /// </summary>
            [Flags]
            public enum RASEO : uint
            {
                /// <summary>
                /// No flags set.
                /// </summary>
                None = 0,

                /// <summary>
                /// Use dialing rules to compose the number.
                /// </summary>
                UseCountryAndAreaCodes = 0x00000001,

                /// <summary>
                /// Use a specific IP Address.
                /// </summary>
                SpecificIPAddress = 0x00000002,

                /// <summary>
                /// Specify nameservers.
                /// </summary>
                SpecificNameServers = 0x00000004,

                /// <summary>
                /// Use IP header compression.
                /// </summary>
                IPHeaderCompression = 0x00000008,

                /// <summary>
                /// Set the remote gateway to default in the IP route table.
                /// </summary>
                RemoteDefaultGateway = 0x00000010,

                /// <summary>
                /// Disable Link Manager Protocol extensions.
                /// </summary>
                DisableLcpExtensions = 0x00000020,

                /// <summary>
                /// Pause before dialing.
                /// </summary>
                TerminalBeforeDial = 0x00000040,

                /// <summary>
                /// Pause after dialing.
                /// </summary>
                TerminalAfterDial = 0x00000080,

                /// <summary>
                /// Enable modem lights (serial modem).
                /// </summary>
                ModemLights = 0x00000100,

                /// <summary>
                /// Enable software compression (managed by framing protocol).
                /// </summary>
                SoftwareCompression = 0x00000200,

                /// <summary>
                /// Require encrypted password.
                /// </summary>
                RequireEncryptedPassword = 0x00000400,

                /// <summary>
                /// Require Microsoft encrypted password.
                /// </summary>
                RequireMSEncryptedPassword = 0x000800,

                /// <summary>
                /// Require data encryption (only applies to MSChap, MSChap2, and MSPEAP authentication.
                /// </summary>
                RequireDataEncryption = 0x00001000,

                /// <summary>
                /// Use windows logon before dialing.
                /// </summary>
                NetworkLogOn = 0x00002000,

                /// <summary>
                /// Use the same logon name and password throughout dialing.
                /// </summary>
                UseLogOnCredentials = 0x00004000,

                /// <summary>
                /// Move alteantes to the top of the list after 5 successful attempts.
                /// </summary>
                PromoteAlternates = 0x00008000,

                /// <summary>
                /// Check local files for security.
                /// </summary>
                SecureLocalFiles = 0x00010000,

                /// <summary>
                /// Require Extensible Authentication Protocol.
                /// </summary>
                RequireEap = 0x00020000,

                /// <summary>
                /// Require Password Authentication Protocol.
                /// </summary>
                RequirePap = 0x00040000,

                /// <summary>
                /// Require Shiva Password Authentication Protocol.
                /// </summary>
                RequireSpap = 0x00080000,

                /// <summary>
                /// Custom scripting enabled.
                /// </summary>
                Custom = 0x00100000,

                /// <summary>
                /// Display the phone number after dialing.
                /// </summary>
                PreviewPhoneNumber = 0x00200000,

                /// <summary>
                /// Use single phone number for tunnel endpoint and data connection.
                /// </summary>
                SharedPhoneNumbers = 0x00800000,

                /// <summary>
                /// Display password.
                /// </summary>
                PreviewUserPassword = 0x01000000,

                /// <summary>
                /// Display domain name.
                /// </summary>
                PreviewDomain = 0x02000000,

                /// <summary>
                /// Display modem log dialog box and wait.
                /// </summary>
                ShowDialingProgress = 0x04000000,

                /// <summary>
                /// Require Challenge Authentication Protocol.
                /// </summary>
                RequireChap = 0x08000000,

                /// <summary>
                /// Required Microsoft Challenge Authentication Protocol.
                /// </summary>
                RequireMSChap = 0x10000000,

                /// <summary>
                /// Required Microsoft Challenge Authentication Protocol 2.
                /// </summary>
                RequireMSChap2 = 0x20000000,

                /// <summary>
                /// Required Windows 95-98 Microsoft Challenge Authentication Protocol.
                /// </summary>
                RequireWin95MSChap = 0x40000000,

                /// <summary>
                /// Use the custom script specified in a custom dialer DLL's RasCustomScriptExecute entry point to execute after dialing.
                /// </summary>
                CustomScript = 0x80000000,
            }

            /// <summary>
            /// RAS entry option flags (2).
            /// </summary>
            [Flags]
            public enum RASEO2 : uint
            {
                /// <summary>
                /// No flags set.
                /// </summary>
                None = 0,

                /// <summary>
                /// Secure file and print sharing.
                /// </summary>
                SecureFileAndPrint = 0x00000001,

                /// <summary>
                /// Secure client for Microsoft networks.
                /// </summary>
                SecureClientForMSNet = 0x00000002,

                /// <summary>
                /// Do not negotiate multilink for single link connections.
                /// </summary>
                DoNotNegotiateMultilink = 0x00000004,

                /// <summary>
                /// Do not use RAS credentials.
                /// </summary>
                DoNotUseRasCredentials = 0x00000008,

                /// <summary>
                /// Use pre-shared key for IPSec.
                /// </summary>
                UsePreSharedKey = 0x00000010,

                /// <summary>
                /// Internet connection.
                /// </summary>
                Internet = 0x00000020,

                /// <summary>
                /// Disable NetBIOS over TCP/IP.
                /// </summary>
                DisableNbtOverIP = 0x00000040,

                /// <summary>
                /// Use global device settings.
                /// </summary>
                UseGlobalDeviceSettings = 0x00000080,

                /// <summary>
                /// Redial if line is dropped.
                /// </summary>
                ReconnectIfDropped = 0x00000100,

                /// <summary>
                /// Share phone number.
                /// </summary>
                SharePhoneNumbers = 0x00000200,

                /// <summary>
                /// Set secured compartment for routing table.
                /// </summary>
                SecureRoutingCompartment = 0x00000400,

                /// <summary>
                /// Use typical settings.
                /// </summary>
                UseTypicalSettings = 0x00000800,

                /// <summary>
                /// Internet protocol version 6 specific name noserver.
                /// </summary>
                IPv6SpecificNameServer = 0x00001000,

                /// <summary>
                /// Use remote default gateway for internet protocol version 6.
                /// </summary>
                IPv6RemoteDefaultGateway = 0x00002000,

                /// <summary>
                /// Register IP with DNS.
                /// </summary>
                RegisterIPWithDns = 0x00004000,

                /// <summary>
                /// Add DNS suffix for registration of IP.
                /// </summary>
                UseDnsSuffixForRegistration = 0x00008000,

                /// <summary>
                /// Internet protocol version 4 explicit metric.
                /// </summary>
                IPv4ExplicitMetric = 0x00010000,

                /// <summary>
                /// Internet protocol version 6 explicit metric.
                /// </summary>
                IPv6ExplicitMetric = 0x00020000,

                /// <summary>
                /// Disable extension check.
                /// </summary>
                DisableIkeNameEkuCheck = 0x00040000,

                /// <summary>
                /// Disable class based static route.
                /// </summary>
                DisableClassBasedStaticRoute = 0x00080000,

                /// <summary>
                /// Internet protocol version 6 specific address.
                /// </summary>
                IPv6SpecificAddress = 0x00100000,

                /// <summary>
                /// Disable MOBIKE.
                /// </summary>
                DisableMobility = 0x00200000,

                /// <summary>
                /// Require machine certificates for IKE version 2 based virtual private networks.
                /// </summary>
                RequireMachineCertificates = 0x00400000,

                /// <summary>
                /// Use pre-shared key for IKE version to initiator.
                /// </summary>
                UsePreSharedKeyForIkev2Initiator = 0x00800000,

                /// <summary>
                /// Use pre-shared key for IKE version to responder.
                /// </summary>
                UsePreSharedKeyForIkev2Responder = 0x01000000,

                /// <summary>
                /// Cache credentials.
                /// </summary>
                CacheCredentials = 0x02000000,
            }

            /// <summary>
            /// Network protocols to negotiate with during connection.
            /// </summary>
            [Flags]
            public enum RASNP
            {
                /// <summary>
                /// No flags set.
                /// </summary>
                None = 0,

                /// <summary>
                /// NetBios Enhanced User Interface.
                /// </summary>
                NetBeui = 0x00000001,

                /// <summary>
                /// Novel IPX.
                /// </summary>
                Ipx = 0x00000002,

                /// <summary>
                /// TCP/IP (managed by framing protocol).
                /// </summary>
                IP = 0x00000004,

                /// <summary>
                /// IPv6.
                /// </summary>
                IPv6 = 0x00000008,
            }

            /// <summary>
            /// Tunnel endpoint type.
            /// </summary>
            public enum RASTUNNELENDPOINTTYPE
            {
                /// <summary>
                /// Unkonw/none.
                /// </summary>
                Unknown = 0,

                /// <summary>
                /// IPv4 Address.
                /// </summary>
                IPv4 = 1,

                /// <summary>
                /// IPv6 Address
                /// </summary>
                IPv6 = 2
            }

            /// <summary>
            /// Options for dial (extensions).
            /// </summary>
            [Flags]
            public enum RDEOPT
            {
                /// <summary>
                /// No flags set.
                /// </summary>
                None = 0,

                /// <summary>
                /// Use prefix and suffix dialing rules.
                /// </summary>
                UsePrefixSuffix = 0x00000001,

                /// <summary>
                /// Paused protocol states are displayed with the connection state (Win2k+).
                /// </summary>
                PausedStates = 0x00000002,

                /// <summary>
                /// Ignore the modem's speaker setting.
                /// </summary>
                IgnoreModemSpeaker = 0x00000004,

                /// <summary>
                /// Set the modem's speaker setting.
                /// </summary>
                SetModemSpeaker = 0x00000008,

                /// <summary>
                /// Ignore software compression.
                /// </summary>
                IgnoreSoftwareCompression = 0x00000010,

                /// <summary>
                /// Set software compression.
                /// </summary>
                SetSoftwareCompression = 0x00000020,

                /// <summary>
                /// Disable connect UI.
                /// </summary>
                DisableConnectedUI = 0x00000040,

                /// <summary>
                /// Disable reconnect UI.
                /// </summary>
                DisableReconnectUI = 0x00000080,

                /// <summary>
                /// Disable manual reconnect using persisted info.
                /// </summary>
                DisableReconnect = 0x00000100,

                /// <summary>
                /// Silent mode.
                /// </summary>
                NoUser = 0x00000200,

                /// <summary>
                /// Pause on script.
                /// </summary>
                PauseOnScript = 0x00000400,

                /// <summary>
                /// Supplied entry is an RRAS connections.
                /// </summary>
                Router = 0x00000800,

                /// <summary>
                /// Use custome dialing actions.
                /// </summary>
                CustomDial = 0x00001000,

                /// <summary>
                /// Use the custome scripting DLL.
                /// </summary>
                UseCustomScripting = 0x00002000
            }

            /// <summary>
            /// Encryption type.
            /// </summary>
            public enum RasEncryptionType
            {
                /// <summary>
                /// No encyrption.
                /// </summary>
                None = 0,

                /// <summary>
                /// Encryption.
                /// </summary>
                Require = 1,

                /// <summary>
                /// Max encryption.
                /// </summary>
                RequireMax = 2,

                /// <summary>
                /// Optional encryption at all levels.
                /// </summary>
                Optional = 3,
            }

            /// <summary>
            /// Entry type for RAS entries.
            /// </summary>
            public enum RasEntryType
            {
                /// <summary>
                /// Unset.
                /// </summary>
                None = 0,

                /// <summary>
                /// Phone.
                /// </summary>
                Phone = 1,

                /// <summary>
                /// VPN.
                /// </summary>
                Vpn = 2,

                /// <summary>
                /// Direct.
                /// </summary>
                Direct = 3,

                /// <summary>
                /// Internet.
                /// </summary>
                Internet = 4,

                /// <summary>
                /// Broadband.
                /// </summary>
                Broadband = 5,
            }

            /// <summary>
            /// Denotes the type of phonebook to load.
            /// </summary>
            public enum RasPhoneBookType
            {
                /// <summary>
                /// Custom phonebook at a system location.
                /// </summary>
                Custom = -1,

                /// <summary>
                /// Normal user phonebook.
                /// </summary>
                User = 0,

                /// <summary>
                /// Common phone book that all users can see.
                /// </summary>
                AllUsers = 1,
            }

            /// <summary>
            /// Tunnel strategy to use.
            /// </summary>
            public enum RasVpnStrategy
            {
                /// <summary>
                /// Unspecified (remote acces server security settings apply).
                /// </summary>
                Default = 0,

                /// <summary>
                /// Point-to-point tunneling protocol only.
                /// </summary>
                PptpOnly = 1,

                /// <summary>
                /// Dial point-to-point and then layer 2 tunneling protocol.
                /// </summary>
                PptpFirst = 2,

                /// <summary>
                /// Use layer 2 tunneling protocol only.
                /// </summary>
                L2tpOnly = 3,

                /// <summary>
                /// Dial layer 2tunneling protocol fist then point-to-point.
                /// </summary>
                L2tpFirst = 4,

                /// <summary>
                /// Secure socket tunneling protocol only.
                /// </summary>
                SstpOnly = 5,

                /// <summary>
                /// Dial secure socket tunneling protocol first, if unsuccessful then layer 2 tunneling protocol is used.
                /// </summary>
                SstpFirst = 6,

                /// <summary>
                /// Internet key exchange version 2 tnunel only.
                /// </summary>
                IkeV2Only = 7,

                /// <summary>
                /// Dial IKEV2 then sstp if unsuccesful.
                /// </summary>
                IkeV2First = 8
            }
        }
        #endregion

        #region Native Bindings

        public static class NativeMethods
        {
            /// <summary>
            /// The path to the RAS API 32 dll, which contains the RAS functions.
            /// </summary>
            private const string RasApiDll = "rasapi32.dll";

            /// <summary>
            /// Retrieves a list of RAS entries (profiles).
            /// </summary>
            /// <param name="reserved">Reserved.</param>
            /// <param name="lpszPhonebook">The full path and file name of the phone book file that is used to look up the entries. If openning the user's phonebook (the default) then you may pass in  a null or empty string.</param>
            /// <param name="rasEntryName">Pointer to a pre-allocated falt array (derived from RASENTRYNAME struct) that will hold the results of the operation (will contain the entries).</param>
            /// <param name="cb">The total size of the rasEntryName buffer in bytes. If the buffer is too small to contain all the entries objects, the function will return a success code and set lpcb to be the required smub size to give it next time.</param>
            /// <param name="lpcEntries">Pointer to an address that recevies... the count of entries in the rasEntryName buffer, even when the buffer is too small.</param>
            /// <returns>Zero if successful; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasEnumEntries(
                        IntPtr reserved,
                        string lpszPhonebook,
                        [In, Out] IntPtr rasEntryName,
                        ref IntPtr cb,
                        ref IntPtr lpcEntries);

            /// <summary>
            /// Gets a single ras entry.
            /// </summary>
            /// <param name="lpszPhonebook">The path to the file to obtain the entry from; if this value is null or empty string, the default phone book is used.</param>
            /// <param name="lpszEntryName">The name of the entry to load.</param>
            /// <param name="rasEntry">Pointer to a preallocated structure (RASENTRY) that recevies the information for the entry.</param>
            /// <param name="entryInfoSize">Pointer to a variable that specifies the size, in bytes, of the buffer specified by the rasEntry parameter. If the buffer is too small to hold all of the information for the entry, the function returns ERROR_BUFFER_TOO_SMALL.</param>
            /// <param name="lpbDeviceInfo">Receives the entry-specific data for the device selected for this entry. The structure of this data varies for different types of devices. May be zero of the device has no entry-specific data, and will ignore the passed in value for deviceInfoSize. Set to null on first call to obtain needed size.</param>
            /// <param name="deviceInfoSize">The size of the buffer in lpbDeviceInfo. Set to zero if no device information is required (when device has no info).</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasGetEntryProperties(
                string lpszPhonebook,
                string lpszEntryName,
                [In, Out] IntPtr rasEntry,
                ref IntPtr entryInfoSize,
                IntPtr lpbDeviceInfo,
                IntPtr deviceInfoSize);

            /// <summary>
            /// Removes specific RAS entry.
            /// </summary>
            /// <param name="lpszPhonebook">Path and filename of the phonebook to use (specify null or empty string for currently logged in user).</param>
            /// <param name="lpszEntryName">An entry name, unique in the phonebook index, that identifies the entry removed.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasDeleteEntry(
                string lpszPhonebook,
                string lpszEntryName);

            /// <summary>
            /// Save a new (or modify an existing) RAS entry.
            /// </summary>
            /// <param name="lpszPhonebook">The path to the ras phonebook to be used when saving the entry; use null or empty string for logged in user, pass full path of alternate file.</param>
            /// <param name="lpszEntryName">The name to save the entry as in the phonebook.</param>
            /// <param name="rasEntry">The pointer to the RASENTRY structure that contains the configuration for the saved entry.</param>
            /// <param name="entryInfoSize">Size in bytes of the rasEntry.</param>
            /// <param name="lpbDeviceInfo">Needed for some devices. Otherwise should be null.</param>
            /// <param name="deviceInfoSize">Needed for some devices. Otherwise should be zero.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasSetEntryProperties(
                string lpszPhonebook,
                string lpszEntryName,
                IntPtr rasEntry,
                int entryInfoSize,
                IntPtr lpbDeviceInfo,
                int deviceInfoSize);

            /// <summary>
            /// Sets user credentials for the specified ras entry.
            /// </summary>
            /// <param name="lpszPhonebook">The path to the RAS phone book containing the entry.</param>
            /// <param name="lpszEntryName">The name of the entry to save credentials for.</param>
            /// <param name="credentials">The pointer to a RASCTREDENTIALS structure the contains the user credenitals to set.</param>
            /// <param name="clearCredentials">True to clear (remove) the entry; otherwise false.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasSetCredentials(
                string lpszPhonebook,
                string lpszEntryName,
                IntPtr credentials,
                [MarshalAs(UnmanagedType.Bool)] bool clearCredentials);

            /// <summary>
            /// Hang up an open connection.
            /// </summary>
            /// <param name="hRasConn">Connection handle to hang up.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll)]
            public static extern int RasHangUp(ConnectionHandle hRasConn);

            /// <summary>
            /// Retrieves information about a remote access connection, such as the state of the underlying RAS connection and an error value if there is a failure.
            /// </summary>
            /// <param name="hRasConn">A handle to the RAS connection.</param>
            /// <param name="lpRasConnStatus">A pointer to a RASCONNSSTATUS structure that receives the connection status.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasGetConnectStatus(
                ConnectionHandle hRasConn,
                IntPtr lpRasConnStatus);

            /// <summary>
            /// Retrieves statistics for a remote access connection.
            /// </summary>
            /// <param name="hRasConn">The handle of a RAS connection for which to retrieve statistics.</param>
            /// <param name="lpStatistics">Pointer to a preallocated structure (RAS_STATS) that receives the RAS connection statistics.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasGetConnectionStatistics(
                ConnectionHandle hRasConn,
                IntPtr lpStatistics);

            /// <summary>
            /// Lists the active dial up and VPN connections.
            /// </summary>
            /// <param name="lpRasConn">Pointer to a preallocated flat array (derived from the RASCONN structure holds the connections when the function returns.</param>
            /// <param name="lpCb">Size of the lpRasConn buffer; when the call fails with buffer too smal, shows the required buffer size to use on the next attempt.</param>
            /// <param name="lpcConnections">Receives the number of active connections stored intot eh buffer pointed to by lpRasCon.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasEnumConnections(
                [In, Out] IntPtr lpRasConn,
                ref IntPtr lpCb,
                ref IntPtr lpcConnections);

            /// <summary>
            /// Registers an event object handle with the RAS DLL so that it is signaled when certain events occur, such as when a connection has been dropped or completed.
            /// </summary>
            /// <param name="hRasConn">Handle of the connection to monitor, or specify null or INVALID_HANDLE_VALUE to begin monitoring all connections.</param>
            /// <param name="hEvent">The event to signal; use Win32 function to create the event (CreateEvent).</param>
            /// <param name="dwFlags">Flags sualifier that specify the types of connection event notification that are generated.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasConnectionNotification(
                ConnectionHandle hRasConn,
                SafeHandle hEvent,
                Enums.RASCN dwFlags);

            /// <summary>
            /// Initiates a connection to a remote network.
            /// </summary>
            /// <param name="rasDialExtensions">Pointer to RasDialExts structure for advanced dialing capabilities or null if not needed.</param>
            /// <param name="lpszPhonebook">The full path to the phonebook file that contains an entry associated with the RasDialParams.RasEntryName member. If this parameter is null, the currently logged in user's phonebook entry is used.</param>
            /// <param name="rasDialParams">A pointer to a RASDIALPARAMS structure that contains calling parameter information for the connection.</param>
            /// <param name="notifierType">The value indicating the callback type specified by the lvpNotifier parameter. Valid values are 0 for no notifications, 1 for notifications by window, 2 for notifications by thread, 4 for notifications by Win32 event object, and 5 for notifications by callback function.</param>
            /// <param name="lpvNotifier">Specifies the address of a callback notification mechanism. If notifierType value is Function, this parameter must be the address of a RasDialFunc callback function. Otherwise, it must be null.</param>
            /// <param name="lphRasConn">The address of the RasConn handle variable that is initialized when the user is authenticated and receives the handle of the connection.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasDial(
                IntPtr rasDialExtensions,
                string lpszPhonebook,
                IntPtr rasDialParams,
                int notifierType,
                Delegate lpvNotifier,
                out RasConnectionHandle lphRasConn);

            /// <summary>
            /// Retrieves the currently logged in user's credentials for the specified entry. If not authorized for this particular entry, the user's call-back credentials may be returned.
            /// </summary>
            /// <param name="lpszPhonebook">The path to the ras phonebook containing the entry; use null or empty string for logged in user, pass the full path for an alternate file.</param>
            /// <param name="lpszEntryName">The name of the RAS entry to retrieve credentials for.</param>
            /// <param name="credentials">The pointer to a preallocated structure (RASCREDENTIALS) that when the function returns will hold the credentials that were obtained.</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasGetCredentials(
                string lpszPhonebook,
                string lpszEntryName,
                [In, Out] IntPtr credentials);

            /// <summary>
            /// Obtain the error string for a specific error code.
            /// </summary>
            /// <param name="uErrorValue">The error value obtained from the various ras dial methods.</param>
            /// <param name="lpszErrorString">A preallocated StringBuilder to receive the message.</param>
            /// <param name="cBufSize">The size of the string builder. [MSDN specifies 256 characters is the max.]</param>
            /// <returns>Zero on success; otherwise a non-zero error code.</returns>
            [DllImport(RasApiDll, CharSet = CharSet.Unicode)]
            public static extern int RasGetErrorString(
                int uErrorValue,
                StringBuilder lpszErrorString,
                int cBufSize);
        }
        #endregion

        #region Structures

        public static class Structures
        {
            /// <summary>
            /// Length of ras entry name.
            /// </summary>
            private const int RAS_MaxEntryName = 256;

            /// <summary>
            /// Length of file path.
            /// </summary>
            private const int MaxPath = 260;

            /// <summary>
            /// Maximum length of an area code.
            /// </summary>
            private const int RAS_MaxAreaCode = 10;

            /// <summary>
            /// Length of phone number.
            /// </summary>
            private const int RAS_MaxPhoneNumber = 128;

            /// <summary>
            /// Max device type.
            /// </summary>
            private const int RAS_MaxDeviceType = 16;

            /// <summary>
            /// Length of device name.
            /// </summary>
            private const int RAS_MaxDeviceName = 128;

            /// <summary>
            /// Length of pad type strings used for X.25 connections.
            /// </summary>
            private const int RAS_MaxPadType = 32;

            /// <summary>
            /// Length of X.25 address strings.
            /// </summary>
            private const int RAS_MaxX25Address = 200;

            /// <summary>
            /// Length of the X.25 facilities strings.
            /// </summary>
            private const int RAS_MaxFacilities = 200;

            /// <summary>
            /// Length of the X.25 user data strings.
            /// </summary>
            private const int RAS_MaxUserData = 200;

            /// <summary>
            /// Max DNS suffix length.
            /// </summary>
            private const int RAS_MaxDnsSuffix = 256;

            /// <summary>
            /// Max user name.
            /// </summary>
            private const int UNLEN = 256;

            /// <summary>
            /// Max password lenght.
            /// </summary>
            private const int PWLEN = 256;

            /// <summary>
            /// Max domain name length.
            /// </summary>
            private const int DNLEN = 15;

            /// <summary>
            /// Local Identifer structure.
            /// </summary>
            public struct Luid
            {
                /// <summary>
                /// Low portion.
                /// </summary>
                public uint LowPart;

                /// <summary>
                /// Hiw portion.
                /// </summary>
                public int HighPart;
            }

            /// <summary>
            /// Contains information about a RAS connection.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
            public struct RASCONN
            {
                /// <summary>
                /// Size of the structure, in bytes.
                /// </summary>
                public int size;

                /// <summary>
                /// Handle to the RAS connection.
                /// </summary>
                public IntPtr handle;

                /// <summary>
                /// Entry name.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
                public string entryName;

                /// <summary>
                /// Device type.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
                public string deviceType;

                /// <summary>
                /// Device name.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
                public string deviceName;

                /// <summary>
                /// Phone book path.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string phoneBook;

                /// <summary>
                /// Sub-entry id for the RAS sub-entry system (multilink).
                /// </summary>
                public int subEntryId;

                /// <summary>
                /// Entry id for the RAS sub-entry system (multilink).
                /// </summary>
                public Guid entryId;

                /// <summary>
                /// Status flags.
                /// </summary>
                public Enums.RASCF connectionOptions;

                /// <summary>
                /// Session id for this connection.
                /// </summary>
                public Luid sessionId;

                /// <summary>
                /// Correlation id (can be used for logging).
                /// </summary>
                public Guid correlationId;
            }

            /// <summary>
            /// Contains information about a RAS connection.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
            public struct RASCONNSTATUS
            {
                /// <summary>
                /// Size of the structure, in bytes.
                /// </summary>
                public int size;

                /// <summary>
                /// Connection state.
                /// </summary>
                public int connectionState;

                /// <summary>
                /// Associated error code.
                /// </summary>
                public int errorCode;

                /// <summary>
                /// Type of device used to make the connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
                public string deviceType;

                /// <summary>
                /// Name of the device.  
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
                public string deviceName;

                /// <summary>
                /// Phone number.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
                public string phoneNumber;

                /// <summary>
                /// Local address of the remote access connection (Win2k+).
                /// </summary>
                public RASTUNNELENDPOINT localEndPoint;

                /// <summary>
                /// Remote address of the remote access connection (Win2k+).
                /// </summary>
                public RASTUNNELENDPOINT remoteEndPoint;

                /// <summary>
                /// Connection sub-state.
                /// </summary>
                public int connectionSubState;
            }

            /// <summary>
            /// Structure holding credential information.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
            public struct RASCREDENTIALS
            {
                /// <summary>
                /// Size of the structure, in bytes.
                /// </summary>
                public int size;

                /// <summary>
                /// Flags indicating which members are valid.
                /// </summary>
                public Enums.RASCM options;

                /// <summary>
                /// Name of the user.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UNLEN + 1)]
                public string userName;

                /// <summary>
                /// Password for the specified user.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PWLEN + 1)]
                public string password;

                /// <summary>
                /// Domain of the specified user.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DNLEN + 1)]
                public string domain;
            }

            /// <summary>
            /// Contains information about the device-specific information for a remote access entry.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            public struct RASDEVSPECIFICINFO
            {
                /// <summary>
                /// Size of the structure, in bytes.
                /// </summary>
                public int size;

                /// <summary>
                /// Pointer to the device-specific structure data.
                /// </summary>
                public IntPtr cookie;
            }

            /// <summary>
            /// Contains information used to make a remote access connection extension.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            public struct RASDIALEXTENSIONS
            {
                /// <summary>
                /// Size in bytes of the structure; set to the size of the RASDIALEXTS structure.
                /// </summary>
                public int size;

                /// <summary>
                /// Set of flags that control the connection process.
                /// </summary>
                public Enums.RDEOPT options;

                /// <summary>
                /// Whether to use the file specified in the preferences.
                /// </summary>
                public IntPtr handle;

                /// <summary>
                /// Reserved.
                /// </summary>
                public IntPtr reserved;

                /// <summary>
                /// Reserved.
                /// </summary>
                public IntPtr reserved1;

                /// <summary>
                /// Contains EAP-specific input parameters.
                /// </summary>
                public RASEAPINFO eapInfo;

                /// <summary>
                /// True to skip Password Authentication Protocol.
                /// </summary>
                [MarshalAs(UnmanagedType.Bool)]
                public bool skipPppAuth;

                /// <summary>
                /// Contains the device specific information about the device selected for this connection attempt. NOTE: The actual data of this structure is passed in as a separate block following the size.
                /// </summary>
                public RASDEVSPECIFICINFO devSpecificInfo;
            }

            /// <summary>
            /// Contains calling parameter information used by the RasDial function.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
            public struct RASDIALPARAMS
            {
                /// <summary>
                /// Size of the structure, in bytes. Use the Marshal.SizeOf() method.
                /// </summary>
                public int size;

                /// <summary>
                /// Name of the entry in the phone book file.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
                public string entryName;

                /// <summary>
                /// Telephone number to dial.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
                public string phoneNumber;

                /// <summary>
                /// Callback phone number.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
                public string callbackNumber;

                /// <summary>
                /// Name associated with the entry.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UNLEN + 1)]
                public string userName;

                /// <summary>
                /// Password phrase associated with userName.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PWLEN + 1)]
                public string password;

                /// <summary>
                /// The domain name of the account.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DNLEN + 1)]
                public string domain;

                /// <summary>
                /// The entry defined by entryName to use when dialing.
                /// </summary>
                public int subEntryId;

                /// <summary>
                /// The user defined identifier that is returned to callback function handling.
                /// </summary>
                public IntPtr callbackId;

                /// <summary>
                /// Interface index of the connection.
                /// </summary>
                public int interfaceIndex;
            }

            /// <summary>
            /// Contains EAP-enabled VPN connection information.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            public struct RASEAPINFO
            {
                /// <summary>
                /// Length of the Extensible Authentication Protocol information.
                /// </summary>
                public int sizeOfEapData;

                /// <summary>
                /// Pointer to an array of bytes that contains the Extensible Authentication Protocol data.
                /// </summary>
                public IntPtr eapData;
            }

            /// <summary>
            /// Contains information about a phonebook entry.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
            public struct RASENTRY
            {
                /// <summary>
                /// Size of the structure, in bytes. (Use Marshal.SizeOf()).
                /// </summary>
                public int size;

                /// <summary>
                /// Connection configuration options.
                /// </summary>
                public Enums.RASEO options;

                /// <summary>
                /// Country id of the entry.
                /// </summary>
                public int countryId;

                /// <summary>
                /// Country code of the entry.
                /// </summary>
                public int countryCode;

                /// <summary>
                /// Area code of the entry.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxAreaCode + 1)]
                public string areaCode;

                /// <summary>
                /// Phone number of the entry.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
                public string phoneNumber;

                /// <summary>
                /// Alternate phone number offset.
                /// </summary>
                public int alternateOffset;

                /// <summary>
                /// Structure that holds an IPv4 address.
                /// </summary>
                public RASIPADDR address;

                /// <summary>
                /// Structure that holds an IPv4 DNS address.
                /// </summary>
                public RASIPADDR dnsAddress;

                /// <summary>
                /// Structure that holds an IPv4 DNS address (alternate).
                /// </summary>
                public RASIPADDR dnsAddressAlt;

                /// <summary>
                /// Structure that holds the WINS address.
                /// </summary>
                public RASIPADDR winsAddress;

                /// <summary>
                /// Structure that holds the WINS address (alternative).
                /// </summary>
                public RASIPADDR winsAddressAlt;

                /// <summary>
                /// Frame size used with the compression protocol.
                /// </summary>
                public int frameSize;

                /// <summary>
                /// Networking protocols to attempt to negotiate for this connection.
                /// </summary>
                public Enums.RASNP networkProtocols;

                /// <summary>
                /// Framing protocol to use for the connection. (Deprecated as of Win2k)
                /// </summary>
                public int framingProtocol;

                /// <summary>
                /// Script to execute to establish the connection network.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string script;

                /// <summary>
                /// Name of the auto dial DLL to use for the connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string autoDialDll;

                /// <summary>
                /// Names of the autodial function to use for the connection within the auto dial dll.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string autoDialFunc;

                /// <summary>
                /// Device type to use for the connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
                public string deviceType;

                /// <summary>
                /// Name of the deivce to use for the connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
                public string deviceName;

                /// <summary>
                /// Pad type to use for the x.25 connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPadType + 1)]
                public string x25PadType;

                /// <summary>
                /// Address to dial to establish an x.25 connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxX25Address + 1)]
                public string x25Address;

                /// <summary>
                /// Facilities required to establish the x.25 connection with the host located at x25Address.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxFacilities + 1)]
                public string x25Facilities;

                /// <summary>
                /// Optional user data to use to establish the x.25 connection.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxUserData + 1)]
                public string x25UserData;

                /// <summary>
                /// Number of channels to use with multilink connections.
                /// </summary>
                public int channels;

                /// <summary>
                /// Reserved.
                /// </summary>
                public int reserved1;

                /// <summary>
                /// Reserved.
                /// </summary>
                public int reserved2;

                /// <summary>
                /// Number of remote access sub-entries.
                /// </summary>
                public int subentries;

                /// <summary>
                /// Number of remote access multilink dial modes.
                /// </summary>
                public int dialMode;

                /// <summary>
                /// Percent of extra bandwidth required to trigger multilink connection attempts (Win2k+)
                /// </summary>
                public int dialExtraPercent;

                /// <summary>
                /// Number of seconds needed to satisfy the bandwidth specified by the dialMode and dialExtraPercent members required to trigger multilink connection attemps.
                /// </summary>
                public int dialExtraSampleSeconds;

                /// <summary>
                /// Percent of extra bandwidth available before triggering the hang up of multilink connections.
                /// </summary>
                public int hangUpExtraPercent;

                /// <summary>
                /// Number of seconds needed to satisfy the bandwidth required by the dialMode and hangUpExtraPercent members that will triggering the hanging up of multilink connections.
                /// </summary>
                public int hangUpExtraSampleSeconds;

                /// <summary>
                /// Number of seconds of idle time after which the connection will be closed.
                /// </summary>
                public int idleDisconnectSeconds;

                /// <summary>
                /// The type of RAS entry.
                /// </summary>
                public Enums.RasEntryType entryType;

                /// <summary>
                /// The level of encryption to employ with this entry.
                /// </summary>
                public Enums.RasEncryptionType encryptionType;

                /// <summary>
                /// Authentication key.
                /// </summary>
                public int customAuthKey;

                /// <summary>
                /// Unique identifier assigned to this entry; generate with Guid.NewGuid().ToString();
                /// </summary>
                public Guid id;

                /// <summary>
                /// Name of the DLL that contains the IRasCustomDial interface.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string customDialDll;

                /// <summary>
                /// When entry is type VPN, this specifies the virtual private network (VPN) protocol to use.
                /// </summary>
                public Enums.RasVpnStrategy vpnStrategy;

                /// <summary>
                /// More options.
                /// </summary>
                public Enums.RASEO2 options2;

                /// <summary>
                /// Wide area network mini port index.
                /// </summary>
                public int options3;

                /// <summary>
                /// DNS suffix.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDnsSuffix)]
                public string dnsSuffix;

                /// <summary>
                /// Size of internal WAN buffer. Change this value only if compression is enabled.
                /// </summary>
                public int tcpWindowSize;

                /// <summary>
                /// Full path and file name of the phonebook to look in for the prerequisite entry name.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string prerequisitePhoneBook;

                /// <summary>
                /// Name of the connection required to dial first when using prerequisite connection entry feature.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
                public string prerequisiteEntryName;

                /// <summary>
                /// Number of times the connection will attempt to redial if the line is dropped.
                /// </summary>
                public int redialCount;

                /// <summary>
                /// Amount of time in seconds between redial attempts when the line drops.
                /// </summary>
                public int redialPause;

                /// <summary>
                /// Structure that holds an IPv6 DNS address.
                /// </summary>
                public RASIPV6ADDR ipv6DnsAddress;

                /// <summary>
                /// Structure that holds the alternate IPv6 DNS address.
                /// </summary>
                public RASIPV6ADDR ipv6DnsAddressAlt;

                /// <summary>
                /// Metric value for IPv4 interface.
                /// </summary>
                public int ipv4InterfaceMetric;

                /// <summary>
                /// Metric value for IPv6 interface.
                /// </summary>
                public int ipv6InterfaceMetric;

                /// <summary>
                /// IPv6 address.
                /// </summary>
                public RASIPV6ADDR ipv6Address;

                /// <summary>
                /// Length of the IPv6 prefix.
                /// </summary>
                public int ipv6PrefixLength;

                /// <summary>
                /// Network experienced link drop in Seconds.
                /// </summary>
                public int networkOutageTime;
            }

            /// <summary>
            /// Reports information about a RAS phonebook entry.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
            public struct RASENTRYNAME
            {
                /// <summary>
                /// Size of the structure, in bytes. (Use Marshal.SizeOf).
                /// </summary>
                public int size;

                /// <summary>
                /// Name of the entry.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
                public string name;

                /// <summary>
                /// Type of phonebook to load.
                /// </summary>
                public Enums.RasPhoneBookType phoneBookType;

                /// <summary>
                /// Path to the phonebook.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath + 1)]
                public string phoneBookPath;
            }

            /// <summary>
            /// Contains an IP address.
            /// </summary>
            public struct RASIPADDR
            {
                /// <summary>
                /// 4 byte array inidicating ip address.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public byte[] addr;
            }

            /// <summary>
            /// Contains an IPv6 address.
            /// </summary>
            public struct RASIPV6ADDR
            {
                /// <summary>
                /// 16 byte array inidicating ip address.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] addr;
            }

            /// <summary>
            /// Contains the local and remote address of the remote access connection.
            /// </summary>
            public struct RASTUNNELENDPOINT
            {
                /// <summary>
                /// Type of endpoint.
                /// </summary>
                public Enums.RASTUNNELENDPOINTTYPE type;

                /// <summary>
                /// The tunnel endpoint.  
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] addr;
            }

            /// <summary>
            /// Contains RAS connection statistics.
            /// </summary>
            public struct RAS_STATS
            {
                /// <summary>
                /// Size of the structure, in bytes.
                /// </summary>
                public int size;

                /// <summary>
                /// Current transmitted byte count.
                /// </summary>
                public uint bytesTransmitted;

                /// <summary>
                /// Current received byte count.
                /// </summary>
                public uint bytesReceived;

                /// <summary>
                /// Current transmitted frame count.
                /// </summary>
                public uint framesTransmitted;

                /// <summary>
                /// Current received frame count.
                /// </summary>
                public uint framesReceived;

                /// <summary>
                /// Current CRC error count.
                /// </summary>
                public uint crcError;

                /// <summary>
                /// Current time-out error count.
                /// </summary>
                public uint timeoutError;

                /// <summary>
                /// Current alignment error count.
                /// </summary>
                public uint alignmentError;

                /// <summary>
                /// Current hardware overrun count.
                /// </summary>
                public uint hardwareOverrunError;

                /// <summary>
                /// Current frame error count.
                /// </summary>
                public uint framingError;

                /// <summary>
                /// Current buffer overrun count.
                /// </summary>
                public uint bufferOverrunError;

                /// <summary>
                /// Incoming compression equation.
                /// </summary>
                public uint compressionRatioIn;

                /// <summary>
                /// Outgoing compression equation.
                /// </summary>
                public uint compressionRatioOut;

                /// <summary>
                /// Device link speed.
                /// </summary>
                public uint linkSpeed;

                /// <summary>
                /// The duration of this connection.
                /// </summary>
                public uint connectionDuration;
            }
        }
        #endregion
    }
}
