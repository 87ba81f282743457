/*
 * Converts an integer-keyed map into an IFeederRouterHostPatternDataContract holding a pattern
 * string (key 2) and a case-insensitivity flag (key 1).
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
    public class FeederRouterHostPatternDataContractConverter : ITypeConverter<object, IFeederRouterHostPatternDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederRouterHostPatternDataContractConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IFeederRouterHostPatternDataContract Convert(object src, IFeederRouterHostPatternDataContract dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            // A destination passed in by AutoMapper is updated in place; a new one comes from the
            // factory only when dst is null.
            if (dst == null)
                dst = Factory.Create<IFeederRouterHostPatternDataContract>();
            var itDst = (IFeederRouterHostPatternDataContractMutable)dst;
            object tmp;
            // An absent key leaves its property untouched, so a source with only key 2 keeps
            // IsCaseInsensitive at its prior or default value.
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.IsCaseInsensitive = context.Mapper.Map<System.Boolean>(tmp);
            }
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Pattern = context.Mapper.Map<System.String>(tmp);
            }
            // The same instance that was filled is returned, whether it was supplied or created.
            return dst;
        }
    }
}
