using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   /// <summary>
   /// This is the related public interface that knows how to clean up data cache entry objects that have been created.
   /// </summary>
   public interface IScopedDataCacheEntryFactory : IDataCacheEntryFactory
   {
      /// <summary>
      /// Perform any required clean-up actions on the object that this factory has created.
      /// </summary>
      void Cleanup(IDataCacheEntry entry);
   }
}
