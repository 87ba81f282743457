/*
 * Declares reading a manifest file, together with its checksum file, into an ICtmMetadata object.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmManifestReader
    {
        ICtmMetadata ReadManifest(string manifestFile, string manifestChecksumFile);
    }
}
