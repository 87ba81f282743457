/*
 * One request header entry: an id, the header name, its value and a child host pattern string, all
 * stored exactly as passed.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoRequestHeader
    {
        public TestInfoRequestHeader()
        {
        }

        public TestInfoRequestHeader(Byte requestHeaderId, string headerName, string requestValue, string childHostPattern)
        {
            RequestHeaderId = requestHeaderId;
            HeaderName = headerName;
            RequestValue = requestValue;
            ChildHostPattern = childHostPattern;
        }

        public Byte RequestHeaderId { get; set; }
        public string HeaderName { get; set; }
        public string RequestValue { get; set; }
        /// <summary>
        /// Kept as a plain string; nothing here compiles or checks it as a pattern.
        /// </summary>
        public string ChildHostPattern { get; set; }
    }
}
