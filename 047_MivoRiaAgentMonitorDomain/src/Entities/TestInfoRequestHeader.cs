/*
 * Describes one request header for a test: a byte id, the header name, its value and a child host
 * pattern string. The full constructor assigns these unchanged; the parameterless one leaves the
 * strings null and the id zero.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoRequestHeader
    {
        public TestInfoRequestHeader ()
        {
        }
        
        public TestInfoRequestHeader (byte requestHeaderId, string headerName, string requestValue, string childHostPattern)
        {
            this.RequestHeaderId = requestHeaderId;
            this.HeaderName = headerName;
            this.RequestValue = requestValue;
            this.ChildHostPattern = childHostPattern;
        }
        
        public byte RequestHeaderId { get; set; }
        public string HeaderName { get; set; }
        public string RequestValue { get; set; }
        public string ChildHostPattern { get; set; }
    }
}
