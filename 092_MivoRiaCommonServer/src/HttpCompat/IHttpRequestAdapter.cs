/*
 * Abstracts an incoming HTTP request so server code can read the URL, body stream, client details,
 * headers, cookies and query parameters through one interface. Most scalar properties are also
 * settable.
 */
using System.Collections.Generic;
using System.IO;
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

        /// <summary>
        /// Header and query lookups return arrays because one name can carry several values.
        /// </summary>
        string[] GetHeaderValues(string headerName);
        void SetHeader(string headerName, string value);
        
        string[] GetQueryParameterValues(string parameterName);
        ICollection<string> GetQueryParameterKeys();
    }
}
