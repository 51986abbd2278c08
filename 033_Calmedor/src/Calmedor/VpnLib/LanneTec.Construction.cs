using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using App.Exceptions;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using nfapinet;
using FirewallRuleManager = FirewallRules.FirewallRuleManager;
using VpnRuleBuilder = VpnFirewall.FirewallRules.VpnRuleBuilder;
using ProcessRuleFactory = VpnFirewall.FirewallRules.ProcessRuleFactory;

namespace Calmedor.VpnLib
{
    /// <summary>
    /// The constructor, and the small helpers the other parts call: each stands for one plain call.
    /// </summary>
    public partial class LanneTec
    {
        /// <summary>
        /// Starts the filtering driver, remembers the firewall settings the rules were made for,
        /// and re-applies the disconnected rules when they change.
        /// </summary>
        internal LanneTec(Settings.Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            logger = LoggerFactory.Get(typeof(LanneTec).Name);
            ipv4Mask = new byte[] { 255, 255, 255, 255 };
            ipv6Mask = Enumerable.Repeat((byte)255, 16).ToArray();
            FirewallParams firewallParams = configuration.GetServiceSettings().FirewallParams;
            limitConnectivityToVpn = firewallParams.LimitConnectivityToVpn;
            limitAppsToVpn = firewallParams.LimitAppsToVpn;
            limitToVpnApps = new List<string>(firewallParams.LimitToVpnApps);
            filterEventHandler = InitializeDriver();
            isActive = true;
            Instance = this;
            configuration.AddSettingsChanged(new FirewallSettingsWatcher { owner = this, settingsConfig = configuration }.OnSettingsChanged);
        }

        private static string ResolveString(int id) => StringTable.ResourceStrings.GetString(id);

        private static object GetLogger(string name) => LoggerFactory.Get(name);

        private static void LogDebug(object logger, object message) => ((ILogger)logger).Debug((string)message);

        private static void LogWarning(object logger, object message) => ((ILogger)logger).Warn((string)message);

        private static void LogError(object logger, object message, Exception exception) => ((ILogger)logger).Error((string)message, exception);

        private static object GetSubLogger(object logger, string name) => ((ILogger)logger).GetSubLogger(name);

        private static void DisposeObject(object value) => ((IDisposable)value)?.Dispose();

        private static string FormatString(object format, object arg) => string.Format((string)format, arg);

        private static string FormatStringThreeArgs(object format, object arg0, object arg1) => string.Format((string)format, arg0, arg1);

        private static object ConcatStrings(string first, string second) => string.Concat(first, second);

        private static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);

        private static int GetStringLength(object value) => ((string)value).Length;

        private static object SubstringRange(object value, int start, int length) => ((string)value).Substring(start, length);

        private static object SubstringFrom(object value, int start) => ((string)value).Substring(start);

        // Settings.

        private static object GetServiceSettings(object configuration) => ((Settings.Configuration)configuration).GetServiceSettings();

        private static object GetBackupState(object configuration) => ((Settings.Configuration)configuration).GetBackupState();

        private static object GetFirewallParams(object settings) => ((ServiceSettings)settings).FirewallParams;

        private static bool IsLimitConnectivityToVpn(object firewallParams) => ((FirewallParams)firewallParams).LimitConnectivityToVpn;

        private static bool IsLimitAppsToVpn(object firewallParams) => ((FirewallParams)firewallParams).LimitAppsToVpn;

        // Adapters: the VPN adapter is the one the connected client registered, the default adapter
        // the external one.

        private static object GetNetworkAdapters(object configuration) => ((Settings.Configuration)configuration).NetworkAdapters;

        private static object GetCurrentAdapter(object networkAdapters) => ((Settings.NetworkAdapters)networkAdapters).GetCurrentAdapter();

        private static object GetProposedAdapter(object networkAdapters) => ((Settings.NetworkAdapters)networkAdapters).ProposedNetworkAdapter();

        private static void RefreshAdapter(object adapter) => ((AdapterData.VpnAdapter)adapter).Refresh();

        private static uint GetInterfaceIndex(object adapter) => ((AdapterData.VpnAdapter)adapter).GetInterfaceIndex();

        private static string GetAdapterName(object adapter) => ((AdapterData.VpnAdapter)adapter).Name;

        private static object GetIpAddressBytes(object address) => ((IPAddress)address).GetAddressBytes();

