/*
 * Maps an integer-keyed dictionary onto an IFeederContentZoneDataContract, including a nested list
 * of rule records. As in the sibling converters, a null destination is resolved from the Autofac
 * scope and written through its mutable interface. Only keys present in the source are assigned.
 * The nested rules and the object type go back through context.Mapper, so their conversion depends
 * on the mapper configuration.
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

    public class FeederContentZoneDataContractConverter
        : ITypeConverter<IDictionary<int, object>, IFeederContentZoneDataContract>
    {
        private ILifetimeScope _globalScope;

        public FeederContentZoneDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederContentZoneDataContract Convert(IDictionary<int, object> src, IFeederContentZoneDataContract dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederContentZoneDataContract>();
            }

            var dstMutable = (IFeederContentZoneDataContractMutable)dst;

            // Here key 2 is the change date and key 1 the id. The numbers are this contract's
            // field tags, not property order.
            if (src.TryGetValue(2, out object vChangeDate))
            {
                 dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(vChangeDate));
            }
            if (src.TryGetValue(1, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(3, out object vListRules))
            {
                 // Each rule arrives as a dictionary with object keys. Its keys are converted to
                 // Int32, giving the int-keyed shape that
                 // FeederContentZoneRuleDataContractConverter accepts. An element that is not
                 // IDictionary<object, object> makes Cast throw. Two keys that convert to the same
                 // int, such as 1 and 1L, make ToDictionary throw.
                 dstMutable.ListRules = context.Mapper.Map<List<IFeederContentZoneRuleDataContract>>(((IList<object>)vListRules).Cast<IDictionary<object, object>>().ToList().ConvertAll(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value)));
            }
            if (src.TryGetValue(4, out object vName))
            {
                 dstMutable.Name = (string)vName;
            }
            if (src.TryGetValue(5, out object vObjectId))
            {
                 dstMutable.ObjectId = System.Convert.ToInt32(vObjectId);
            }
            if (src.TryGetValue(6, out object vObjectType))
            {
                 // The enum comes from context.Mapper rather than a cast, so how the raw value
                 // becomes AvailableObjectType is set by the mapper configuration.
                 dstMutable.ObjectType = context.Mapper.Map<AvailableObjectType>(vObjectType);
            }

            return dst;
        }
    }
}
