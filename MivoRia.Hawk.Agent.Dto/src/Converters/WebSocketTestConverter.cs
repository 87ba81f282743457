/*
 * Assembles an IWebSocketTest from an ISyntheticNodeTest for AutoMapper, reusing the given
 * destination or resolving one from the Autofac scope.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using Autofac;
using AutoMapper;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class WebSocketTestConverter :
        ITypeConverter<ISyntheticNodeTest, IWebSocketTest>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        public WebSocketTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IWebSocketTest Convert(ISyntheticNodeTest src, IWebSocketTest dst, ResolutionContext context)
        {
            if (dst == null) dst = _globalScope.Resolve<IWebSocketTest>();

            // Resolving first means a null source still yields a non-null, unfilled instance.
            if (src == null) return dst;
            // Fails with InvalidCastException if the instance lacks IWebSocketTestMutable.
            var d = (IWebSocketTestMutable)dst;

            d.BandwidthThrottleSettings     = context.Mapper.Map(src.BandwidthThrottleSettings, d.BandwidthThrottleSettings);
            d.RequestPostDataFormatType     = src.RequestPostDataFormatType;
            // Test settings, webhook settings and test management are each mapped from the whole
            // source via context.Mapper, so nested conversions share this mapping's context;
            // throttle settings instead map into the destination's current object.
            d.Test                          = context.Mapper.Map<ITestSettings>(src);
            d.WebHookPublishSettings        = context.Mapper.Map<IWebHookPublishSettings>(src);
            d.TestManagement                = context.Mapper.Map<ITestManagement>(src);

            return dst;
        }

        #region private methods

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default(T);
            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);
        }

        #endregion
    }
}
