/*
 * Builds a single-object test from a source test. It first fills the shared base parts by calling
 * back into context.Mapper for bandwidth throttle settings, test settings, web hook publish
 * settings and test management, so those maps must be registered on the same mapper. It then sets
 * the HTTP verb and the authentication scheme itself.
 */
using System.Net.Http;

using Autofac;

using AutoMapper;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    internal class SingleObjectTestConverter : ITypeConverter<ISyntheticNodeTest, ISingleObjectTest>
    {
        #region property(s)

        private ILifetimeScope _globalScope;

        #endregion

        #region constructor(s)

        public SingleObjectTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #endregion

        #region ITypeConverter<ISyntheticNodeTest, ISingleObjectTest> Implementation

        public ISingleObjectTest Convert(
            ISyntheticNodeTest src,
            ISingleObjectTest dst,
            ResolutionContext context)
        {
            // create new destination if when not provided
            if (dst == null) { dst = _globalScope.Resolve<ISingleObjectTest>(); }
            if (src == null) { return dst; }

            var dstMutable = (ISingleObjectTestMutable)dst;

            #region base class property(s)

            // The current throttle settings are passed as the destination object, so the
            // registered converter receives the existing instance rather than null.
            dstMutable.BandwidthThrottleSettings = context.Mapper.Map<IFeederBandwidthThrottleSettings, IBandwidthThrottleSettings>(src.BandwidthThrottleSettings, dstMutable.BandwidthThrottleSettings);
            dstMutable.RequestPostDataFormatType = src.RequestPostDataFormatType;
            // Maps the whole source to test settings, which decrypts credentials, decodes the post
            // data and builds the monitor URLs.
            dstMutable.Test = context.Mapper.Map<ITestSettings>(src);

            #endregion

            #region base class property(s)

            // Both sub-objects are mapped from the whole source test rather than from a nested
            // member.
            dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src);

            #endregion

            InternalConvert(src, context, ref dstMutable);

            return dst;
        }

        #endregion

        #region private method(s)

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) { return default(T); }

            T retVal;

            retVal = (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);

            return retVal;
        }

        /// <summary>
        /// The verb is built from the enum member name in upper case, so a member named Post
        /// becomes "POST".
        /// </summary>
        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref ISingleObjectTestMutable dstMutable)
        {
            // convert api http verb string to http verb enum
            dstMutable.HttpVerb = new HttpMethod(src.HttpMethodTypeId.ToString().ToUpperInvariant());

            // Reuses the same object through its authentication feature interface; the cast throws
            // InvalidCastException if the test type does not implement it.
            var dst = (IAuthenticationMethodTypeIdFeatureMutable)dstMutable;
            // Calls the static converter directly instead of through the mapper, so the scheme is
            // written into this object and no new feature instance is resolved.
            AuthenticationMethodTypeIdFeatureConverter.Convert(src, context, ref dst);
        }

        #endregion
    }
}
