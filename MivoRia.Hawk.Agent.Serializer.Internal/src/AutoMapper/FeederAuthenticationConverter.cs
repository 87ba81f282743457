/*
 * Fills a feeder authentication object from an int-keyed dictionary. It reuses the destination
 * AutoMapper passes or resolves a new one from the injected scope. The alias is read as a string,
 * the username, password and key are read as raw byte arrays, and the Id is read as an int.
 * Missing keys leave the existing values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAuthenticationConverter : ITypeConverter<IDictionary<int, object>, IFeederAuthentication>
    {
        private ILifetimeScope _globalScope = null;

        public FeederAuthenticationConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederAuthentication Convert(IDictionary<int, object> src, IFeederAuthentication dst, ResolutionContext context)
        {
            // A null destination is replaced by an instance from the container.
            dst = dst ?? _globalScope.Resolve<IFeederAuthentication>();

            // The cast throws InvalidCastException if the instance lacks the mutable interface.
            var dstMutable = ((IFeederAuthenticationMutable)dst);

            if(src.TryGetValue(2, out var authenticationAliasValue))
                dstMutable.AuthenticationAlias = (string)authenticationAliasValue;

            // The byte[] cast succeeds only when the deserialized value is already a byte array or
            // null. Any other type throws InvalidCastException.
            if(src.TryGetValue(5, out var authenticationKeyValue))
                dstMutable.AuthenticationKey = (byte[])authenticationKeyValue;

            if(src.TryGetValue(4, out var authenticationPasswordValue))
                dstMutable.AuthenticationPassword = (byte[])authenticationPasswordValue;

            if(src.TryGetValue(3, out var authenticationUsernameValue))
                dstMutable.AuthenticationUsername = (byte[])authenticationUsernameValue;

            // Convert.ToInt32 turns null into 0 and throws OverflowException outside the Int32
            // range.
            if(src.TryGetValue(1, out var idValue))
                dstMutable.Id = System.Convert.ToInt32(idValue);
            
            return dst;
        }
    }
}
