/*
 * Turns the numeric authentication method id of a source test into an AuthenticationSchemes value
 * on the destination feature by looking it up in a fixed table. When AutoMapper calls the instance
 * Convert, it resolves a destination from the lifetime scope if none is given, casts it to the
 * mutable interface, and passes through InternalConvert to the static Convert. Other converters,
 * such as the single-object test converter, call the static Convert directly to fill this feature
 * on an object they are already building.
 */
using System;
using System.ComponentModel;
using System.Net;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

using Autofac;

using AutoMapper;


namespace MivoRia.Hawk.Agent.Dto.Converters
{
    internal class AuthenticationMethodTypeIdFeatureConverter : ITypeConverter<ISyntheticNodeTest, IAuthenticationMethodTypeIdFeature>
    {
        #region member variables(s)

        /// <summary>
        /// The position in this array is the source id, for example id 2 gives Digest; the array
        /// has eight entries, so any id outside 0 to 7 throws IndexOutOfRangeException when
        /// indexed.
        /// </summary>
        private static readonly AuthenticationSchemes[] AuthSchemesMappingTable = new AuthenticationSchemes[]
        {
            AuthenticationSchemes.None,
            AuthenticationSchemes.Basic,
            AuthenticationSchemes.Digest,
            AuthenticationSchemes.Ntlm,
            (AuthenticationSchemes)104,
            (AuthenticationSchemes)106,
            (AuthenticationSchemes)108,
            (AuthenticationSchemes)110
        };

        #endregion

        #region property(s)

        private ILifetimeScope _globalScope;

        #endregion

        #region method(s)

        internal static void Convert(ISyntheticNodeTest src, ResolutionContext context, ref IAuthenticationMethodTypeIdFeatureMutable dstMutable)
        {
            // The enum id is cast to its integer value and used as the array index, so an id of 3
            // yields Ntlm.
            dstMutable.AuthenticationMethodTypeId = AuthSchemesMappingTable[(int)src.AuthenticationMethodTypeId];
        }

        #endregion

        #region constructor(s)

        public AuthenticationMethodTypeIdFeatureConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #endregion

        #region ITypeConverter<ISyntheticNodeTest, IAuthenticationMethodTypeIdFeature> Implementation

        public IAuthenticationMethodTypeIdFeature Convert(
            ISyntheticNodeTest src,
            IAuthenticationMethodTypeIdFeature dst,
            ResolutionContext context)
        {
            // create new destination if when not provided
            if (dst == null) { dst = _globalScope.Resolve<IAuthenticationMethodTypeIdFeature>(); }
            // A null source leaves the resolved or supplied destination untouched.
            if (src == null) { return dst; }

            // The cast throws InvalidCastException if the destination does not also implement the
            // mutable feature interface.
            var dstMutable = (IAuthenticationMethodTypeIdFeatureMutable)dst;

            InternalConvert(src, context, ref dstMutable);

            return dst;
        }

        #endregion

        #region private method(s)

        /// <summary>
        /// Returns default(T) for null, otherwise converts through the TypeDescriptor converter
        /// registered for T.
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) { return default(T); }

            T retVal;

            retVal = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);

            return retVal;
        }

        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref IAuthenticationMethodTypeIdFeatureMutable dstMutable)
        {
            Convert(src, context, ref dstMutable);
        }

        #endregion
    }
}
