/*
 * Prepares the COM plumbing for calls into the helper and hands out scopes that activate it for
 * each call. If the type library is registered, the constructor only checks that the file it
 * points to exists and creates no activators. Otherwise it loads the side-by-side files and stores
 * two factories. One factory registers the type-library marshaller and unregisters it on dispose;
 * the other activates the manifest's activation context. ActivateForRpcCall picks which factories
 * to invoke based on the calling thread's apartment.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Foundation.Common;
using Foundation.Common.Interop;
using NLog;

namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Chooses how COM calls into the helper are set up: a registered type library needs nothing
    /// extra, otherwise the local melrador.tlb and melrador.manifest are loaded.
    /// </summary>
    internal sealed class MelraDorContext
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public MelraDorContext()
        {
            var libraryFileLocation = default(string);
            // Version 1.0 of the type library identified by MelraDor.TypeLibGuid is queried.
            if (OleAutomation.TryQueryPathOfTypeLib(MelraDor.TypeLibGuid, 1, 0, out libraryFileLocation))
            {
                // The returned path may carry trailing NUL characters, which are trimmed before
                // the empty and existence checks.
                libraryFileLocation = libraryFileLocation?.TrimEnd('\0');
                if (string.IsNullOrEmpty(libraryFileLocation))
                {
                    Logger.Fatal("QueryPathOfRegTypeLib returned empty string");
                    throw new InvalidOperationException("QueryPathOfRegTypeLib returned empty string.");
                }

                if (!File.Exists(libraryFileLocation))
                {
                    Logger.Fatal(CultureInfo.InvariantCulture, "Required file '{0}' can't be found", libraryFileLocation);
                    throw new InvalidOperationException($"Required file '{libraryFileLocation}' can't be found.");
                }
            }
            else
            {
                // Fallback path: both files must sit beside the assembly that defines MelraDor, or
                // construction throws.
                var currentDirectory = Path.GetDirectoryName(typeof(MelraDor).Assembly.Location);
                var typeLibraryLocation = Path.Combine(currentDirectory, @"melrador.tlb");
                if (!File.Exists(typeLibraryLocation))
                {
                    throw new InvalidOperationException($"Required file '{typeLibraryLocation}' can't be found.");
                }

                var manifestLocation = Path.Combine(currentDirectory, @"melrador.manifest");
                if (!File.Exists(manifestLocation))
                {
                    throw new InvalidOperationException($"Required file '{manifestLocation}' can't be found.");
                }

                // The marshaller and the activation context are created once here and reused by
                // every later call to the factories.
                var typeLibraryMarshaller = OleAutomation.CreateTypeLibMarshaller(typeLibraryLocation);
                var activationContext = new ActCtx(manifestLocation);

                this.ProxyStubApartmentActivatorFactory = Disposable.CreateFactory(() => { MelraDor.Register(typeLibraryMarshaller); }, () => { typeLibraryMarshaller.Unregister(); });
                this.ActCtxThreadActivatorFactory = activationContext.Activate;
            }
        }

        internal Func<IDisposable> ProxyStubApartmentActivatorFactory { get; }

        internal Func<IDisposable> ActCtxThreadActivatorFactory { get; }

        public IDisposable ActivateForRpcCall(bool fullTypeLibAutomation)
        {
            // Both factories are null when the type library was registered, so callers receive
            // null and need no scope.
            if (this.ProxyStubApartmentActivatorFactory == null && this.ActCtxThreadActivatorFactory == null)
            {
                return null;
            }

            // On an MTA thread the proxy/stub registration is always activated, while the
            // activation context is activated only when fullTypeLibAutomation is true. Both are
            // combined into one disposable.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                var proxyStubApartmentActivator = this.ProxyStubApartmentActivatorFactory?.Invoke();
                var actCtxThreadActivator = fullTypeLibAutomation ? this.ActCtxThreadActivatorFactory?.Invoke() : null;
                return Disposable.Create(proxyStubApartmentActivator, actCtxThreadActivator);
            }

            // On any other apartment, such as STA, only the activation context is used, whatever
            // fullTypeLibAutomation says.
            return this.ActCtxThreadActivatorFactory?.Invoke();
        }
    }
}
