/*
 * Extension methods that write a byte array, or a string encoded as UTF-8, in full to a data cache
 * entry's stream.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    internal static class DataCacheEntryExtensions
    {
        public static void Write(this IDataCacheEntry cacheEntry, byte[] bytes)
        {
            cacheEntry.Stream.Write(bytes, 0, bytes.Length);
        }

        public static void Write(this IDataCacheEntry cacheEntry, string utf8Data)
        {
            // Encoding.UTF8.GetBytes emits no byte-order mark, so only the string's own bytes
            // reach the stream.
            var bytes = Encoding.UTF8.GetBytes(utf8Data);
            cacheEntry.Stream.Write(bytes, 0, bytes.Length);
        }
    }
}
