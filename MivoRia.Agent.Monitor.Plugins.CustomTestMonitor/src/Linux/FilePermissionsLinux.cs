/*
 * Linux check built on Mono.Unix. A path passes only if it is owned by the user running the
 * process and its permission set is exactly owner read plus owner execute.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using Mono.Unix;
using System;
using System.IO.Abstractions;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Linux
{
    internal class FilePermissionsLinux : Internal.FilePermissions
    {
        public FilePermissionsLinux(IFileSystem fileSystem)
            : base(fileSystem)
        {
        }

        public override PermissionError CheckFilePermissions(string path)
        {
            UnixFileSystemInfo fileSystemInfo;

            // Picks the directory or file info type to match the path, because both are inspected
            // the same way afterwards.
            if (IsDirectory(path))
            {
                fileSystemInfo = new UnixDirectoryInfo(path);
            }
            else
            {
                fileSystemInfo = new UnixFileInfo(path);
            }

            // Compares the owner's user name with the current process user, ignoring case.
            if (!fileSystemInfo.OwnerUser.UserName.Equals(Environment.UserName, StringComparison.InvariantCultureIgnoreCase))
            {
                return PermissionError.InvalidOwner;
            }

            // Compares the flags enum's text, so any extra bit changes the string and fails.
            // Example: mode 0500 passes, while 0700 or 0550 fails.
            if (!fileSystemInfo.FileAccessPermissions.ToString().Equals("UserExecute, UserRead", StringComparison.InvariantCultureIgnoreCase))
            {
                return PermissionError.InvalidPermission;
            }

            return PermissionError.None;
        }
    }
}
