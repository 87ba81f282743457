/*
 * Describes one component listed in ICtmMetadata as a path paired with a checksum string.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmComponent
    {
        string Checksum { get; }
        string Path { get; }
    }
}
