/*
 * Creates file-backed data cache entries as DataFileCacheEntry objects, either from a name prefix
 * or from id bytes, passing null for whichever is not given. The file system and entry policy are
 * fetched from TemporaryManualContainerSingleton on every access rather than held. Each entry is
 * therefore built with whatever instances the container holds when it is created.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    public class LegacyDataCacheEntryFactory : IScopedDataCacheEntryFactory, IDataCacheEntryFactory
    {
        private IDataFileCacheEntryPolicy DataFileCacheEntryPolicy => TemporaryManualContainerSingleton.Instance.LegacyDataFileCacheEntryPolicy;

        private System.IO.Abstractions.IFileSystem FileSystem => TemporaryManualContainerSingleton.Instance.FileSystem;

        public IDataCacheEntry Create(string prefix)
        {
            return new DataFileCacheEntry(FileSystem, DataFileCacheEntryPolicy, prefix, null);    
        }

        public IDataCacheEntry Create(IReadOnlyList<byte> idBytes)
        {
            return new DataFileCacheEntry(FileSystem, DataFileCacheEntryPolicy, null, idBytes);
        }

        public void Cleanup(IDataCacheEntry entry)
        {
            throw new NotImplementedException(
                "Cleanup logic is not implemented in the legacy data cache entry factory.");
        }
    }
}
