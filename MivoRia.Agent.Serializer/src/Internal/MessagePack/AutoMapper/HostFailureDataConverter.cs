/*
 * Converts an integer-keyed map into an IHostFailureData: key 0 becomes Version and key 1 becomes
 * the list stored in DictionaryHosts.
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
    public class HostFailureDataConverter : ITypeConverter<object, IHostFailureData>
    {
        protected IDtoEntityFactory Factory { get; }

        public HostFailureDataConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IHostFailureData Convert(object src, IHostFailureData dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IHostFailureData>();
            var itDst = (IHostFailureDataMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                // The value is mapped to a List<IHostFailureDataItem>, so each element is
                // converted by the mapper's map for that item type, such as
                // HostFailureDataItemConverter when it is the registered one.
                if (!(tmp_cast))
                    itDst.DictionaryHosts = context.Mapper.Map<System.Collections.Generic.List<IHostFailureDataItem>>(tmp);
            }
            // Version on key 0 is read after key 1 because lookups follow property-name order.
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
