using System;
using ChangeDate = System.DateTime;
using DownloadBitsPerSec = System.Int32;
using Id = System.Int32;
using Latency = MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds;
using Name = System.String;
using UploadBitsPerSec = System.Int32;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	/// <summary>
	/// Represents the interface that defines the members available to ?
	/// </summary>


	// Comment: ExtendedAttributes = <<None>>

	public interface IBandwidthThrottleSettingsMutable
	{
		/// <summary>
		/// Setter counterpart of IBandwidthThrottleSettings; the LatencyMSec mapping lives only on
		/// the read-only interface. Latency is a Milliseconds value while both rates are ints, so a
		/// latency of 200 ms is not stored as the number 200 directly.
		/// </summary>
		ChangeDate ChangeDate { get; set; }

		/// <summary>
		/// Represents Indicates the download limit, in bits (Kbits) per second, to apply during the testing.
		/// </summary>
		[CpValueType("TBD Rate")]
		DownloadBitsPerSec DownloadBitsPerSec { get; set; }

		/// <summary>
		/// Represents Unique identifier for the record.
		/// </summary>
		[CpValueType("TBD database id")]
		Id Id { get; set; }

		/// <summary>
		/// Represents Indicates, in milliseconds, to delay the round trip (out and back) between the agent and the ISP.
		/// </summary>
		Latency Latency { get; set; }

		/// <summary>
		/// Represents Name assigned to the bandwidth profile. For example; Dial, M2M, DSL, Cable, LAN, Fiber, WiFi, or Offline
		/// </summary>
		Name Name { get; set; }

		/// <summary>
		/// Represents Indicates the upload limit, in bits (Kbits) per second, to apply during the testing.
		/// </summary>
		[CpValueType("TBD Rate")]
		UploadBitsPerSec UploadBitsPerSec { get; set; }
	}
}
