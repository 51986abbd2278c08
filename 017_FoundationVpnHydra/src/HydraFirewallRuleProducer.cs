/*
 * Connects a MelraDor host's socket events to the firewall consumer for the lifetime of one
 * connection. Construction subscribes to socket creation and closing, permits the virtual adapter
 * when the device reports one, and permits the host's executable. Each created socket is recorded
 * and permitted, and each closed one is removed and forbidden. Dispose unsubscribes, releases the
 * adapter and process permits, then forbids every socket still recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.ExtProc.Hydra;

#pragma warning disable CA1001 // Types that own disposable fields should be disposable

namespace Foundation.Vpn.Hydra
{
    internal sealed class HydraFirewallRuleProducer : IDisposable
    {
        private readonly MelraDor _host;
        private readonly IHydraConsumeFirewallRules _firewallRules;

        private readonly List<IDisposable> _disposables;

        /// <summary>
        /// Holds the sockets the host reported as created and not yet closed; Dispose uses it to
        /// forbid whatever remains.
        /// </summary>
        private readonly HashSet<SocketInfo> _openSockets;
        private readonly object _openSocketsLock;

        public HydraFirewallRuleProducer(
            [NotNull] MelraDor host,
            NetworkDeviceInfo networkDevice,
            [NotNull] IHydraConsumeFirewallRules firewallRules)
        {
            Check.NotNull(host, nameof(host));
            Check.NotNull(firewallRules, nameof(firewallRules));

            _host = host;
            _firewallRules = firewallRules;

            _disposables = new List<IDisposable>();

            _openSockets = new HashSet<SocketInfo>();
            _openSocketsLock = new object();

            _host.SocketCreated += HostOnSocketCreated;
            _host.SocketClosed += HostOnSocketClosed;

            // With no virtual adapter index, only the process permit is added.
            if (networkDevice.VirtualAdapterIndex != null)
            {
                _disposables.Add(_firewallRules.PermitNetworkAdapter((NetworkInterfaceIndex) networkDevice.VirtualAdapterIndex.Value));
            }

            _disposables.Add(_firewallRules.PermitProcess(host.FullImageName));
        }

        public void Dispose()
        {
            // Unsubscribing first stops new events from adding sockets while the remaining ones
            // are being forbidden.
            _host.SocketCreated -= HostOnSocketCreated;
            _host.SocketClosed -= HostOnSocketClosed;

            // Disposing these clears the adapter and process rules and republishes the firewall.
            _disposables.ForEach(disposable => disposable.Dispose());

            IEnumerable<SocketInfo> openSockets;

            lock (_openSocketsLock)
            {
                openSockets = _openSockets.ToArray(); // 'Copying' here prevents deadlocks below.
            }

            // Call 'HostOnSocketClosed' here to close all sockets which have NOT been closed until this point.
            // We can *not* call 'Dispose' on the '_host' object here, since this will throw an
            // 'AccessViolationException' (according to MSDN).
            foreach (var info in openSockets)
            {
                HostOnSocketClosed(this, new ValueEventArgs<SocketInfo>(info));
            }
        }

        private void HostOnSocketCreated(object sender, ValueEventArgs<SocketInfo> e)
        {
            lock (_openSocketsLock)
            {
                // The set is updated under the lock, but the firewall call runs outside it, so no
                // firewall lock is taken while this one is held.
                _openSockets.Add(e.Value);
            }

            _firewallRules.PermitSocket(e.Value);
        }

        private void HostOnSocketClosed(object sender, ValueEventArgs<SocketInfo> e)
        {
            lock (_openSocketsLock)
            {
                _openSockets.Remove(e.Value);
            }

            _firewallRules.ForbidSocket(e.Value);
        }
    }
}
