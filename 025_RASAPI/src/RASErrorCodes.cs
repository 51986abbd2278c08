/*
 * Maps numeric RAS error codes to English description strings. The constructor fills a private
 * dictionary once through InitializeErrorCodes, and after that GetDescription only reads it.
 * GetDescription returns the stored text for a known code, or builds a fallback string for any
 * other integer. The table holds 304 entries in three contiguous blocks. Each text is returned
 * exactly as written, including any trailing space and any appended Windows version note.
 * Instances share no state, and each object builds and owns its own table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RASAPI
{
    /// <summary>
    /// Holds the whole code-to-text table for each instance and offers a single read path. The
    /// table is built in the constructor and no member here changes it afterwards, so two calls to
    /// GetDescription with the same code on the same object return the same string. Each new
    /// instance repeats all 304 insertions, so code that does many lookups can keep one instance
    /// and reuse it rather than construct one per call.
    /// </summary>
    public class RASErrorCodes
    {
        /// <summary>
        /// The key is the numeric error code, and the value is the text that GetDescription hands
        /// back unchanged. The field initializer creates an empty dictionary, so the field is
        /// non-null before InitializeErrorCodes runs. Keys must be unique because Add throws
        /// ArgumentException when a code is already present. A repeated code in the initializer
        /// would therefore make the constructor fail, and no instance could be created.
        /// </summary>
        private Dictionary<int, string> errorCodes = new Dictionary<int, string>();

        /// <summary>
        /// Construction and population happen together, so every entry is present when the
        /// constructor returns and GetDescription needs no lazy-loading check. If any Add call
        /// throws, the exception leaves the constructor and the caller gets no object. The work is
        /// a fixed series of insertions that takes no input, so every construction yields the same
        /// table.
        /// </summary>
        public RASErrorCodes()
        {
            InitializeErrorCodes();
        }

        /// <summary>
        /// Looks the code up in the table and returns either the stored text or a fallback built
        /// from the code. Both outcomes are non-null strings, so callers can print or concatenate
        /// the result without a null check. For example, GetDescription(691) returns the
        /// credential-rejection text stored for 691, while GetDescription(-1) returns "Unknown
        /// error code -1. ". The method never writes to the table.
        /// </summary>
        public string GetDescription(int code)
        {
            // An unknown code returns a generic fallback text that includes the code.
            // Only 600–847, 900–946 and 948–956 are present, so 947, anything from 848 to 899,
            // anything below 600 and anything above 956 get the fallback text.
            string description;
            // TryGetValue does the lookup in one hash lookup and reports a miss through its return
            // value. The dictionary indexer would throw KeyNotFoundException instead. On a hit,
            // the out variable holds the stored string, and that same instance is returned with no
            // copy or new allocation. On a miss, control falls through to the fallback below.
            // Lookup cost does not depend on the number of entries or on the gaps between codes.
            if (errorCodes.TryGetValue(code, out description))
                return description;
            // Concatenation turns the int into its decimal text, keeping the sign and adding no
            // padding. For example, 1000 gives "Unknown error code 1000. " and int.MinValue gives
            // "Unknown error code -2147483648. " without overflow. Unlike a hit, each miss builds
            // a new string. The result ends in a period and a space, the same ending many table
            // texts carry, so anything appended after either kind of result is separated the same
            // way.
            return "Unknown error code " + code + ". ";
        }

        /// <summary>
        /// Fills the table with one Add per code, in ascending code order. That order has no effect
        /// on lookups, because the dictionary locates keys by hash rather than by insertion order.
        /// The constructor is the only caller in this class. A second call on the same instance
        /// would throw ArgumentException at the very first Add, because 600 would already be a key.
        /// </summary>
        private void InitializeErrorCodes()
        {
            // This is the lowest key in the table. Codes below 600, including 0, get the fallback text.
            errorCodes.Add(600, "An operation is pending." );
            // Each text is stored exactly as written, so GetDescription(601) returns this string
            // with no trimming or formatting. Editing a text here changes what every caller shows
            // for that code. The number itself is the key callers pass in, so renumbering an entry
            // breaks lookups for the old code.
            errorCodes.Add(601, "The port handle supplied is not valid." );
            errorCodes.Add(602, "The specified port is already open." );
            errorCodes.Add(603, "The buffer supplied is too small." );
            errorCodes.Add(604, "The port information specified is incorrect." );
            errorCodes.Add(605, "The port information specified cannot be set. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            // This text ends with a period and an ordinary space, while 605 ends with its note and
            // no trailing space. Both endings occur throughout the table. Trimming the result
            // gives uniform output, and assuming either ending does not.
            errorCodes.Add(606, "The port specified is not connected. " );
            errorCodes.Add(607, "An event that is not valid was detected. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(608, "The specified device does not exist. " );
            errorCodes.Add(609, "The specified device type does not exist. " );
            errorCodes.Add(610, "The buffer supplied is not valid. " );
            errorCodes.Add(611, "A route was specified that is not available. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(612, "The specified route is not allocated. " );
            errorCodes.Add(613, "The specified compression is not valid. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(614, "There were insufficient buffers available. " );
            errorCodes.Add(615, "The specified port was not found. " );
            errorCodes.Add(616, "An asynchronous request is pending. " );
            errorCodes.Add(617, "The specified port or device is already disconnecting. " );
            errorCodes.Add(618, "The specified port is not open. " );
            errorCodes.Add(619, "The specified port is disconnected. " );
            errorCodes.Add(620, "No endpoints could be determined. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            // Codes 621 through 625 cover phone book file steps in sequence: open, load, find
            // entry, write, and content not valid. Each step is its own key, so a caller gets the
            // description for a specific step only by passing the exact code it received.
            errorCodes.Add(621, "Cannot open the specified phone book file. " );
            errorCodes.Add(622, "Cannot load the specified phone book file. " );
            errorCodes.Add(623, "Cannot find the specified phone book entry. " );
            errorCodes.Add(624, "Cannot write to the specified phone book file. " );
            errorCodes.Add(625, "Information found in the specified phone book is not valid. " );
            errorCodes.Add(626, "A string could not be loaded. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(627, "Cannot find the specified key. " );
            // Codes 628 to 631 all describe a disconnection and differ only in cause: unspecified,
            // the remote computer, hardware failure, or the user. GetDescription draws no link
            // between them. A caller that wants to treat every disconnection alike has to compare
            // against these codes itself.
            errorCodes.Add(628, "The specified port was disconnected. " );
            errorCodes.Add(629, "The specified port was disconnected by the remote computer. " );
            errorCodes.Add(630, "The specified port was disconnected due to hardware failure. " );
            errorCodes.Add(631, "The specified port was disconnected by the user. " );
            errorCodes.Add(632, "Incorrect structure size. " );
            // A text can name more than one possible cause, as this one does with "already in use
            // or is not configured". GetDescription returns one fixed string per code and cannot
            // narrow it down to the actual cause.
            errorCodes.Add(633, "The specified port is already in use or is not configured for remote access dial-out. " );
            errorCodes.Add(634, "Your computer could not be registered on the remote network. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            // Code 635 has its own generic sentence as a real table entry. GetDescription(635)
            // returns this stored text, and "Unknown error code 635. " is never produced. The
            // fallback appears only for codes that have no entry at all.
            errorCodes.Add(635, "An unknown error has occurred. " );
            errorCodes.Add(636, "The wrong device is attached to the specified port. " );
            errorCodes.Add(637, "A string was detected that could not be converted. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(638, "The request has timed out. " );
            errorCodes.Add(639, "No asynchronous net is available. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(640, "An error has occurred involving NetBIOS. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(641, "he server cannot allocate NetBIOS resources needed to support the client. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(642, "One of your computer's NetBIOS names is already registered on the remote network. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(643, "A network adapter at the server failed. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(644, "You will not receive network message popups. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(645, "An internal authentication error has occurred. " );
            errorCodes.Add(646, "The specified account is not permitted to log in at this time of day. " );
            errorCodes.Add(647, "The specified account is disabled. " );
            errorCodes.Add(648, "The specified password has expired. " );
            errorCodes.Add(649, "The specified account does not have remote access permissions. " );
            errorCodes.Add(650, "The remote access server is not responding. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(651, "Your modem or other connection device has reported an error. " );
            errorCodes.Add(652, "An unrecognized response was returned by the device. " );
            errorCodes.Add(653, "A macro required by the device was not found in the device .INF file section. " );
            errorCodes.Add(654, "A command or response in the device .INF file section refers to an undefined macro. " );
            // The angle brackets in this text and the next one are literal characters.
            // GetDescription returns them unescaped, so a caller that inserts the text into HTML
            // or XML has to encode it, or the brackets may be read as markup.
            errorCodes.Add(655, "The <message> macro was not found in the device .INF file section. " );
            errorCodes.Add(656, "The <defaultoff> macro in the device .INF file section contains an undefined macro. " );
            errorCodes.Add(657, "The device .INF file could not be opened. " );
            errorCodes.Add(658, "The device name in the device .INF or media .INI file is too long. " );
            errorCodes.Add(659, "The media .INI file refers to an unknown device name. " );
            errorCodes.Add(660, "The device .INF file contains no responses for the command. " );
            errorCodes.Add(661, "The device .INF file is missing a command. " );
            errorCodes.Add(662, "Attempted to set a macro not listed in device .INF file section. " );
            errorCodes.Add(663, "The media .INI file refers to an unknown device type. " );
            errorCodes.Add(664, "Cannot allocate memory. " );
            errorCodes.Add(665, "The port is not configured for remote access. " );
            errorCodes.Add(666, "Your modem or other connection device is not functioning. " );
            errorCodes.Add(667, "Cannot read the media .INI file. " );
            // Code 668 is a plain notice that the connection dropped. It is separate from the
            // cause-specific disconnection codes 628 to 631 and from the termination reasons 828
            // to 834, and each has its own text.
            errorCodes.Add(668, "The connection was dropped. " );
            errorCodes.Add(669, "The usage parameter in the media .ini file is not valid. " );
            errorCodes.Add(670, "Cannot read the section name from the media .INI file. " );
            errorCodes.Add(671, "Cannot read the device type from the media .INI file. " );
            errorCodes.Add(672, "Cannot read the device name from the media .INI file. " );
            errorCodes.Add(673, "Cannot read the usage from the media .INI file. " );
            errorCodes.Add(674, "The system was unable to read the maximum carrier connection speed from the media .INI file. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(675, "Cannot read the usage from the media .INI file. " );
            // Codes 676 through 680 describe the outcome of dialing a line: busy, a person
            // answered, no answer, no carrier, and no dial tone. Each Add stands alone, so nothing
            // here depends on these codes staying adjacent.
            errorCodes.Add(676, "The line is busy. " );
            errorCodes.Add(677, "A person answered instead of a modem. " );
            errorCodes.Add(678, "There is no answer. " );
            errorCodes.Add(679, "Cannot detect a carrier signal. " );
            errorCodes.Add(680, "There is no dial tone. " );
            errorCodes.Add(681, "The modem (or other connecting device) reported a general error. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(682, "There was an error in writing the section name. " );
            errorCodes.Add(683, "There was an error in writing the device type. " );
            errorCodes.Add(684, "There was an error in writing the device name. " );
            errorCodes.Add(685, "There was an error in writing the maximum connection speed. " );
            errorCodes.Add(686, "There was an error in writing the maximum carrier speed. " );
            errorCodes.Add(687, "There was an error in writing the usage. " );
            errorCodes.Add(688, "There was an error in writing the default-off. " );
            errorCodes.Add(689, "There was an error in reading the default-off. " );
            errorCodes.Add(690, "The media .INI file is empty. " );
            // Code 691 reports credentials rejected on the domain, and 924 in the router block
            // uses nearly the same wording for a remote peer. They are separate keys with separate
            // strings, so editing one leaves the other unchanged, and the two strings do not
            // compare equal.
            errorCodes.Add(691, "Access denied because the user name, password, or both is not valid on the domain. " );
            errorCodes.Add(692, "A hardware failure has occurred in the port or attached device " );
            errorCodes.Add(693, "The macro is not a binary macro. " );
            errorCodes.Add(694, "DCB not found. " );
            errorCodes.Add(695, "State machines are not started. " );
            errorCodes.Add(696, "State machines are already started. " );
            errorCodes.Add(697, "Partial response looping. " );
            errorCodes.Add(698, "A response key name in the device .INF file is not in the expected format. " );
            errorCodes.Add(699, "The device response caused a buffer overflow. " );
            errorCodes.Add(700, "The expanded command in the device .INF file is too long. " );
            errorCodes.Add(701, "The device moved to a connection speed that is not supported by the COM driver. " );
            errorCodes.Add(702, "Device response received when none expected. " );
            errorCodes.Add(703, "An error occurred because the interactive mode is enabled. " );
            errorCodes.Add(704, "A bad callback number was specified. " );
            errorCodes.Add(705, "The specified authentication state is not valid. " );
            errorCodes.Add(706, "An error occurred when writing the initial connection speed. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(707, "An X.25 diagnostic indication was received. " );
            errorCodes.Add(708, "The specified account has expired. " );
            errorCodes.Add(709, "An error occurred while attempting to change the password on the domain. " );
            errorCodes.Add(710, "Serial overrun errors were detected while communicating with your modem. " );
            errorCodes.Add(711, "RasMan initialization failure. Check the event log. " );
            // Deprecation notes are attached to single entries, not to ranges. For example, 712
            // carries one while its neighbours 711 and 713 do not. GetDescription(712) returns the
            // description and the note together as one string.
            errorCodes.Add(712, "The two-way port is initializing. Wait a few seconds and redial. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(713, "No active ISDN lines are available. " );
            errorCodes.Add(714, "No ISDN channels are available to make the call. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(715, "Too many errors occurred because of poor phone line quality. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(716, "The remote access IP configuration is unusable. " );
            errorCodes.Add(717, "No IP addresses are available in the static pool of remote access IP addresses. " );
            errorCodes.Add(718, "A PPP timeout occurred. " );
            errorCodes.Add(719, "The connection was terminated by the remote computer. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(720, "No PPP control protocols are configured. " );
            errorCodes.Add(721, "The remote PPP peer is not responding. " );
            errorCodes.Add(722, "The PPP packet is not valid. " );
            errorCodes.Add(723, "The phone number, including the prefix and suffix, is too long. " );
            errorCodes.Add(724, "The IPX protocol cannot dial out on the modem (or other connecting device) because this computer is not configured for dialing out (it is an IPX router). Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(725, "The IPX protocol cannot dial in on the modem (or other connecting device) because this computer is not configured for dialing in (the IPX router is not installed). Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(726, "The IPX protocol cannot be used for dial-out on more than one port at a time. " );
            errorCodes.Add(727, "Cannot access TCPCFG.DLL. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(728, "Cannot find an IP adapter bound to remote access. " );
            errorCodes.Add(729, "SLIP cannot be used unless the IP protocol is installed. " );
            errorCodes.Add(730, "Computer registration is not complete. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(731, "The specified protocol is not configured. " );
            errorCodes.Add(732, "The PPP negotiation is not converging. " );
            errorCodes.Add(733, "the PPP control protocol for the specified network protocol is not available on the server. " );
            errorCodes.Add(734, "The PPP link control protocol was terminated. " );
            errorCodes.Add(735, "The requested address was rejected by the server. " );
            errorCodes.Add(736, "The remote computer terminated the control protocol. " );
            errorCodes.Add(737, "Loopback detected. " );
            errorCodes.Add(738, "The server did not assign an address. " );
            errorCodes.Add(739, "The remote server cannot use the Windows\u00a0NT encrypted password. " );
            errorCodes.Add(740, "The TAPI devices configured for remote access failed to initialize or were not installed correctly. " );
            errorCodes.Add(741, "The local computer does not support encryption. " );
            errorCodes.Add(742, "The remote server does not support encryption. " );
            errorCodes.Add(743, "The remote computer requires data encryption. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(744, "The system cannot use the IPX network number assigned by the remote computer. Additional information is provided in the event log. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(745, "The Session Management Module (SMM) is not valid. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(746, "The SMM is uninitialized. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(747, "No MAC for port. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(748, "The SMM timed out. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(749, "A bad phone number was specified. " );
            errorCodes.Add(750, "The wrong SMM was specified. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            // This text itself lists the 18 characters allowed in a callback number. The class
            // only stores and returns the sentence, and nothing here checks a phone number against
            // that list.
            errorCodes.Add(751, "The callback number contains a character that is not valid. Only the following 18 characters are allowed: 0 to 9, T, P, W, (, ), -, @, and space. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(752, "A syntax error was encountered while processing a script. " );
            errorCodes.Add(753, "The connection could not be disconnected because it was created by the multi-protocol router. " );
            errorCodes.Add(754, "The system could not find the multi-link bundle. " );
            errorCodes.Add(755, "The system cannot perform automated dial because this connection has a custom dialer specified. " );
            errorCodes.Add(756, "This connection is already being dialed. " );
            errorCodes.Add(757, "RAS could not be started automatically. Additional information is provided in the event log. " );
            errorCodes.Add(758, "Internet Connection Sharing (ICS) is already enabled on the connection. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(759, "An error occurred while the existing Internet Connection Sharing settings were being changed. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(760, "An error occurred while routing capabilities were being enabled. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(761, "An error occurred while Internet Connection Sharing was being enabled for the connection. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(762, "An error occurred while the local network was being configured for sharing. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(763, "Internet Connection Sharing cannot be enabled. There is more than one LAN connection other than the connection to be shared. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(764, "No smart card reader is installed. " );
            errorCodes.Add(765, "Internet Connection Sharing cannot be enabled. A LAN connection is already configured with the IP address that is required for automatic IP addressing. " );
            // Several texts in this range run to more than one sentence. No length limit is
            // applied anywhere in the class, so a caller with a fixed-width display receives the
            // full text and has to shorten it itself.
            errorCodes.Add(766, "A certificate could not be found. Connections that use the L2TP protocol over IPSec require the installation of a machine certificate, also known as a computer certificate. " );
            errorCodes.Add(767, "Internet Connection Sharing cannot be enabled. The LAN connection selected as the private network has more than one IP address configured. Please reconfigure the LAN connection with a single IP address before enabling Internet Connection Sharing. " );
            errorCodes.Add(768, "The connection attempt failed because of failure to encrypt data. " );
            errorCodes.Add(769, "The specified destination is not reachable. " );
            errorCodes.Add(770, "The remote computer rejected the connection attempt. " );
            errorCodes.Add(771, "The connection attempt failed because the network is busy. " );
            errorCodes.Add(772, "The remote computer's network hardware is incompatible with the type of call requested. " );
            errorCodes.Add(773, "The connection attempt failed because the destination number has changed. " );
            errorCodes.Add(774, "The connection attempt failed because of a temporary failure. Try connecting again. " );
            errorCodes.Add(775, "The call was blocked by the remote computer. " );
            errorCodes.Add(776, "The call could not be connected because the remote computer has invoked the Do Not Disturb feature. " );
            errorCodes.Add(777, "The connection attempt failed because the modem or other connection device on the remote computer is out of order. " );
            // Codes 778 and 801 both describe a failure to verify the server's identity, and 801
            // adds the certificate detail. Each code returns only its own wording.
            errorCodes.Add(778, "It was not possible to verify the identity of the server. " );
            errorCodes.Add(779, "To dial out using this connection you must use a smart card. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(780, "An attempted function is not valid for this connection. " );
            errorCodes.Add(781, "The encryption attempt failed because no valid certificate was found. Note\u00a0\u00a0Deprecated in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(782, "Connection Sharing (NAT) is currently installed as a routing protocol, and must be removed before enabling Internet Connection Sharing. " );
            errorCodes.Add(783, "Internet Connection Sharing cannot be enabled. The LAN connection selected as the private network is either not present, or is disconnected from the network. Please ensure that the LAN adapter is connected before enabling Internet Connection Sharing. " );
            errorCodes.Add(784, "You cannot dial using this connection at login time because it is configured to use a user name different than the one on the smart card. If you want to use this connection at login time, you must configure it to use the user name on the smart card. " );
            errorCodes.Add(785, "You cannot dial using this connection at login time because it is not configured to use a smart card. If you want to use it at login time, you must edit the properties of this connection so that it uses a smart card. " );
            // Codes 786 through 793 all begin with the same L2TP failure phrase and then give a
            // different cause. Lookup is by exact key, so a caller gets only the matching cause.
            // Code 835 in the next block starts with the same sentence as 787 and then adds an
            // explanation.
            errorCodes.Add(786, "The L2TP connection attempt failed because there is no valid machine certificate on your computer for security authentication. " );
            errorCodes.Add(787, "The L2TP connection attempt failed because the security layer could not authenticate the remote computer. " );
            errorCodes.Add(788, "The L2TP connection attempt failed because the security layer could not negotiate compatible parameters with the remote computer. " );
            errorCodes.Add(789, "The L2TP connection attempt failed because the security layer encountered a processing error during initial negotiations with the remote computer. " );
            errorCodes.Add(790, "The L2TP connection attempt failed because certificate validation on the remote computer failed. " );
            errorCodes.Add(791, "The L2TP connection attempt failed because security policy for the connection was not found. " );
            errorCodes.Add(792, "The L2TP connection attempt failed because security negotiation timed out. " );
            errorCodes.Add(793, "The L2TP connection attempt failed because an error occurred while negotiating security. " );
            errorCodes.Add(794, "The Framed Protocol RADIUS attribute for this user is not PPP. " );
            errorCodes.Add(795, "The Tunnel Type RADIUS attribute for this user is not correct. " );
            errorCodes.Add(796, "The Service Type RADIUS attribute for this user is neither Framed nor Callback Framed. " );
            errorCodes.Add(797, "A connection to the remote computer could not be established because the modem was not found or was busy. " );
            errorCodes.Add(798, "A certificate could not be found that can be used with the Extensible Authentication Protocol (EAP). " );
            errorCodes.Add(799, "Internet Connection Sharing (ICS) cannot be enabled due to an IP address conflict on the network. ICS requires the host be configured to use\u00a0192.168.0.1. Ensure that no other client on the network is configured to use192.168.0.1. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(800, "Unable to establish the VPN connection. The VPN server may be unreachable, or security parameters may not be configured properly for this connection. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(801, "This connection is configured to validate the identity of the access server, but Windows cannot verify the digital certificate sent by the server. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(802, "The card supplied was not recognized. Please check that the card is inserted correctly, and fits securely. Note\u00a0\u00a0Supported in Windows\u00a0XP with SP1 and later versions of Windows." );
            errorCodes.Add(803, "The PEAP configuration stored in the session cookie does not match the current session configuration. Note\u00a0\u00a0Supported in Windows\u00a0XP with SP1 and later versions of Windows." );
            errorCodes.Add(804, "The PEAP identity stored in the session cookie does not match the current identity. Note\u00a0\u00a0Supported in Windows\u00a0XP with SP1 and later versions of Windows." );
            errorCodes.Add(805, "You cannot dial using this connection at login time because it is configured to use the currently-logged-in user's credentials. Note\u00a0\u00a0Supported in Windows\u00a0XP with SP1 and later versions of Windows." );
            // The VPN texts from 806 to 811 each run to several sentences and list likely causes.
            // Each is still a single string, so a caller that wants only the first sentence has to
            // split it. The split should not assume every text ends with the same punctuation.
            errorCodes.Add(806, "A connection between your computer and the VPN server has been started, but the VPN connection cannot be completed. The most common cause for this is that at least one Internet device (for example, a firewall or a router) between your computer and the VPN server is not configured to allow Generic Routing Encapsulation (GRE) protocol packets. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(807, "The network connection between your computer and the VPN server was interrupted. This can be caused by a problem in the VPN transmission and is commonly the result of internet latency or simply that your VPN server has reached capacity. Try to reconnect to the VPN server. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(808, "The network connection between your computer and the VPN server could not be established because the remote server refused the connection. This is typically caused by a mismatch between the server's configuration and your connection settings. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(809, "The network connection between your computer and the VPN server could not be established because the remote server is not responding. This could be because one of the network devices (for example, firewalls, NAT, routers) between your computer and the remote server is not configured to allow VPN connections. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(810, "A network connection between your computer and the VPN server was started, but the VPN connection was not completed. This is typically caused by the use of an incorrect or expired certificate for authentication between the client and the server. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows" );
            errorCodes.Add(811, "The network connection between your computer and the VPN server could not be established because the remote server is not responding. This is typically caused by a pre-shared key problem between the client and server. A pre-shared key is used to guarantee you are who you say you are in an IP Security (IPSec) communication cycle. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(812, "The connection was prevented because of a policy configured on your RAS/VPN server. Specifically, the authentication method used by the server to verify your username and password may not match the authentication method configured in your connection profile. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            // Codes 813 to 815 cover broadband connections: a second connection on a device
            // already in use, missing Ethernet connectivity, and a server that does not respond.
            // Like every entry, they go through the same lookup with no special handling.
            errorCodes.Add(813, "You have attempted to establish a second broadband connection while a previous broadband connection is already established using the same device or port. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(814, "The underlying Ethernet connectivity required for the broadband connection was not found. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(815, "The broadband network connection could not be established on your computer because the remote server is not responding. This could be caused by a value that is not valid for the 'Service Name' field for this connection. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(816, "A feature or setting you have tried to enable is no longer supported by the remote access service. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(817, "Cannot delete a connection while it is connected. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            // Codes 818 through 822 describe failures of the NAP enforcement client, and 836 adds
            // one more NAP entry. They are ordinary table entries, and GetDescription treats them
            // no differently from any other code.
            errorCodes.Add(818, "The Network Access Protection (NAP) enforcement client could not create system resources for remote access connections. Some network services or resources might not be available. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(819, "The Network Access Protection Agent (NAP Agent) service has been disabled or is not installed on this computer. Some network services or resources might not be available. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(820, "The Network Access Protection (NAP) enforcement client failed to register with the Network Access Protection Agent (NAP Agent) service. Some network services or resources might not be available. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(821, "The Network Access Protection (NAP) enforcement client was unable to process the request because the remote access connection does not exist. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(822, "The Network Access Protection (NAP) enforcement client did not respond. Some network services or resources might not be available. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(823, "The Crypto-Binding type-length-value (TLV) received is not valid. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(824, "Crypto-Binding TLV was not received. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            // Code 825's text recommends an action, switching the tunnel type. The class returns
            // that advice only as text and does nothing else for this code.
            errorCodes.Add(825, "Point-to-Point Tunneling Protocol (PPTP) is incompatible with IPv6. Change the type of virtual private network to Layer Two Tunneling Protocol (L2TP). Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(826, "EAPTLS validation of the cached credentials failed. Discard cached credentials. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(827, "The L2TP/IPsec connection cannot be completed because the IKE and AuthIP IPSec Keying Modules service and/or the Base Filtering Engine service is not running. These services are required to establish an L2TP/IPSec connection. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            // Codes 828 through 834 each give a reason a connection was terminated: idle timeout,
            // link failure, logoff, user switch, hibernation, suspend, or the connection manager
            // stopping. A caller logging disconnect reasons gets these texts only by passing these
            // exact codes.
            errorCodes.Add(828, "The connection was terminated because of idle timeout. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(829, "The modem (or other connecting device) was disconnected due to link failure. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(830, "The connection was terminated because user logged off. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(831, "The connection was terminated because user switch happened. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(832, "The connection was terminated because of hibernation. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(833, "The connection was terminated because the system got suspended. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(834, "The connection was terminated because Remote Access Connection manager stopped. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(835, "The L2TP connection attempt failed because the security layer could not authenticate the remote computer. This could be because one or more fields of the certificate presented by the remote server could not be validated as belonging to the target destination. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            errorCodes.Add(836, "The machine is not NAP capable. Note\u00a0\u00a0Supported in Windows\u00a0Vista and later versions of Windows." );
            // Entries 837 to 847 carry a Windows 7 note, the latest version named in this block.
            // Code 956 at the end of the table carries the same note.
            errorCodes.Add(837, "Invalid Tunnel ID. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(838, "Another update connection request is in progress. RAS allows only one update connection request at a time. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            // Every text is a fixed English string. No culture or resource lookup is involved, so
            // each caller gets the same wording whatever the current thread culture is.
            errorCodes.Add(839, "Negotiating using configured protocol is disable. Edit connection properties and select different protocol for negotiation and try again. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(840, "Internal address negotiation failed. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(841, "Client has to request an Internal IPv4 or IPv6 address. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(842, "Traffic Selectors negotiation failed. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(843, "Mobility is disabled for this connection. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(844, "The VPN Connection is still connecting or re-authenticating because of Quarantine state change. Initiate mobile update only when connection state is 'Connected'. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(845, "Server rejected client authentication, due to unexpected TLV or value mismatch for a TLV. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            errorCodes.Add(846, "Either VPN destination preference is not selected by the user or it is no longer valid. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            // This is the last key of the first contiguous block, and the next Add uses 900. The
            // table is a hash map, so the missing range costs no memory or lookup time.
            // GetDescription relies only on key presence and does no range check of its own.
            errorCodes.Add(847, "Cached smart card credential is invalid. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            // Codes 900 through 946 concern the router and demand-dial interfaces. This block has
            // no gaps, so every code from 900 to 946 returns stored text rather than the fallback.
            errorCodes.Add(900, "The router is not running. " );
            errorCodes.Add(901, "The interface is already connected. " );
            errorCodes.Add(902, "The specified protocol identifier is not known to the router. " );
            errorCodes.Add(903, "The Demand-dial Interface Manager (DDM) is not running. " );
            errorCodes.Add(904, "An interface with this name is already registered with the router. " );
            errorCodes.Add(905, "An interface with this name is not registered with the router. " );
            errorCodes.Add(906, "The interface is not connected. " );
            errorCodes.Add(907, "The specified protocol is stopping. " );
            errorCodes.Add(908, "The interface is connected and hence cannot be deleted. " );
            errorCodes.Add(909, "The interface credentials have not been set. " );
            errorCodes.Add(910, "This interface is already in the process of connecting. " );
            errorCodes.Add(911, "An update of routing information on this interface is already in progress. " );
            errorCodes.Add(912, "The interface configration is not valid. There is already another interface that is connected to the same interface on the remote router. " );
            errorCodes.Add(913, "A Remote Access Client attempted to connect over a port that was reserved for routers only. " );
            errorCodes.Add(914, "A Demand Dial Router attempted to connect over a port that was reserved for Remote Access Clients only. " );
            errorCodes.Add(915, "The client interface with this name already exists and is currently connected. " );
            errorCodes.Add(916, "The interface is in a disabled state. " );
            errorCodes.Add(917, "The authentication protocol was rejected by the remote peer. " );
            errorCodes.Add(918, "There are no authentication protocols available for use. " );
            // Codes 919 and 942 both describe an authentication mismatch between the connection
            // profile and the RAS/VPN server, in different words, and 812 in the previous block is
            // a third variant. Each is its own key, so callers get whichever wording matches the
            // code they pass.
            errorCodes.Add(919, "The connection could not be established because the authentication protocol used by the RAS/VPN server to verify your username and password could not be matched with the settings in your connection profile. " );
            errorCodes.Add(920, "The remote account does not have Remote Access permission. " );
            errorCodes.Add(921, "The remote account has expired. " );
            errorCodes.Add(922, "The remote account is disabled. " );
            errorCodes.Add(923, "The remote account is not permitted to logon at this time of day. " );
            // This is the remote-peer counterpart of the domain credential text stored for 691. An
            // equality test between the two strings returns false even though they describe the
            // same kind of rejection.
            errorCodes.Add(924, "Access was denied to the remote peer because the user name, password, or both is not valid on the domain. " );
            errorCodes.Add(925, "There are no routing enabled ports available for use by this demand dial interface. " );
            errorCodes.Add(926, "The port has been disconnected due to inactivity. " );
            errorCodes.Add(927, "The interface is not reachable at this time. " );
            errorCodes.Add(928, "The Demand Dial service is in a paused state. " );
            errorCodes.Add(929, "The interface has been disconnected by the administrator. " );
            errorCodes.Add(930, "The authentication server did not respond to authentication requests in a timely fashion. " );
            errorCodes.Add(931, "The maximum number of ports allowed for use in the multi-linked connection has been reached. " );
            errorCodes.Add(932, "The connection time limit for the user has been reached. " );
            // Codes 933 to 935 report limits reached for LAN interfaces, demand-dial interfaces
            // and remote access clients, and 931 and 932 report a port limit and a connection time
            // limit. The limit values themselves are not stored anywhere in this class.
            errorCodes.Add(933, "The maximum limit on the number of LAN interfaces supported has been reached. " );
            errorCodes.Add(934, "The maximum limit on the number of Demand Dial interfaces supported has been reached. " );
            errorCodes.Add(935, "The maximum limit on the number of Remote Access Clients supported has been reached. " );
            errorCodes.Add(936, "The port has been disconnected due to the Bandwidth Allocation Protocol (BAP) policy. " );
            errorCodes.Add(937, "Because another connection of your type is in use, the incoming connection cannot accept your connection request. " );
            // Codes 938 and 939 concern locating and answering RADIUS servers. The RADIUS packet
            // checks continue in the final block starting at 948.
            errorCodes.Add(938, "No RADIUS servers were located on the network. " );
            errorCodes.Add(939, "The response received from the RADIUS authentication server was not valid. Make sure that the case sensitive secret password for the RADIUS server is set correctly. " );
            errorCodes.Add(940, "You do not have permission to connect at this time. " );
            errorCodes.Add(941, "You do not have permission to connect using the current device type. " );
            errorCodes.Add(942, "The connection could not be established because the authentication method used by your connection profile is not permitted for use by an access policy configured on the RAS/VPN server. Specifically, this could be due to configuration differences between the authentication method selected on the RAS/VPN server and the access policy configured for it. " );
            errorCodes.Add(943, "BAP is required for this user. " );
            errorCodes.Add(944, "The interface is not allowed to connect at this time. " );
            errorCodes.Add(945, "The saved router configuration is incompatible with the current router. " );
            // This is the last key of the second contiguous block. A new 900-series entry needs a
            // code not already used in either remaining block, or Add throws during construction.
            errorCodes.Add(946, "Remote Access has detected older format user accounts that will not be migrated automatically. " );
            // There is no entry for 947, so GetDescription(947) returns the fallback text even though
            // it falls inside the 900 series.
            errorCodes.Add(948, "The transport is already installed with the router. " );
            // Codes 949 through 955 each report one problem with a packet from a RADIUS server:
            // signature length, signature, missing signature, length or Id, attribute length, the
            // packet as a whole, and the authenticator. Each of these carries a Windows XP note.
            errorCodes.Add(949, "The signature length received in a packet from RADIUS server is not valid. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(950, "The signature received in a packet from RADIUS server is not valid. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(951, "Did not receive signature along with EAPMessage from RADIUS server. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(952, "The length or Id received in a packet from RADIUS server is not valid. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(953, "The length received in a packet with attribute from RADIUS server is not valid. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            errorCodes.Add(954, "The packet received from RADIUS server in not valid. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            // Code 955 closes the RADIUS packet group, and only 956 follows it before the table
            // ends.
            errorCodes.Add(955, "Authenticator does not match in packet from RADIUS server. Note\u00a0\u00a0Supported in Windows\u00a0XP and later versions of Windows." );
            // This is the highest key in the table. Any code above 956 gets the fallback text.
            errorCodes.Add(956, "Routing and Remote access server is either not configured or not running. Note\u00a0\u00a0Supported in Windows\u00a07 and later versions of Windows." );
            
        }
    }
}
