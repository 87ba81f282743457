/*
 * Contract for checking a file path, reporting an owner or permission problem, or None.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

interface IFilePermissions
{
    PermissionError CheckFilePermissions(string path);
}

public enum PermissionError
{
   None,
   InvalidOwner,
   InvalidPermission
}
