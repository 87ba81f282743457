using System;
using System.Collections.Generic;
using MivoRia.Agent.Foundation.IO.Enums;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// Keeps large test data (bodies, headers) in memory or spilled to a file; an entry is found
    /// again by its id bytes.
    /// </summary>
    public interface IDataCacheProvider
    {
        IDataCacheEntry CreateEntry(string prefix);

        bool TryGetEntry(IReadOnlyList<byte> idBytes, out IDataCacheEntry cacheEntry);

        void CleanupEntry(IDataCacheEntry entry);
    }

    public interface IDataCacheEntry : IDisposable
    {
        IReadOnlyList<byte> Buffer { get; }

        string Filename { get; }

        IReadOnlyList<byte> IdBytes { get; }

        CacheStatus Status { get; }

        IStream Stream { get; }

        void Delete();
    }
}
