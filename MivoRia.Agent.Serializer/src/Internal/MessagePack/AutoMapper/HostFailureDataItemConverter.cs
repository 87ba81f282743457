/*
 * Converts an integer-keyed map into an IHostFailureDataItem holding a version (key 0), a host
 * (key 1) and a table of error codes (key 2).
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
    public class HostFailureDataItemConverter : ITypeConverter<object, IHostFailureDataItem>
    {
        protected IDtoEntityFactory Factory { get; }

        public HostFailureDataItemConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IHostFailureDataItem Convert(object src, IHostFailureDataItem dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IHostFailureDataItem>();
            var itDst = (IHostFailureDataItemMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                // Error codes map to a Dictionary<UInt16, Byte>, so their keys must fit 0 to 65535
                // and their values 0 to 255.
                if (!(tmp_cast))
                    itDst.DictionaryErrorCodes = context.Mapper.Map<System.Collections.Generic.Dictionary<System.UInt16, System.Byte>>(tmp);
            }
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                // Host is converted by the mapper's map for IUrlCompact, so the nested value's
                // shape is set by that map, not here.
                if (!(tmp_cast))
                    itDst.Host = context.Mapper.Map<IUrlCompact>(tmp);
            }
            if (itSrc.TryGetValue(0, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Version = context.Mapper.Map<System.Byte>(tmp);
            }
            // A source with none of the three keys returns the destination unchanged.
            return dst;
        }
    }
}
