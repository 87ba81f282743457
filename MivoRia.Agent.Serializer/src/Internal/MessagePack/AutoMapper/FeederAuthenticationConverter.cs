/*
 * Rebuilds a feeder authentication entity from a MessagePack payload that arrives as a dictionary
 * keyed by small integers, acting as an AutoMapper type converter. Convert reads each known key,
 * passes the raw value to the mapper from the resolution context to get the property's type, and
 * writes it through the entity's mutable interface. When AutoMapper passes no destination, an
 * empty entity comes from the injected factory; otherwise the given entity is filled in place and
 * returned.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAuthenticationConverter : ITypeConverter<object, IFeederAuthentication>
    {
        /// <summary>
        /// Supplies a fresh entity only when Convert is called with a null destination.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }

        public FeederAuthenticationConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederAuthentication Convert(object src, IFeederAuthentication dst, ResolutionContext context)
        {
            // A source that is not an int-keyed dictionary makes this cast throw
            // InvalidCastException; a null source passes the cast but fails at the first
            // TryGetValue.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederAuthentication>();

            // The read-only interface has no setters, so the entity must also implement the
            // mutable interface or this cast throws.
            IFeederAuthenticationMutable objDst = (IFeederAuthenticationMutable)dst;

            // An absent key leaves its property unchanged, so a supplied destination is only
            // partly updated; for example, {1: 42, 9: true} sets Id to 42 and IsActive to true and
            // keeps every other value.
            if (objSrc.TryGetValue(2, out object authenticationAlias))
            {
                objDst.AuthenticationAlias = context.Mapper.Map<string>(authenticationAlias);
            }

            if (objSrc.TryGetValue(5, out object authenticationKey))
            {
                objDst.AuthenticationKey = context.Mapper.Map<byte[]>(authenticationKey);
            }

            if (objSrc.TryGetValue(4, out object authenticationPassword))
            {
                objDst.AuthenticationPassword = context.Mapper.Map<byte[]>(authenticationPassword);
            }

            if (objSrc.TryGetValue(6, out object authenticationTypeId))
            {
                objDst.AuthenticationTypeId = context.Mapper.Map<sbyte>(authenticationTypeId);
            }

            // Username, password (key 4) and key (key 5) are all mapped to byte arrays, unlike the
            // alias at key 2, which becomes a string.
            if (objSrc.TryGetValue(3, out object authenticationUsername))
            {
                objDst.AuthenticationUsername = context.Mapper.Map<byte[]>(authenticationUsername);
            }

            if (objSrc.TryGetValue(7, out object changeDate))
            {
                objDst.ChangeDate = context.Mapper.Map<System.DateTime>(changeDate);
            }

            if (objSrc.TryGetValue(8, out object divisionId))
            {
                objDst.DivisionId = context.Mapper.Map<int>(divisionId);
            }

            if (objSrc.TryGetValue(1, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(9, out object isActive))
            {
                objDst.IsActive = context.Mapper.Map<bool>(isActive);
            }

            if (objSrc.TryGetValue(10, out object objectId))
            {
                objDst.ObjectId = context.Mapper.Map<long>(objectId);
            }

            if (objSrc.TryGetValue(11, out object objectTypeId))
            {
                objDst.ObjectTypeId = context.Mapper.Map<byte>(objectTypeId);
            }

            if (objSrc.TryGetValue(0, out object version))
            {
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            return dst;
        }
    }
}
