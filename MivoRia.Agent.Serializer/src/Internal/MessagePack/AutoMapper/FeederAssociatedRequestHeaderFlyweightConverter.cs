/*
 * Fills a request header entry from an integer-keyed map. Key 1 gives the header type enum, key 2
 * the request value, key 3 the header name, key 4 a child host pattern and key 0 the version. Each
 * is converted by the context's mapper and written through the mutable interface of a given or
 * factory-made target.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAssociatedRequestHeaderFlyweightConverter : ITypeConverter<object, IFeederAssociatedRequestHeaderFlyweight>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederAssociatedRequestHeaderFlyweightConverter(IDtoEntityFactory factory)
        {
            this.Factory = factory;
        }

        #region ITypeConverter<object, IFeederAssociatedRequestHeaderFlyweight> Members

        public IFeederAssociatedRequestHeaderFlyweight Convert(object src, IFeederAssociatedRequestHeaderFlyweight? dst, ResolutionContext context)
        {
            IDictionary<int, object?> data = (IDictionary<int, object?>)src;
            // A supplied destination is reused, so repeated conversions into one object accumulate
            // fields. For example, a second map without key 4 leaves the earlier ChildHostPattern
            // in place.
            dst ??= this.Factory.Create<IFeederAssociatedRequestHeaderFlyweight>();
            IFeederAssociatedRequestHeaderFlyweightMutable dto = (IFeederAssociatedRequestHeaderFlyweightMutable)dst;
            if (data.TryGetValue(4, out object? transpose))
            {
                const bool __release__ = false;
                if (!__release__ || transpose is true)
                {
                    // The pattern is stored as given and is not parsed or matched here.
                    dto.ChildHostPattern = context.Mapper.Map<string?>(transpose);
                }
            }
            if (data.TryGetValue(3, out object? transpose1))
            {
                const bool __release__ = false;
                if (!__release__ || transpose1 is true)
                {
                    dto.HeaderName = context.Mapper.Map<string?>(transpose1);
                }
            }
            // RequestHeaderTypeId and RequestValue are set independently, so either can be present
            // without the other.
            if (data.TryGetValue(1, out object? availableRequestHeaderType))
            {
                const bool __release__ = false;
                if (!__release__ || availableRequestHeaderType is true)
                {
                    dto.RequestHeaderTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableRequestHeaderType>(availableRequestHeaderType);
                }
            }
            if (data.TryGetValue(2, out object? transpose2))
            {
                const bool __release__ = false;
                if (!__release__ || transpose2 is true)
                {
                    dto.RequestValue = context.Mapper.Map<string?>(transpose2);
                }
            }
            if (data.TryGetValue(0, out object? transpose3))
            {
                const bool __release__ = false;
                if (!__release__ || transpose3 is true)
                {
                    dto.Version = context.Mapper.Map<byte>(transpose3);
                }
            }

            // Returns dst, the same instance that dto wrote to.
            return dst;
        }

        #endregion
    }
}
