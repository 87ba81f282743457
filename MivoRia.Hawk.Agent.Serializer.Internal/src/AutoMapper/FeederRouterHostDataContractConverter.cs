/*
 * Maps an integer-keyed dictionary onto an IFeederRouterHostDataContract holding an id and city,
 * state and country ids. A null destination is resolved from the Autofac scope and filled through
 * its mutable interface. Only keys present are assigned, and each numeric value is narrowed to the
 * width of its property.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederRouterHostDataContractConverter
        : ITypeConverter<IDictionary<int, object>, IFeederRouterHostDataContract>
    {
        private ILifetimeScope _globalScope;

        public FeederRouterHostDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederRouterHostDataContract Convert(IDictionary<int, object> src, IFeederRouterHostDataContract dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederRouterHostDataContract>();
            }

            var dstMutable = (IFeederRouterHostDataContractMutable)dst;

            if (src.TryGetValue(1, out object vCityId))
            {
                 dstMutable.CityId = System.Convert.ToInt32(vCityId);
            }
            if (src.TryGetValue(2, out object vCountryId))
            {
                 // ToByte accepts only 0 to 255. A country id of 300, or of -1, throws
                 // OverflowException rather than wrapping.
                 dstMutable.CountryId = System.Convert.ToByte(vCountryId);
            }
            if (src.TryGetValue(3, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(4, out object vStateId))
            {
                 // ToInt16 limits the state id to -32768 to 32767. A value of 40000 throws
                 // OverflowException.
                 dstMutable.StateId = System.Convert.ToInt16(vStateId);
            }

            return dst;
        }
    }
}
