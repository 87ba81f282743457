/*
 * Contract for tracking keys, each added with an optional timeout override.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    public interface ITestEnvelopeTracker
    {
        void Put(string key, int? timeoutOverride = null);
        void Remove(string key);
        bool ContainsKey(string key);
    }
}
