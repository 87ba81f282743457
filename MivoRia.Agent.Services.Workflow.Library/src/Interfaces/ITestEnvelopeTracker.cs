/*
 * Tracks string keys, each put with an optional integer timeout override, and supports lookup and
 * removal.
 */
namespace MivoRia.Agent.Services.Workflow.Library.Interfaces
{
    public interface ITestEnvelopeTracker
    {
        bool ContainsKey(string key);
        void Put(string key, int? timeoutOverride = null);
        void Remove(string key);
    }
}
