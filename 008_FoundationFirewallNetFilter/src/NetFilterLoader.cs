/*
 * Loads the native nfapi.dll from an x64 or x86 folder beside the running assembly, picked by
 * process bitness, and initializes it against a kernel driver service on demand. The constructor
 * loads the library without throwing; Load then needs a valid handle and a running driver service
 * before it sets options, initializes with the event handler and registers the IP handler.
 * IsLoaded, exposed as IsAvailable, turns true only when all three calls succeed. Dispose and the
 * finalizer both call nf_free.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Foundation.Annotations;
using Foundation.Common.Interop;
using Foundation.NetFilterSdk.Interop;
using NLog;
using DebugLogger = Foundation.Firewall.NetFilter.LoggerExtensions;
namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterLoader : INetFilterState, INetFilterLoader, IDisposable
    {
        /// <summary>
        /// Passed unchanged as the flags argument of nf_setOptions in InitNFApi.
        /// </summary>
        private const uint NetFilterSdkFlags = 4u;

        private const string NFApiLibraryName = "nfapi.dll";
        private const string NFApiLibraryX64Directory = "x64";
        private const string NFApiLibraryX86Directory = "x86";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    
        private readonly INetFilterSdkParameters _netFilterSdkParameters;

        private readonly SafeLoadLibrary _libraryHandle;

        public NetFilterLoader(INetFilterSdkParameters netFilterSdkParameters)
        {
            Check.NotNull(netFilterSdkParameters, nameof(netFilterSdkParameters));
            _netFilterSdkParameters = netFilterSdkParameters;
            // With throwOnError false, a missing or unloadable DLL does not fail construction; it
            // shows up later as an invalid handle that Load checks.
            _libraryHandle = LoadNFApi();
        }

        ~NetFilterLoader()
        {
            // Runs only when Dispose was not called, since Dispose suppresses finalization.
            ReleaseUnmanagedResources();
        }

        public bool IsLoaded { get; private set; }

        bool INetFilterState.IsAvailable => IsLoaded;

        private static SafeLoadLibrary LoadNFApi()
        {
            string programFilesDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ;

            // For example, a 64-bit process whose assembly sits in folder D loads D\x64\nfapi.dll.
            string dllDirectoryName = Environment.Is64BitProcess ?
                NFApiLibraryX64Directory : 
                NFApiLibraryX86Directory;

            string libraryPath = Path.Combine(programFilesDirectory, dllDirectoryName, NFApiLibraryName);
            
            Logger.Trace(CultureInfo.InvariantCulture, "Loading NF API from: [{0}]", libraryPath);
            return SafeLoadLibrary.LoadLibrary(libraryPath, throwOnError: false);  
        }
        

        public void Dispose()
        {
            _libraryHandle.Dispose();
            // nf_free is called even if Load never succeeded; a NetFilterSdkException from it is
            // logged, not thrown.
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);            
        }        

        public void Load(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler)
        {
            Logger.Trace("Load");
            Check.NotNull(eventHandler, nameof(eventHandler));
            Check.NotNull(ipEventHandler, nameof(ipEventHandler));
            // A second Load after success throws, but a failed Load leaves IsLoaded false, so Load
            // may be called again.
            if (IsLoaded)
            {
                throw new InvalidOperationException("Already loaded");
            }            
            // A missing library and a stopped driver are soft failures: Load returns and IsLoaded
            // stays false.
            if (_libraryHandle.IsInvalid)
            {
                Logger.Warn("NFApi was not loaded");                
                return; 
            }
           
            if (!IsServiceRunning())
            {
                Logger.Info(CultureInfo.InvariantCulture, "Driver service [{0}] not running", _netFilterSdkParameters.DriverName);
                return;
            }   
            
            IsLoaded = InitNFApi(eventHandler, ipEventHandler);
        }

        private void ReleaseUnmanagedResources()
        {
            try
            {
                NfInterop.NFCall(NFAPI.nf_free);
            }
            catch (NetFilterSdkException ex)
            {
                Logger.Error(ex, CultureInfo.InvariantCulture, "{0}: Failed to release NFAPI.", nameof(ReleaseUnmanagedResources));
            }
        }

        private bool InitNFApi(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler)
        {
            Logger.Trace("InitNFApi");
            try
            {
                // Options are applied first, then the driver is initialized with the event
                // handler, then the IP handler is registered; the first step that raises
                // NetFilterSdkException skips the remaining ones and makes this method return
                // false.
                NfInterop.NFCall(() =>
                {                                                
                    NFAPI.nf_setOptions(_netFilterSdkParameters.HandlerThreads, NetFilterSdkFlags);
                });

                NfInterop.NFCall(() =>
                {
                    return NFAPI.nf_init(_netFilterSdkParameters.DriverName, eventHandler);
                });
                
                NfInterop.NFCall(() =>
                {
                    NFAPI.nf_setIPEventHandler(ipEventHandler);
                });

                return true;

            }
            catch (NetFilterSdkException ex)
            { 
                Logger.Error(ex, "Failed to initialize NF API");
                return false;
            }                                           
        }

        private bool IsServiceRunning()
        {
            try
            {
                // Searches device (driver) services only, matching the name by ordinal,
                // case-sensitive comparison; when no service matches, the null status is unequal
                // to Running, so the result is false.
                return ServiceController
                    .GetDevices()
                    .SingleOrDefault(controller => string.Equals(controller.ServiceName, _netFilterSdkParameters.DriverName))?.Status ==
                    ServiceControllerStatus.Running;
            }
            catch (Win32Exception ex)
            {
                // A failure to enumerate device services is logged and treated as not running.
                Logger.Error(ex, CultureInfo.InvariantCulture, "{0}: Failed to check whether service '{1}' is running.", nameof(IsServiceRunning), _netFilterSdkParameters.DriverName);
                return false;
            }            
        }
    }
}
