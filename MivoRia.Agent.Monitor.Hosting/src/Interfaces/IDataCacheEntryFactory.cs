/*
 * Creates data cache entries either from a string prefix or from an existing sequence of id bytes.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface IDataCacheEntryFactory
    {
        IDataCacheEntry Create(string prefix);

        IDataCacheEntry Create(IReadOnlyList<byte> idBytes);
    }
}
