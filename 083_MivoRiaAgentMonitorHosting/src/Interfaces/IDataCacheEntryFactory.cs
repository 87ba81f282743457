using System.Collections.Generic;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   /// <summary>
   /// This is the recommended public interface for creating new IDataCacheEntry objects.
   /// </summary>
   public interface IDataCacheEntryFactory
   {
      /// <summary>
      /// Create a new data cache entry object with auto-generated data and external identifier
      /// values using the specified prefix as a part of the auto-generated identifier value.
      /// </summary>
      IDataCacheEntry Create(string prefix);

      /// <summary>
      /// Create a new data cache entry object with specified external identifier value of
      /// the form 'IdBytesSignature + Prefix + UniqueId'.
      /// </summary>
      IDataCacheEntry Create(IReadOnlyList<byte> idBytes);
   }
}
