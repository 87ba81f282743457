/*
 * Declares lookup of ICtmMetadata by scheme id in the Try pattern with an out result, and lists
 * the supported scheme ids.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadataManager
    {
        string[] SupportedSchemeIds { get; }
        bool TryGetCtmMetadata(string monitorSchemeId, out ICtmMetadata metadata);
    }
}
