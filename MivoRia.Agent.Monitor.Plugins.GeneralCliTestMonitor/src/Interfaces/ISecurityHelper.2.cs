/*
 * Declares computing a checksum for a named file and returning it as a string.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ISecurityHelper
    {
        string CalculateMd5Checksum(string filename);
    }
}
