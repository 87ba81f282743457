/*
 * Maps the HTTP method stored in a metric dictionary to a WinHttpMethod value. The AutoMapper
 * entry point delegates to the dictionary-only overload, which WaterfallMetricConverter also calls
 * directly. A missing key, or a method outside the seven handled ones, yields Get.
 */
using AutoMapper;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class HttpMethodResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, WinHttpMethod>
    {
        #region Type Conversion
        /// <summary>
        /// Only sourceMember is used; the source, destination, incoming destinationMember and
        /// context arguments have no effect on the result.
        /// </summary>
        public WinHttpMethod Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, WinHttpMethod destinationMember, ResolutionContext context)
        {
            return Resolve(sourceMember);
        }

        public WinHttpMethod Resolve(IReadOnlyDictionary<string, object> sourceMember)
        {
            // Get is the default, so a method that matches none of the branches, such as PATCH,
            // maps to Get rather than failing.
            WinHttpMethod result = WinHttpMethod.Get;
            HttpMethod protocolHttpProtocolMethod;
            if (sourceMember.TryGetValue<HttpMethod>("common.results.waterfall.protocol.method", out protocolHttpProtocolMethod))
            {
                // The comparisons are made against the static HttpMethod instances one at a time,
                // and the first match sets the result.
                if (protocolHttpProtocolMethod == HttpMethod.Delete)
                    result = WinHttpMethod.Delete;
                else
                if (protocolHttpProtocolMethod == HttpMethod.Get)
                    result = WinHttpMethod.Get;
                else
                if (protocolHttpProtocolMethod == HttpMethod.Head)
                    result = WinHttpMethod.Head;
                else
                if (protocolHttpProtocolMethod == HttpMethod.Options)
                    result = WinHttpMethod.Options;
                else
                if (protocolHttpProtocolMethod == HttpMethod.Post)
                    result = WinHttpMethod.Post;
                else
                if (protocolHttpProtocolMethod == HttpMethod.Put)
                    result = WinHttpMethod.Put;
                else
                if (protocolHttpProtocolMethod == HttpMethod.Trace)
                    result = WinHttpMethod.Trace;
            }
            return result;
        }
        #endregion
    }
}
