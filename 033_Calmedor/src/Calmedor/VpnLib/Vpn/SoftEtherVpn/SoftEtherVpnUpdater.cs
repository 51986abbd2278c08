/*
 * Downloads an update package, checks it, unpacks it and copies its contents over the
 * application's base folder after stopping a Windows service. BeginUpdate runs this work on a
 * thread-pool task through RunUpdate, which downloads with retries, compares the SHA-256 digest,
 * unpacks into a temporary folder, stops the service and copies the files. A lock-guarded
 * isUpdating flag ensures that only one update runs at a time. Temporary files are removed on
 * every path. The Updated event reports the outcome once the work has finished.
 */
namespace Calmedor.VpnLib.Vpn.SoftEtherVpn
{
    using AppDataPaths;
    using Failures;
    using Calmedor.Common;
    using Calmedor.Common.Logging;
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;

    public class SoftEtherVpnUpdater
    {
        private readonly ILogger logger;
        /// <summary>
        /// True while an update is in progress. TryStartUpdating and SetIsUpdating change it only
        /// while holding updateLock.
        /// </summary>
        private bool isUpdating;
        private readonly object updateLock = new object();

        /// <summary>
        /// Raised once for each update that BeginUpdate starts. The argument is the expected hash
        /// on success and null on any failure.
        /// </summary>
        public event EventHandler<string> Updated;

        public SoftEtherVpnUpdater()
        {
            ILogger logger = LoggerFactory.Get(StringTable.ResourceStrings.GetString(14972));
            this.logger = logger;
        }

        internal bool GetIsUpdating()
        {
            return this.isUpdating;
        }

        private void SetIsUpdating(bool value)
        {
            lock (this.updateLock)
            {
                this.isUpdating = value;
            }
        }

        /// <summary>
        /// Test-and-set under the lock, so that of two concurrent callers only one gets true.
        /// </summary>
        private bool TryStartUpdating()
        {
            lock (this.updateLock)
            {
                if (this.isUpdating)
                {
                    return false;
                }
                this.isUpdating = true;
                return true;
            }
        }

        /// <summary>
        /// Returns at once. When an update is already running, the call only logs and Updated is
        /// not raised.
        /// </summary>
        public void BeginUpdate(string url, string sha256)
        {
            if (this.TryStartUpdating())
            {
                Task.Run(delegate {
                    // Stays false unless RunUpdate returns normally, so any exception leads to
                    // Updated receiving null.
                    bool flag = false;
                    try
                    {
                        try
                        {
                            this.RunUpdate(url, sha256);
                            flag = true;
                        }
                        catch (Exception ex1)
                        {
                            // CustomMessageException carries a prepared message and is only
                            // logged. Every other exception, including the plain Exception from
                            // UnpackFiles, goes through ErrorWithSentry.
                            if (ex1 is CustomMessageException)
                            {
                                this.logger.Error(StringTable.ResourceStrings.GetString(29556), ex1);
                            }
                            else
                            {
                                this.logger.ErrorWithSentry(StringTable.ResourceStrings.GetString(29556), ex1, null, null);
                            }
                        }
                    }
                    finally
                    {
                        // The handler is copied to a local first, so a concurrent unsubscribe
                        // cannot null it between the check and the call. RunUpdate has already
                        // cleared isUpdating by this point, so a handler may start a new update.
                        EventHandler<string> updated = this.Updated;
                        if (updated != null)
                        {
                            updated(this, flag ? sha256 : null);
                        }
                    }
                });
            }
            else
            {
                this.logger.Debug(StringTable.ResourceStrings.GetString(14258));
            }
        }

