/*
 * Holds the result of one trace-route run as settable auto-properties, exposed through a read-only
 * ITraceRouteData view and a read/write ITraceRouteDataMutable view. Both views are explicit
 * interface implementations that forward to the same public properties, so one stored value backs
 * each member. Writes made through the mutable view are therefore visible at once through the
 * read-only view. Nothing is checked or computed here: references and lists stay null, numbers
 * stay zero and enumerations keep their zero value until a writer sets them.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class TraceRouteData : ITraceRouteData, ITraceRouteDataMutable
    {
        #region C'Tor

        /// <summary>
        /// Assigns nothing, so a new instance has TimestampUtc equal to DateTime.MinValue and null
        /// ping data until it is filled in.
        /// </summary>
        public TraceRouteData() { }

        #endregion

        #region Properties

        public System.Net.IPAddress Address { get; set; }

        /// <summary>
        /// DestinationPing and the items of ListPingReplyData share the IPingData type but are
        /// stored separately, and nothing here keeps them in step.
        /// </summary>
        public IPingData DestinationPing { get; set; }

        /// <summary>
        /// The nullable byte and number fields let a reader tell a value that was never set (null)
        /// from a real 0, which the non-nullable Version cannot do.
        /// </summary>
        public byte? DscpValue { get; set; }

        public byte? EcnValue { get; set; }

        public Enumerations.AvailableTraceRouteErrorCode ErrorCode { get; set; }

        public Enumerations.TraceRouteFallbackReason FallbackReason { get; set; }

        public Enumerations.TraceRouteFlags Flags { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// Null until assigned; the read-only view below casts this list and depends on its runtime
        /// type.
        /// </summary>
        public IList<IPingData> ListPingReplyData { get; set; }

        public ushort? MaxSegmentSize { get; set; }

        public int? PathMtu { get; set; }

        /// <summary>
        /// A plain int with no check, so negative values are stored as given.
        /// </summary>
        public int SpanMSec { get; set; }

        /// <summary>
        /// Only the name implies UTC: the setter keeps whatever DateTime value and Kind it is
        /// given.
        /// </summary>
        public DateTime TimestampUtc { get; set; }

        /// <summary>
        /// Nullable, so an unset type reads as null rather than the enum's zero value.
        /// </summary>
        public Enumerations.AvailableMonitorType? TraceRouteType { get; set; }

        public byte? TransportLayerEcnId { get; set; }

        public byte Version { get; set; }

        public byte? WindowScale { get; set; }

        #endregion

        #region ITraceRouteData

        System.Net.IPAddress ITraceRouteData.Address => Address;
        System.Net.IPAddress ITraceRouteDataMutable.Address
        {
            get => Address;
            set => Address = value;
        }

        IPingData ITraceRouteData.DestinationPing => DestinationPing;
        IPingData ITraceRouteDataMutable.DestinationPing
        {
            get => DestinationPing;
            set => DestinationPing = value;
        }

        byte? ITraceRouteData.DscpValue => DscpValue;
        byte? ITraceRouteDataMutable.DscpValue
        {
            get => DscpValue;
            set => DscpValue = value;
        }

        byte? ITraceRouteData.EcnValue => EcnValue;
        byte? ITraceRouteDataMutable.EcnValue
        {
            get => EcnValue;
            set => EcnValue = value;
        }

        Enumerations.AvailableTraceRouteErrorCode ITraceRouteData.ErrorCode => ErrorCode;
        Enumerations.AvailableTraceRouteErrorCode ITraceRouteDataMutable.ErrorCode
        {
            get => ErrorCode;
            set => ErrorCode = value;
        }

        Enumerations.TraceRouteFallbackReason ITraceRouteData.FallbackReason => FallbackReason;
        Enumerations.TraceRouteFallbackReason ITraceRouteDataMutable.FallbackReason
        {
            get => FallbackReason;
            set => FallbackReason = value;
        }

        Enumerations.TraceRouteFlags ITraceRouteData.Flags => Flags;
        Enumerations.TraceRouteFlags ITraceRouteDataMutable.Flags
        {
            get => Flags;
            set => Flags = value;
        }

        string ITraceRouteData.Host => Host;
        string ITraceRouteDataMutable.Host
        {
            get => Host;
            set => Host = value;
        }

        /// <summary>
        /// The explicit cast returns the same list object when it implements
        /// IReadOnlyList&lt;IPingData&gt;, as List&lt;T&gt; does, and returns null for a null list.
        /// Any other IList implementation makes this getter throw InvalidCastException.
        /// </summary>
        IReadOnlyList<IPingData> ITraceRouteData.ListPingReplyData => (IReadOnlyList<IPingData>)ListPingReplyData;
        /// <summary>
        /// Hands out the stored IList itself, so callers can append ping replies in place without
        /// reassigning the property.
        /// </summary>
        IList<IPingData> ITraceRouteDataMutable.ListPingReplyData
        {
            get => ListPingReplyData;
            set => ListPingReplyData = value;
        }

        ushort? ITraceRouteData.MaxSegmentSize => MaxSegmentSize;
        ushort? ITraceRouteDataMutable.MaxSegmentSize
        {
            get => MaxSegmentSize;
            set => MaxSegmentSize = value;
        }

        int? ITraceRouteData.PathMtu => PathMtu;
        int? ITraceRouteDataMutable.PathMtu
        {
            get => PathMtu;
            set => PathMtu = value;
        }

        int ITraceRouteData.SpanMSec => SpanMSec;
        int ITraceRouteDataMutable.SpanMSec
        {
            get => SpanMSec;
            set => SpanMSec = value;
        }

        DateTime ITraceRouteData.TimestampUtc => TimestampUtc;
        DateTime ITraceRouteDataMutable.TimestampUtc
        {
            get => TimestampUtc;
            set => TimestampUtc = value;
        }

        Enumerations.AvailableMonitorType? ITraceRouteData.TraceRouteType => TraceRouteType;
        Enumerations.AvailableMonitorType? ITraceRouteDataMutable.TraceRouteType
        {
            get => TraceRouteType;
            set => TraceRouteType = value;
        }

        byte? ITraceRouteData.TransportLayerEcnId => TransportLayerEcnId;
        byte? ITraceRouteDataMutable.TransportLayerEcnId
        {
            get => TransportLayerEcnId;
            set => TransportLayerEcnId = value;
        }

        /// <summary>
        /// Version is the only plain byte here, so an unset instance reads 0 rather than null.
        /// </summary>
        byte ITraceRouteData.Version => Version;
        byte ITraceRouteDataMutable.Version
        {
            get => Version;
            set => Version = value;
        }

        byte? ITraceRouteData.WindowScale => WindowScale;
        byte? ITraceRouteDataMutable.WindowScale
        {
            get => WindowScale;
            set => WindowScale = value;
        }

        #endregion
    }
}
