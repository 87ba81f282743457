/*
 * Maps an integer-keyed dictionary onto an IFeederRouterHostContainerDataContract, which holds a
 * host-to-id lookup and three nested record lists. Each nested list arrives as dictionaries with
 * object keys. Those keys are rewritten to Int32 before context.Mapper converts the list, so
 * element conversion is done by the mapper, for example by FeederRouterHostDataContractConverter.
 * A null destination is resolved from the Autofac scope, and only present keys are assigned.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
    using System.Linq;

    public class FeederRouterHostContainerDataContractConverter
        : ITypeConverter<IDictionary<int, object>, IFeederRouterHostContainerDataContract>
    {
        private ILifetimeScope _globalScope;

        public FeederRouterHostContainerDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederRouterHostContainerDataContract Convert(IDictionary<int, object> src, IFeederRouterHostContainerDataContract dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederRouterHostContainerDataContract>();
            }

            var dstMutable = (IFeederRouterHostContainerDataContractMutable)dst;

            if (src.TryGetValue(2, out object vDictionaryHostToRouterHostId))
            {
                 // Keys are cast to string and values converted with ToInt32. A non-string key
                 // throws InvalidCastException, and a null key makes ToDictionary throw
                 // ArgumentNullException.
                 dstMutable.DictionaryHostToRouterHostId = context.Mapper.Map<Dictionary<string, int>>(((IDictionary<object, object>)vDictionaryHostToRouterHostId).ToDictionary(kvp => (string)kvp.Key, kvp => System.Convert.ToInt32(kvp.Value)));
            }
            if (src.TryGetValue(3, out object vListRouterHostIpRanges))
            {
                 // Keys are normalised to Int32 so that each element matches the IDictionary<int,
                 // object> source type. If two keys convert to the same int, such as 1 and 1L,
                 // ToDictionary throws ArgumentException.
                 dstMutable.ListRouterHostIpRanges = context.Mapper.Map<List<IIpRangeRouterHostIndexDataContract>>(((IList<object>)vListRouterHostIpRanges).Cast<IDictionary<object, object>>().ToList().ConvertAll(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value)));
            }
            if (src.TryGetValue(4, out object vListRouterHostPatterns))
            {
                 // Same reshaping as the IP range list: a list element that is not
                 // IDictionary<object, object> throws when ToList enumerates the Cast.
                 dstMutable.ListRouterHostPatterns = context.Mapper.Map<List<IFeederRouterHostPatternDataContract>>(((IList<object>)vListRouterHostPatterns).Cast<IDictionary<object, object>>().ToList().ConvertAll(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value)));
            }
            if (src.TryGetValue(5, out object vListRouterHosts))
            {
                 dstMutable.ListRouterHosts = context.Mapper.Map<List<IFeederRouterHostDataContract>>(((IList<object>)vListRouterHosts).Cast<IDictionary<object, object>>().ToList().ConvertAll(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value)));
            }
            if (src.TryGetValue(1, out object vMaxChangeDate))
            {
                 // Key 1 holds the largest change date, in the DateTime.ToBinary encoding.
                 dstMutable.MaxChangeDate = DateTime.FromBinary(System.Convert.ToInt64(vMaxChangeDate));
            }

            return dst;
        }
    }
}
