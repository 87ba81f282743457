/*
 * Maps an integer-keyed dictionary onto an IFeederRouterHostPatternDataContract: a pattern string
 * and a case-sensitivity switch. A null destination is resolved from the Autofac scope and filled
 * through its mutable interface, and keys that are absent leave existing values.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederRouterHostPatternDataContractConverter
        : ITypeConverter<IDictionary<int, object>, IFeederRouterHostPatternDataContract>
    {
        private ILifetimeScope _globalScope;

        public FeederRouterHostPatternDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederRouterHostPatternDataContract Convert(IDictionary<int, object> src, IFeederRouterHostPatternDataContract dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederRouterHostPatternDataContract>();
            }

            var dstMutable = (IFeederRouterHostPatternDataContractMutable)dst;

            if (src.TryGetValue(1, out object vIsCaseInsensitive))
            {
                 // The unbox needs an actual boolean. A numeric 0 or 1 from the decoder throws
                 // InvalidCastException.
                 dstMutable.IsCaseInsensitive = (bool)vIsCaseInsensitive;
            }
            if (src.TryGetValue(2, out object vPattern))
            {
                 // The pattern is stored as received and is not compiled or checked here.
                 dstMutable.Pattern = (string)vPattern;
            }

            return dst;
        }
    }
}
