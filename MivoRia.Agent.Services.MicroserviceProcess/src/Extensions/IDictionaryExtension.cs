/*
 * Merges one dictionary into another in place: each source entry is written into the destination,
 * so keys already present take the source's value.
 */
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.MicroserviceProcess.Extensions
{
  public static class IDictionaryExtension
  {
    public static IDictionary<TKey, TValue> Merge<TKey, TValue>( this IDictionary<TKey, TValue> destinationDictionary, IDictionary<TKey, TValue> sourceDictionary )
    {
      if( sourceDictionary == null )
      {
        return destinationDictionary;
      }

      // With a null destination the source instance itself is returned, not a copy.
      if( destinationDictionary == null )
      {
        return sourceDictionary;
      }

      sourceDictionary.ToList().ForEach( x => destinationDictionary[x.Key] = x.Value );
      return destinationDictionary;
    }
  }
}
