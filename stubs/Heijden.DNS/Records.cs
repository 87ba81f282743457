// Replaces the Heijden.DNS types the agent uses (package not served): query types and classes, the
// transport choice and the response with its A and AAAA records.
using System.Net;

namespace Heijden.DNS
{
    public enum QType : ushort
    {
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        ANY = 255
    }

    public enum QClass : ushort
    {
        IN = 1,
        CH = 3,
        HS = 4,
        ANY = 255
    }

    public enum TransportType
    {
        Udp,
        Tcp
    }

    public class RecordA
    {
        public RecordA(IPAddress address) => Address = address;
        public IPAddress Address { get; }
        public override string ToString() => Address.ToString();
    }

    public class RecordAAAA
    {
        public RecordAAAA(IPAddress address) => Address = address;
        public IPAddress Address { get; }
        public override string ToString() => Address.ToString();
    }

    public class Response
    {
        /// <summary>Empty when the server answered; otherwise why no answer came (e.g. a timeout).</summary>
        public string Error { get; set; } = string.Empty;
        /// <summary>The server's response code, e.g. "NoError" or "NotExistentDomain".</summary>
        public string ResponseCode { get; set; } = string.Empty;
        public IPEndPoint Server { get; set; }
        public RecordA[] RecordsA { get; set; } = new RecordA[0];
        public RecordAAAA[] RecordsAAAA { get; set; } = new RecordAAAA[0];
    }
}
