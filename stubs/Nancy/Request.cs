// Replaces Nancy.Request and Nancy.RequestHeaders: the parts of an HTTP request the modules read,
// filled by the Kestrel host (NancyHost) from ASP.NET Core's HttpRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nancy
{
    public class Request
    {
        public string Method { get; set; }
        /// <summary>Path below the host's base path, starting with "/".</summary>
        public string Path { get; set; }
        public RequestHeaders Headers { get; set; } = new RequestHeaders(null);
        public Stream Body { get; set; } = new MemoryStream();
        /// <summary>Fields of an application/x-www-form-urlencoded body.</summary>
        public dynamic Form { get; set; } = new DynamicDictionary();
        public dynamic Query { get; set; } = new DynamicDictionary();
        public string UserHostAddress { get; set; }
    }

    public class RequestHeaders
    {
        private readonly Dictionary<string, IEnumerable<string>> _headers;

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            _headers = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            if (headers != null)
                foreach (var h in headers) _headers[h.Key] = h.Value.ToList();
        }

        /// <summary>The values of a header, or an empty sequence when it is absent.</summary>
        public IEnumerable<string> this[string name] =>
            _headers.TryGetValue(name, out var values) ? values : Enumerable.Empty<string>();
    }
}
