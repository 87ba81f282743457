/*
 * Holds a whole settable DNS trace: the queried host, client subnet address and mask, two error
 * codes, flags, a total span and a UTC timestamp, plus the list of levels.
 */
using System.Collections.Generic;
using System.Net;
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceDataMutable
    {
        IPAddress ClientSubnetAddress { get; set; }
        byte ClientSubnetMask { get; set; }
        AvailableDnsTraceErrorCode DirectInnerResolveErrorCode { get; set; }
        /// <summary>
        /// Nullable, unlike the error code beside it, so the time can be absent while that error
        /// code still has a value.
        /// </summary>
        ushort? DirectInnerResolveTimeMSec { get; set; }
        AvailableDnsTraceErrorCode ErrorCode { get; set; }
        DnsFlags Flags { get; set; }
        string Host { get; set; }
        IList<IDnsTraceDataLevel> ListLevels { get; set; }
        int SpanMSec { get; set; }
        DateTime TimestampUtc { get; set; }
        byte Version { get; set; }
    }
}
