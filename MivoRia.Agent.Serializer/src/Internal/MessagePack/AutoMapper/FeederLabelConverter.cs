/*
 * Maps a MessagePack map into a label entity with a key id, key name, version and a nested list of
 * values, acting as an AutoMapper type converter. The list is converted through the context's
 * mapper. All other keys are scalar conversions written through the mutable interface of a
 * supplied or factory-created entity.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederLabelConverter : ITypeConverter<object, IFeederLabel>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederLabelConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederLabel Convert(object src, IFeederLabel dst, ResolutionContext context)
        {
            // The cast throws for any source that is not an int-keyed dictionary.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederLabel>();

            IFeederLabelMutable objDst = (IFeederLabelMutable)dst;

            // Only keys 0, 1, 3 and 4 are read; any other entries in the map, such as key 2, are
            // ignored.
            if (objSrc.TryGetValue(4, out object labelKeyId))
            {
                objDst.LabelKeyId = context.Mapper.Map<int>(labelKeyId);
            }

            if (objSrc.TryGetValue(1, out object labelKeyName))
            {
                objDst.LabelKeyName = context.Mapper.Map<string>(labelKeyName);
            }

            if (objSrc.TryGetValue(3, out object values))
            {
                // Each value element is mapped by whatever map the same mapper holds for the label
                // value type, and the List result satisfies IList.
                objDst.Values = (IList<IFeederLabelValue>)context.Mapper.Map<List<IFeederLabelValue>>(values);
            }

            if (objSrc.TryGetValue(0, out object version))
            {
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            return dst;
        }
    }
}
