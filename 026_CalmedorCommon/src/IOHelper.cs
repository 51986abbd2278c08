/*
 * Deletes paths and checks whether files can be opened, and both helpers report failure as a quiet
 * result instead of an exception.
 */
using System;
using System.IO;

namespace Calmedor.Common
{
    public abstract class IOHelper
    {      
        public static void SafeDelete(string path)
        {
            try
            {
                // A directory is removed along with all its contents, anything else goes to
                // File.Delete, and any exception from either call is discarded.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                    return;
                }
                File.Delete(path);
            }
            catch (Exception ex)
            {

            }
        }       

        public static bool IsFileLocked(string path)
        {
            if (!File.Exists(path))
                return false;

            FileStream stream = null;

            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
            }
            catch
            {
                // Any failure to open the file for read and write counts as locked.
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }

            return false;
        }
    }
}
