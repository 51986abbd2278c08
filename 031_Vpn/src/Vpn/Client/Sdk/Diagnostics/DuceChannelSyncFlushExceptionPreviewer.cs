/*
 * Catches exceptions thrown by WPF's composition channel SyncFlush and responds by changing
 * rendering settings. The event is then passed to the next previewer unless it arrived already
 * cancelled. An out-of-memory failure switches the process to software rendering and saves that
 * choice in DataStorage. Initialize reads the choice back, so later runs start in software mode. A
 * render-thread COMException instead writes MaxMultisampleType = 1 into the user's Avalon.Graphics
 * registry key, which the constructor opens once.
 */
using System;
using System.Runtime.InteropServices;
using NLog;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Diagnostics;
using Foundation.Common.Interop;
using Vpn.Client.Infrastructure.Initialization;
using RenderOptions = System.Windows.Media.RenderOptions;
using RenderMode = System.Windows.Interop.RenderMode;

namespace Vpn.Client.Sdk.Diagnostics
{
    internal sealed class DuceChannelSyncFlushExceptionPreviewer : IExceptionPreviewer, IInitializable, IDisposable
    {
        private const string ProcessRenderModeKey = "ProcessRenderMode";
        private const string DuceChannelClass = "System.Windows.Media.Composition.DUCE+Channel";
        private const string SyncFlushMethod = "SyncFlush";
        private const string MaxMultisampleTypeKey = "MaxMultisampleType";
        private const string AvalonGraphicsKey = @"HKCU32:Software\Microsoft\Avalon.Graphics";

        [NotNull] private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        [NotNull]
        private IExceptionPreviewer NextPreviewer { get; }

        [NotNull]
        private IDataContainer DataStorage { get; }

        [CanBeNull]
        private IDataContainer UserDataStorage { get; }

        public DuceChannelSyncFlushExceptionPreviewer(IRegistryDataContainerFactory registryDataContainerFactory, IDataContainer dataStorage,
            IExceptionPreviewer nextPreviewer)
        {
            NextPreviewer = Check.NotNull(nextPreviewer, nameof(nextPreviewer));
            DataStorage = Check.NotNull(dataStorage, nameof(dataStorage));

            // The key is opened once here and kept for the previewer's lifetime. If it cannot be
            // opened, UserDataStorage stays null and the COMException path returns false.
            if (registryDataContainerFactory.TryOpen(AvalonGraphicsKey, false, out var userDataStorage))
            {
                UserDataStorage = userDataStorage;
            }
        }

        public void Dispose()
        {
            UserDataStorage.TryDispose();
        }

        public void PreviewException([NotNull] PreviewExceptionEventArgs args)
        {
            Check.NotNull(args, nameof(args));

            // An event that is already cancelled is neither handled nor forwarded, so later
            // previewers in the chain never see it.
            if (args.Cancel)
            {
                return;
            }

            // The handler's result replaces Cancel, and the event is then forwarded to the next
            // previewer either way.
            args.Cancel = HandleException(args.Info);

            NextPreviewer.PreviewException(args);
        }

        /// <summary>
        /// Dispatches on the runtime type. A COMException goes to the HRESULT check and an
        /// OutOfMemoryException to the software-rendering switch. Any other exception type thrown
        /// from SyncFlush yields true.
        /// </summary>
        private bool HandleException<T>([NotNull] T exception) where T : Exception
        {
            return exception is COMException comException
                ? HandleException(comException)
                : exception is OutOfMemoryException
                    ? HandleOutOfMemoryException()
                    : true;
        }

        private bool HandleOutOfMemoryException()
        {
            if (RenderOptions.ProcessRenderMode == RenderMode.SoftwareOnly)
            {
                return true;
            }

            // The render mode is set before saving, so the running process switches even when the
            // save fails and false is returned.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            if (!DataStorage.TryWriteAny(ProcessRenderModeKey, RenderOptions.ProcessRenderMode))
            {
                Logger.Warn("Failed to store process render mode.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the render-thread-failure HRESULT qualifies. For example, a COMException with
        /// another HRESULT returns false and leaves the registry untouched.
        /// </summary>
        private bool HandleException([NotNull] COMException exception)
        {
            if (!exception.Match(HRESULT.UCEERR_RENDERTHREADFAILURE))
            {
                return false;
            }

            if (UserDataStorage is null || !UserDataStorage.TryWriteAny(MaxMultisampleTypeKey, 1))
            {
                Logger.Warn("Failed to store MaxMultisampleType.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Both the method name and its declaring type's full name must match, compared
        /// case-insensitively, before the base exception is inspected. A null TargetSite fails the
        /// first check.
        /// </summary>
        private bool HandleException([NotNull] ExceptionInfo exceptionInfo)
        {
            var baseException = exceptionInfo.BaseException;
            var targetSite = baseException.TargetSite;
            var declaringType = targetSite?.DeclaringType;

            if (!string.Equals(targetSite?.Name, SyncFlushMethod, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.Equals(declaringType?.FullName, DuceChannelClass, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // BaseException is statically typed as Exception, so this resolves to the generic
            // overload, which then dispatches on the runtime type.
            return HandleException(baseException);
        }

        /// <summary>
        /// Run at startup so that a software-only mode saved after an earlier out-of-memory failure
        /// is applied before rendering begins. If nothing is stored, the default render mode is
        /// kept.
        /// </summary>
        void IInitializable.Initialize()
        {
            if (DataStorage.TryRead(ProcessRenderModeKey, out RenderMode renderMode))
            {
                RenderOptions.ProcessRenderMode = renderMode;
            }
        }
    }
}
