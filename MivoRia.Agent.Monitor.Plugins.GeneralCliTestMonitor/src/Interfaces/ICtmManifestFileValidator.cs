/*
 * Declares a void check that takes a manifest file path and its checksum file path.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmManifestFileValidator
    {
        void Validate(string manifestFile, string checksumFile);
    }
}
