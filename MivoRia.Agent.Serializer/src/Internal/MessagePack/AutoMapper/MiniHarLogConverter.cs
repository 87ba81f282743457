/*
 * Converts an integer-keyed map into an IMiniHarLog: a list of entries, an error code, three
 * string-to-string lookup tables, a version and an optional next step. Each present key is passed
 * through the resolution context to its property's type. The next step on key 6 is mapped to
 * IMiniHarLog again, so logs can nest one inside another.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Serializer;
using MivoRia.Agent.Serializer.Interfaces;
using AutoMapper;
using MivoRia.Agent.Domain.Entities;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// Implementation of AutoMapper's ITypeConverter.
    /// </summary>
    public class MiniHarLogConverter : ITypeConverter<object, IMiniHarLog>
    {
        protected IDtoEntityFactory Factory { get; }

        public MiniHarLogConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IMiniHarLog Convert(object src, IMiniHarLog dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IMiniHarLog>();
            var itDst = (IMiniHarLogMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                // Keys 3, 5 and 4 fill the three Dictionary<string, string> tables; they are
                // looked up in property-name order, so key 5 comes before key 4.
                if (!(tmp_cast))
                    itDst.DictionaryIndexedHostsForSerialization = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>>(tmp);
            }
            if (itSrc.TryGetValue(5, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.DictionaryIndexedRequestHeaderLinesForSerialization = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>>(tmp);
            }
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.DictionaryIndexedRequestHeadersForSerialization = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>>(tmp);
            }
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.ErrorCode = context.Mapper.Map<System.Int32>(tmp);
            }
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                // Each element of the entries list is converted by the mapper's map for
                // IMiniHarEntry, which may itself nest redirections.
                if (!(tmp_cast))
                    itDst.ListEntries = context.Mapper.Map<System.Collections.Generic.List<IMiniHarEntry>>(tmp);
            }
            if (itSrc.TryGetValue(6, out tmp))
            {
                bool tmp_cast = false;
                // Mapping to the same destination type nests logs; when this converter is the
                // registered map, recursion stops at the first log without key 6.
                if (!(tmp_cast))
                    itDst.NextStep = context.Mapper.Map<IMiniHarLog>(tmp);
            }
            if (itSrc.TryGetValue(0, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Version = context.Mapper.Map<System.Byte>(tmp);
            }
            return dst;
        }
    }
}
