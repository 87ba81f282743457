/*
 * Holds one HTTP header's name and value, an optional regular expression, and a header type that
 * defaults to HeaderType.New; the constructor stores its arguments without checking them.
 */
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    internal class HttpHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public Regex ChildRegex { get; set; }
        public HeaderType HeaderType { get; set; }

        public HttpHeader(string headerName, string headerValue, Regex childRegex = null, HeaderType headerType = HeaderType.New)
        {
            Name = headerName;
            Value = headerValue;
            ChildRegex = childRegex;
            HeaderType = headerType;
        }
    }
}