        internal void RunUpdate(string url, string sha256)
        {
            // BeginUpdate sets the flag before starting the worker. Setting it here as well
            // covers direct calls.
            this.SetIsUpdating(true);
            try
            {
                string str = this.DownloadFile(url);
                // The nested finally blocks delete the unpack folder first and then the downloaded
                // file. The outer one clears isUpdating even when an earlier step throws.
                try
                {
                    this.VerifyHash(str, sha256);
                    string executablePath = this.UnpackFiles(str);
                    try
                    {
                        this.StopVpnService();
                        // executablePath holds the temporary folder returned by UnpackFiles, not a
                        // single file. Its contents are copied into the base path only after the
                        // service has stopped.
                        new FilesCopier().Copy(executablePath, PathHelper.GetBasePath(), null);
                        this.logger.Debug(StringTable.ResourceStrings.GetString(14340));
                    }
                    catch (FilesCopierException ex)
                    {
                        throw new CustomMessageException(StringTable.ResourceStrings.GetString(14388) + ex.Message);
                    }
                    finally
                    {
                        IOHelper.SafeDelete(executablePath);
                    }
                }
                finally
                {
                    IOHelper.SafeDelete(str);
                }
            }
            finally
            {
                this.SetIsUpdating(false);
            }
        }

        private void StopVpnService()
        {
            this.logger.Debug(StringTable.ResourceStrings.GetString(14430));
            using (ServiceController controller = ServiceControllerExtensions.GetService(StringTable.ResourceStrings.GetString(13054)))
            {
                // When GetService returns null, nothing is stopped and the update goes on.
                if (controller != null)
                {
                    try
                    {
                        if (controller.Status != ServiceControllerStatus.Stopped)
                        {
                            controller.Stop();
                        }
                        // Waits up to 15 s even when the service was already stopped. A timeout or
                        // any other failure here is rethrown as CustomMessageException, which
                        // aborts the copy.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15.0));
                        Thread.Sleep(200);
                    }
                    catch (Exception exception)
                    {
                        throw new CustomMessageException(StringTable.ResourceStrings.GetString(14466) + exception.Message);
                    }
                }
            }
        }

        private string UnpackFiles(string cabFile)
        {
            this.logger.Debug(StringTable.ResourceStrings.GetString(14572));
            // A fresh GUID gives each run its own folder under the temp path. Any existing folder
            // with that name is removed first.
            Guid guid = Guid.NewGuid();
            string path = Path.Combine(Path.GetTempPath(), guid.ToString());
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                throw new Exception(StringTable.ResourceStrings.GetString(14610));
            }
            if (!Unpacker.Unpack(cabFile, path))
            {
                throw new CustomMessageException(StringTable.ResourceStrings.GetString(14670));
            }
            return path;
        }

        private string DownloadFile(string url)
        {
            string path;
            int num = 0;
            // Makes three attempts at most, each into a new temp file. For example, failures on
            // attempts 1 and 2 are each followed by a 2000 ms sleep, and a failure on attempt 3
            // goes straight on to the throw.
            while (num < 3)
            {
                this.logger.Debug(string.Format(StringTable.ResourceStrings.GetString(14704), (num + 1), 3, url));
                path = null;
                try
                {
                    path = Path.GetTempFileName();
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, path);
                    }
                    return path;
                }
                catch (Exception exception)
                {
                    if (num != 2)
                    {
                        Thread.Sleep(2000);
                    }
                    this.logger.Error(StringTable.ResourceStrings.GetString(14826), exception);
                    // Removes the partial temp file before the next attempt. path is null if
                    // GetTempFileName itself threw.
                    IOHelper.SafeDelete(path);
                }
                num++;
            }
            throw new CustomMessageException(StringTable.ResourceStrings.GetString(14858));
        }

        private void VerifyHash(string filePath, string sha256)
        {
            this.logger.Debug(StringTable.ResourceStrings.GetString(14934));
            using (HashAlgorithm algorithm = HashHelper.GetSha256())
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    // BitConverter.ToString gives uppercase hex pairs. The resource string is
                    // removed from that text and the rest is lowercased, so sha256 matches only if
                    // it has exactly this form, letter case included.
                    string hash = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace(StringTable.ResourceStrings.GetString(14966), string.Empty).ToLower();
                    if (hash != sha256)
                    {
                        throw new CustomMessageException(StringTable.ResourceStrings.GetString(14670));
                    }
                }
            }
        }
    }
}
