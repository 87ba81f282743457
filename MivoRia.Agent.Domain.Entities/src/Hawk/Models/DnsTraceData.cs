/*
 * Records one DNS trace of a host: when it ran and how long it took, error codes for the overall
 * lookup and for a direct inner resolve, flags, an optional client subnet, and an ordered list of
 * per-level results. Each level can hold a nested trace for a CNAME, so a trace forms a tree of
 * these objects. Two explicit interface views forward to one set of auto-properties. The level
 * list reaches readers as an IReadOnlyList cast of the same object.
 */
using System;
using System.Collections.Generic;
using System.Net;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceData : IDnsTraceData, IDnsTraceDataMutable
    {
        #region Properties


        #region Interfaces Properties


        /// <summary>
        /// Null until set; it is paired with ClientSubnetMask, a byte, so the mask value ranges 0
        /// to 255 whatever address family is used.
        /// </summary>
        public IPAddress ClientSubnetAddress { get; set; }
        IPAddress IDnsTraceData.ClientSubnetAddress => ClientSubnetAddress;
        IPAddress IDnsTraceDataMutable.ClientSubnetAddress
        {
            get => ClientSubnetAddress;
            set => ClientSubnetAddress = value;
        }


        public byte ClientSubnetMask { get; set; }
        byte IDnsTraceData.ClientSubnetMask => ClientSubnetMask;
        byte IDnsTraceDataMutable.ClientSubnetMask
        {
            get => ClientSubnetMask;
            set => ClientSubnetMask = value;
        }


        public AvailableDnsTraceErrorCode DirectInnerResolveErrorCode { get; set; }
        AvailableDnsTraceErrorCode IDnsTraceData.DirectInnerResolveErrorCode => DirectInnerResolveErrorCode;
        AvailableDnsTraceErrorCode IDnsTraceDataMutable.DirectInnerResolveErrorCode
        {
            get => DirectInnerResolveErrorCode;
            set => DirectInnerResolveErrorCode = value;
        }


        /// <summary>
        /// A nullable ushort, so a set time is at most 65535 ms, about 65.5 seconds; null leaves
        /// the time unset and is distinct from 0.
        /// </summary>
        public ushort? DirectInnerResolveTimeMSec { get; set; }
        ushort? IDnsTraceData.DirectInnerResolveTimeMSec => DirectInnerResolveTimeMSec;
        ushort? IDnsTraceDataMutable.DirectInnerResolveTimeMSec
        {
            get => DirectInnerResolveTimeMSec;
            set => DirectInnerResolveTimeMSec = value;
        }


        /// <summary>
        /// A non-nullable enum, so when unset it reads as the enum's default, the value 0.
        /// </summary>
        public AvailableDnsTraceErrorCode ErrorCode { get; set; }
        AvailableDnsTraceErrorCode IDnsTraceData.ErrorCode => ErrorCode;
        AvailableDnsTraceErrorCode IDnsTraceDataMutable.ErrorCode
        {
            get => ErrorCode;
            set => ErrorCode = value;
        }


        public DnsFlags Flags { get; set; }
        DnsFlags IDnsTraceData.Flags => Flags;
        DnsFlags IDnsTraceDataMutable.Flags
        {
            get => Flags;
            set => Flags = value;
        }


        public string Host { get; set; }
        string IDnsTraceData.Host => Host;
        string IDnsTraceDataMutable.Host
        {
            get => Host;
            set => Host = value;
        }


        public IList<IDnsTraceDataLevel> ListLevels { get; set; }
        /// <summary>
        /// Same cast rule as the other list views: null passes through, a list lacking
        /// IReadOnlyList throws InvalidCastException, and readers share the writer's list.
        /// </summary>
        IReadOnlyList<IDnsTraceDataLevel> IDnsTraceData.ListLevels => (IReadOnlyList<IDnsTraceDataLevel>)ListLevels;
        IList<IDnsTraceDataLevel> IDnsTraceDataMutable.ListLevels
        {
            get => ListLevels;
            set => ListLevels = value;
        }


        public int SpanMSec { get; set; }
        int IDnsTraceData.SpanMSec => SpanMSec;
        int IDnsTraceDataMutable.SpanMSec
        {
            get => SpanMSec;
            set => SpanMSec = value;
        }


        public DateTime TimestampUtc { get; set; }
        DateTime IDnsTraceData.TimestampUtc => TimestampUtc;
        DateTime IDnsTraceDataMutable.TimestampUtc
        {
            get => TimestampUtc;
            set => TimestampUtc = value;
        }


        public byte Version { get; set; }
        byte IDnsTraceData.Version => Version;
        byte IDnsTraceDataMutable.Version
        {
            get => Version;
            set => Version = value;
        }


        #endregion


        #endregion
    }
}
