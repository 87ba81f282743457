/*
 * Hands out file-backed cache entries by delegating creation and cleanup to a scoped factory. The
 * constructor ensures the policy's cache directory exists. TryGetEntry turns the exceptions the
 * factory raises for unusable identifier bytes into a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;

using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    public class DataFileCacheProvider : IDataCacheProvider
    {
        private readonly IDataFileCacheEntryPolicy _dataFileCacheEntryPolicy;
        private readonly IScopedDataCacheEntryFactory _dataCacheEntryFactory;
        private readonly IFileSystem _fileSystem;

        public DataFileCacheProvider(
            IScopedDataCacheEntryFactory dataCacheEntryFactory,
            IDataFileCacheEntryPolicy dataFileCacheEntryPolicy,
            IFileSystem fileSystem)
        {
            _dataCacheEntryFactory = dataCacheEntryFactory;
            _dataFileCacheEntryPolicy = dataFileCacheEntryPolicy;
            _fileSystem = fileSystem;
            // Created once at construction, so entries can assume the directory exists.
            CreateCacheFileDirectory();
        }

        private void CreateCacheFileDirectory()
        {
            _fileSystem.Directory.CreateDirectory(_dataFileCacheEntryPolicy.CacheFileDirectory);
        }

        #region IDataCacheProvider implementation

        public IDataCacheEntry CreateEntry(string prefix)
        {
            return _dataCacheEntryFactory.Create(prefix);
        }

        public void CleanupEntry(IDataCacheEntry entry)
        {
            _dataCacheEntryFactory.Cleanup(entry);
        }

        /// <summary>
        /// Returns true only when the factory builds an entry. Otherwise cacheEntry stays null, and
        /// exceptions not listed below propagate.
        /// </summary>
        public bool TryGetEntry(IReadOnlyList<byte> idBytes, out IDataCacheEntry cacheEntry)
        {
            bool result = false;
            cacheEntry = null;

            try
            {
                cacheEntry = _dataCacheEntryFactory.Create(idBytes);
                result = true;
            }
            catch (ArgumentNullException) { }
            catch (ArgumentOutOfRangeException) { }
            catch (InvalidDataException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentException) { }

            return result;
        }

        #endregion IDataCacheProvider implementation
    }
}
