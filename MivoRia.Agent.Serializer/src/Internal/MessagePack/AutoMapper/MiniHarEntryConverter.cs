/*
 * Converts an integer-keyed map into an IMiniHarEntry, a request record with a URL, headers,
 * optional post data, flags, two short index lookups and an optional redirection. Keys 0 to 7 are
 * each mapped through the resolution context to the property's type. The redirection on key 5 is
 * mapped to IMiniHarEntry again, so redirect chains nest one entry inside another.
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
    public class MiniHarEntryConverter : ITypeConverter<object, IMiniHarEntry>
    {
        protected IDtoEntityFactory Factory { get; }

        public MiniHarEntryConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IMiniHarEntry Convert(object src, IMiniHarEntry dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IMiniHarEntry>();
            var itDst = (IMiniHarEntryMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Flags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.MiniHarEntryFlags>(tmp);
            }
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                // IndexLookupHost and IndexLookupRequestHeaders are Int16 values with range -32768
                // to 32767.
                if (!(tmp_cast))
                    itDst.IndexLookupHost = context.Mapper.Map<System.Int16>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.IndexLookupRequestHeaders = context.Mapper.Map<System.Int16>(tmp);
            }
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                // PostData is mapped as a byte array; when key 4 is absent the property keeps its
                // prior value.
                if (!(tmp_cast))
                    itDst.PostData = context.Mapper.Map<System.Byte[]>(tmp);
            }
            if (itSrc.TryGetValue(5, out tmp))
            {
                bool tmp_cast = false;
                // When this converter is the mapper's map for IMiniHarEntry, it converts the
                // nested entry recursively, and a chain ends at the first entry without key 5.
                if (!(tmp_cast))
                    itDst.Redirection = context.Mapper.Map<IMiniHarEntry>(tmp);
            }
            if (itSrc.TryGetValue(6, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.RequestHeaders = context.Mapper.Map<System.String>(tmp);
            }
            if (itSrc.TryGetValue(7, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Url = context.Mapper.Map<System.String>(tmp);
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
