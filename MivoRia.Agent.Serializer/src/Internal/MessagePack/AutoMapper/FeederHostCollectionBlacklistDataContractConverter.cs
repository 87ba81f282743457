/*
 * Builds a host collection blacklist entry, made up of a name, regex pattern and flags, and a
 * substitute name, from a MessagePack map keyed 1 to 6, acting as an AutoMapper type converter. If
 * no destination is passed, the injected factory creates one. Present keys are converted through
 * the context's mapper and set via the mutable interface. This type carries no version key.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederHostCollectionBlacklistDataContractConverter : ITypeConverter<object, IFeederHostCollectionBlacklistDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederHostCollectionBlacklistDataContractConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederHostCollectionBlacklistDataContract Convert(object src, IFeederHostCollectionBlacklistDataContract dst, ResolutionContext context)
        {
            // Only an int-keyed dictionary source passes this cast.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederHostCollectionBlacklistDataContract>();

            // The entity must also implement the mutable interface, or this cast throws.
            IFeederHostCollectionBlacklistDataContractMutable objDst = (IFeederHostCollectionBlacklistDataContractMutable)dst;

            if (objSrc.TryGetValue(1, out object changeDate))
            {
                objDst.ChangeDate = context.Mapper.Map<System.DateTime>(changeDate);
            }

            if (objSrc.TryGetValue(2, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(3, out object name))
            {
                objDst.Name = context.Mapper.Map<string>(name);
            }

            if (objSrc.TryGetValue(4, out object regexFlags))
            {
                // The regex flags are converted by the mapper into the same enum that the content
                // zone rules use.
                objDst.RegexFlags = context.Mapper.Map<AvailableRegexFlag>(regexFlags);
            }

            if (objSrc.TryGetValue(5, out object regexPattern))
            {
                objDst.RegexPattern = context.Mapper.Map<string>(regexPattern);
            }

            if (objSrc.TryGetValue(6, out object substituteName))
            {
                objDst.SubstituteName = context.Mapper.Map<string>(substituteName);
            }

            // Properties whose keys were absent keep their prior values, so a supplied entity is
            // only partly updated.
            return dst;
        }
    }
}
