/*
 * Builds a label value entity, consisting of an id, a name and a version under keys 1, 2 and 0,
 * from a MessagePack map, acting as an AutoMapper type converter. The destination is taken from
 * the caller or made by the injected factory, then filled through its mutable interface.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederLabelValueConverter : ITypeConverter<object, IFeederLabelValue>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederLabelValueConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederLabelValue Convert(object src, IFeederLabelValue dst, ResolutionContext context)
        {
            // A non-dictionary source makes this cast throw.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederLabelValue>();

            IFeederLabelValueMutable objDst = (IFeederLabelValueMutable)dst;

            // An absent key leaves the matching property unchanged.
            if (objSrc.TryGetValue(1, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(2, out object name))
            {
                objDst.Name = context.Mapper.Map<string>(name);
            }

            if (objSrc.TryGetValue(0, out object version))
            {
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            return dst;
        }
    }
}
