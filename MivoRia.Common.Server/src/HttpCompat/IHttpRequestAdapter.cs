/*
 * Exposes an HTTP request through one interface: URL, method, body stream, client addresses and
 * common headers as mostly settable properties, plus lookups for headers, query parameters and
 * cookies. Header and query lookups return arrays, so a name that repeats can yield several
 * values.
 */
using System.IO;
using System.Collections.Generic;

using Microsoft.Extensions.Primitives;

namespace MivoRia.Common.Server.HttpCompat
{
    public interface IHttpRequestAdapter
    {
        string AbsoluteUrl { get; set; }

        string RelativePath { get; }
        
        long ContentLength { get; set; }
        
        bool IsSecureConnection { get; set; }
        
        string ContentType { get; set; }

        string Referrer { get; set; }

        string RemoteIpAddress { get; set; }
        
        string UserAgent { get; set; }
        
        Stream InputStream { get; set; }

        string UserHostAddress { get; set; }
        
        string HttpMethod { get; set; }

        IDictionary<string, StringValues> Headers { get; }

        ICookieCollection Cookies { get; }

        string[] GetHeaderValues(string headerName);

        void SetHeader(string headerName, string value);

        string[] GetQueryParameterValues(string parameterName);

        ICollection<string> GetQueryParameterKeys();
    }
}
