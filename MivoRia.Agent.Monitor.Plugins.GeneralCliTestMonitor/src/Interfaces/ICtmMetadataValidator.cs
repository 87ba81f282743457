/*
 * Declares a void check applied to an ICtmMetadata instance that has already been built.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadataValidator
    {
        void Validate(ICtmMetadata metadata);
    }
}
