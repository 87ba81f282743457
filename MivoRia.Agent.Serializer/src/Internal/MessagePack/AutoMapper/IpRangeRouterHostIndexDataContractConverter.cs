/*
 * Converts an integer-keyed map into an IIpRangeRouterHostIndexDataContract that ties a numeric
 * range, Start (key 1) to End (key 2), to a router host id (key 3).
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
    public class IpRangeRouterHostIndexDataContractConverter : ITypeConverter<object, IIpRangeRouterHostIndexDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public IpRangeRouterHostIndexDataContractConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IIpRangeRouterHostIndexDataContract Convert(object src, IIpRangeRouterHostIndexDataContract dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            // A new object is made only when AutoMapper passes none.
            if (dst == null)
                dst = Factory.Create<IIpRangeRouterHostIndexDataContract>();
            var itDst = (IIpRangeRouterHostIndexDataContractMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                // Both bounds are Int64, which is wide enough for every unsigned 32-bit value.
                if (!(tmp_cast))
                    itDst.End = context.Mapper.Map<System.Int64>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.RouterHostId = context.Mapper.Map<System.Int32>(tmp);
            }
            // Start on key 1 is read last because lookups follow property-name order. The bounds
            // are mapped independently, so a source carrying only one of keys 1 and 2 leaves the
            // other bound at its prior value.
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Start = context.Mapper.Map<System.Int64>(tmp);
            }
            return dst;
        }
    }
}
