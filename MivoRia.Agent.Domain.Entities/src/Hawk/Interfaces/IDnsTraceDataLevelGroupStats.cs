/*
 * Exposes a get-only view of one DNS trace group's stats: int millisecond timings, server address
 * strings, a ushort port, nested ping and trace-route objects, and lists of short and int ids.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceDataLevelGroupStats
    {
        int DnssecTimeMSec { get; }
        string ErrorMessage { get; }
        IReadOnlyList<short> InternetServicesUsed { get; }
        int LookupTimeMSec { get; }
        string NameServerId { get; }
        IPingData Ping { get; }
        /// <summary>
        /// Nullable, so a record can carry no return code at all.
        /// </summary>
        AvailableDnsTraceRCode? ReturnCode { get; }
        string ServerAddress { get; }
        string ServerAddressInput { get; }
        string ServerHostNameBind { get; }
        ushort ServerPort { get; }
        IReadOnlyList<int> StackMapServicesUsed { get; }
        ITraceRouteData TraceRoute { get; }
        byte Version { get; }
    }
}
