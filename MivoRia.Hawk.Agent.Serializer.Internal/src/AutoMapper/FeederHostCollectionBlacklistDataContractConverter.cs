/*
 * Maps an integer-keyed dictionary onto an IFeederHostCollectionBlacklistDataContract. An entry
 * holds a regex pattern, its flags and a substitute name. A null destination is resolved from the
 * Autofac scope and filled through its mutable interface. Only the keys present are copied. The
 * flags enum is converted by context.Mapper, and the other fields by System.Convert or direct
 * casts.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederHostCollectionBlacklistDataContractConverter
        : ITypeConverter<IDictionary<int, object>, IFeederHostCollectionBlacklistDataContract>
    {
        private ILifetimeScope _globalScope;

        public FeederHostCollectionBlacklistDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederHostCollectionBlacklistDataContract Convert(IDictionary<int, object> src, IFeederHostCollectionBlacklistDataContract dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederHostCollectionBlacklistDataContract>();
            }

            var dstMutable = (IFeederHostCollectionBlacklistDataContractMutable)dst;

            if (src.TryGetValue(1, out object vChangeDate))
            {
                 // The change date uses the DateTime.ToBinary encoding, so a plain Unix timestamp
                 // here would produce a wrong date rather than an error.
                 dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(vChangeDate));
            }
            if (src.TryGetValue(2, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(3, out object vName))
            {
                 dstMutable.Name = (string)vName;
            }
            if (src.TryGetValue(4, out object vRegexFlags))
            {
                // The raw flag value goes through the mapper, so its conversion to
                // AvailableRegexFlag follows the mapper configuration.
                dstMutable.RegexFlags = context.Mapper.Map<AvailableRegexFlag>(vRegexFlags);
            }
            if (src.TryGetValue(5, out object vRegexPattern))
            {
                 // Pattern and substitute name are stored as strings and are not validated here.
                 dstMutable.RegexPattern = (string)vRegexPattern;
            }
            if (src.TryGetValue(6, out object vSubstituteName))
            {
                 dstMutable.SubstituteName = (string)vSubstituteName;
            }

            return dst;
        }
    }
}
