/*
 * Creates file-backed cache entries for code without dependency injection. The file system and
 * file-entry policy come from the TemporaryManualContainerSingleton instance each time a property
 * is read. One Create overload identifies the entry by prefix and the other by id bytes, and each
 * passes null for the argument it does not use.
 */
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    /// <summary>
    /// A legacy (and somewhat temporary solution) to allow for working with the Linux or other non-DI based code.
    /// </summary>
    public class LegacyDataCacheEntryFactory : IScopedDataCacheEntryFactory
    {
        #region Properties
        /// <summary>
        /// Evaluated on each access instead of being stored, so each Create uses whatever the
        /// singleton holds at that moment.
        /// </summary>
        private IDataFileCacheEntryPolicy DataFileCacheEntryPolicy { get => TemporaryManualContainerSingleton.Instance.LegacyDataFileCacheEntryPolicy; }
        private IFileSystem FileSystem { get => TemporaryManualContainerSingleton.Instance.FileSystem; }
        #endregion

        public IDataCacheEntry Create(string prefix)
        {
            return new DataFileCacheEntry(FileSystem, DataFileCacheEntryPolicy, prefix, null/*idBytes*/);
        }

        public IDataCacheEntry Create(IReadOnlyList<byte> idBytes)
        {
            return new DataFileCacheEntry(FileSystem, DataFileCacheEntryPolicy, null/*prefix*/, idBytes);
        }

        /// <see cref="IScopedDataCacheEntryFactory.Cleanup(IDataCacheEntry)"/>
        public void Cleanup(IDataCacheEntry entry)
        {
            throw new NotImplementedException("Cleanup logic is not implemented in the legacy data cache entry factory.");
        }
    }
}
