/*
 * Maintains the firewall rules that let VPN traffic through while the module is initialized.
 * Socket permits arrive through PermitSocket and ForbidSocket, which update a concurrent set of
 * sockets and rebuild the transport rule list from it. PermitNetworkAdapter and PermitProcess add
 * adapter-address and process rules, and each returns a handle whose disposal clears its list.
 * After any change, UpdateRules joins the three lists into FilteringRules and asks Context to
 * apply them. Each list has its own lock, and UpdateRules nests those locks under a fourth one so
 * that concurrent rebuilds publish one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using Foundation.Networking;
using NLog;

namespace Foundation.Vpn.Hydra
{
    internal sealed class HydraFirewallModule : FirewallModuleBase, IHydraConsumeFirewallRules
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly INetworkInterfaceCatalog _networkInterfaceCatalog;

        /// <summary>
        /// Used as a set of permitted sockets: only the keys are read when rules are rebuilt, and
        /// the stored value is always false.
        /// </summary>
        private readonly ConcurrentDictionary<SocketInfo, bool> _permittedSockets = new ConcurrentDictionary<SocketInfo, bool>();

        private readonly object _transportPermitRulesLocker = new object();

        private readonly object _virtualAdapterPermitRulesLocker = new object();

        private readonly object _processPermitRulesLocker = new object();

        /// <summary>
        /// Serializes whole rebuild-and-publish passes; it is always taken before any of the three
        /// list lockers, never inside one.
        /// </summary>
        private readonly object _updateRulesLocker = new object();

        /// <summary>
        /// These lists are replaced or cleared under their own locker, and UpdateRules copies each
        /// list under that locker before concatenating.
        /// </summary>
        private List<FilteringRule> _transportPermitRules = new List<FilteringRule>();

        private List<FilteringRule> _virtualAdapterPermitRules = new List<FilteringRule>();

        private List<FilteringRule> _processPermitRules = new List<FilteringRule>();

        /// <summary>
        /// Set by OnInitialize and cleared by OnCleanup; while false, socket calls are dropped and
        /// the permit methods build no rules, but the returned handles still clear their lists.
        /// </summary>
        private bool _isInitialized;

        public HydraFirewallModule([NotNull] INetworkInterfaceCatalog networkInterfaceCatalog)
        {
            Check.NotNull(networkInterfaceCatalog, nameof(networkInterfaceCatalog));

            _networkInterfaceCatalog = networkInterfaceCatalog;
        }

        /// <inheritdoc />
        public override FirewallModulePriority Priority => FirewallModulePriority.Vpn;

        /// <inheritdoc />
        public void PermitSocket(SocketInfo info)
        {
            // Sockets reported before initialization are not recorded at all, so they get no rule
            // even after OnInitialize runs.
            if (_isInitialized == false)
            {
                return;
            }

            var (localAddress, remoteAddress, protocol) = info;

            Logger.Trace(CultureInfo.InvariantCulture, "{0}: {1}:{2} --> {3}", nameof(PermitSocket), protocol, localAddress, remoteAddress);

            // A duplicate SocketInfo makes TryAdd fail; the error is logged, but the rules are
            // still rebuilt and republished.
            if (!_permittedSockets.TryAdd(info, false))
            {
                Logger.Error(CultureInfo.InvariantCulture, "{0}: Failed to add permitted socket.", nameof(PermitSocket));
            }

            UpdateTransportPermits();
            UpdateRules();
        }

        /// <inheritdoc />
        public void ForbidSocket(SocketInfo info)
        {
            if (_isInitialized == false)
            {
                return;
            }

            var (localAddress, remoteAddress, protocol) = info;

            Logger.Trace(CultureInfo.InvariantCulture, "{0}: {1}:{2} --> {3}", nameof(ForbidSocket), protocol, localAddress, remoteAddress);

            // Removing a socket that was never added, for example one reported before
            // initialization, only logs an error; the rebuild still runs.
            if (!_permittedSockets.TryRemove(info, out _))
            {
                Logger.Error(CultureInfo.InvariantCulture, "{0}: Failed to remove permitted socket.", nameof(ForbidSocket));
            }

            // The transport list must be rebuilt first, since UpdateRules reads whatever list
            // UpdateTransportPermits last stored.
            UpdateTransportPermits();
            UpdateRules();
        }
        
        /// <inheritdoc />
        public IDisposable PermitNetworkAdapter(NetworkInterfaceIndex networkAdapterIndex)
        {
            if (_isInitialized == true)
            {
                lock (_virtualAdapterPermitRulesLocker)
                {
                    // An unknown index leaves the current adapter rules untouched, yet the rules
                    // are still republished and a handle is returned.
                    if (_networkInterfaceCatalog.TryGetNetworkInterface(networkAdapterIndex, out var networkAdapter))
                    {
                        // Builds one rule per adapter address, skipping unspecified (any)
                        // addresses, so an adapter with two usable addresses yields two rules; the
                        // new list replaces the previous adapter's rules rather than adding to
                        // them.
                        var rules = networkAdapter.GetIpAddresses()
                            .Select(x => x.Address)
                            .Where(x => !x.IsAny())
                            .Select(address => Context.CreateFilteringRule($"Permit VPN adapter {address}")
                            .WithAddressFamily(address.AddressFamily)
                            .WithLocalIPAddress(address)
                            .WithFilteringFlags(FilteringFlags.None).Build())
                            .ToList();

                        _virtualAdapterPermitRules = rules;
                    }
                }

                UpdateRules();
            }

            // Disposing clears the list in place and republishes the rules while initialized.
            return Disposable.Create(() =>
            {
                lock (_virtualAdapterPermitRulesLocker)
                {
                    _virtualAdapterPermitRules.Clear();
                }

                if (_isInitialized == true)
                {
                    UpdateRules();
                }
            });
        }

        /// <inheritdoc />
        public IDisposable PermitProcess([NotNull] string path)
        {
            if (_isInitialized == true)
            {
                lock (_processPermitRulesLocker)
                {
                    var rule = Context.CreateFilteringRule($"Permit process {path}")
                        .WithProcessName(path)
                        .WithFilteringFlags(FilteringFlags.None).Build();

                    // Rules accumulate, one per call; disposing any returned handle clears every
                    // process rule, not only this one.
                    _processPermitRules.Add(rule);
                }

                UpdateRules();
            }

            // Disposing clears the list in place and republishes the rules while initialized.
            return Disposable.Create(() =>
            {
                lock (_processPermitRulesLocker)
                {
                    _processPermitRules.Clear();
                }

                if (_isInitialized == true)
                {
                    UpdateRules();
                }
            });
        }

        /// <inheritdoc />
        protected override void OnInitialize()
        {
            _isInitialized = true;
        }

        /// <inheritdoc />
        protected override void OnCleanup()
        {
            _isInitialized = false;
        }

        private void UpdateRules()
        {
            lock (_updateRulesLocker)
            {
                List<FilteringRule> transportRules;
                List<FilteringRule> virtualAdapterRules;
                List<FilteringRule> processRules;
                lock (_transportPermitRulesLocker)
                {
                    // The transport list is taken by reference without a copy because
                    // UpdateTransportPermits only ever assigns a new list and never changes a
                    // stored one; the other two lists are changed in place by Add and Clear, so
                    // they are copied.
                    transportRules = _transportPermitRules;
                }
                lock (_virtualAdapterPermitRulesLocker)
                {
                    virtualAdapterRules = _virtualAdapterPermitRules.ToList();
                }
                lock (_processPermitRulesLocker)
                {
                    processRules = _processPermitRules.ToList();
                }

                // Rules are ordered transport, then adapter, then process; with 2 sockets, 1
                // adapter address and 1 process, the array holds 4 rules.
                FilteringRules = transportRules.Concat(virtualAdapterRules).Concat(processRules).ToArray();
                Context.UpdateRules();
            }
        }

        private void UpdateTransportPermits()
        {
            lock (_transportPermitRulesLocker)
            {
                // Builds a fresh list from the current keys, one rule per socket, matching
                // protocol, address family, both addresses and both ports.
                var transportRules = _permittedSockets.Keys.Select(info =>
                {
                    return Context.CreateFilteringRule($"Permit VPN socket {info}")
                        .WithProtocol(info.ProtocolType)
                        .WithAddressFamily(info.LocalAddress.AddressFamily)
                        .WithLocalIPAddress(info.LocalAddress.Address)
                        .WithLocalPort(info.LocalAddress.Port)
                        .WithRemoteIPAddress(info.RemoteAddress.Address)
                        .WithRemotePort(info.RemoteAddress.Port)
                        .WithFilteringFlags(FilteringFlags.None).Build();
                }).ToList();

                _transportPermitRules = transportRules;
            }
        }
    }
}
