/*
 * Converts an integer-keyed map into an IFileReferenceData with a version, an identifier, a
 * division, two names and a checksum. It follows the same cast, create-if-null and copy-if-present
 * steps as its sibling converters.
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
    public class FileReferenceDataConverter : ITypeConverter<object, IFileReferenceData>
    {
        protected IDtoEntityFactory Factory { get; }

        public FileReferenceDataConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IFileReferenceData Convert(object src, IFileReferenceData dst, ResolutionContext context)
        {
            // The cast requires a dictionary keyed by int exactly; a map keyed by another integer
            // type, such as long, does not pass it.
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IFileReferenceData>();
            var itDst = (IFileReferenceDataMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                // Checksum, FileName and FileReferenceName are all mapped as plain strings.
                if (!(tmp_cast))
                    itDst.Checksum = context.Mapper.Map<System.String>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.DivisionId = context.Mapper.Map<System.Int32>(tmp);
            }
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.FileName = context.Mapper.Map<System.String>(tmp);
            }
            if (itSrc.TryGetValue(5, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.FileReferenceName = context.Mapper.Map<System.String>(tmp);
            }
            // Id sits on key 1 but is checked after keys 2 to 5, because lookups follow
            // property-name order.
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Id = context.Mapper.Map<System.Int32>(tmp);
            }
            // Example: {0: 2, 1: 10} sets Version 2 and Id 10 and leaves the names, checksum and
            // division as they were.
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
