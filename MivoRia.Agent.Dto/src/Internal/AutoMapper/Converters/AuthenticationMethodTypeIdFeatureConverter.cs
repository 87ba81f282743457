/*
 * Fills the authentication scheme of an authentication-feature destination from a synthetic node
 * test. The instance Convert creates the destination through the factory when none is given, casts
 * it to its mutable interface and hands it to the static Convert through InternalConvert. Being
 * static, that Convert can also be called directly by other converters on their own mutable
 * objects. It sets the field by looking the source's numeric method id up in a fixed eight-entry
 * table.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.ComponentModel;
using System.Net;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class AuthenticationMethodTypeIdFeatureConverter : ITypeConverter<ISyntheticNodeTest, IAuthenticationMethodTypeIdFeature>
    {
        private IDtoEntityFactory _factory;
        public AuthenticationMethodTypeIdFeatureConverter(IDtoEntityFactory factory) { this._factory = factory; }
        public IAuthenticationMethodTypeIdFeature Convert(ISyntheticNodeTest src, IAuthenticationMethodTypeIdFeature dst, ResolutionContext context)
        {
            if (dst == null) { dst = this._factory.Create<IAuthenticationMethodTypeIdFeature>(); }
            if (src == null) { return dst; }
            var dstMutable = (IAuthenticationMethodTypeIdFeatureMutable)dst;
            this.InternalConvert(src, context, ref dstMutable);
            return dst;
        }
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) { return default(T); }
            var typeT = typeof(T);
            var converter = TypeDescriptor.GetConverter(typeT);
            if (converter.CanConvertFrom(srcValue.GetType())) { return (T)converter.ConvertFrom(srcValue); }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref IAuthenticationMethodTypeIdFeatureMutable dstMutable) { Convert(src, context, ref dstMutable); }
        
        /// <summary>
        /// Indexed by the source method id: 0 maps to None, 1 to Basic, 2 to Digest, 3 to Ntlm and
        /// 7 to Negotiate, while slots 4 to 6 hold raw casts kept as they stand.
        /// </summary>
        private static readonly AuthenticationSchemes[] AuthSchemesMappingTable = new AuthenticationSchemes[8] { AuthenticationSchemes.None, AuthenticationSchemes.Basic, AuthenticationSchemes.Digest, AuthenticationSchemes.Ntlm, (AuthenticationSchemes)104, (AuthenticationSchemes)106, (AuthenticationSchemes)108, AuthenticationSchemes.Negotiate };
        
        internal static void Convert(ISyntheticNodeTest src, ResolutionContext context, ref IAuthenticationMethodTypeIdFeatureMutable dstMutable)
        {
            // An id outside 0 to 7 makes the array access throw IndexOutOfRangeException, which is
            // not wrapped here or by the instance Convert.
            dstMutable.AuthenticationMethodTypeId = AuthSchemesMappingTable[(int)src.AuthenticationMethodTypeId];
        }
    }
}
