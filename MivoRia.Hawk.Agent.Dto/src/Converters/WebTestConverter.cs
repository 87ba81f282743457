/*
 * Assembles an IWebTest from an ISyntheticNodeTest for AutoMapper, with the same steps as the web
 * socket and web browser converters: reuse or resolve the destination, write through
 * IWebTestMutable, and fill each sub-part from the source.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test;
using Autofac;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFeederTests;
using MivoRia.Hawk.Agent.Domain.Entities.Test.ValueTypes;
using MivoRia.Hawk.Agent.Domain.ValueTypes;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class WebTestConverter :
        ITypeConverter<ISyntheticNodeTest, IWebTest>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion
        public WebTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IWebTest Convert(ISyntheticNodeTest src, IWebTest dst, ResolutionContext context)
        {
            if (dst == null) dst = _globalScope.Resolve<IWebTest>();

            // With a null source the resolved instance returns unfilled, so callers never receive
            // null.
            if (src == null) return dst;
            var d                           = (IWebTestMutable)dst;
            
            // Passing the current throttle settings as the mapping target lets AutoMapper fill
            // that object; the result is stored back.
            d.BandwidthThrottleSettings     = context.Mapper.Map(src.BandwidthThrottleSettings, d.BandwidthThrottleSettings);
            d.RequestPostDataFormatType     = src.RequestPostDataFormatType;
            // These three parts are mapped from the whole source rather than a sub-object, so each
            // destination type's own conversion picks the fields it needs.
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
