/*
 * Copies four optional fields from an int-keyed dictionary onto a request-header object. The
 * object is either the one AutoMapper supplies or a new one resolved from the injected scope.
 * Strings are cast directly. The header type at key 1 goes through the mapper's enum maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using ENs = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;


namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAssociatedRequestHeaderFlyweightConverter : ITypeConverter<IDictionary<int, object>, IFeederAssociatedRequestHeaderFlyweight>
    {
        
        private ILifetimeScope _globalScope = null;

        public FeederAssociatedRequestHeaderFlyweightConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederAssociatedRequestHeaderFlyweight Convert(IDictionary<int, object> src, IFeederAssociatedRequestHeaderFlyweight dst, ResolutionContext context)
        {
            // An existing destination is reused. Otherwise the container supplies a fresh
            // instance.
            dst = dst ?? _globalScope.Resolve<IFeederAssociatedRequestHeaderFlyweight>();

            // The cast throws InvalidCastException if the instance does not expose the mutable
            // interface.
            var dstMutable = ((IFeederAssociatedRequestHeaderFlyweightMutable)dst);

            // A direct string cast lets null through, but any non-string value throws
            // InvalidCastException.
            if(src.TryGetValue(4, out var childHostPatternValue))
                dstMutable.ChildHostPattern = (string)childHostPatternValue;

            if(src.TryGetValue(3, out var headerNameValue))
                dstMutable.HeaderName = (string)headerNameValue;

            // The raw value is passed to the mapper, so the configured enum maps decide the
            // result.
            if(src.TryGetValue(1, out var requestHeaderTypeIdValue))
                dstMutable.RequestHeaderTypeId = context.Mapper.Map<ENs.AvailableRequestHeaderType>(requestHeaderTypeIdValue);

            if(src.TryGetValue(2, out var requestValueValue))
                dstMutable.RequestValue = (string)requestValueValue;

            return dst;
        }
    }
}
