/*
 * Turns an integer-keyed map into an IFeederRouterHostContainerDataContract. Convert casts the
 * source to a dictionary and gets a destination from the factory when none is passed. It then
 * copies each present key through the mutable interface. Nested dictionaries and lists go back to
 * the mapper in the resolution context for conversion.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Serializer;
using MivoRia.Agent.Serializer.Interfaces;
using AutoMapper;
using MivoRia.Agent.Domain.Entities;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// Implementation of AutoMapper's ITypeConverter.
    /// </summary>
    public class FeederRouterHostContainerDataContractConverter : ITypeConverter<object, IFeederRouterHostContainerDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederRouterHostContainerDataContractConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IFeederRouterHostContainerDataContract Convert(object src, IFeederRouterHostContainerDataContract dst, ResolutionContext context)
        {
            // Any source that is not an IDictionary<int, object> throws InvalidCastException here;
            // a null source passes the cast but fails at the first TryGetValue.
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            // When AutoMapper supplies an existing destination, that object is filled in place
            // instead.
            if (dst == null)
                dst = Factory.Create<IFeederRouterHostContainerDataContract>();
            var itDst = (IFeederRouterHostContainerDataContractMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.DictionaryHostToRouterHostId = context.Mapper.Map<System.Collections.Generic.Dictionary<string, int>>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.ListRouterHostIpRanges = context.Mapper.Map<System.Collections.Generic.List<IIpRangeRouterHostIndexDataContract>>(tmp);
            }
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.ListRouterHostPatterns = context.Mapper.Map<System.Collections.Generic.List<IFeederRouterHostPatternDataContract>>(tmp);
            }
            if (itSrc.TryGetValue(5, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.ListRouterHosts = context.Mapper.Map<System.Collections.Generic.List<IFeederRouterHostDataContract>>(tmp);
            }
            // Lookups follow property-name order, not key order, so key 1 comes last. Example: {1:
            // d, 5: hosts} sets MaxChangeDate and ListRouterHosts and leaves the other three
            // properties unchanged.
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.MaxChangeDate = context.Mapper.Map<System.DateTime>(tmp);
            }
            return dst;
        }
    }
}
