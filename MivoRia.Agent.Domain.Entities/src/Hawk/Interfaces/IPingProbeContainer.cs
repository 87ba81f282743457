/*
 * Holds per-probe detail for a ping. A container holds failed probes ('fp') and probe groups
 * ('g'), and each group holds IPingProbeData entries. A probe entry records a round-trip time, TCP
 * flag value, DSCP and ECN bytes, QUIC ECN counters, MPLS text and a destination-unreachable code,
 * each with a short Index. Every list member is flagged CanOmitInIString. The settable lists are
 * also marked FromMutableSerializationAddMethodWithCollection.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IPingProbeContainer
    {
        [FromSerialization(Name = "fp", CanOmitInIString = true)]
        IReadOnlyList<IPingProbeFailureData> ListProbeFailures { get; }

        [FromSerialization(Name = "g", CanOmitInIString = true)]
        IReadOnlyList<IPingProbeGroupData> ListProbeGroups { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IPingProbeContainerMutable
    {
        [FromMutableSerialization(Name = "fp", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IPingProbeFailureData> ListProbeFailures { get; set; }

        [FromMutableSerialization(Name = "g", CanOmitInIString = true)]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IPingProbeGroupData> ListProbeGroups { get; set; }

        /// <summary>
        /// Unlike the read-only container's 'v', the settable Version has no attribute, so no key
        /// or default is declared for it here.
        /// </summary>
        byte Version { get; set; }
    }

    public interface IPingProbeData
    {
        [FromSerialization(Name = "dut", CanOmitInIString = true)]
        AvailablePingProbeDestinationUnreachableCode DestinationUnreachableCode { get; }

        [FromSerialization(Name = "dscp", CanOmitInIString = true)]
        byte? Dscp { get; }

        [FromSerialization(Name = "ecn", CanOmitInIString = true)]
        byte? Ecn { get; }

        /// <summary>
        /// Uses the same 'in' key and the same -1 default as IPingProbeFailureData.Index.
        /// </summary>
        [FromSerialization(Name = "in", CanOmitInIString = true)]
        short Index { get; }

        [FromSerialization(Name = "mpl", CanOmitInIString = true)]
        string? Mpls { get; }

        /// <summary>
        /// The QUIC counters are nullable bytes, so each holds 0 to 255 and null marks an absent
        /// value.
        /// </summary>
        [FromSerialization(Name = "qec", CanOmitInIString = true)]
        byte? QuicEcnCeCount { get; }

        [FromSerialization(Name = "qt0", CanOmitInIString = true)]
        byte? QuicEct0Count { get; }

        [FromSerialization(Name = "qt1", CanOmitInIString = true)]
        byte? QuicEct1Count { get; }

        /// <summary>
        /// ushort milliseconds, so one probe's round trip can be at most 65535 ms.
        /// </summary>
        [FromSerialization(Name = "tt", CanOmitInIString = true)]
        ushort RoundTripTimeMSec { get; }

        [FromSerialization(Name = "tcf", CanOmitInIString = true)]
        ushort TcpFlagValue { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IPingProbeDataMutable
    {
        /// <summary>
        /// Defaults to the enum's zero value through
        /// default(AvailablePingProbeDestinationUnreachableCode).
        /// </summary>
        [FromMutableSerialization(Name = "dut", Default = default(AvailablePingProbeDestinationUnreachableCode), CanOmitInIString = true)]
        AvailablePingProbeDestinationUnreachableCode DestinationUnreachableCode { get; set; }

        [FromMutableSerialization(Name = "dscp", CanOmitInIString = true)]
        byte? Dscp { get; set; }

        [FromMutableSerialization(Name = "ecn", CanOmitInIString = true)]
        byte? Ecn { get; set; }

        [FromMutableSerialization(Name = "in", Default = (short)-1, CanOmitInIString = true)]
        short Index { get; set; }

        [FromMutableSerialization(Name = "mpl", CanOmitInIString = true)]
        string? Mpls { get; set; }

        [FromMutableSerialization(Name = "qec", CanOmitInIString = true)]
        byte? QuicEcnCeCount { get; set; }

        [FromMutableSerialization(Name = "qt0", CanOmitInIString = true)]
        byte? QuicEct0Count { get; set; }
        
        [FromMutableSerialization(Name = "qt1", CanOmitInIString = true)]
        byte? QuicEct1Count { get; set; }

        [FromMutableSerialization(Name = "tt", CanOmitInIString = true)]
        ushort RoundTripTimeMSec { get; set; }

        [FromMutableSerialization(Name = "tcf", Default = (ushort)0, CanOmitInIString = true)]
        ushort TcpFlagValue { get; set; }

        /// <summary>
        /// As in the container, the settable Version carries no attribute, while the read-only twin
        /// uses 'v'.
        /// </summary>
        byte Version { get; set; }
    }
}
