/*
 * Windows check that reads a path's access rules, including inherited ones, and keeps only the
 * rules naming the current Windows identity. If no such rule exists, the path counts as having the
 * wrong owner. Otherwise the effective rights, meaning allowed bits minus denied bits, must equal
 * one exact mask.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using System.IO.Abstractions;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Windows
{
    internal class FilePermissionsWindows : Internal.FilePermissions
    {
        public FilePermissionsWindows(IFileSystem fileSystem)
            : base(fileSystem)
        {
        }

        public override PermissionError CheckFilePermissions(string path)
        {
            FileSecurity fileSecurity = new(path, AccessControlSections.Access);
            AuthorizationRuleCollection accessRules = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));

            // Account names are compared with plain Equals, so the match is exact and
            // case-sensitive.
            string name = WindowsIdentity.GetCurrent().Name;
            int allowedRights = 0;
            // Starting with a fixed bit in the denied set means that bit never counts as allowed,
            // whatever the rules grant.
            int deniedRights = 1048576;
            bool hasUserRule = false;

            foreach (FileSystemAccessRule item in accessRules)
            {
                if (item.IdentityReference.Value.Equals(name))
                {
                    hasUserRule = true;
                    if (AccessControlType.Allow == item.AccessControlType)
                    {
                        allowedRights |= (int)item.FileSystemRights;
                        // Skips adding allow rules to the denied set.
                        continue;
                    }

                    deniedRights |= (int)item.FileSystemRights;
                }
            }

            if (!hasUserRule)
            {
                return PermissionError.InvalidOwner;
            }

            // The comparison is exact, so extra allowed rights fail just as missing ones do.
            if ((allowedRights & ~deniedRights) == 131241)
            {
                return PermissionError.None;
            }

            return PermissionError.InvalidPermission;
        }
    }
}
