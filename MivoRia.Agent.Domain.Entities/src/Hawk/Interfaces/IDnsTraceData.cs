/*
 * Describes a DNS trace as a tree: a trace holds levels, each level holds groups, and each group
 * holds a response, statistics and answer items. A level's CNameDnsTrace points to a whole
 * IDnsTraceData, so the tree can nest through CNAME chains, and any walk over it must recurse
 * through that property. Groups and items also have settable counterparts for building the tree.
 */
using System.Net;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceData
    {
        byte Version { get; }
        IPAddress ClientSubnetAddress { get; }
        byte ClientSubnetMask { get; }
        int SpanMSec { get; }
        string Host { get; }
        AvailableDnsTraceErrorCode ErrorCode { get; }
        DateTime TimestampUtc { get; }
        IReadOnlyList<IDnsTraceDataLevel> ListLevels { get; }
        /// <summary>
        /// Flags is a DnsFlags bit set, so several markers, such as IsTcp and
        /// IsDnssecDataAvailable, can be on at once.
        /// </summary>
        DnsFlags Flags { get; }
        AvailableDnsTraceErrorCode DirectInnerResolveErrorCode { get; }
        ushort? DirectInnerResolveTimeMSec { get; }
    }

    public interface IDnsTraceDataLevel
    {
        byte Version { get; }
        /// <summary>
        /// Index is a byte, so a trace holds at most 256 distinct level indexes.
        /// </summary>
        byte Index { get; }
        AvailableDnsQueryType QueryType { get; }
        bool IsCached { get; }
        IReadOnlyList<IDnsTraceDataLevelGroup> ListGroups { get; }
        IDnsTraceData CNameDnsTrace { get; }
    }

    public interface IDnsTraceDataLevelGroup
    {
        byte Version { get; }
        IDnsTraceResponseData ResponseData { get; }
        IReadOnlyList<IDnsTraceDataLevelGroupStats> ListStats { get; }
        IReadOnlyList<IDnsTraceDataLevelGroupItem> ListItems { get; }
    }

    public interface IDnsTraceDataLevelGroupItem
    {
        byte Version { get; }

        string Name { get; }
        IPAddress Address { get; }
        /// <summary>
        /// TTL is unsigned, so it can never be negative.
        /// </summary>
        uint TTL { get; }
        string Info { get; }
        AvailableDnsTraceClass DnsClass { get; }
        AvailableDnsTraceType DnsType { get; }
        AvailableDnsTraceErrorCode InnerResolveErrorCode { get; }
        /// <summary>
        /// The resolve time is nullable, so a missing time stays distinct from 0 ms.
        /// </summary>
        ushort? InnerResolveTimeMSec { get; }
    }

    public interface IDnsTraceDataLevelGroupItemMutable
    {
        byte Version { get; set; }

        string Name { get; set; }
        IPAddress Address { get; set; }
        uint TTL { get; set; }
        string Info { get; set; }
        AvailableDnsTraceClass DnsClass { get; set; }
        AvailableDnsTraceType DnsType { get; set; }
        AvailableDnsTraceErrorCode InnerResolveErrorCode { get; set; }
        ushort? InnerResolveTimeMSec { get; set; }
    }
    
    public interface IDnsTraceDataLevelGroupMutable
    {
        byte Version { get; set; }
        IDnsTraceResponseData ResponseData { get; set; }
        IList<IDnsTraceDataLevelGroupStats> ListStats { get; set; }
        IList<IDnsTraceDataLevelGroupItem> ListItems { get; set; }
    }
}
