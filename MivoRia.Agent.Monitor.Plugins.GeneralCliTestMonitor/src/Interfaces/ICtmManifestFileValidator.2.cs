/*
 * Declares validation of a manifest file against a separate checksum file.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmManifestFileValidator
    {
        void Validate(string manifestFile, string checksumFile);
    }
}
