/*
 * Turns an encoded byte buffer into a string for AutoMapper. The mapper entry point passes only
 * the buffer to the one-argument Resolve. That overload copies the bytes and runs them through a
 * cache utility built from the shared container's cache provider and file system. It then converts
 * what comes back from the buffer's named encoding to UTF-16 and decodes it. A null or empty
 * buffer, an empty cache result or any exception yields null, and exceptions are logged, not
 * thrown.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Linq;
using System.IO.Abstractions;
using System.Text;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class EncodedDataBufferResolver : IMemberValueResolver<Object, Object, EncodedDataBuffer, String>
   {
      protected IDataCacheProvider DataCacheProvider => TemporaryManualContainerSingleton.Instance.DataCacheProvider;
      protected IFileSystem FileSystem => TemporaryManualContainerSingleton.Instance.FileSystem;

      public String Resolve(Object source, Object destination, EncodedDataBuffer sourceMember, String destinationMember,
         ResolutionContext context)
      {
         return Resolve(sourceMember);
      }

      public String Resolve(EncodedDataBuffer source)
      {
         var logger = LoggerSingleton.Log;
         String result = null;

         if (source?.HasData == true)
         {
            var data = source.Data.ToArray<Byte>();

            Encoding inputEncoding = null;

            try
            {
               data = DataCacheUtilityFactory.Create(DataCacheProvider, FileSystem).GetDataFromCache(data);

               if (data != null && data.Length != 0)
               {
                  inputEncoding = Encoding.GetEncoding(source.EncodingWebName);
                  var p2 = Encoding.Unicode;

                  var convertedByteArray = Encoding.Convert(inputEncoding, p2, data);
                  result = Encoding.Unicode.GetString(convertedByteArray);
               }
            }
            catch (Exception e)
            {
               // If the cache step threw, inputEncoding is still null here, so the warning names
               // no encoding.
               logger?.Warn(GetType().Name + " cannot convert " + inputEncoding?.WebName + " to Unicode");
               logger?.Exception(e);
            }
         }

         return result;
      }
   }
}
