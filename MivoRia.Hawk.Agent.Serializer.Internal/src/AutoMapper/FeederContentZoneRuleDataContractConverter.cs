/*
 * Maps an integer-keyed dictionary onto one IFeederContentZoneRuleDataContract. It uses the same
 * resolve-if-null, cast-to-mutable, assign-if-present pattern as the other converters.
 * FeederContentZoneDataContractConverter can reach it through the mapper for each element of its
 * rule list.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederContentZoneRuleDataContractConverter
        : ITypeConverter<IDictionary<int, object>, IFeederContentZoneRuleDataContract>
    {
        private ILifetimeScope _globalScope;

        public FeederContentZoneRuleDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederContentZoneRuleDataContract Convert(IDictionary<int, object> src, IFeederContentZoneRuleDataContract dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederContentZoneRuleDataContract>();
            }

            var dstMutable = (IFeederContentZoneRuleDataContractMutable)dst;

            // Key 2 is the rule type and key 1 the id. The order of these checks does not matter,
            // because each key sets a separate property.
            if (src.TryGetValue(2, out object vContentZoneRuleType))
            {
                dstMutable.ContentZoneRuleType = context.Mapper.Map<AvailableContentZoneRuleType>(vContentZoneRuleType);
            }
            if (src.TryGetValue(1, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(3, out object vRegexFlags))
            {
                // Both flag enums are produced by context.Mapper, so combined bit values are
                // handled however the mapper configuration maps them to the enum type.
                dstMutable.RegexFlags = context.Mapper.Map<AvailableRegexFlag>(vRegexFlags);
            }
            if (src.TryGetValue(4, out object vRegexPattern))
            {
                 // The pattern text is stored as received. It is not compiled or validated here.
                 dstMutable.RegexPattern = (string)vRegexPattern;
            }
            if (src.TryGetValue(5, out object vRuleFlags))
            {
                dstMutable.RuleFlags = context.Mapper.Map<AvailableContentZoneRuleFlags>(vRuleFlags);
            }

            return dst;
        }
    }
}