        private static AddressFamily GetAddressFamily(object address) => ((IPAddress)address).AddressFamily;

        // Rules.

        private static NF_RULE_EX GetRuleByIndex(int interfaceId) => VpnRuleBuilder.DhcpRuleFactory.BuildInterfaceRule(interfaceId);

        private static NF_RULE_EX ConvertToRule(object processPath) => ProcessRuleFactory.BuildProcessRule(processPath);

        private static void ApplyRule(object ruleManager, NF_RULE rule, int toHead) => ((FirewallRuleManager)ruleManager).AddRule(rule, toHead);

        private static object GetRuleManagerLogger(object ruleManager) => ((FirewallRuleManager)ruleManager).GetLogger();

        private static void DeleteRules(object ruleManager, bool ignoreErrors) => ((FirewallRuleManager)ruleManager).DeleteRules(ignoreErrors);

        // The diversion ports: the local port that IKE (UDP 500) and IPsec (UDP 4500) each use
        // with the server, and the server ports they go to.

        private static ushort GetFirstPort(FilterContext context) => context.GetLocalPortStart();

        private static ushort GetSecondPort(FilterContext context) => context.GetRemotePortStart();

        private static ushort GetThirdPort(FilterContext context) => context.GetRemotePortEnd();

        private static ushort GetFourthPort(FilterContext context) => context.GetLocalPortEnd();

        private static void SetFirstPort(FilterContext context, ushort port) => context.SetRemotePortEnd(port);

        private static void SetSecondPort(FilterContext context, ushort port) => context.SetLocalPortStart(port);

        private static void SetThirdPort(FilterContext context, ushort port) => context.SetLocalPortEnd(port);

        private static int GetFreePort() => LocalPorts.GetFreePort();

        private static void RunCatchAction(Action action) => SafeRunner.Catch(action);

        // The driver's installation.

        private static NF_STATUS InitNetFilter(string driverName, NF_EventHandler handler) => NFAPI.nf_init(driverName, handler);

        private static object GetExecutingAssembly() => Assembly.GetExecutingAssembly();

        private static object GetAssemblyLocation(object assembly) => ((Assembly)assembly).Location;

        /// <summary>
        /// Windows 8 (6.2) or later; the version the system reports to the program.
        /// </summary>
        private static bool IsWindows8OrGreater() => Environment.OSVersion.Version >= new Version(6, 2);

        private static bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;

        private static object CombinePathArray(string[] parts) => Path.Combine(parts);

        private static object CombinePathThree(object first, string second, string third) => Path.Combine((string)first, second, third);

        private static object GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

        private static void CopyFile(string source, string target, bool overwrite) => File.Copy(source, target, overwrite);

        private static object GetVersionInfo(string path) => FileVersionInfo.GetVersionInfo(path);

        private static int GetFileMajorPart(FileVersionInfo info) => info.FileMajorPart;

        private static int GetFileMinorPart(FileVersionInfo info) => info.FileMinorPart;

        private static int GetFileBuildPart(FileVersionInfo info) => info.FileBuildPart;

        private static int GetFilePrivatePart(FileVersionInfo info) => info.FilePrivatePart;

        private static int CompareVersions(Version first, Version second) => first.CompareTo(second);

        private static object GetDevice(string name) => ServiceControllerExtensions.GetDevice(name);

        private static object GetImagePath(ServiceController service) => service.GetImagePath();

        private static void StopService(ServiceController service) => service.Stop();

        private static bool WaitForStatus(ServiceController service, ServiceControllerStatus status, int milliseconds) => service.WaitForStatusEx(status, milliseconds);

        private static void SleepThread(int milliseconds) => Thread.Sleep(milliseconds);

        private static int GetExitCode(ProcessStartOutput output) => output.ExitCode;

        private static string GetOutput(ProcessStartOutput output) => output.Output;

        private static Exception GetException(ProcessStartOutput output) => output.Exception;

        private static IDictionary GetExceptionData(Exception exception) => exception.Data;

        private static void AddDictionaryEntry(IDictionary dictionary, object key, object value) => dictionary[key] = value;

        private static void SetRecoverable(RecoverableException exception, bool recoverable) => exception.SetIsRecoverable(recoverable);

        private static void InvokeEventHandler(EventHandler handler, object sender, EventArgs e) => handler(sender, e);
    }
}
