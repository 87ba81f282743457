/*
 * Fills a DNS trace response object from an integer-keyed map. The source is cast to
 * IDictionary<int, object?>, and the target is either the caller's destination or a new one from
 * the factory. Every key that is present is converted through the context's mapper and written
 * through the target's mutable interface. Keys 2, 3 and 4 hold the answer, authority and
 * additional record lists, and key 1 holds the query, so converting them runs nested mappings
 * before this method returns. Keys outside 0 to 4 are ignored.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class DnsTraceResponseDataConverter : ITypeConverter<object, IDnsTraceResponseData>
    {
        protected IDtoEntityFactory Factory { get; }

        public DnsTraceResponseDataConverter(IDtoEntityFactory factory)
        {
            this.Factory = factory;
        }

        #region ITypeConverter<object, IDnsTraceResponseData> Members

        public IDnsTraceResponseData Convert(object src, IDnsTraceResponseData? dst, ResolutionContext context)
        {
            IDictionary<int, object?> data = (IDictionary<int, object?>)src;
            dst ??= this.Factory.Create<IDnsTraceResponseData>();
            IDnsTraceResponseDataMutable dto = (IDnsTraceResponseDataMutable)dst;
            // Because the constant is false, the guard is true for any value, null included, so a
            // present key is always mapped. An absent key leaves the property as it was on dst.
            if (data.TryGetValue(4, out object? tracedRecords))
            {
                const bool __release__ = false;
                if (!__release__ || tracedRecords is true)
                {
                    // Each element is mapped to IDnsTraceResponseRecordAnswer, the type that
                    // DnsTraceResponseRecordAnswerConverter builds.
                    dto.ListAdditionals = (IList<IDnsTraceResponseRecordAnswer>?)context.Mapper.Map<List<IDnsTraceResponseRecordAnswer>?>(tracedRecords);
                }
            }
            if (data.TryGetValue(2, out object? tracedRecords1))
            {
                const bool __release__ = false;
                if (!__release__ || tracedRecords1 is true)
                {
                    dto.ListAnswers = (IList<IDnsTraceResponseRecordAnswer>?)context.Mapper.Map<List<IDnsTraceResponseRecordAnswer>?>(tracedRecords1);
                }
            }
            if (data.TryGetValue(3, out object? tracedRecords2))
            {
                const bool __release__ = false;
                if (!__release__ || tracedRecords2 is true)
                {
                    dto.ListAuthorities = (IList<IDnsTraceResponseRecordAnswer>?)context.Mapper.Map<List<IDnsTraceResponseRecordAnswer>?>(tracedRecords2);
                }
            }
            if (data.TryGetValue(1, out object? tracedRecords3))
            {
                const bool __release__ = false;
                if (!__release__ || tracedRecords3 is true)
                {
                    dto.Query = context.Mapper.Map<IDnsTraceResponseRecordQuery?>(tracedRecords3);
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
