/*
 * Builds a content zone entity from a MessagePack map keyed 1 to 6, acting as an AutoMapper type
 * converter. A destination is created through the injected factory when none is given. Present
 * keys are converted by the context's mapper and assigned through the mutable interface, and a
 * nested rule list is mapped through the same mapper. This type reads no version key.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederContentZoneDataContractConverter : ITypeConverter<object, IFeederContentZoneDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederContentZoneDataContractConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederContentZoneDataContract Convert(object src, IFeederContentZoneDataContract dst, ResolutionContext context)
        {
            // Casting to an int-keyed dictionary throws for any other source shape.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederContentZoneDataContract>();

            // The setters exist only on the mutable interface, so the entity must implement it.
            IFeederContentZoneDataContractMutable objDst = (IFeederContentZoneDataContractMutable)dst;

            if (objSrc.TryGetValue(2, out object changeDate))
            {
                objDst.ChangeDate = context.Mapper.Map<System.DateTime>(changeDate);
            }

            if (objSrc.TryGetValue(1, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            // The rules are mapped as a List, so each element uses whatever map the same mapper
            // holds for the rule type; the cast to IList cannot fail, because List implements it.
            if (objSrc.TryGetValue(3, out object listRules))
            {
                objDst.ListRules = (IList<IFeederContentZoneRuleDataContract>)context.Mapper.Map<List<IFeederContentZoneRuleDataContract>>(listRules);
            }

            if (objSrc.TryGetValue(4, out object name))
            {
                objDst.Name = context.Mapper.Map<string>(name);
            }

            if (objSrc.TryGetValue(5, out object objectId))
            {
                objDst.ObjectId = context.Mapper.Map<int>(objectId);
            }

            // The enum is produced by the mapper instead of a direct cast, so the way a raw value
            // becomes AvailableObjectType depends on the mapper's configuration.
            if (objSrc.TryGetValue(6, out object objectType))
            {
                objDst.ObjectType = context.Mapper.Map<AvailableObjectType>(objectType);
            }

            return dst;
        }
    }
}
