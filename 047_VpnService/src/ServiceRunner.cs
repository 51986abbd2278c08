using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Foundation.Composition;
using NLog;

namespace Vpn.Service
{
    /// <summary>
    /// Composes the service (its RPC host opens with the other module-scope services), then signals
    /// the client's ready event. Disposing it disposes the registry, which closes the host and ends
    /// the VPN connection.
    /// </summary>
    internal sealed class ServiceRunner : IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly EventWaitHandle _readyEvent;

        private ServiceRunner(IServiceRegistry registry, EventWaitHandle readyEvent, EventWaitHandle stopEvent)
        {
            Registry = registry;
            _readyEvent = readyEvent;
            StopEvent = stopEvent;
        }

        /// <summary>
        /// Signalled by the client to stop the service; never signalled without a --stop argument.
        /// </summary>
        public EventWaitHandle StopEvent { get; }

        public IServiceRegistry Registry { get; }

        public static ServiceRunner Start(ServiceArguments arguments, ServiceProduct product, params ICompositionModule[] modules)
        {
            Logger.Info("Starting for user {0}.", arguments.UserSid);

            var registry = ServiceComposition.Build(product, modules);
            var stopEvent = arguments.StopEventName != null
                ? OpenEvent(arguments.StopEventName)
                : new EventWaitHandle(false, EventResetMode.ManualReset);

            // The ready event stays open while the service runs: the client may open it only after
            // it was set, and a closed event would be gone by then.
            var readyEvent = arguments.ReadyEventName != null ? OpenEvent(arguments.ReadyEventName) : null;
            readyEvent?.Set();

            return new ServiceRunner(registry, readyEvent, stopEvent);
        }

        public void Dispose()
        {
            Registry.Dispose();
            _readyEvent?.Dispose();
            StopEvent.Dispose();
        }

        /// <summary>
        /// Creates or opens the named event with the rights the client gives it: everyone may set and
        /// wait on it, whichever of the two creates it.
        /// </summary>
        private static EventWaitHandle OpenEvent(string name)
        {
            var security = new EventWaitHandleSecurity();
            security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                EventWaitHandleRights.FullControl, AccessControlType.Allow));

            return new EventWaitHandle(false, EventResetMode.ManualReset, name, out _, security);
        }
    }
}
