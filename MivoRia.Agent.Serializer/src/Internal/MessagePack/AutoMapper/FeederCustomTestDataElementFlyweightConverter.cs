/*
 * Fills a custom test data element entity from a MessagePack map keyed 0 to 6, acting as an
 * AutoMapper type converter. Most of its properties are enums: flags, data type, insight module
 * data type and source type, each converted by the context's mapper from its key. The destination
 * is reused when given, or created by the injected factory, and is then updated through its
 * mutable interface and returned.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederCustomTestDataElementFlyweightConverter : ITypeConverter<object, IFeederCustomTestDataElementFlyweight>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederCustomTestDataElementFlyweightConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederCustomTestDataElementFlyweight Convert(object src, IFeederCustomTestDataElementFlyweight dst, ResolutionContext context)
        {
            // Any source other than an int-keyed dictionary makes this cast throw.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederCustomTestDataElementFlyweight>();

            // Without the mutable interface this cast throws, because the read interface exposes
            // no setters.
            IFeederCustomTestDataElementFlyweightMutable objDst = (IFeederCustomTestDataElementFlyweightMutable)dst;

            // Flags sit at key 1 here and Id at key 4, so this layout differs from converters that
            // put Id first.
            if (objSrc.TryGetValue(1, out object dataBitFlags))
            {
                objDst.DataBitFlags = context.Mapper.Map<AvailableCustomTestDataFlags>(dataBitFlags);
            }

            if (objSrc.TryGetValue(2, out object dataFormat))
            {
                objDst.DataFormat = context.Mapper.Map<string>(dataFormat);
            }

            if (objSrc.TryGetValue(3, out object dataType))
            {
                objDst.DataType = context.Mapper.Map<AvailableCustomTestDataType>(dataType);
            }

            // A missing key leaves the property as it was; for example, a map holding only {4: 7}
            // changes Id to 7 and nothing else.
            if (objSrc.TryGetValue(4, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(5, out object insightModuleDataType))
            {
                objDst.InsightModuleDataType = context.Mapper.Map<AvailableInsightModuleDataType>(insightModuleDataType);
            }

            if (objSrc.TryGetValue(6, out object sourceType))
            {
                objDst.SourceType = context.Mapper.Map<AvailableCustomTestDataSourceType>(sourceType);
            }

            // Version uses key 0, the same key as in the other versioned converters.
            if (objSrc.TryGetValue(0, out object version))
            {
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            return dst;
        }
    }
}
