/*
 * Fixes builder keys to byte with string-keyed preference off, and wraps the key dictionary in one
 * JsonObject, created on first read and cached for later reads.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
   public class JsonSerializationByteBuilder : JsonSerializationBuilderGeneric<byte>
   {
      public JsonObject JsonObject
      {
         get
         {
            if (jsonDictionary == null)
               jsonDictionary = new JsonObject(_dictionary);

            return jsonDictionary;
         }
      }

      public JsonSerializationByteBuilder(IDictionary<byte, JsonObject> dictionary)
         : base(dictionary)
      {
         _preferStringSerialization = false;
      }
   }
}
