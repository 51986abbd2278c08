/*
 * Copies a whole directory tree over another in two passes, raising an event as each pass starts.
 * The first pass walks every source file, runs the optional verify callback and waits out a lock
 * on the destination, throwing before anything is written. The second pass moves each existing
 * destination file aside to a ".temp" name and copies the source over it. If a move or a copy
 * fails, the loop stops, the moved-aside files are moved back and a Rollback exception is thrown;
 * on success the temp files are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Calmedor.Common.Logging;

namespace Calmedor.Common
{
    public class FilesCopier
    {
        private readonly ILogger logger;
        public event EventHandler OnChecking;
        public event EventHandler OnCopying;
        public event EventHandler OnRollback;

        public FilesCopier()
        {
            logger = LoggerFactory.Get(nameof(FilesCopier));
        }

        /// <summary>
        /// Verify and Lock failures throw before any file is touched; copy failures throw only
        /// after rollback. A null verify skips verification.
        /// </summary>
        public void Copy(string sourcePath, string destinationPath, Func<string, bool> verify)
        {
            logger.Debug("Start copy preparation");
            OnChecking?.Invoke(this, EventArgs.Empty);
            var pendingCopy = new List<Tuple<string, string>>();
            foreach (string filePath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                // ReplaceFirst cuts sourcePath out of the full path and Trim drops edge
                // backslashes, so Path.Combine does not treat the remainder as rooted and discard
                // destinationPath.
                string relativePath = Path.GetFullPath(filePath).ReplaceFirst(sourcePath, null).Trim('\\');
                string destFilePath = Path.Combine(destinationPath, relativePath);
                // The callback gets the source path; a single false aborts the whole run with
                // Verify.
                if(verify != null && !verify(filePath))
                    throw new FilesCopierException("Verification failed!", FilesCopierFailure.Verify); 
                    
                bool fileIsLocked = false;
                // Checks up to three times, sleeping one second after each locked check; locked on
                // all three (about three seconds) means Lock is thrown.
                for (int i = 0; i < 3; i++)
                {
                    if (IOHelper.IsFileLocked(destFilePath))
                    {
                        Thread.Sleep(1000);
                        fileIsLocked = true;
                    }
                    else
                    {
                        fileIsLocked = false;
                        break;
                    }
                }
                if (fileIsLocked)
                {
                    throw new FilesCopierException("Unexpected lock found for file: " + destFilePath,
                        FilesCopierFailure.Lock);
                }
                pendingCopy.Add(new Tuple<string, string>(filePath, destFilePath));
            }

            logger.Debug("Start copy");
            OnCopying?.Invoke(this, EventArgs.Empty);

            // Lists every destination moved aside, in order; it is the only record of what
            // rollback restores.
            var temps = new List<string>(pendingCopy.Count);
            bool rolledBack = false;
            bool restoreFailed = false;
            for (int index = 0; index < pendingCopy.Count; index++)
            {
                var entry = pendingCopy[index];
                string srcFilePath = entry.Item1;
                string destFilePath = entry.Item2;
                logger.Debug($"'{srcFilePath}' -> '{destFilePath}' {index + 1}/{pendingCopy.Count}");
                // Existing files are moved aside rather than overwritten in place so rollback can
                // bring them back; files new to the destination get no temp entry.
                if (File.Exists(destFilePath))
                {
                    try
                    {
                        var tempFilePath = destFilePath + ".temp";
                        // File.Move throws if the target exists, so a leftover ".temp" is deleted
                        // first.
                        IOHelper.SafeDelete(tempFilePath);
                        File.Move(destFilePath, tempFilePath);
                        temps.Add(tempFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A failed move leaves that original in place and out of temps, so
                        // rollback does not touch it.
                        rolledBack = true;
                        logger.Error("Error while overwriting " + destFilePath, ex);
                        break;
                    }
                }
                try
                {
                    // Directories created here are not removed on rollback.
                    string destFileDir = Path.GetDirectoryName(destFilePath);
                    if (!Directory.Exists(destFileDir))
                    {
                        Directory.CreateDirectory(destFileDir);
                    }
                    File.Copy(srcFilePath, destFilePath, true);
                }
                catch (Exception ex)
                {
                    // If the copy fails after a move-aside, the temp is already in temps, so
                    // rollback restores the original over any partial copy.
                    rolledBack = true;
                    logger.Error("Error while copying from " + srcFilePath, ex);
                    break;
                }
            }
            if (rolledBack)
            {
                logger.Debug("Rolling back");
                OnRollback?.Invoke(this, EventArgs.Empty);
                foreach (string tempName in temps)
                {
                    try
                    {
                        // Strips the 5 characters of ".temp" from "<name>.temp", leaving "<name>";
                        // a new copy already there is removed first.
                        string originalName = tempName.Substring(0, tempName.Length - 5);
                        IOHelper.SafeDelete(originalName);
                        File.Move(tempName, originalName);
                    }
                    catch (Exception ex)
                    {
                        // The moved-aside original stays under its temp name.
                        restoreFailed = true;
                        logger.Error("Error while restoring " + tempName, ex);
                    }
                }
            }
            else
            {
                // Temp files are removed on success; on rollback only those whose move back failed
                // still exist, and they are kept.
                foreach (var temp in temps)
                {
                    IOHelper.SafeDelete(temp);
                }
            }
            // Rollback is reported only after restoring, so callers see the exception last.
            if (rolledBack)
            {
                // The message tells whether every moved-aside original was restored; Reason is
                // Rollback either way.
                throw new FilesCopierException(restoreFailed
                    ? "Updating failed. Not all changes could be rolled back."
                    : "Updating failed. All changes were rolled back.",
                    FilesCopierFailure.Rollback);
            }
        }
    }
}
