/*
 * Describes a component entry as a checksum string paired with a path string.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmComponent
    {
        string Checksum { get; }

        string Path { get; }
    }
}
