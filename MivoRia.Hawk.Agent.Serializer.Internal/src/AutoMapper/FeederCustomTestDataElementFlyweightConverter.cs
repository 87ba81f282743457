/*
 * Maps an integer-keyed dictionary onto an IFeederCustomTestDataElementFlyweight. A null
 * destination is resolved from the Autofac scope and filled through its mutable interface. Absent
 * keys leave the existing values untouched. Four of its six fields are enumerations produced by
 * context.Mapper, so most of the value conversion happens in the mapper configuration rather than
 * in this method.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederCustomTestDataElementFlyweightConverter
        : ITypeConverter<IDictionary<int, object>, IFeederCustomTestDataElementFlyweight>
    {
        private ILifetimeScope _globalScope;

        public FeederCustomTestDataElementFlyweightConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederCustomTestDataElementFlyweight Convert(IDictionary<int, object> src, IFeederCustomTestDataElementFlyweight dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederCustomTestDataElementFlyweight>();
            }

            var dstMutable = (IFeederCustomTestDataElementFlyweightMutable)dst;

            // Key 1 carries the bit flags. The raw value is passed to the mapper unchanged,
            // whatever its boxed type.
            if (src.TryGetValue(1, out object vDataBitFlags))
            {
                dstMutable.DataBitFlags = context.Mapper.Map<AvailableCustomTestDataFlags>(vDataBitFlags);
            }
            if (src.TryGetValue(2, out object vDataFormat))
            {
                 // A cast, not a conversion: a non-string value throws InvalidCastException.
                 dstMutable.DataFormat = (string)vDataFormat;
            }
            if (src.TryGetValue(3, out object vDataType))
            {
                dstMutable.DataType = context.Mapper.Map<AvailableCustomTestDataType>(vDataType);
            }
            if (src.TryGetValue(4, out object vId))
            {
                 // The id is key 4 here, unlike the converters where it is key 1.
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(5, out object vInsightModuleDataType))
            {
                dstMutable.InsightModuleDataType = context.Mapper.Map<AvailableInsightModuleDataType>(vInsightModuleDataType);
            }
            if (src.TryGetValue(6, out object vSourceType))
            {
                dstMutable.SourceType = context.Mapper.Map<AvailableCustomTestDataSourceType>(vSourceType);
            }

            return dst;
        }
    }
}
