/*
 * Assembles an IWebBrowserTest from an ISyntheticNodeTest for AutoMapper. Viewport and version
 * come straight from the source. Throttle settings map into the existing destination object. The
 * test settings, webhook settings and test management parts are each mapped from the whole source
 * through the same mapping context, so whatever conversion the mapper has for each of those types
 * runs as a nested step.
 */
using System;
using System.Drawing;
using AutoMapper;
using Autofac;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class WebBrowserTestConverter :
        ITypeConverter<ISyntheticNodeTest, IWebBrowserTest>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        public WebBrowserTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IWebBrowserTest Convert(ISyntheticNodeTest src, IWebBrowserTest dst, ResolutionContext context)
        {
            if (dst == null) dst = _globalScope.Resolve<IWebBrowserTest>();

            // A null source returns the fresh, unfilled instance.
            if (src == null) return dst;

            var d               = (IWebBrowserTestMutable)dst;

            d.MonitorVersion    = src.MonitorVersion;
            // Width and Height are narrowed to int by cast; for example 1280 and 720 give a
            // 1280×720 Size.
            d.ViewportSize      = new Size((int)src.Width, (int)src.Height);

            d.BandwidthThrottleSettings = context.Mapper.Map(src.BandwidthThrottleSettings, d.BandwidthThrottleSettings);
            d.RequestPostDataFormatType = src.RequestPostDataFormatType;
            d.Test                      = context.Mapper.Map<ITestSettings>(src);
            d.WebHookPublishSettings    = context.Mapper.Map<IWebHookPublishSettings>(src);
            d.TestManagement            = context.Mapper.Map<ITestManagement>(src);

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
