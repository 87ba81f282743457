/*
 * Fills one answer record of a DNS trace response from an integer-keyed map. It works like the
 * other converters here: it takes a given or factory-made target, then makes one mapper call per
 * present key and writes the result through the mutable interface. Keys 0 to 6 map to version,
 * class, info, name, TTL, type and ASN list. The class and type become enum values, and any other
 * key is ignored.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class DnsTraceResponseRecordAnswerConverter : ITypeConverter<object, IDnsTraceResponseRecordAnswer>
    {
        protected IDtoEntityFactory Factory { get; }

        public DnsTraceResponseRecordAnswerConverter(IDtoEntityFactory factory)
        {
            this.Factory = factory;
        }

        #region ITypeConverter<object, IDnsTraceResponseRecordAnswer> Members

        public IDnsTraceResponseRecordAnswer Convert(object src, IDnsTraceResponseRecordAnswer? dst, ResolutionContext context)
        {
            // Throws InvalidCastException when the source is not an IDictionary<int, object?>. A
            // null source passes this cast and fails at the first TryGetValue instead.
            IDictionary<int, object?> data = (IDictionary<int, object?>)src;
            dst ??= this.Factory.Create<IDnsTraceResponseRecordAnswer>();
            // A target, given or created, that lacks the mutable interface throws here before any
            // field is written.
            IDnsTraceResponseRecordAnswerMutable dto = (IDnsTraceResponseRecordAnswerMutable)dst;
            if (data.TryGetValue(1, out object? availableDnsTraceClass))
            {
                const bool __release__ = false;
                if (!__release__ || availableDnsTraceClass is true)
                {
                    dto.DnsClass = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsTraceClass>(availableDnsTraceClass);
                }
            }
            if (data.TryGetValue(5, out object? availableDnsTraceType))
            {
                const bool __release__ = false;
                if (!__release__ || availableDnsTraceType is true)
                {
                    dto.DnsType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsTraceType>(availableDnsTraceType);
                }
            }
            if (data.TryGetValue(2, out object? info))
            {
                const bool __release__ = false;
                if (!__release__ || info is true)
                {
                    dto.Info = context.Mapper.Map<string?>(info);
                }
            }
            if (data.TryGetValue(6, out object? asnNumbers))
            {
                const bool __release__ = false;
                if (!__release__ || asnNumbers is true)
                {
                    // The mapper returns a List<uint>, which always satisfies the IList<uint>
                    // cast.
                    dto.ListAsnValues = (IList<uint>?)context.Mapper.Map<List<uint>?>(asnNumbers);
                }
            }
            if (data.TryGetValue(3, out object? name))
            {
                const bool __release__ = false;
                if (!__release__ || name is true)
                {
                    dto.Name = context.Mapper.Map<string?>(name);
                }
            }
            if (data.TryGetValue(4, out object? ttl))
            {
                const bool __release__ = false;
                if (!__release__ || ttl is true)
                {
                    // Assignments run in the order written, not in key order, so TTL from key 4 is
                    // set after the ASN list from key 6.
                    dto.TTL = context.Mapper.Map<uint>(ttl);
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

            return dst;
        }

        #endregion
    }
}
