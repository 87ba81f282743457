/*
 * Resolves a body that may stand for cached content. When the cache provider recognizes the raw
 * bytes as an entry, the content is read from that entry's file and the entry is then deleted and
 * disposed; otherwise the raw bytes are returned unchanged. Read and cleanup failures are logged
 * as warnings, not thrown.
 */
using System;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using System.IO.Abstractions;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    /// <summary>
    /// Exposes functionalities reading the data from cache.
    /// </summary>

    public class DataCacheUtility : IDataCacheUtility
    {
        #region Properties
        protected IDataCacheProvider DataCacheProvider { get;  }

        protected Logger Log => LoggerSingleton.Log;

        protected IFileSystem FileSystem { get; }
        #endregion

        public DataCacheUtility(IDataCacheProvider dataCacheProvider, IFileSystem fileSystem)
        {
            DataCacheProvider = dataCacheProvider;
            FileSystem = fileSystem;
        }

        public byte[] GetDataFromCache(byte[] rawBody)
        {
            IDataCacheEntry cacheFileEntry = null;
            byte[] contentBytes = null;

            var filename = string.Empty;

            try
            {
                // Try to get cache file entry, if true, then remaining code wil run
                if (!DataCacheProvider.TryGetEntry(rawBody, out cacheFileEntry))
                {
                    // The finally block still runs on this path, and its cleanup tolerates a null
                    // entry.
                    return rawBody;
                }

                filename = cacheFileEntry.Filename;
                Log?.Debug($"Reading data from cache file {filename}");
                contentBytes = FileSystem.File.ReadAllBytes(filename);

                // An empty file is still returned, as an empty array, with only a warning.
                if (contentBytes.Length == 0)
                {
                    Log?.Warn($"The contents of the cache file {filename} is empty.");
                }
            }
            catch (Exception ex)
            {
                // A failure before the read completes leaves contentBytes null, so the caller gets
                // null instead of rawBody.
                Log?.Warn($"{ex.GetType()} occurred while reading data from Cache.{Environment.NewLine}" +
                          $"Reading cache file failed with error {ex}");
            }
            finally
            {
                try
                {
                    if (!string.IsNullOrEmpty(filename))
                    {
                        Log?.Debug($"Deleting the cache file {filename}");
                    }

                    (cacheFileEntry as MivoRia.Agent.Monitor.Hosting.Net.DataFileCacheEntry)?.Delete();
                    // Deletion is tried only for file-backed entries, while every non-null entry
                    // is disposed.
                    cacheFileEntry?.Dispose();
                    cacheFileEntry = null;
                }
                catch (Exception ex)
                {
                    Log?.Warn($"{ex.GetType()} occurred while deleting cache file {filename}.{Environment.NewLine}" +
                              $"Deleting file failed with error {ex}");
                }
            }

            return contentBytes;
        }
    }
}
