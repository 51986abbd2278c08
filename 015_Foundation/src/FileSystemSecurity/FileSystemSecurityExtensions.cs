#region Using Directives

using Foundation.Annotations;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

#endregion

namespace Foundation.FileSystemSecurity
{
    /// <summary>
    /// <para>Extensions for File and Directory SystemSecurity</para>
    /// </summary>
    internal static class FileSystemSecurityExtensions
    {
        /// <summary>
        /// <para>Ensure nothing denies the current user full control of the <see cref="DirectoryInfo"/>-directory</para>
        /// </summary>
        /// <param name="directoryInfo"></param>
        /// <returns>
        /// <see cref="DirectoryInfo"/>
        /// </returns>
        /// <exception cref="ArgumentNullException"/>
        public static DirectoryInfo EnsureCurrentUserFullAccessRights(this DirectoryInfo directoryInfo)
        {
            Check.NotNull(directoryInfo, nameof(directoryInfo));
            // A missing directory is returned unchanged, so callers can chain on paths that do not
            // exist yet.
            if (!directoryInfo.Exists)
            {
                return directoryInfo;
            }
            // Only InvalidOperationException is swallowed; other failures, such as an IOException
            // or UnauthorizedAccessException, reach the caller.
            try
            {
                var user = WindowsIdentity.GetCurrent().User;
                // WindowsIdentity.User can be null; then only the read-only flag is cleared.
                if (user != null)
                {
                    var ds = directoryInfo.GetAccessControl();
                    // Removes only Deny entries for this user and FullControl; Allow entries stay.
                    // The change takes effect only when written back below.
                    ds.RemoveAccessRule(new FileSystemAccessRule(user,
                        FileSystemRights.FullControl,
                        AccessControlType.Deny));
                    directoryInfo.SetAccessControl(ds);
                }
                // Remove undesired windows attributes
                directoryInfo.Attributes &= ~FileAttributes.ReadOnly;
            }
            catch (InvalidOperationException)
            {
                // Ignored
            }

            return directoryInfo;
        }

        /// <summary>
        /// <para>Ensure nothing denies the current user full control of the <see cref="FileInfo"/>-file</para>
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns>
        /// <see cref="FileInfo"/>
        /// </returns>
        /// <exception cref="ArgumentNullException"/>
        public static FileInfo EnsureCurrentUserFullAccessRights(this FileInfo fileInfo)
        {
            Check.NotNull(fileInfo, nameof(fileInfo));
            // Same steps as the directory overload: a missing file is returned unchanged.
            if (!fileInfo.Exists)
            {
                return fileInfo;
            }
            try
            {
                var user = WindowsIdentity.GetCurrent().User;
                if (user != null)
                {
                    var fs = fileInfo.GetAccessControl();
                    fs.RemoveAccessRule(new FileSystemAccessRule(user,
                        FileSystemRights.FullControl,
                        AccessControlType.Deny));
                    // The descriptor is edited in memory, so nothing changes on disk until this
                    // call.
                    fileInfo.SetAccessControl(fs);
                }
                // Remove undesired windows attributes
                fileInfo.Attributes &= ~FileAttributes.ReadOnly;
            }
            catch (InvalidOperationException)
            {
                // Ignored
            }

            return fileInfo;
        }
    }
}
