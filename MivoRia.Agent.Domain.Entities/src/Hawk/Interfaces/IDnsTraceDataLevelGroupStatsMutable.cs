/*
 * Mirrors the get-only DNS trace group stats interface member for member, adding setters and
 * swapping IReadOnlyList for IList so fields and lists can be replaced or edited in place.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceDataLevelGroupStatsMutable
    {
        int DnssecTimeMSec { get; set; }
        string ErrorMessage { get; set; }
        IList<short> InternetServicesUsed { get; set; }
        int LookupTimeMSec { get; set; }
        string NameServerId { get; set; }
        IPingData Ping { get; set; }
        AvailableDnsTraceRCode? ReturnCode { get; set; }
        string ServerAddress { get; set; }
        string ServerAddressInput { get; set; }
        string ServerHostNameBind { get; set; }
        /// <summary>
        /// A ushort, so the port is limited to 0–65535, the full TCP/UDP port range.
        /// </summary>
        ushort ServerPort { get; set; }
        IList<int> StackMapServicesUsed { get; set; }
        ITraceRouteData TraceRoute { get; set; }
        byte Version { get; set; }
    }
}
