using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    public class DataFileCacheProvider : IDataCacheProvider
    {
        #region Private Fields

        private readonly IDataFileCacheEntryPolicy _dataFileCacheEntryPolicy;
        private readonly IScopedDataCacheEntryFactory _dataCacheEntryFactory;
        private readonly IFileSystem _fileSystem;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Creates an instance of type DataFileCacheProvider and makes sure the cache file directory exists.
        /// </summary>
        /// <param name="dataCacheEntryFactory">Factory that creates and cleans up the cache entries.</param>
        /// <param name="dataFileCacheEntryPolicy">Policy that holds the cache file directory.</param>
        /// <param name="fileSystem">File system used to create the cache file directory.</param>
        public DataFileCacheProvider(IScopedDataCacheEntryFactory dataCacheEntryFactory,
            IDataFileCacheEntryPolicy dataFileCacheEntryPolicy, IFileSystem fileSystem)
        {
            _dataCacheEntryFactory = dataCacheEntryFactory;
            _dataFileCacheEntryPolicy = dataFileCacheEntryPolicy;
            _fileSystem = fileSystem;

            // The cache directory is created up front so entries can write files there.
            CreateCacheFileDirectory();
        }
        #endregion Constructors

        #region Private Methods

        private void CreateCacheFileDirectory()
        {
            _fileSystem.Directory.CreateDirectory(_dataFileCacheEntryPolicy.CacheFileDirectory);
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Create a new cache entry.
        /// </summary>
        /// <returns>The cache entry for work</returns>
        public IDataCacheEntry CreateEntry(string prefix)
        {
            IDataCacheEntry cacheEntry = _dataCacheEntryFactory.Create(prefix);
            
            return cacheEntry;
        }

        public void CleanupEntry(IDataCacheEntry entry)
        {
            _dataCacheEntryFactory.Cleanup(entry);
        }

        /// <summary>
        /// Returns false rather than throwing when the bytes are not a valid id for a cache file
        /// that exists.
        /// </summary>
        public bool TryGetEntry(IReadOnlyList<byte> idBytes, out IDataCacheEntry cacheEntry)
        {
            bool success = false;
            cacheEntry = null;
            try
            {
                cacheEntry = _dataCacheEntryFactory.Create(idBytes);
                success = true;
            }
            catch(ArgumentNullException)
            {
            }
            catch(ArgumentOutOfRangeException)
            {
            }
            catch(InvalidDataException)
            {
            }
            catch(InvalidOperationException)
            {
            }
            catch(ArgumentException)
            {
            }
            return success;
        }
        #endregion Public Methods
    }
}
