/*
 * Declares reading a manifest plus its checksum file into an ICtmMetadata object.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmManifestReader
    {
        ICtmMetadata ReadManifest(string manifestFile, string manifestChecksumFile);
    }
}
