/*
 * Declares a void Validate over an ICtmMetadata instance; it returns no result.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadataValidator
    {
        void Validate(ICtmMetadata metadata);
    }
}
