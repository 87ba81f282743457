/*
 * Holds one ping result as a flat record that is filled through IPingDataMutable and read through
 * IPingData. Each interface member is implemented explicitly and forwards to the matching public
 * auto-property, so all three views share one storage and a write through any of them is read back
 * by the others. Per-probe detail sits in ProbeContainer, whose lists hold IPingProbeFailureData
 * and IPingProbeGroupData items.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	using System.Net;
	using System.Collections.Generic;
	using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
	using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

	/// <summary>
	/// With no constructor, every property starts at its default: references and nullable values
	/// are null, numbers and enums are zero, and IsFromDebugOnFailure is false, so readers must
	/// allow for a null ListRoundTripTimes or ProbeContainer.
	/// </summary>
	internal class PingData :
		IPingData,
		IPingDataMutable
	{
		#region Instantiation
		#endregion


		#region Public Properties
		public IPAddress AddressStructForSerialization { get; set; }
		/// <summary>
		/// Kept as a single string, whereas a probe group keeps its values as a list of uint;
		/// nothing here converts between the two forms.
		/// </summary>
		public string AsnValues { get; set; }
		public ushort BottleneckMtu { get; set; }
		public short BufferSize { get; set; }
		/// <summary>
		/// Nullable here, unlike the int CityId on a probe group, so an unset value reads as null
		/// rather than 0; StateId follows the same split.
		/// </summary>
		public int? CityId { get; set; }
		/// <summary>
		/// As a ushort this and TimeoutMSec range from 0 through 65535, while SpanMSec is an int.
		/// </summary>
		public ushort ContinuousFrequencyMSec { get; set; }
		public byte CountryId { get; set; }
		public AvailablePingErrorCode FailureStatus { get; set; }
		public string HostNameForSerialization { get; set; }
		public bool IsFromDebugOnFailure { get; set; }
		public IList<int> ListRoundTripTimes { get; set; }
		public string MatchedPrefix { get; set; }
		public byte MplsBottomOfStack { get; set; }
		public string MplsData { get; set; }
		public int? MplsLabel { get; set; }
		public byte MplsQualityOfService { get; set; }
		public byte MplsTtl { get; set; }
		public int NetworkDeviceId { get; set; }
		public string NetworkDeviceName { get; set; }
		public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType { get; set; }
		public AvailableMonitorType? PingType { get; set; }
		/// <summary>
		/// Typed as the read-only IPingProbeContainer even on the mutable interface, so code that
		/// changes the container after assigning it must hold it through IPingProbeContainerMutable
		/// or the concrete type.
		/// </summary>
		public IPingProbeContainer ProbeContainer { get; set; }
		public int SpanMSec { get; set; }
		public short? StateId { get; set; }
		public ushort TimeoutMSec { get; set; }
		public byte Version { get; set; }

		IPAddress IPingData.AddressStructForSerialization => this.AddressStructForSerialization;
		IPAddress IPingDataMutable.AddressStructForSerialization { get => this.AddressStructForSerialization; set => this.AddressStructForSerialization = value; }

		string IPingData.AsnValues => this.AsnValues;
		string IPingDataMutable.AsnValues { get => this.AsnValues; set => this.AsnValues = value; }

		ushort IPingData.BottleneckMtu => this.BottleneckMtu;
		ushort IPingDataMutable.BottleneckMtu { get => this.BottleneckMtu; set => this.BottleneckMtu = value; }

		short IPingData.BufferSize => this.BufferSize;
		short IPingDataMutable.BufferSize { get => this.BufferSize; set => this.BufferSize = value; }

		int? IPingData.CityId => this.CityId;
		int? IPingDataMutable.CityId { get => this.CityId; set => this.CityId = value; }

		ushort IPingData.ContinuousFrequencyMSec => this.ContinuousFrequencyMSec;
		ushort IPingDataMutable.ContinuousFrequencyMSec { get => this.ContinuousFrequencyMSec; set => this.ContinuousFrequencyMSec = value; }

		byte IPingData.CountryId => this.CountryId;
		byte IPingDataMutable.CountryId { get => this.CountryId; set => this.CountryId = value; }

		AvailablePingErrorCode IPingData.FailureStatus => this.FailureStatus;
		AvailablePingErrorCode IPingDataMutable.FailureStatus { get => this.FailureStatus; set => this.FailureStatus = value; }

		string IPingData.HostNameForSerialization => this.HostNameForSerialization;
		string IPingDataMutable.HostNameForSerialization { get => this.HostNameForSerialization; set => this.HostNameForSerialization = value; }

		bool IPingData.IsFromDebugOnFailure => this.IsFromDebugOnFailure;
		bool IPingDataMutable.IsFromDebugOnFailure { get => this.IsFromDebugOnFailure; set => this.IsFromDebugOnFailure = value; }

		/// <summary>
		/// The cast does not copy: the read-only view is the very list stored in
		/// ListRoundTripTimes, so later edits made through IPingDataMutable show up in it. A null
		/// list comes back as null, and any list assigned must also implement
		/// IReadOnlyList&lt;int&gt;, as List&lt;int&gt; and int arrays do, or this read throws
		/// InvalidCastException.
		/// </summary>
		IReadOnlyList<int> IPingData.ListRoundTripTimes => (IReadOnlyList<int>)this.ListRoundTripTimes;
		IList<int> IPingDataMutable.ListRoundTripTimes { get => this.ListRoundTripTimes; set => this.ListRoundTripTimes = value; }

		string IPingData.MatchedPrefix => this.MatchedPrefix;
		string IPingDataMutable.MatchedPrefix { get => this.MatchedPrefix; set => this.MatchedPrefix = value; }

		byte IPingData.MplsBottomOfStack => this.MplsBottomOfStack;
		byte IPingDataMutable.MplsBottomOfStack { get => this.MplsBottomOfStack; set => this.MplsBottomOfStack = value; }

		string IPingData.MplsData => this.MplsData;
		string IPingDataMutable.MplsData { get => this.MplsData; set => this.MplsData = value; }

		/// <summary>
		/// The label is nullable while the other Mpls fields are plain bytes, so only the label can
		/// show that no value was set; every setter stores its value as given, with no range check.
		/// </summary>
		int? IPingData.MplsLabel => this.MplsLabel;
		int? IPingDataMutable.MplsLabel { get => this.MplsLabel; set => this.MplsLabel = value; }

		byte IPingData.MplsQualityOfService => this.MplsQualityOfService;
		byte IPingDataMutable.MplsQualityOfService { get => this.MplsQualityOfService; set => this.MplsQualityOfService = value; }

		byte IPingData.MplsTtl => this.MplsTtl;
		byte IPingDataMutable.MplsTtl { get => this.MplsTtl; set => this.MplsTtl = value; }

		int IPingData.NetworkDeviceId => this.NetworkDeviceId;
		int IPingDataMutable.NetworkDeviceId { get => this.NetworkDeviceId; set => this.NetworkDeviceId = value; }

		string IPingData.NetworkDeviceName => this.NetworkDeviceName;
		string IPingDataMutable.NetworkDeviceName { get => this.NetworkDeviceName; set => this.NetworkDeviceName = value; }

		AvailableGlimpseSonarNetworkDeviceType IPingData.NetworkDeviceType => this.NetworkDeviceType;
		AvailableGlimpseSonarNetworkDeviceType IPingDataMutable.NetworkDeviceType { get => this.NetworkDeviceType; set => this.NetworkDeviceType = value; }

		/// <summary>
		/// PingType is nullable and reads as null when unset, whereas FailureStatus and
		/// NetworkDeviceType fall back to their enum's zero value.
		/// </summary>
		AvailableMonitorType? IPingData.PingType => this.PingType;
		AvailableMonitorType? IPingDataMutable.PingType { get => this.PingType; set => this.PingType = value; }

		IPingProbeContainer IPingData.ProbeContainer => this.ProbeContainer;
		IPingProbeContainer IPingDataMutable.ProbeContainer { get => this.ProbeContainer; set => this.ProbeContainer = value; }

		int IPingData.SpanMSec => this.SpanMSec;
		int IPingDataMutable.SpanMSec { get => this.SpanMSec; set => this.SpanMSec = value; }

		short? IPingData.StateId => this.StateId;
		short? IPingDataMutable.StateId { get => this.StateId; set => this.StateId = value; }

		ushort IPingData.TimeoutMSec => this.TimeoutMSec;
		ushort IPingDataMutable.TimeoutMSec { get => this.TimeoutMSec; set => this.TimeoutMSec = value; }

		byte IPingData.Version => this.Version;
		byte IPingDataMutable.Version { get => this.Version; set => this.Version = value; }
		#endregion
	}
}
