/*
 * Builds IWebHookPublishSettings from an ISyntheticNodeTest for AutoMapper, reusing the given
 * destination or resolving one from the Autofac scope. Real-time post URL, format fields, division
 * parent and test name are copied. The summary alert groups and request headers are mapped into
 * the destination's existing collections through the mapping context, and the private helper turns
 * the URL into a Uri.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using Autofac;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class WebHookPublishSettingsConverter :
        ITypeConverter<ISyntheticNodeTest, IWebHookPublishSettings>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        public WebHookPublishSettingsConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IWebHookPublishSettings Convert(ISyntheticNodeTest src, IWebHookPublishSettings dst, ResolutionContext context)
        {
            if (dst == null) dst = _globalScope.Resolve<IWebHookPublishSettings>();

            if (src == null) return dst;
            
            var d = (IWebHookPublishSettingsMutable)dst;

            // Null gives a null PostUrl; otherwise the Uri type converter parses the value and
            // throws on a value it cannot convert, which is not caught here.
            d.PostUrl                       = ConvertWithTypeConverter<Uri>(src.ApiPostUrlRealTime);
            d.PostUrlFormatType             = src.ApiPostUrlRealTimeFormatType;
            d.CustomizedFormatData          = src.CustomizedFormatData;

            // A throwing DivisionId constructor leaves the default DivisionId instead of failing
            // the mapping.
            try { d.DivisionParentId        = new DivisionId(src.DivisionParentId); }
            catch { d.DivisionParentId      = default(DivisionId); }

            d.DivisionParentType            = src.DivisionParentType;

            d.SummaryAlertGroupItems        = context.Mapper.Map(src.ListApiRealTimeSummaryAlertGroupItems,
                                                                 d.SummaryAlertGroupItems);

            d.SummaryRequestHeaders         = context.Mapper.Map(src.ListApiRealTimeSummaryRequestHeaders,
                                                                 d.SummaryRequestHeaders);

            d.TestName                      = src.TestName;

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
