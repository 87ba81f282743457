/*
 * Extends the data cache entry factory with a Cleanup call that takes a given entry.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface IScopedDataCacheEntryFactory : IDataCacheEntryFactory
    {
        void Cleanup(IDataCacheEntry entry);

    }
}
