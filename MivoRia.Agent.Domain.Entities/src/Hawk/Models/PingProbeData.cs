/*
 * Records what one probe of a ping returned, as a flat set of values written through
 * IPingProbeDataMutable and read through IPingProbeData; both interfaces forward to the same
 * public auto-properties, so a write through one is read back through the others.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
	using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

	/// <summary>
	/// Without a constructor, nullable fields and Mpls start as null and every number and enum at
	/// zero, and no setter checks what it receives.
	/// </summary>
	internal class PingProbeData :
		IPingProbeData,
		IPingProbeDataMutable
	{
		#region Instantiation
		#endregion


		#region Public Properties
		public AvailablePingProbeDestinationUnreachableCode DestinationUnreachableCode { get; set; }
		/// <summary>
		/// Dscp, Ecn and the three Quic counts are nullable so that null stays distinct from a real
		/// 0; as bytes they hold at most 255.
		/// </summary>
		public byte? Dscp { get; set; }
		public byte? Ecn { get; set; }
		/// <summary>
		/// A signed short, so at most 32767; nothing here ties it to a position in a group's
		/// ListProbeData or to the Index of a probe failure.
		/// </summary>
		public short Index { get; set; }
		public string Mpls { get; set; }
		public byte? QuicEcnCeCount { get; set; }
		public byte? QuicEct0Count { get; set; }
		public byte? QuicEct1Count { get; set; }
		/// <summary>
		/// A ushort caps the round trip at 65535, unlike the int entries of
		/// PingData.ListRoundTripTimes.
		/// </summary>
		public ushort RoundTripTimeMSec { get; set; }
		public ushort TcpFlagValue { get; set; }
		public byte Version { get; set; }

		AvailablePingProbeDestinationUnreachableCode IPingProbeData.DestinationUnreachableCode => this.DestinationUnreachableCode;
		AvailablePingProbeDestinationUnreachableCode IPingProbeDataMutable.DestinationUnreachableCode { get => this.DestinationUnreachableCode; set => this.DestinationUnreachableCode = value; }

		byte? IPingProbeData.Dscp => this.Dscp;
		byte? IPingProbeDataMutable.Dscp { get => this.Dscp; set => this.Dscp = value; }

		byte? IPingProbeData.Ecn => this.Ecn;
		byte? IPingProbeDataMutable.Ecn { get => this.Ecn; set => this.Ecn = value; }

		short IPingProbeData.Index => this.Index;
		short IPingProbeDataMutable.Index { get => this.Index; set => this.Index = value; }

		string IPingProbeData.Mpls => this.Mpls;
		string IPingProbeDataMutable.Mpls { get => this.Mpls; set => this.Mpls = value; }

		byte? IPingProbeData.QuicEcnCeCount => this.QuicEcnCeCount;
		byte? IPingProbeDataMutable.QuicEcnCeCount { get => this.QuicEcnCeCount; set => this.QuicEcnCeCount = value; }

		byte? IPingProbeData.QuicEct0Count => this.QuicEct0Count;
		byte? IPingProbeDataMutable.QuicEct0Count { get => this.QuicEct0Count; set => this.QuicEct0Count = value; }

		byte? IPingProbeData.QuicEct1Count => this.QuicEct1Count;
		byte? IPingProbeDataMutable.QuicEct1Count { get => this.QuicEct1Count; set => this.QuicEct1Count = value; }

		ushort IPingProbeData.RoundTripTimeMSec => this.RoundTripTimeMSec;
		ushort IPingProbeDataMutable.RoundTripTimeMSec { get => this.RoundTripTimeMSec; set => this.RoundTripTimeMSec = value; }

		ushort IPingProbeData.TcpFlagValue => this.TcpFlagValue;
		ushort IPingProbeDataMutable.TcpFlagValue { get => this.TcpFlagValue; set => this.TcpFlagValue = value; }

		byte IPingProbeData.Version => this.Version;
		byte IPingProbeDataMutable.Version { get => this.Version; set => this.Version = value; }
		#endregion
	}
}
