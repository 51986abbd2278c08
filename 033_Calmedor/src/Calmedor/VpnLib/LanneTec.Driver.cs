/*
 * Prepares the network filter driver and returns the event handler that the filter library is
 * started with. The bundled driver's file version is compared with the installed service's. Only a
 * strictly newer bundled copy makes the code stop the running service. If the library cannot start
 * directly, the driver file is copied into a system folder, registered and started. A failure
 * becomes a RecoverableException carrying diagnostic data. HandleError logs a failure by its
 * recoverability, then calls InstallFilters and raises exceptionHandler. DisableFiltering uses the
 * isActive flag so firewall rules are shut down only once until filtering becomes active again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using App.Exceptions;
using FirewallRules;
using Calmedor.Common;
using Calmedor.Common.Logging;
using NativeInterop;
using nfapinet;
using StringTable;

namespace Calmedor.VpnLib
{
    public partial class LanneTec
    {
        /// <summary>
        /// Builds one handler and hands it to every start attempt, so the caller gets that same
        /// instance back. Throws when no start path succeeds.
        /// </summary>
        private FilterEventHandler InitializeDriver()
        {
            string baseDirectory = Path.GetDirectoryName((string)GetAssemblyLocation(GetExecutingAssembly()));
            string osFolder = IsWindows8OrGreater() ? ResolveString(5002) : ResourceStrings.GetString(4990);
            string architectureFolder = Is64BitOperatingSystem() ? ResolveString(5026) : ResolveString(5014);
            // The bundled driver's path is the assembly's directory followed by fixed resource
            // folders, an OS-version folder and a 32- or 64-bit folder. Both the version check and
            // the copy step read from this path.
            string driverSourcePath = (string)CombinePathArray(new string[] { baseDirectory, ResolveString(1714), osFolder, architectureFolder, ResolveString(5040) });

            FilterEventHandler eventHandler = new FilterEventHandler();
            LogDebug(this.logger, ResolveString(5076));

            // Set only when an older installed driver was stopped for an upgrade. That skips the
            // direct start and forces the copy-and-register path.
            bool driverStopped = false;
            using (ServiceController service = (ServiceController)GetDevice(ResolveString(5116)))
            {
                if (service != null)
                {
                    string installedPath = (string)GetImagePath(service);
                    if (IsNullOrEmpty(installedPath))
                    {
                        // With no image path, no version check runs and driverStopped stays false,
                        // so the direct start is tried against the installed driver as it is.
                        LogError(this.logger, ResolveString(5144), null);
                    }
                    else
                    {
                        FileVersionInfo sourceInfo;
                        try
                        {
                            sourceInfo = (FileVersionInfo)GetVersionInfo(driverSourcePath);
                        }
                        catch (Exception ex)
                        {
                            RecoverableException versionException = new RecoverableException((string)ConcatStrings(ResolveString(5224), (ex != null) ? ex.ToString() : null));
                            // A bundled driver whose version cannot be read is always thrown as
                            // not recoverable.
                            versionException.SetIsRecoverable(false);
                            throw versionException;
                        }

                        FileVersionInfo installedInfo;
                        // Redirection is switched off only around reading the installed file, and
                        // the finally block turns it back on even when the read throws.
                        IpHelperApi.SetFileSystemRedirection(false);
                        try
                        {
                            installedInfo = (FileVersionInfo)GetVersionInfo(installedPath);
                        }
                        finally
                        {
                            IpHelperApi.SetFileSystemRedirection(true);
                        }

                        Version sourceVersion = new Version(GetFileMajorPart(sourceInfo), GetFileMinorPart(sourceInfo), GetFileBuildPart(sourceInfo), GetFilePrivatePart(sourceInfo));
                        Version installedVersion = new Version(GetFileMajorPart(installedInfo), installedInfo.FileMinorPart, installedInfo.FileBuildPart, GetFilePrivatePart(installedInfo));
                        if (CompareVersions(sourceVersion, installedVersion) > 0)
                        {
                            LogDebug(this.logger, string.Format(ResolveString(5314), sourceVersion, installedVersion));
                            if (!ServiceControllerExtensions.IsStoppedOrStopPending(service))
                            {
                                LogDebug(this.logger, ResolveString(5428));
                                try
                                {
                                    // A failed stop is only logged, because the status wait below
                                    // decides the outcome.
                                    StopService(service);
                                }
                                catch (Exception ex)
                                {
                                    LogError(this.logger, ResolveString(5468), ex);
                                }
                            }

                            // If the service does not reach Stopped within the 10000 timeout,
                            // driverStopped stays false and the direct start is tried against the
                            // still-installed older driver.
                            if (WaitForStatus(service, ServiceControllerStatus.Stopped, 10000))
                            {
                                LogDebug(this.logger, ResolveString(5658));
                                driverStopped = true;
                            }
                            else
                            {
                                LogError(this.logger, ResolveString(5540), null);
                            }
                        }
                        else
                        {
                            LogDebug(this.logger, FormatString(ResourceStrings.GetString(5738), installedVersion));
                        }
                    }
                }
            }

            NF_STATUS nfStatus;
            if (!driverStopped)
            {
                LogDebug(this.logger, ResolveString(5780));
                nfStatus = InitNetFilter(ResourceStrings.GetString(5116), eventHandler);
            }
            else
            {
                // A forced non-success status sends a stopped driver into the copy and
                // registration steps below.
                nfStatus = NF_STATUS.NF_STATUS_NOT_INITIALIZED;
            }

            if (nfStatus != NF_STATUS.NF_STATUS_SUCCESS)
            {
                LogDebug(this.logger, string.Format(ResolveString(5830), nfStatus));

                bool driverCopied = false;
                // At most two copy attempts are made. A copy whose file then exists ends the loop.
                // If the first attempt throws, the code stops the service, waits 500 and retries.
                // A copy that throws nothing but leaves no file just retries without stopping the
                // service. After two failures the code still goes on to registration, with
                // driverCopied false.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    try
                    {
                        IpHelperApi.SetFileSystemRedirection(false);
                        try
                        {
                            string driverTargetPath = (string)CombinePathThree(GetFolderPath(Environment.SpecialFolder.System), ResourceStrings.GetString(5892), ResolveString(5040));
                            // The copy overwrites any file already at the target, and the
                            // existence check afterwards is what sets driverCopied.
                            CopyFile(driverSourcePath, driverTargetPath, true);
                            driverCopied = File.Exists(driverTargetPath);
                        }
                        finally
                        {
                            IpHelperApi.SetFileSystemRedirection(true);
                        }

                        if (driverCopied)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (attempt == 1)
                        {
                            // Only a failure on the last attempt goes through ErrorWithSentry. The
                            // first failure is logged normally and followed by the stop-and-retry
                            // step.
                            this.logger.ErrorWithSentry(ResolveString(5910), ex);
                        }
                        else
                        {
                            LogError(this.logger, ResolveString(5910), ex);
                            LogDebug(this.logger, ResourceStrings.GetString(5956));
                            using (ServiceController service = (ServiceController)GetDevice(ResolveString(5116)))
                            {
                                if (service == null)
                                {
                                    LogWarning(this.logger, ResolveString(6012));
                                }
                                else
                                {
                                    if (!ServiceControllerExtensions.IsStoppedOrStopPending(service))
                                    {
                                        LogDebug(this.logger, ResolveString(5428));
                                        try
                                        {
                                            StopService(service);
                                        }
                                        catch (Exception stopException)
                                        {
                                            LogError(this.logger, ResolveString(5468), stopException);
                                        }
                                    }

                                    if (WaitForStatus(service, ServiceControllerStatus.Stopped, 10000))
                                    {
                                        LogDebug(this.logger, ResolveString(5658));
                                    }
                                    else
                                    {
                                        LogError(this.logger, ResourceStrings.GetString(5540), null);
                                    }
                                }
                            }

                            // Gives the stopped service a short pause before the second copy
                            // attempt.
                            SleepThread(500);
                        }
                    }
                }

                nfStatus = NFAPI.nf_registerDriver(ResourceStrings.GetString(5116));
                if (nfStatus != NF_STATUS.NF_STATUS_SUCCESS)
                {
                    // When registration fails, an external process is run. Its exit code and
                    // output decide what happens next.
                    ProcessStartOutput result = ProcessHelper.Start(ResourceStrings.GetString(6080), ResolveString(6088), null);

                    bool started = false;
                    // Only this exit code leads to a second direct start. Any other code goes
                    // straight to the exception below.
                    if (result.ExitCode == 1056)
                    {
                        LogDebug(this.logger, ResolveString(6128));
                        started = InitNetFilter(ResourceStrings.GetString(5116), eventHandler) == NF_STATUS.NF_STATUS_SUCCESS;
                    }

                    if (!started)
                    {
                        const int errorInvalidImageHash = 577; // 0x241 ERROR_INVALID_IMAGE_HASH
                        // The message carries both the filter status and the process exit code,
                        // and the data records whether the copy succeeded.
                        var ex = new RecoverableException(FormatStringThreeArgs(ResourceStrings.GetString(6274), nfStatus, GetExitCode(result)));
                        AddDictionaryEntry(ex.Data, ResourceStrings.GetString(6398), driverCopied);
                        // Exit code 577 is the invalid image hash error, which marks the error not
                        // recoverable. Any other exit code marks it recoverable.
                        SetRecoverable(ex, GetExitCode(result) != errorInvalidImageHash);
                        // Process output and any exception from the process are attached only when
                        // present.
                        if (!IsNullOrEmpty(result.Output))
                        {
                            AddDictionaryEntry(GetExceptionData(ex), ResolveString(6428), GetOutput(result));
                        }

                        if (GetException(result) != null)
                        {
                            AddDictionaryEntry(GetExceptionData(ex), ResolveString(6450), GetException(result).ToString());
                        }

                        throw ex;
                    }
                }
                else
                {
                    LogDebug(this.logger, ResolveString(6478));
                    // After a successful registration the library is started with the same
                    // handler. Failure here throws a plain Exception, which HandleError logs
                    // through ErrorWithSentry without the extra tag.
                    nfStatus = NFAPI.nf_init(ResolveString(5116), eventHandler);
                    if (nfStatus != NF_STATUS.NF_STATUS_SUCCESS)
                    {
                        throw new Exception((string)ConcatStrings(ResolveString(6590), nfStatus.ToString()));
                    }
                }
            }

            // Reached when the first start succeeded, when the start after that exit code
            // succeeded, or when the start after registration succeeded.
            LogDebug(this.logger, ResourceStrings.GetString(6684));
            return eventHandler;
        }

        internal void DisableFiltering()
        {
            // The isActive guard makes repeated calls do nothing until the flag is set again
            // elsewhere.
            if (isActive)
            {
                new FirewallRuleManager(this.logger).Shutdown(true);
                isActive = false;
            }
        }

        private void HandleError(Exception ex, string msg)
        {
            // Logging depends on the exception kind. A plain exception goes to ErrorWithSentry. A
            // RecoverableException marked not recoverable gets only a plain Error. A recoverable
            // one goes to ErrorWithSentry with one extra resource entry.
            var recoverableException = ex as RecoverableException;
            if (recoverableException == null)
            {
                this.logger.ErrorWithSentry(msg, ex);
            }
            else if (!recoverableException.GetIsRecoverable())
            {
                this.logger.Error(msg, ex);
            }
            else
            {
                this.logger.ErrorWithSentry(msg, ex, null, new List<string>() { ResourceStrings.GetString(6728) });
            }

            // Filters are reinstalled after every error, before subscribers are notified.
            this.InstallFilters();
            // Copying the delegate to a local before the null check means a subscriber removed
            // between the check and the call cannot cause a null invocation.
            var handler = exceptionHandler;
            if (handler == null)
                return;

            InvokeEventHandler(handler, this, EventArgs.Empty);
        }
    }
}
