/*
 * Tears down the VPN's network state on disconnect and replaces it with a firewall rule set chosen
 * from the service's limit settings. It deletes the routes recorded in the settings backup, closes
 * the UDP clients and builds the rule list. The list then goes to the filter driver through
 * ApplyRules, which retries and then flushes DHCP. Any failure falls back to InstallFilters, which
 * reports BlockAll. Helpers allow IKE and DNS traffic and open or close the two UDP clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Backups;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using nfapinet;
using RuleSet = VpnFirewall.FirewallRules;

namespace Calmedor.VpnLib
{
  public partial class LanneTec
  {
    /// <summary> Called by vpnlib on disconnect. </summary>
    internal void VpnDisconnected(ILogger logger = null, IPAddress remote = null, IKEv2Configuration ikev2conf = null)
    {
      // The sub-logger is disposed with the using block; when no logger is passed, the instance
      // logger is used.
      using (var log = (logger ?? this.logger).GetSubLogger("LanneTec.VpnDisconnected"))
      {
        List<NF_RULE_EX> rulesEx;
        bool enablenetbios;
        FilterAction state;
        string message;
        try
        {
          // The backup holds the routes added while connected, so deleting them here restores the
          // routing table.
          var backup = (SettingsBackup)GetBackupState(configuration);
          if (backup.LanneTecBackup.RoutesToDelete.Count > 0)
          {
            log.Debug(ResolveString(3790));
            foreach (var route in backup.LanneTecBackup.RoutesToDelete)
            {
              var entry = route;
              // The route is copied to a local because DeleteRoute takes it by ref. A nonzero
              // result is only logged, so one failed deletion does not stop the loop.
              uint result = NativeInterop.IpHelperApi.DeleteRoute(ref entry);
              log.Debug(result == 0
                ? string.Format(ResolveString(3948), route)
                : string.Format(ResolveString(3856), route, result));
            }
            // Clearing and saving the list keeps a later disconnect from deleting the same routes
            // again.
            backup.LanneTecBackup.RoutesToDelete.Clear();
            configuration.SaveConfiguration();
          }

          CloseUdpClients();
          bool limitConnectivity = IsLimitConnectivityToVpn(((ServiceSettings)GetServiceSettings(configuration)).FirewallParams);
          bool limitToApps = IsLimitAppsToVpn(GetFirewallParams(configuration.GetServiceSettings()));
          List<string> limitApps = ((ServiceSettings)GetServiceSettings(configuration)).FirewallParams.LimitToVpnApps;
          // If app limiting is requested with an empty app list, it is treated as not requested.
          if (limitToApps && limitApps.Count < 1)
          {
            log.Debug("Blocking with app limits has been requested but IPv6 can't be blocked on this OS! . No changes in current DNS settings will be made.");
            limitToApps = false;
          }

          // There are three outcomes. With no limits, only the reserved rule is used and the state
          // is BlockAll. With apps only, there is one block rule per app plus the reserved rule.
          // When connectivity is limited, that case wins over app limits.
          if (!limitConnectivity)
          {
            if (!limitToApps)
            {
              rulesEx = new List<NF_RULE_EX> { RuleSet.ReservedRuleFactory.ReservedRule };
              enablenetbios = true;
              state = FilterAction.BlockAll;
              message = ResolveString(4286);
            }
            else
            {
              rulesEx = new List<NF_RULE_EX>();
              // Two apps give three rules: the two block rules followed by the reserved rule.
              foreach (var app in limitApps)
              {
                rulesEx.Add(RuleSet.BlockRuleFactory.BuildBlockRule(app));
              }
              rulesEx.Add(RuleSet.ReservedRuleFactory.ReservedRule);
              enablenetbios = true;
              state = FilterAction.LimitApps;
              message = ResolveString(4200);
            }
          }
          else
          {
            // The file name comes from global config and is resolved against the folder of the
            // executing assembly.
            var confFile = System.IO.Path.Combine(
                  System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                  Configuration.GlobalConfig.Get("IKEv2WinConfFile"));
            rulesEx = new List<NF_RULE_EX>
            {
              ConvertToRule(confFile),
              RuleSet.ReservedRuleFactory.ReservedRule,
              RuleSet.ProcessRuleFactory.FilterRule,
              RuleSet.ProcessRuleFactory.ProcessRule,
              RuleSet.ProcessRuleFactory.AddressRule,
              RuleSet.BlockRuleFactory.BlockRule
            };

            // Each parsed exception is inserted at index 0, so the order is reversed: ["a","b"]
            // ends up as b, a, then the fixed rules. Strings that don't parse as an IP address are
            // skipped.
            var exceptions = Configuration.GlobalConfig.Get<string[]>("FirewallIpExceptions");
            if (exceptions != null && exceptions.Length != 0)
            {
              foreach (var subnet in exceptions)
              {
                if (IPAddress.TryParse(subnet, out IPAddress address))
                  rulesEx.Insert(0, RuleSet.ProcessRuleFactory.BuildAddressRule(address, null));
              }
            }

            // The remote rule is inserted after the exceptions, so it ends up ahead of them at the
            // front.
            if (remote != null)
              rulesEx.Insert(0, RuleSet.ProcessRuleFactory.BuildAddressRule(remote, null));

            enablenetbios = false;
            state = FilterAction.LimitConnectivity;
            message = ResolveString(4098);
          }

          // Diversion rules go ahead of every other rule.
          if (ikev2conf != null)
            rulesEx.InsertRange(0, Diversion(remote, ikev2conf));
          else
            CloseUdpClients();

          // ApplyRules throws when the rules cannot be set, so the state and message below are
          // only applied on success.
          ApplyRules(log, rulesEx, enablenetbios);
          SetState(state);
          log.Debug(message);
        }
        catch (Exception exception)
        {
          // Any failure in the steps above leaves the filters in the InstallFilters state, and the
          // error is then passed to HandleError.
          InstallFilters();
          HandleError(exception, "Exception during adding rules (Vpn Disconnected())");
        }
      }
    }
    /// <summary>
    /// With oper starting at 2 and a post-decrement test, each native call is tried at most three
    /// times. A failed nf_setRulesEx throws, while a failed nf_deleteBindingRules only logs a
    /// warning.
    /// </summary>
    internal void ApplyRules(ILogger log, List<NF_RULE_EX> rulesEx, bool enablenetbios)
    {
      ThrowIfInactive();
      NF_STATUS retStatus;
      int oper = 2;
      do
      {
        retStatus = NFAPI.nf_setRulesEx(rulesEx.ToArray());
        if (retStatus == NF_STATUS.NF_STATUS_SUCCESS)
          break;
      }
      while (oper-- > 0);
      if (retStatus != NF_STATUS.NF_STATUS_SUCCESS)
        throw new Exception(string.Format("nf_setRulesEx failed {0}", retStatus));
      LogRules(log, rulesEx);
      oper = 2;
      do
      {
        retStatus = NFAPI.nf_deleteBindingRules();
        if (retStatus == NF_STATUS.NF_STATUS_SUCCESS)
          break;
      }
      while (oper-- > 0);
      if (retStatus != NF_STATUS.NF_STATUS_SUCCESS)
        log.Warn("Firewall Error, nf_deleteBindingRules not successfull");
      // The netbios flag is passed on to the filter event handler as its IsOpen value.
      filterEventHandler.IsOpen = enablenetbios;
      var msgNet = enablenetbios ? "No " : "Preserve ";
      log.Debug("" + msgNet);
      NativeInterop.IpHelperApi.DhcpFlush();
    }

    private void AddAddressRules(FirewallRules.FirewallRuleManager ruleManager, AdapterData.VpnAdapter adapter)
    {
      // The adapter is refreshed first so the statistics read its current DNS servers.
      RefreshAdapter(adapter);

      var dnsServers = adapter.CreateStatistics();

      bool attempt = false;

      // Preferred addresses are allowed before alternate ones. The flag records whether any
      // address was seen at all.
      foreach (var address in dnsServers.GetPreferredAddresses().Concat(dnsServers.GetAlternateAddresses()))
      {
        AllowDns(ruleManager, address, null);
        attempt = true;
      }

      if (!attempt)
        ruleManager.GetLogger().Warn("Firewall: Included IPs in firewall permits: " + GetAdapterName(adapter));
    }

    /// <summary>
    /// Both paths are resolved against the folder of the executing assembly, using file names from
    /// global config.
    /// </summary>
    private static List<string> GetDriverPaths() =>
          new List<string>()
          {
            System.IO.Path.Combine(
                  System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                  Configuration.GlobalConfig.Get("FirewallFile")),
            System.IO.Path.Combine(
                  System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                  Configuration.GlobalConfig.Get("IKEv2WinConfFile"))
          };

    internal void AllowAnyProcess()
    {
      var rule = new NF_RULE();
      rule.filteringFlag = 0;
      // The rule is passed to AddRule with a second argument of 1.
      new FirewallRules.FirewallRuleManager(logger).AddRule(rule, 1);
    }
    private void InstallFilters()
    {
      // The UDP clients are closed before the rules are removed.
      CloseUdpClients();
      var ruleManager = new FirewallRules.FirewallRuleManager(logger);
      // The rules are deleted after the binding rules, and the state is reported as BlockAll
      // last.
      ruleManager.DeleteBindingRules(true);
      DeleteRules(ruleManager, true);
      SetState(FilterAction.BlockAll);
    }

    /// <summary>
    /// This is true only while both clients exist.
    /// </summary>
    private bool IsFirstUdpOpen => ikeClient != null && ipSecClient != null;

    /// <summary>
    /// Adds four rules restricted to the server address: inbound and outbound on port 500, then
    /// inbound and outbound on 4500. The local ranges come from the tunnel's port getters.
    /// </summary>
    private void AllowIkeTraffic(FirewallRules.FirewallRuleManager ruleManager, FilterContext tunnel, byte[] serverAddress)
    {
      ((ILogger)GetRuleManagerLogger(ruleManager)).Debug("AddIPv6FirewallAllowance!");
      AddPortRule(ruleManager, NF_DIRECTION.NF_D_IN, tunnel.GetRemotePortStart(), GetFirstPort(tunnel), 500, 500, serverAddress, null);
      AddPortRule(ruleManager, NF_DIRECTION.NF_D_OUT, 500, 500, GetSecondPort(tunnel), GetFirstPort(tunnel), serverAddress, null);
      AddPortRule(ruleManager, NF_DIRECTION.NF_D_IN, GetThirdPort(tunnel), GetFourthPort(tunnel), 4500, 4500, serverAddress, null);
      AddPortRule(ruleManager, NF_DIRECTION.NF_D_OUT, 4500, 4500, GetThirdPort(tunnel), tunnel.GetLocalPortEnd(), serverAddress, null);
    }
    /// <summary>
    /// Each client is closed through RunCatchAction and then nulled, so a second call does nothing.
    /// </summary>
    private void CloseUdpClients()
    {
      if (ipSecClient != null)
      {
        RunCatchAction(new Action(CloseIpv4Socket));
        ipSecClient = null;
      }
      if (ikeClient != null)
      {
        RunCatchAction(new Action(CloseIpv6Socket));
        ikeClient = null;
      }
    }

    /// <summary>
    /// Keeps picking a port from GetFreePort until a UdpClient binds to it, with no attempt limit.
    /// The out port is the one that bound. The attempt count is logged only when the first try
    /// failed.
    /// </summary>
    private UdpClient CreateUdpClient(out ushort port)
    {
      int n = 1;
      while (true)
      {
        port = (ushort)GetFreePort();
        try
        {
          var retVal = new UdpClient(port);
          if (n > 1) logger.Debug($"Got UDP listener on attempt {n}");
          return retVal;
        }
        catch { n += 1; }
      }
    }
  }
}
