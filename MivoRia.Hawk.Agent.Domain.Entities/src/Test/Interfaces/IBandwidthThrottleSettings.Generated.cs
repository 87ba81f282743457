using System;
using ChangeDate = System.DateTime;
using DownloadBitsPerSec = System.Int32;
using Id = System.Int32;
using Latency = MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds;
using IFeederBandwidthThrottleSettings = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings;
using Name = System.String;
using UploadBitsPerSec = System.Int32;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	/// <summary>
	/// Represents the interface that defines the members available to ?
	/// </summary>


	// Comment: ExtendedAttributes = <<None>>

	[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings))]
	public interface IBandwidthThrottleSettings
	{
		/// <summary>
		/// Maps a feeder entity whose source property names differ in places: Latency reads from
		/// LatencyMSec and becomes a Milliseconds value rather than an int. Download and upload
		/// rates are ints, so the largest value is about 2.1 billion.
		/// </summary>
		[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings), PropertyName =	"ChangeDate")]
		ChangeDate ChangeDate { get; }

		/// <summary>
		/// Represents Indicates the download limit, in bits (Kbits) per second, to apply during the testing.
		/// </summary>
		[CpValueType("TBD Rate")]
		[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings), PropertyName =	"DownloadBitsPerSec")]
		DownloadBitsPerSec DownloadBitsPerSec { get; }

		/// <summary>
		/// Represents Unique identifier for the record.
		/// </summary>
		[CpValueType("TBD database id")]
		[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings), PropertyName =	"Id")]
		Id Id { get; }

		/// <summary>
		/// Represents Indicates, in milliseconds, to delay the round trip (out and back) between the agent and the ISP.
		/// </summary>
		[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings), PropertyName =	"LatencyMSec")]
		Latency Latency { get; }

		/// <summary>
		/// Represents Name assigned to the bandwidth profile. For example; Dial, M2M, DSL, Cable, LAN, Fiber, WiFi, or Offline
		/// </summary>
		[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings), PropertyName =	"Name")]
		Name Name { get; }

		/// <summary>
		/// Represents Indicates the upload limit, in bits (Kbits) per second, to apply during the testing.
		/// </summary>
		[CpValueType("TBD Rate")]
		[SourceEntityMapping(typeof(IFeederBandwidthThrottleSettings), PropertyName =	"UploadBitsPerSec")]
		UploadBitsPerSec UploadBitsPerSec { get; }
	}
}
