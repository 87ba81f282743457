/*
 * Declares computing the MD5 checksum of a named file, returned as a string.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ISecurityHelper
    {
        string CalculateMd5Checksum(string filename);
    }
}
