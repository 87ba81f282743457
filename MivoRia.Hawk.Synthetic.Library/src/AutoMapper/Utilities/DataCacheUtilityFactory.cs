/*
 * Builds an IDataCacheUtility by wrapping the given cache provider and file system in a new
 * DataCacheUtility on each call.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

using System.IO.Abstractions;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    /// <summary>
    /// Defines data cache utility factory.
    /// </summary>
    internal static class DataCacheUtilityFactory
    {
        public static IDataCacheUtility Create(IDataCacheProvider dataCacheProvider, IFileSystem fileSystem)
        {
            return new DataCacheUtility(dataCacheProvider, fileSystem);
        }
    }
}
