/*
 * Fills the query part of a DNS trace response from an integer-keyed map. Key 1 gives the class,
 * key 2 the name, key 3 the query type and key 0 the version. Each is converted by the context's
 * mapper and written through the mutable interface of a given or factory-made target.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class DnsTraceResponseRecordQueryConverter : ITypeConverter<object, IDnsTraceResponseRecordQuery>
    {
        protected IDtoEntityFactory Factory { get; }

        public DnsTraceResponseRecordQueryConverter(IDtoEntityFactory factory)
        {
            this.Factory = factory;
        }

        #region ITypeConverter<object, IDnsTraceResponseRecordQuery> Members

        public IDnsTraceResponseRecordQuery Convert(object src, IDnsTraceResponseRecordQuery? dst, ResolutionContext context)
        {
            IDictionary<int, object?> data = (IDictionary<int, object?>)src;
            // The factory is called only when the caller passes no destination. Otherwise the
            // existing object is updated in place, and keys absent from the map keep its values.
            dst ??= this.Factory.Create<IDnsTraceResponseRecordQuery>();
            IDnsTraceResponseRecordQueryMutable dto = (IDnsTraceResponseRecordQueryMutable)dst;
            if (data.TryGetValue(1, out object? availableDnsTraceClass))
            {
                const bool __release__ = false;
                if (!__release__ || availableDnsTraceClass is true)
                {
                    dto.DnsClass = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsTraceClass>(availableDnsTraceClass);
                }
            }
            if (data.TryGetValue(3, out object? availableDnsQueryType))
            {
                const bool __release__ = false;
                if (!__release__ || availableDnsQueryType is true)
                {
                    // The type here converts to AvailableDnsQueryType, whereas answer records use
                    // AvailableDnsTraceType.
                    dto.DnsType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsQueryType>(availableDnsQueryType);
                }
            }
            if (data.TryGetValue(2, out object? name))
            {
                const bool __release__ = false;
                if (!__release__ || name is true)
                {
                    dto.Name = context.Mapper.Map<string?>(name);
                }
            }
            if (data.TryGetValue(0, out object? transpose))
            {
                const bool __release__ = false;
                if (!__release__ || transpose is true)
                {
                    dto.Version = context.Mapper.Map<byte>(transpose);
                }
            }

            // dst and dto are one object, so the writes above are visible in what is returned.
            return dst;
        }

        #endregion
    }
}
