/*
 * Converts a MessagePack map keyed 1 to 5 into a content zone rule entity, acting as an AutoMapper
 * type converter. The rule type, regex flags, pattern and rule flags are each read from their own
 * key through the context's mapper and set on the mutable interface. A new entity comes from the
 * injected factory only when AutoMapper supplies no destination.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederContentZoneRuleDataContractConverter : ITypeConverter<object, IFeederContentZoneRuleDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederContentZoneRuleDataContractConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederContentZoneRuleDataContract Convert(object src, IFeederContentZoneRuleDataContract dst, ResolutionContext context)
        {
            // The cast throws if the source is not an int-keyed dictionary.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederContentZoneRuleDataContract>();

            // The entity must implement the mutable interface for the assignments below.
            IFeederContentZoneRuleDataContractMutable objDst = (IFeederContentZoneRuleDataContractMutable)dst;

            if (objSrc.TryGetValue(2, out object contentZoneRuleType))
            {
                objDst.ContentZoneRuleType = context.Mapper.Map<AvailableContentZoneRuleType>(contentZoneRuleType);
            }

            if (objSrc.TryGetValue(1, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            // Regex flags (key 3) and rule flags (key 5) are separate enums, each converted
            // independently by the mapper.
            if (objSrc.TryGetValue(3, out object regexFlags))
            {
                objDst.RegexFlags = context.Mapper.Map<AvailableRegexFlag>(regexFlags);
            }

            if (objSrc.TryGetValue(4, out object regexPattern))
            {
                objDst.RegexPattern = context.Mapper.Map<string>(regexPattern);
            }

            if (objSrc.TryGetValue(5, out object ruleFlags))
            {
                objDst.RuleFlags = context.Mapper.Map<AvailableContentZoneRuleFlags>(ruleFlags);
            }

            // Key 0 is never read here, so this entity gets no version from the payload.
            return dst;
        }
    }
}
