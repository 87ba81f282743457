/*
 * Records one ping measurement toward a target. It holds the target address or host name, timing
 * values (span, timeout, round-trip list, continuous frequency), MTU and buffer size, and MPLS
 * label fields. It also holds network device details, location ids, a failure status, and an
 * optional IPingProbeContainer with per-probe detail. The read-only IPingData and the settable
 * IPingDataMutable share the same short keys member by member. The mutable side adds defaults and
 * cast-property names, with a default version of 13.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;
    using System.Net;
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IPingData
    {
        /// <summary>
        /// Both the IP address and the host name carry AddressPossiblyNull, so a consumer must
        /// handle either one being null.
        /// </summary>
        [FromSerialization(Name = "ip", SerializationFlags = RecordFieldSerializationFlags.IpAddress | RecordFieldSerializationFlags.AddressPossiblyNull)]
        IPAddress? AddressStructForSerialization { get; }

        /// <summary>
        /// AsnValues has no serialization attribute on either side and is a single string, unlike
        /// the uint list kept per probe group.
        /// </summary>
        string AsnValues { get; }

        [FromSerialization(Name = "apf")]
        ushort BottleneckMtu { get; }

        /// <summary>
        /// BufferSize is a short, so sizes above 32767 cannot be held; the settable side defaults
        /// it to 400.
        /// </summary>
        [FromSerialization(Name = "bs")]
        short BufferSize { get; }

        [FromSerialization(Name = "cit", CanOmitInIString = true)]
        int? CityId { get; }

        /// <summary>
        /// ContinuousFrequencyMSec and TimeoutMSec are ushort, so each tops out at 65535 ms, about
        /// 65.5 seconds. SpanMSec is an int and has no such cap.
        /// </summary>
        [FromSerialization(Name = "cf")]
        ushort ContinuousFrequencyMSec { get; }

        /// <summary>
        /// CountryId is a byte, so only ids 0 to 255 fit, while CityId is a nullable int.
        /// </summary>
        [FromSerialization(Name = "cou", CanOmitInIString = true)]
        byte CountryId { get; }

        [FromSerialization(Name = "fs")]
        AvailablePingErrorCode FailureStatus { get; }

        [FromSerialization(Name = "hst", SerializationFlags = RecordFieldSerializationFlags.HostNameDataContractMachineString | RecordFieldSerializationFlags.AddressPossiblyNull, CanOmitInIString = true)]
        string? HostNameForSerialization { get; }

        [FromSerialization(Name = "ifd", CanOmitInIString = true)]
        bool IsFromDebugOnFailure { get; }

        [FromSerialization(Name = "rts", CanOmitInIString = true)]
        IReadOnlyList<int>? ListRoundTripTimes { get; }

        [FromSerialization(Name = "pre", CanOmitInIString = true)]
        string? MatchedPrefix { get; }

        /// <summary>
        /// The MPLS members keep bottom-of-stack, label, quality of service and TTL as separate
        /// values, with MplsData as a free-form string beside them.
        /// </summary>
        [FromSerialization(Name = "mbs")]
        byte MplsBottomOfStack { get; }

        [FromSerialization(Name = "mpd", CanOmitInIString = true)]
        string? MplsData { get; }

        [FromSerialization(Name = "ml")]
        int? MplsLabel { get; }

        [FromSerialization(Name = "mq")]
        byte MplsQualityOfService { get; }

        [FromSerialization(Name = "mt")]
        byte MplsTtl { get; }

        /// <summary>
        /// NetworkDeviceId is a plain int whose settable twin defaults to -1, not 0.
        /// </summary>
        [FromSerialization(Name = "ndi", CanOmitInIString = true)]
        int NetworkDeviceId { get; }

        [FromSerialization(Name = "ndn", CanOmitInIString = true)]
        string? NetworkDeviceName { get; }

        [FromSerialization(Name = "ndt")]
        AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType { get; }

        /// <summary>
        /// PingType is nullable, and its settable twin declares no default.
        /// </summary>
        [FromSerialization(Name = "pts")]
        AvailableMonitorType? PingType { get; }

        [FromSerialization(Name = "pg", CanOmitInIString = true)]
        IPingProbeContainer? ProbeContainer { get; }

        [FromSerialization(Name = "sh")]
        int SpanMSec { get; }

        [FromSerialization(Name = "sta", CanOmitInIString = true)]
        short? StateId { get; }

        [FromSerialization(Name = "to")]
        ushort TimeoutMSec { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    /// <summary>
    /// Each key here matches its read-only twin member for member, so change a key on both sides
    /// together.
    /// </summary>
    public interface IPingDataMutable
    {
        [FromMutableSerialization(Name = "ip", SerializationFlags = RecordFieldSerializationFlags.IpAddress | RecordFieldSerializationFlags.AddressPossiblyNull)]
        IPAddress? AddressStructForSerialization { get; set; }

        string AsnValues { get; set; }

        [FromMutableSerialization(Name = "apf", Default = (ushort)0)]
        ushort BottleneckMtu { get; set; }

        [FromMutableSerialization(Name = "bs", Default = (short)400)]
        short BufferSize { get; set; }

        [FromMutableSerialization(Name = "cit", CanOmitInIString = true)]
        int? CityId { get; set; }

        [FromMutableSerialization(Name = "cf", Default = (ushort)0)]
        ushort ContinuousFrequencyMSec { get; set; }

        [FromMutableSerialization(Name = "cou", CanOmitInIString = true)]
        byte CountryId { get; set; }

        /// <summary>
        /// Defaults to NoError, so a new record reports no failure until one is set.
        /// FailureStatusCast is named as its cast property.
        /// </summary>
        [FromMutableSerialization(Name = "fs", Default = AvailablePingErrorCode.NoError, CastProperty = "FailureStatusCast")]
        AvailablePingErrorCode FailureStatus { get; set; }

        [FromMutableSerialization(Name = "hst", SerializationFlags = RecordFieldSerializationFlags.HostNameDataContractMachineString | RecordFieldSerializationFlags.AddressPossiblyNull, CanOmitInIString = true)]
        string? HostNameForSerialization { get; set; }

        [FromMutableSerialization(Name = "ifd", Default = false, CanOmitInIString = true)]
        bool IsFromDebugOnFailure { get; set; }

        [FromMutableSerialization(Name = "rts", CanOmitInIString = true)]
        IList<int>? ListRoundTripTimes { get; set; }

        [FromMutableSerialization(Name = "pre", CanOmitInIString = true)]
        string? MatchedPrefix { get; set; }

        [FromMutableSerialization(Name = "mbs", Default = (byte)0)]
        byte MplsBottomOfStack { get; set; }

        [FromMutableSerialization(Name = "mpd", CanOmitInIString = true)]
        string? MplsData { get; set; }

        [FromMutableSerialization(Name = "ml", CanOmitInIString = true)]
        int? MplsLabel { get; set; }

        [FromMutableSerialization(Name = "mq", Default = (byte)0)]
        byte MplsQualityOfService { get; set; }

        [FromMutableSerialization(Name = "mt", Default = (byte)0)]
        byte MplsTtl { get; set; }

        [FromMutableSerialization(Name = "ndi", Default = -1, CanOmitInIString = true)]
        int NetworkDeviceId { get; set; }

        [FromMutableSerialization(Name = "ndn", CanOmitInIString = true)]
        string? NetworkDeviceName { get; set; }

        /// <summary>
        /// Defaults to NotSpecified and names NetworkDeviceTypeCast as its cast property.
        /// </summary>
        [FromMutableSerialization(Name = "ndt", Default = AvailableGlimpseSonarNetworkDeviceType.NotSpecified, CastProperty = "NetworkDeviceTypeCast")]
        AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType { get; set; }

        [FromMutableSerialization(Name = "pts")]
        AvailableMonitorType? PingType { get; set; }

        /// <summary>
        /// Optional per-probe detail, which may be null, flagged CanOmitInIString.
        /// </summary>
        [FromMutableSerialization(Name = "pg", CanOmitInIString = true)]
        IPingProbeContainer? ProbeContainer { get; set; }

        [FromMutableSerialization(Name = "sh", Default = 0)]
        int SpanMSec { get; set; }

        [FromMutableSerialization(Name = "sta")]
        short? StateId { get; set; }

        [FromMutableSerialization(Name = "to", Default = (ushort)0)]
        ushort TimeoutMSec { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte) 13)]
        byte Version { get; set; }
    }
}
