using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Debugging;
using Foundation.Common.Interop;
using Foundation.Common.Networking;
using NLog;

namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Client of the out-of-process VPN host. Connect starts the host through an IHydraLauncher,
    /// waits for its ready event and binds to the automation object that the host publishes in the
    /// running object table under the ready event's name. Every member then calls the host over
    /// COM, and the host's notifications come back as events.
    /// </summary>
    public sealed class MelraDor : IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private static readonly QuirkContainer QuirkContainer = Quirks.Instance["ext-proc"]["hydra"];

        private static readonly Lazy<Guid> LazyTypeLibGuid = new Lazy<Guid>(() =>
            OleAutomation.ReadTypeLibGuid(Path.Combine(Path.GetDirectoryName(typeof(MelraDor).Assembly.Location), @"melrador.tlb")));

        private readonly MelraDorContext _context;
        private readonly MelraDorConnectParameters _parameters;
        private readonly TimeSpan _rpcTimeout;
        private readonly TaskCompletionSource<bool> _exhausted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> _stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly ConcurrentDictionary<Socket, int> _protectedSockets = new ConcurrentDictionary<Socket, int>();
        private readonly HostEvents _events;
        private object _host;

        private MelraDor(MelraDorContext context, MelraDorConnectParameters parameters, TimeSpan rpcTimeout)
        {
            _context = context;
            _parameters = parameters;
            _rpcTimeout = rpcTimeout;
            _events = new HostEvents(this);

            parameters.Process.EnableRaisingEvents = true;
            parameters.Process.Exited += (sender, args) => _exhausted.TrySetResult(true);
            if (parameters.Process.HasExited)
            {
                _exhausted.TrySetResult(true);
            }
        }

        public event EventHandler<ValueEventArgs<TrafficCounters>> TrafficChanged;

        public event EventHandler<ValueEventArgs<SocketInfo>> SocketCreated;

        public event EventHandler<ValueEventArgs<SocketInfo>> SocketClosed;

        public event EventHandler<ValueEventArgs<OperationalState>> StateChanged;

        public event EventHandler<ValueEventArgs<OperationalError>> ErrorOccurred;

        /// <summary>
        /// The library id of melrador.tlb beside this assembly (Guid.Empty without that file).
        /// </summary>
        public static Guid TypeLibGuid => LazyTypeLibGuid.Value;

        /// <summary>
        /// Quirk: calls from a thread outside the multithreaded apartment are made as they are,
        /// instead of on a pool thread.
        /// </summary>
        public static bool DisableSwitchToMTA => QuirkContainer.Get<bool>("disable-switch-to-mta").Value;

        /// <summary>
        /// Quirk: the host is started with its debug break (the launcher adds "--dbg").
        /// </summary>
        public static bool DebugBreakOnStart => QuirkContainer.Get<bool>("debug-break-on-start").Value;

        /// <summary>
        /// Completes when the host process has exited.
        /// </summary>
        public Task Exhausted => _exhausted.Task;

        /// <summary>
        /// The host's executable, e.g. to permit it in the firewall.
        /// </summary>
        public string FullImageName => _parameters.Executable;

        /// <summary>
        /// Registers the marshaller of the host's interfaces for the current call (see MelraDorContext).
        /// </summary>
        public static void Register([NotNull] TypeLibMarshaller marshaller)
        {
            Check.NotNull(marshaller, nameof(marshaller)).Register();
        }

        /// <summary>
        /// Launches the host and binds to it; the host must signal ready within rpcTimeout. On any
        /// failure the launched process is ended.
        /// </summary>
        public static async Task<MelraDor> Connect([NotNull] IHydraLauncher launcher, TimeSpan rpcTimeout)
        {
            Check.NotNull(launcher, nameof(launcher));

            var context = new MelraDorContext();
            var parameters = await launcher.Launch().ConfigureAwait(false);
            var host = new MelraDor(context, parameters, rpcTimeout);
            try
            {
                var ready = Task.Run(() => parameters.ReadyEventWaitHandle.WaitOne(rpcTimeout));
                var first = await Task.WhenAny(ready, host.Exhausted).ConfigureAwait(false);
                if (first != ready || !await ready.ConfigureAwait(false))
                {
                    throw new ExtProcException(string.Format(CultureInfo.InvariantCulture, "VPN host '{0}' did not get ready.", parameters.Executable));
                }

                host.Bind();
                return host;
            }
            catch
            {
                host.Dispose();
                throw;
            }
        }

        public Guid QuerySessionId()
        {
            return new Guid((string) Call(nameof(QuerySessionId)));
        }

        public Version QueryVersionInfo()
        {
            return new Version((string) Call(nameof(QueryVersionInfo)));
        }

        /// <summary>
        /// The host answers two arrays (connected, failed) of domains; a domain is
        /// [host name, DomainError, addresses] and an address is [ip, ConnectionState, detail].
        /// </summary>
        public ConnectionInfo QueryConnectionInfo()
        {
            var result = (object[]) Call(nameof(QueryConnectionInfo));

            return new ConnectionInfo { Connected = ToDomains(result[0]), Failed = ToDomains(result[1]) };
        }

        public void AssignIsolatedStoragePath(string path)
        {
            Call(nameof(AssignIsolatedStoragePath), path);
        }

        public void AssignConfiguration(string configuration)
        {
            Call(nameof(AssignConfiguration), configuration);
        }

        public void EnableIPLeakPreventionPolicy(bool enable)
        {
            Call(nameof(EnableIPLeakPreventionPolicy), enable);
        }

        public void EnableAuditOutstandingSockets(bool enable)
        {
            Call(nameof(EnableAuditOutstandingSockets), enable);
        }

        public void EnableAuditTraffic(bool enable)
        {
            Call(nameof(EnableAuditTraffic), enable);
        }

        public void AssignInterfaceConfiguration(IPAddress localAddress, IPAddress remoteAddress, IPAddress networkMask)
        {
            Call(nameof(AssignInterfaceConfiguration), localAddress?.ToString(), remoteAddress?.ToString(), networkMask?.ToString());
        }

        public void AssignDnsAddress(IPAddress dnsAddress)
        {
            Call(nameof(AssignDnsAddress), dnsAddress?.ToString());
        }

        public void EnableDhcp(bool enable)
        {
            Call(nameof(EnableDhcp), enable);
        }

        /// <summary>
        /// The host picks a device of the requested type among the named adapter services and
        /// answers [device type, primary adapter index, virtual adapter index or null].
        /// </summary>
        public NetworkDeviceInfo InitNetworkDevice(NetworkDevice networkDevice, string[] supportedDevices)
        {
            var result = (object[]) Call(nameof(InitNetworkDevice), (int) networkDevice, supportedDevices);

            return new NetworkDeviceInfo
            {
                NetDeviceType = (NetworkDevice) Convert.ToInt32(result[0], CultureInfo.InvariantCulture),
                PrimaryAdapterIndex = Convert.ToInt32(result[1], CultureInfo.InvariantCulture),
                VirtualAdapterIndex = result[2] == null ? (int?) null : Convert.ToInt32(result[2], CultureInfo.InvariantCulture),
            };
        }

        public void Start()
        {
            Call(nameof(Start));
        }

        /// <summary>
        /// Asks the host to stop and waits until it reports Disconnected, exits, or rpcTimeout passes.
        /// </summary>
        public async Task Stop()
        {
            Call(nameof(Stop));
            await Task.WhenAny(_stopped.Task, Exhausted, Task.Delay(_rpcTimeout)).ConfigureAwait(false);
        }

        /// <summary>
        /// A socket that the host opened outside the tunnel, duplicated into this process; the
        /// host answers [socket id, WSAPROTOCOL_INFO bytes].
        /// </summary>
        public Socket CreateProtectedSocket()
        {
            var result = (object[]) Call(nameof(CreateProtectedSocket), System.Diagnostics.Process.GetCurrentProcess().Id);
            var socket = new Socket(new SocketInformation { ProtocolInformation = (byte[]) result[1] });
            _protectedSockets[socket] = Convert.ToInt32(result[0], CultureInfo.InvariantCulture);

            return socket;
        }

        public void ReleaseProtectedSocket([NotNull] Socket socket)
        {
            Check.NotNull(socket, nameof(socket));
            try
            {
                if (_protectedSockets.TryRemove(socket, out var id))
                {
                    Call(nameof(ReleaseProtectedSocket), id);
                }
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Releases the host object and ends the host process if it still runs.
        /// </summary>
        public void Dispose()
        {
            var host = Interlocked.Exchange(ref _host, null);
            if (host != null)
            {
                Marshal.FinalReleaseComObject(host);
            }

            try
            {
                if (!_parameters.Process.HasExited)
                {
                    _parameters.Process.Kill();
                }
            }
            catch (InvalidOperationException e)
            {
                Logger.Warn(e, "Failed to end the VPN host.");
            }

            _parameters.ReadyEventWaitHandle.Dispose();
            _parameters.Process.Dispose();
        }

        /// <summary>
        /// Errors that the host raises itself (FACILITY_ITF) are HydraException; failures to reach
        /// it (RPC, server gone) are ExtProcException.
        /// </summary>
        internal static Exception ToException(string operation, COMException exception)
        {
            const int FacilityItf = 4;
            var message = string.Format(CultureInfo.InvariantCulture, "{0} failed: {1}", operation, exception.Message);
            if (((exception.ErrorCode >> 16) & 0x1FFF) == FacilityItf)
            {
                return new HydraException(message, exception);
            }

            return new ExtProcException(message, exception);
        }

        private static ICollection<DomainInfo> ToDomains(object domains)
        {
            return ((object[]) domains ?? new object[0]).Cast<object[]>().Select(domain => new DomainInfo
            {
                HostName = (string) domain[0],
                Error = (DomainError) Convert.ToInt32(domain[1], CultureInfo.InvariantCulture),
                Addresses = ((object[]) domain[2] ?? new object[0]).Cast<object[]>().Select(address => new IPConnInfo
                {
                    Address = IPAddress.Parse((string) address[0]),
                    State = (ConnectionState) Convert.ToInt32(address[1], CultureInfo.InvariantCulture),
                    ErrorDetail = Convert.ToInt32(address[2], CultureInfo.InvariantCulture),
                }).ToList(),
            }).ToList();
        }

        private void Bind()
        {
            _host = OnMultithreadedApartment(() =>
            {
                using (_context.ActivateForRpcCall(true))
                {
                    Marshal.ThrowExceptionForHR(NativeMethods.GetRunningObjectTable(0, out var table));
                    Marshal.ThrowExceptionForHR(NativeMethods.CreateItemMoniker("!", _parameters.ReadyEventName, out var moniker));
                    if (table.GetObject(moniker, out var host) < 0 || host == null)
                    {
                        throw new ExtProcException(string.Format(CultureInfo.InvariantCulture, "VPN host '{0}' is not registered.", _parameters.ReadyEventName));
                    }

                    return host;
                }
            });

            Call("Advise", _events);
        }

        private object Call(string operation, params object[] arguments)
        {
            return OnMultithreadedApartment(() =>
            {
                var host = _host ?? throw new ObjectDisposedException(nameof(MelraDor));
                using (_context.ActivateForRpcCall(false))
                {
                    try
                    {
                        return host.GetType().InvokeMember(operation, BindingFlags.InvokeMethod, null, host, arguments, CultureInfo.InvariantCulture);
                    }
                    catch (TargetInvocationException e) when (e.InnerException is COMException comException)
                    {
                        throw ToException(operation, comException);
                    }
                    catch (COMException e)
                    {
                        throw ToException(operation, e);
                    }
                }
            });
        }

        /// <summary>
        /// Calls from a single-threaded apartment are moved to a pool (MTA) thread unless the
        /// quirk disables it.
        /// </summary>
        private static T OnMultithreadedApartment<T>(Func<T> call)
        {
            if (DisableSwitchToMTA || Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                return call();
            }

            return Task.Run(call).GetAwaiter().GetResult();
        }

        private void OnStateChanged(OperationalState state)
        {
            if (state == OperationalState.Disconnected)
            {
                _stopped.TrySetResult(true);
            }

            StateChanged?.Invoke(this, new ValueEventArgs<OperationalState>(state));
        }

        /// <summary>
        /// The notification sink handed to the host with "Advise"; the host calls its methods by
        /// name through IDispatch.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.AutoDispatch)]
        public sealed class HostEvents
        {
            private readonly MelraDor _owner;

            internal HostEvents(MelraDor owner)
            {
                _owner = owner;
            }

            public void OnStateChanged(int state)
            {
                _owner.OnStateChanged((OperationalState) state);
            }

            public void OnErrorOccurred(int error)
            {
                _owner.ErrorOccurred?.Invoke(_owner, new ValueEventArgs<OperationalError>((OperationalError) error));
            }

            public void OnTrafficChanged(long rx, long tx)
            {
                _owner.TrafficChanged?.Invoke(_owner, new ValueEventArgs<TrafficCounters>(new TrafficCounters { Rx = rx, Tx = tx }));
            }

            public void OnSocketCreated(int protocol, string localAddress, int localPort, string remoteAddress, int remotePort)
            {
                _owner.SocketCreated?.Invoke(_owner, new ValueEventArgs<SocketInfo>(ToSocketInfo(protocol, localAddress, localPort, remoteAddress, remotePort)));
            }

            public void OnSocketClosed(int protocol, string localAddress, int localPort, string remoteAddress, int remotePort)
            {
                _owner.SocketClosed?.Invoke(_owner, new ValueEventArgs<SocketInfo>(ToSocketInfo(protocol, localAddress, localPort, remoteAddress, remotePort)));
            }

            private static SocketInfo ToSocketInfo(int protocol, string localAddress, int localPort, string remoteAddress, int remotePort)
            {
                return new SocketInfo(new IPEndPoint(IPAddress.Parse(localAddress), localPort), new IPEndPoint(IPAddress.Parse(remoteAddress), remotePort), (ProtocolType) protocol);
            }
        }

        private static class NativeMethods
        {
            [DllImport("ole32.dll")]
            public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable table);

            [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
            public static extern int CreateItemMoniker(string delimiter, string item, out IMoniker moniker);
        }
    }
}
