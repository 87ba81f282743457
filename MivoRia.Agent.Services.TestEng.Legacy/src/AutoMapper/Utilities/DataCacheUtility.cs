using System;
using System.IO;
using System.IO.Abstractions;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    public class DataCacheUtility : IDataCacheUtility
    {
        /// <summary>
        /// Log object.Cannot inject logger since the transport mapper registry is in the Utilities asm
        /// and cannot reference logging asm, therefore the logger is fetched manually from the legacy
        /// manual container.
        /// </summary>
         protected ILogger Log => TemporaryManualContainerSingleton.Instance.Log;
        protected IDataCacheProvider DataCacheProvider { get; }
        protected IFileSystem FileSystem { get; }

        public DataCacheUtility(IDataCacheProvider dataCacheProvider, IFileSystem fileSystem)
        {
            DataCacheProvider = dataCacheProvider;
            FileSystem = fileSystem;
        }

        /// <summary>
        /// Returns rawBody unchanged when it does not identify a cache entry. Otherwise it returns
        /// the file contents, or null if reading throws, and the entry is always deleted and
        /// disposed afterwards, so a cached body can be read only once.
        /// </summary>
        public byte[] GetDataFromCache(byte[] rawBody)
        {
            IDataCacheEntry cacheEntry = null;
            byte[] rawData = null;
            var file = string.Empty;

            try
            {
                // The body itself acts as the lookup key for the cache entry.
                if (!DataCacheProvider.TryGetEntry(rawBody, out cacheEntry))
                    return rawBody;

                file = cacheEntry.Filename;
                Log?.From().Debug($@"Reading data from cache file {file}");
                rawData = FileSystem.File.ReadAllBytes(file);

                // An empty file is logged but still returned as an empty array, not null.
                if (rawData.Length == 0)
                    Log?.Warn($"The contents of the cache file {file} is empty.");
            }
            catch (Exception ex)
            {
                Log?.Warn($"{ex.GetType()} occurred while reading data from Cache.{Environment.NewLine}" +
                               $"Reading cache file failed with error {ex}");
            }
            finally
            {
                // Cleanup has its own try so a failing delete cannot replace the read result or
                // throw out of the method.
                try
                {
                    if(!string.IsNullOrEmpty(file))
                        Log?.From().Debug($@"Deleting the cache file {file}");
                    // Delete runs before Dispose; cacheEntry stays null when the lookup failed, so
                    // nothing is deleted then.
                    cacheEntry?.Delete();
                    cacheEntry?.Dispose();
                    cacheEntry = null;
                }
                catch (Exception ex)
                {
                    Log?.Warn($"{ex.GetType()} occurred while deleting cache file {file}." +
                                Environment.NewLine +
                                $"Deleting file failed with error {ex}");
                }
            }

            return rawData;
        }
    }

    
    /// <summary>
    /// Factory to create instances of IDataCacheUtility. Not using the Autofac container,
    /// because the container registration conflicts with the one in the data streaming library, when
    /// .Net framework dependencies are brought in due to the /external folder.
    /// </summary>
    internal static class DataCacheUtilityFactory
    {
        /// <summary>
        /// Each call builds a new instance; nothing is shared or cached.
        /// </summary>
        public static IDataCacheUtility Create(IDataCacheProvider dataCacheProvider, IFileSystem fileSystem)
        {
            return new DataCacheUtility(dataCacheProvider, fileSystem);
        }
    }    
}
