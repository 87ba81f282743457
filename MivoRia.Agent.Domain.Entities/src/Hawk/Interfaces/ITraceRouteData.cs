/*
 * Describes one trace route result: target host and address, a list of ping replies and a
 * destination ping, error code, fallback reason and flags, elapsed milliseconds, a timestamp, and
 * optional values such as DSCP, ECN, segment size, path MTU and window scale, in read-only and
 * settable forms.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface ITraceRouteData {
        IPAddress Address { get; }
        IPingData DestinationPing { get; }
        byte? DscpValue { get; }
        /// <summary>
        /// EcnValue is a nullable byte here but a nullable sbyte in ISyntheticNodeTest. C# converts
        /// between the two only with an explicit cast, which turns -1 into 255 in an unchecked
        /// context.
        /// </summary>
        byte? EcnValue { get; }
        Enumerations.AvailableTraceRouteErrorCode ErrorCode { get; }
        Enumerations.TraceRouteFallbackReason FallbackReason { get; }
        Enumerations.TraceRouteFlags Flags { get; }
        string Host { get; }
        IReadOnlyList<IPingData> ListPingReplyData { get; }
        ushort? MaxSegmentSize { get; }
        int? PathMtu { get; }
        int SpanMSec { get; }
        /// <summary>
        /// TimestampUtc is a plain DateTime, and the type does not force its Kind to UTC.
        /// </summary>
        DateTime TimestampUtc { get; }
        Enumerations.AvailableMonitorType? TraceRouteType { get; }
        byte? TransportLayerEcnId { get; }
        byte Version { get; }
        byte? WindowScale { get; }
    }

    public interface ITraceRouteDataMutable {
        IPAddress Address { get; set; }
        IPingData DestinationPing { get; set; }
        byte? DscpValue { get; set; }
        byte? EcnValue { get; set; }
        Enumerations.AvailableTraceRouteErrorCode ErrorCode { get; set; }
        Enumerations.TraceRouteFallbackReason FallbackReason { get; set; }
        Enumerations.TraceRouteFlags Flags { get; set; }
        string Host { get; set; }
        IList<IPingData> ListPingReplyData { get; set; }
        ushort? MaxSegmentSize { get; set; }
        int? PathMtu { get; set; }
        int SpanMSec { get; set; }
        DateTime TimestampUtc { get; set; }
        Enumerations.AvailableMonitorType? TraceRouteType { get; set; }
        byte? TransportLayerEcnId { get; set; }
        byte Version { get; set; }
        byte? WindowScale { get; set; }
    }
}
