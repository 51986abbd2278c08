using System.Windows.Threading;
using Foundation.Annotations;
using Foundation.Common.Diagnostics;
using JetBrains.Annotations;

namespace Vpn.Client.Sdk.Diagnostics
{
    /// <summary>
    /// Marks unhandled exception as handled if debugging instance is not attached.
    /// If exception is handled, application will not be crashed and its state may be not defined, but user will be able to use application if exception happened on background.
    /// </summary>
    /// <remarks>
    /// The purpose of this policy is to avoid application shutdown on exception and allow debugging.
    /// Usually, exception is fatal and application should be closed, or captured with breakpoint.
    /// </remarks>
    [PublicAPI]
    public static class DispatcherExceptionPolicy
    {
        /// <summary>
        /// Attaches <see cref="DispatcherExceptionPolicy"/> to <see cref="Dispatcher" />.
        /// </summary>
        /// <param name="dispatcher">The dispatcher to attach.</param>
        public static void Attach([NotNull] Dispatcher dispatcher)
        {
            dispatcher.NotNull(nameof(dispatcher));
            dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        /// <summary>
        /// Detaches <see cref="DispatcherExceptionPolicy"/> from <see cref="Dispatcher" />.
        /// </summary>
        /// <param name="dispatcher">The dispatcher to detach.</param>
        public static void Detach([NotNull] Dispatcher dispatcher)
        {
            dispatcher.NotNull(nameof(dispatcher));
            dispatcher.UnhandledException -= OnDispatcherUnhandledException;
        }

        /// <summary>
        /// Only when no debugger is attached is the exception marked handled; with a debugger
        /// attached it stays unhandled so it can break there.
        /// </summary>
        private static void OnDispatcherUnhandledException([NotNull] object sender, [NotNull] DispatcherUnhandledExceptionEventArgs args)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                args.Handled = true;
            }

            // The exception is always reported, whether it was marked handled or not.
            ExceptionPolicy.ReportDispatcherException(args.Exception);
        }
    }
}
