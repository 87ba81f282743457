using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Raw trace route data
	/// </summary>
	public class SyntheticNodeTraceRouteRawData : BaseSyntheticNodeRawData, IAddressHostProperties, IEquatable<SyntheticNodeTraceRouteRawData>, IRandomize
	{

		private static readonly RandomizeParameter RandomizeVersionTraceRoute = new RandomizeParameter(RandomizeVersionTraceRouteKey, (long) CurrentVersionValueTraceRoute);
		private static readonly RandomizeParameter RandomizeCountHops = new RandomizeParameter(RandomizeCountHopsKey, 10, 20);
		private static readonly RandomizeParameter RandomizeDscpValue = new RandomizeParameter(RandomizeDscpValueKey, 0, 10);
		private static readonly RandomizeParameter RandomizeEcnValue = new RandomizeParameter(RandomizeEcnValueKey, 0, 4);
		private static readonly RandomizeParameter RandomizeHasLoops = new BooleanRandomizeParameter(RandomizeHasLoopsKey, 10);
		private static readonly RandomizeParameter RandomizeIsMtuReliable = new BooleanRandomizeParameter(RandomizeIsMtuReliableKey, 50);
		private static readonly RandomizeParameter RandomizeMaxSegmentSize = new RandomizeParameter(RandomizeMaxSegmentSizeKey, 1, 3000);
		private static readonly RandomizeParameter RandomizePathMtu = new RandomizeParameter(RandomizePathMtuKey, 1, 3000);
		private static readonly RandomizeParameter RandomizeTransportLayerEcnId = new RandomizeParameter(RandomizeTransportLayerEcnIdKey, 0, 7);

		/// <summary>
		/// Current version supported for this object
		/// </summary>
		public const byte CurrentVersionValueTraceRoute = 7;

		/// <summary>
		/// Class name string
		/// </summary>
		public const string ClassName = "SyntheticNodeTraceRouteRawData";

		public const string RandomizeVersionTraceRouteKey = ClassName + ".Version";
		public const string RandomizeCountHopsKey = ClassName + ".CountHops";
		public const string RandomizeDscpValueKey = ClassName + ".DscpValue";
		public const string RandomizeEcnValueKey = ClassName + ".EcnValue";
		public const string RandomizeHasLoopsKey = ClassName + ".HasLoops";
		public const string RandomizeIsMtuReliableKey = ClassName + ".IsMtuReliable";
		public const string RandomizeMaxSegmentSizeKey = ClassName + ".MaxSegmentSize";
		public const string RandomizePathMtuKey = ClassName + ".PathMtu";
		public const string RandomizeTransportLayerEcnIdKey = ClassName + ".TransportLayerEcnId";

		public const byte TransmissionBucketMin = 0;
		public const byte TransmissionBucketMid = 1;
		public const byte TransmissionBucketMax = 2;

		public const int MaxSegmentSizeHeaderSizeIpV4 = 40;
		public const int MaxSegmentSizeHeaderSizeIpV6 = 60;

		public const int MaxSegmentSizeLimitWhereBelowIsUndersizedIpV4 = 1380;
		public const int MaxSegmentSizeLimitWhereBelowIsUndersizedIpV6 = 1220;
		public const int TransmissionBucketLimit = 1500;

		private const string JsonKeyDscpValue = "Dscp";
		private const string JsonKeyEcnValue = "Ecn";
		private const string JsonKeyHasLoops = "HasLoops";
		private const string JsonKeyHops = "Hops";
		private const string JsonKeyIsMtuReliable = "IsMtuReliable";
		private const string JsonKeyJitter = "Jitter";
		private const string JsonKeyPathMtu = "PathMtu";
		private const string JsonKeyPingPacketLossPct = "PingPacketLossPct";
		private const string JsonKeyPingRoundTripTime = "PingRoundTripTime";
		private const string JsonKeyMaxSegmentSize = "MaxSegmentSize";
		private const string JsonKeyTransportLayerEcnId = "TransportLayerEcn";

		/// <summary>
		/// Hash Tables are more or less allocated in sizes of 10s of entries, so by starting with 11, we use exactly the same memory until we go over 10
		/// </summary>
		private const int DefaultUniqueCapacity = 11;

		private const char PathSeparator = '-';

		private byte _versionTraceRoute = CurrentVersionValueTraceRoute;
		private Dictionary<string, double> _dictionaryJsonXmlMetrics = null;
		private List<SyntheticNodeTraceRouteRawHopData> _listHopData = new List<SyntheticNodeTraceRouteRawHopData>(20);
		private byte? _countASNs = null;
		private byte? _countCities = null;
		private byte? _countCountries = null;
		private short? _countHopAddresses = null;
		private SyntheticNodePingRawData _destinationPing = null;

		/// <summary>
		/// Local version implementation
		/// </summary>
		public byte VersionTraceRoute
		{
			get { return _versionTraceRoute; }
			private set { _versionTraceRoute = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueTraceRoute); }
		}

		/// <summary>
		/// Jitter calculated from the destination ping data.<br />
		/// NULL - there was no ping
		/// </summary>
		public double? Jitter
		{
			get { return DestinationPing?.Jitter; }
		}

		/// <summary>
		/// Jitter read directly from the JSON
		/// </summary>
		private double? JitterJsonXml
		{
			get => GetFromJsonXmlDictionary(JsonKeyJitter);
		}

		/// <summary>
		/// List of hops as the node processed them
		/// </summary>
		public List<SyntheticNodeTraceRouteRawHopData> ListHopData
		{
			get { return _listHopData; }
			set
			{
				// A null assignment is ignored, so the list is never null.
				if (value != null) _listHopData = value;
			}
		}

		/// <summary>
		/// The number of unique ASNs in the list of hops
		/// </summary>
		public byte CountASNs
		{
			get
			{
				// The count is computed once and cached. ClearLocal resets it, but replacing or
				// editing ListHopData directly does not, so a cached value can describe an older
				// list. Only hops with a positive ASN are counted, and the result is capped at
				// 255.
				if (!_countASNs.HasValue)
				{
					UniqueIntMeasurement measurementCount = null;
					int asnValue;
					for (int index = 0, count = _listHopData.Count; index < count; index++)
					{
						asnValue = _listHopData[index].GetAsnValue();
						if (asnValue > 0)
						{
							if (measurementCount == null) measurementCount = new UniqueIntMeasurement(DefaultUniqueCapacity);
							measurementCount.Aggregate(asnValue);
						}
					}
					_countASNs = measurementCount == null ? (byte) 0 : (byte) Math.Min(byte.MaxValue, measurementCount.Counter);
				}
				return _countASNs.Value;
			}
		}

		/// <summary>
		/// The number of unique city id's in the list of hops
		/// </summary>
		public byte CountCities
		{
			get
			{
				// Cached like CountASNs. Only hops with a city id are counted, the result is
				// capped at 255, and it is 0 when no hop has one.
				if (!_countCities.HasValue)
				{
					UniqueIntMeasurement measurementCount = null;
					int? cityId;
					for (int index = 0, count = _listHopData.Count; index < count; index++)
					{
						cityId = _listHopData[index].CityId;
						if (cityId.HasValue)
						{
							if (measurementCount == null) measurementCount = new UniqueIntMeasurement(DefaultUniqueCapacity);
							measurementCount.Aggregate(cityId.Value);
						}
					}
					_countCities = measurementCount == null ? (byte) 0 : (byte) Math.Min(byte.MaxValue, measurementCount.Counter);
				}
				return _countCities.Value;
			}
		}

		/// <summary>
		/// The number of unique country id's in the list of hops
		/// </summary>
		public byte CountCountries
		{
			get
			{
				// Cached like CountASNs. Only country ids above 0 are counted, so 0 means no
				// country.
				if (!_countCountries.HasValue)
				{
					UniqueIntMeasurement measurementCount = null;
					int countryId;
					for (int index = 0, count = _listHopData.Count; index < count; index++)
					{
						countryId = _listHopData[index].CountryId;
						if (0 < countryId)
						{
							if (measurementCount == null) measurementCount = new UniqueIntMeasurement(DefaultUniqueCapacity);
							measurementCount.Aggregate(countryId);
						}
					}
					_countCountries = measurementCount == null ? (byte) 0 : (byte) Math.Min(byte.MaxValue, measurementCount.Counter);
				}
				return _countCountries.Value;
			}
		}

		/// <summary>
		/// Count of the hops processed
		/// </summary>
		public byte CountHops => (byte)(_listHopData.Count > 0 ? _listHopData.Count : 0);

		/// <summary>
		/// The number of unique hop IPv4/IPv6 addresses in the list of hops
		/// </summary>
		public short CountHopAddresses
		{
			get
			{
				// Cached like the other counts. Addresses are compared by their 64-bit hash and
				// counted only when present. The count is capped at short.MaxValue.
				if (!_countHopAddresses.HasValue)
				{
					UniqueLongMeasurement measurementCount = null;
					IPAddressStruct? addr;
					for (int index = 0, count = _listHopData.Count; index < count; index++)
					{
						addr = _listHopData[index].AddressStruct;
						if (addr.HasValue)
						{
							if (measurementCount == null) measurementCount = new UniqueLongMeasurement(DefaultUniqueCapacity);
							measurementCount.Aggregate(addr.Value.GetIPAddressAsHash64());
						}
					}
					_countHopAddresses = measurementCount == null ? (short) 0 : (short) Math.Min(short.MaxValue, measurementCount.Counter);
				}
				return _countHopAddresses.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Count of hops returned from the JSON/XML if available
		/// </summary>
		public byte CountHopsAny
		{
			get
			{
				byte? jsonXUmHops = CountHopsJsonXml;
				// The parsed JSON or XML hop count takes precedence. The count from the hop list
				// is used only when none was parsed.
				return jsonXUmHops ?? CountHops;
			}
		}

		/// <summary>
		/// Count of hops read from the JSON
		/// </summary>
		private byte? CountHopsJsonXml
		{
			get
			{
				byte? hops = null;
				{
					double? doubleHops = GetFromJsonXmlDictionary(JsonKeyHops);
					// The parsed value is truncated to a byte, matching the byte cast used when
					// the hop count is read.
					hops = doubleHops.HasValue ? (byte) doubleHops.GetValueOrDefault() : null;
				}
				return hops;
			}
		}

		/// <summary>
		/// DSCP value seen in the packet if known
		/// </summary>
		public byte? DscpValue { get; set; }

		/// <summary>
		/// ECN value seen in the packet if known
		/// </summary>
		public byte? EcnValue { get; set; }

		/// <summary>
		/// Final hop data record
		/// </summary>
		public SyntheticNodeTraceRouteRawHopData FinalHopData
		{
			get
			{
				return _listHopData.Count > 0 ? _listHopData[_listHopData.Count - 1] : null;
			}
		}

		/// <summary>
		/// Flag set when a loop is detected. Loops refer to the path where an IP address appears more than once at different positions in the path
		/// </summary>
		public bool HasLoops { get; set; }

		/// <summary>
		/// Flag set when the mtu returned is had valid conclusion in the node (packet would be discarded unset)
		/// </summary>
		public bool IsMtuReliable { get; set; }

		/// <summary>
		/// MSS size advertised in communication between node and destination
		/// </summary>
		public ushort? MaxSegmentSize { get; set; }

		/// <summary>
		/// Value representing the maximum size of the largest packet that will traverse the network between the source and destination without requiring to be fragmented along the way
		/// </summary>
		public int? PathMtu { get; set; }

		/// <summary>
		/// Retrieve the final packet loss as a double
		/// </summary>
		public double? PingPacketLossPctDouble
		{
			get
			{
				int hops = CountHops;
				return 0 < hops ? _listHopData[hops - 1].PacketLossPctNullable : null;
			}
		}

		/// <summary>
		/// Final packet loss read directly from the JSON or XML
		/// </summary>
		private double? PingPacketLossPctDoubleJsonXml
		{
			get => GetFromJsonXmlDictionary(JsonKeyPingPacketLossPct);
		}

		/// <summary>
		/// Retrieve the avg round trip time as a double if available. All round trip times must have been valid (not 255, 0) for this to return a value
		/// </summary>
		public double? PingRoundTripTimeMSecAvgDouble
		{
			get
			{
				int hops = CountHops;
				return 0 < hops ? _listHopData[hops - 1].RoundTripTimeMSecAvg : null;
			}
		}

		/// <summary>
		/// Final ping RTT read directly from the JSON or XML
		/// </summary>
		private double? PingRoundTripTimeMSecAvgDoubleJsonXml
		{
			get => GetFromJsonXmlDictionary(JsonKeyPingRoundTripTime);
		}

		/// <summary>
		/// Transport Layer Ecn Id (RFC3168)
		/// </summary>
		public byte? TransportLayerEcnId { get; set; }

		/// <summary>
		/// Hostname where the ping was sent
		/// </summary>
		public string HostName => null;

		/// <summary>
		/// Hash of the host name as returned by HashUtility.ComputeHashForString
		/// <br />
		/// NULL - the host name was not set
		/// </summary>
		public ulong? HostNameHashDJB2 => null;

		/// <summary>
		/// Flag set to true when the last record is reachable
		/// </summary>
		public override bool IsLastRecordReachable
		{
			get
			{
				var count = CountHops;
				return 0 < count && _listHopData[count - 1].IsHopReachable;
			}
		}

		/// <summary>
		/// See base class documentation
		/// </summary>
		public override byte JsonVersion
		{
			get { return 1; }
		}

		#region Report Query implementation

		/// <summary>
		/// Additional list of registered dimensions for report queries
		/// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				var list = new List<AvailableLightCustomReportNonDateKey>
							   {
								   AvailableLightCustomReportNonDateKey.HopMatchedPrefix,
								   AvailableLightCustomReportNonDateKey.DscpValue,
								   AvailableLightCustomReportNonDateKey.EcnValue,
								   AvailableLightCustomReportNonDateKey.IsMtuReliable,
								   AvailableLightCustomReportNonDateKey.IsMssOversized,
								   AvailableLightCustomReportNonDateKey.IsMssUndersized,
								   AvailableLightCustomReportNonDateKey.PathMtuIndex,
								   AvailableLightCustomReportNonDateKey.Path,
								   AvailableLightCustomReportNonDateKey.PathAsn,
								   AvailableLightCustomReportNonDateKey.TransportLayerEcnId
							   };
				list.AddRange(base.RegisteredDimensions);
				return list;
			}
		}

		/// <summary>
		/// Additional list of registered metrics for report queries
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				var list = new List<AvailablePartitionTestReportMetricType>
							   {
								   AvailablePartitionTestReportMetricType.HopsNumber,
								   AvailablePartitionTestReportMetricType.MaxSegmentSize,
								   AvailablePartitionTestReportMetricType.HasLoops,
								   AvailablePartitionTestReportMetricType.PathMtu,
								   AvailablePartitionTestReportMetricType.PacketLossPercentage,
								   AvailablePartitionTestReportMetricType.PingPacketLoss,
								   AvailablePartitionTestReportMetricType.PingTimeMSec,
								   AvailablePartitionTestReportMetricType.HopsAsnCount,
								   AvailablePartitionTestReportMetricType.HopsCityCount,
								   AvailablePartitionTestReportMetricType.HopsCountryCount,
								   AvailablePartitionTestReportMetricType.HopsAddressCount
							   };
				list.AddRange(base.RegisteredMetrics);
				return list;
			}
		}

		/// <summary>
		/// Total page load time read
		/// </summary>
		public override int TotalPageLoadTimeMSec
		{
			get
			{
				int hops = _listHopData.Count;
				return 0 < hops ? _listHopData[hops - 1].SpanMSec : TotalTimeMSec;
			}
		}

		/// <summary>
		/// Trace route path<br />
		/// Like: 1.1.1.1-2.2.2.2-3.3.3.3(2)-5.5.5.5
		/// </summary>
		public string Path => GetTraceRoutePath(AvailableLightCustomReportNonDateKey.HopIpAddress, _listHopData);

		/// <summary>
		/// Trace route path showing the ASN of each hop if available<br />
		/// Like: 100(5)-100(22)-200(23)
		/// </summary>
		public string PathASN => GetTraceRoutePath(AvailableLightCustomReportNonDateKey.HopAsn, _listHopData, doMaxMindLookupForAsn: true);

		/// <summary>
		/// Value that represents the range of the path mtu
		/// </summary>
		public int? PathMtuIndex
		{
			get
			{
				var transmissionBucket = GetTransmissionBucket(PathMtu);
				return transmissionBucket;
			}
		}

		/// <summary>
		/// NULL if the MSS value is null<br />
		/// TRUE if the MSS value is bigger than the path MTU-header size
		/// FALSE otherwise
		/// </summary>
		public bool? IsMssOversized
		{
			get
			{
				return GetIsMaxSegmentSizeOversized(MaxSegmentSize, PathMtu, AddressStruct?.IsIPv4);
			}
		}

		/// <summary>
		/// NULL if the MSS value is null<br />
		/// TRUE if the MSS value is smaller than 1380 bytes
		/// FALSE otherwise
		/// </summary>
		public bool? IsMssUndersized
		{
			get
			{
				return GetIsMaxSegmentSizeUndersized(MaxSegmentSize, AddressStruct?.IsIPv4);
			}
		}

		#endregion

		public SyntheticNodePingRawData DestinationPing
		{
			get { return _destinationPing; }
			set { _destinationPing = value; }
		}

		#region Public methods

		/// <summary>
		/// Default constructor
		/// </summary>
		public SyntheticNodeTraceRouteRawData()
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="copyFrom"></param>
		public SyntheticNodeTraceRouteRawData(SyntheticNodeTraceRouteRawData copyFrom)
			: base(copyFrom)
		{
			_versionTraceRoute = copyFrom._versionTraceRoute;
			// The hops are deep copied through the hop copy constructor. The cached counts, the
			// parsed metrics and DestinationPing are not copied, so the copy recomputes its
			// counts.
			for (byte index = copyFrom.CountHops, childIndex = 0; childIndex < index; childIndex++)
			{
				_listHopData.Add(new SyntheticNodeTraceRouteRawHopData(copyFrom._listHopData[childIndex]));
			}
			MaxSegmentSize = copyFrom.MaxSegmentSize;
			PathMtu = copyFrom.PathMtu;
			IsMtuReliable = copyFrom.IsMtuReliable;
			HasLoops = copyFrom.HasLoops;
			DscpValue = copyFrom.DscpValue;
			EcnValue = copyFrom.EcnValue;
			TransportLayerEcnId = copyFrom.TransportLayerEcnId;
		}

		/// <summary>
		/// Local version implementation
		/// </summary>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			var dictionary = BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
			return RandomizeUtility.GetVersionParameters(version, dictionary, CurrentVersionValueTraceRoute, RandomizeVersionTraceRouteKey);
		}

		/// <summary>
		/// Check if the path mtu implies that the MSS is too big
		/// </summary>
		/// <param name="maxSegmentSize"></param>
		/// <param name="pathMtu"></param>
		/// <param name="isIPv4">true - the calculation is for an ipv4 packet<br/>false - ipv6 packet</param>
		/// <returns></returns>
		public static bool GetIsMaxSegmentSizeOversized(ushort? maxSegmentSize, int? pathMtu, bool? isIPv4)
		{
			var returnValue = false;
			// The result is false unless MSS, path MTU and address family are all known. For
			// example, with IPv4 and a path MTU of 1500, the limit is 1500 - 40 = 1460, so an MSS
			// of 1461 counts as oversized.
			if (maxSegmentSize.HasValue && pathMtu.HasValue && isIPv4.HasValue)
				returnValue = maxSegmentSize.Value > pathMtu.Value - (isIPv4.Value ? MaxSegmentSizeHeaderSizeIpV4 : MaxSegmentSizeHeaderSizeIpV6);
			return returnValue;
		}

		/// <summary>
		/// Check if the MSS value is too small
		/// </summary>
		/// <param name="maxSegmentSize"></param>
		/// <param name="isIPv4">true - the calculation is for an ipv4 packet<br/>false - ipv6 packet</param>
		/// <returns></returns>
		public static bool GetIsMaxSegmentSizeUndersized(ushort? maxSegmentSize, bool? isIPv4)
		{
			var returnValue = false;
			// The result is false when either the MSS or the address family is unknown. For
			// example, an IPv4 MSS of 1379 is undersized because it is below 1380, while an IPv6
			// MSS of 1220 is not because the IPv6 limit is 1220.
			if (maxSegmentSize.HasValue && isIPv4.HasValue)
				returnValue = maxSegmentSize.Value < (isIPv4.Value ? MaxSegmentSizeLimitWhereBelowIsUndersizedIpV4 : MaxSegmentSizeLimitWhereBelowIsUndersizedIpV6);
			return returnValue;
		}

		/// <summary>
		/// Translates a value into a unique index which contains transmission range.<br />
		/// Definition: If this value is null, it returns null<br />
		/// Definition: If this value is smaller than 1500 returns TransmissionBucketMin<br />
		/// Definition: If this value is equal to 1500 returns TransmissionBucketMid<br />
		/// Definition: If this value is larger than 1500 returns TransmissionBucketMax
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static byte? GetTransmissionBucket(long? value)
		{
			if (!value.HasValue) return null;
			// For example, 1499 maps to bucket 0, 1500 to bucket 1 and 9000 to bucket 2.
			if (value < TransmissionBucketLimit)
				return TransmissionBucketMin;
			if (value == TransmissionBucketLimit)
				return TransmissionBucketMid;
			return TransmissionBucketMax;
		}

		/// <summary>
		/// Method that get the trace route path by dimension
		/// </summary>
		/// <param name="dimensionType"></param>
		/// <param name="listHops"></param>
		/// <param name="utcNow"></param>
		/// <param name="doMaxMindLookupForAsn"></param>
		/// <returns></returns>
		public static string GetTraceRoutePath(AvailableLightCustomReportNonDateKey dimensionType, List<SyntheticNodeTraceRouteRawHopData> listHops, DateTime? utcNow = null, bool doMaxMindLookupForAsn = false)
		{
			StringBuilder builder = new StringBuilder();

			int count = listHops.Count;
			int repeatedCount = 0;
			int pathCount = 0;
			string previousValue = null;
			string retrievedValue;

			// Hops without an address are counted and written as "(n)" after the next differing
			// value, and consecutive equal values collapse into one entry. For example, A,
			// timeout, timeout, B gives "A(2)-B". Timeouts at the end, or before a value equal to
			// the previous one, are never written.
			for (int index = 0; index < count; index++)
			{
				SyntheticNodeTraceRouteRawHopData hop = listHops[index];
				if (hop.AddressStruct.HasValue)
				{
					retrievedValue = GetTraceRoutePathValue(dimensionType, hop, utcNow, doMaxMindLookupForAsn);
					if (!string.Equals(retrievedValue, previousValue))
					{
						if (0 < repeatedCount)
						{
							// The string is already interpolated, so AppendFormat receives it as a
							// format string. It works only while the text holds no braces.
							builder.AppendFormat($"({repeatedCount})");
							repeatedCount = 0;
						}

						if (0 < pathCount++)
							builder.Append(PathSeparator);

						builder.Append(retrievedValue);
						previousValue = retrievedValue;
					}
				}
				else
				{
					// Timeout
					repeatedCount++;
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Method that updates the ping reference data with local data
		/// </summary>
		/// <param name="addr"></param>
		/// <param name="utcNow"></param>
		/// <returns></returns>
		private static FeederGeographyIpRange GetMaxMindRecord(IPAddressStruct addr, DateTime? utcNow = null)
		{
			FeederGeographyIpRange rv = null;
			if (!SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addr))
			{
				// If the address is not private - try and retrieve the MaxMind Data
				rv = FeederGeographyIpRangeJob.Instance?.Find(addr, utcNow ?? DateTime.UtcNow, true);
			}
			return rv;
		}

		private static int GetGeoIPValue(IPAddressStruct addr, AvailableLightCustomReportNonDateKey dimensionKey, DateTime? utcNow = null, int? clientId = null, int? divisionId = null)
		{
			// Private addresses skip the geo lookup, and every dimension returns 0 for them.
			if (SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addr)) return 0;
			
			int returnValue = 0;
			int locationCityId = 0;
			short stateId = 0;
			byte locationCountryId = 0;
			int asnValue = 0;

			PingData.AssignGeoIpValues(AvailableGeoIpLookupOptions.None, addr, clientId, divisionId, false, ref locationCityId, ref stateId, ref locationCountryId, ref asnValue, utcNow);

			switch (dimensionKey)
			{
				case AvailableLightCustomReportNonDateKey.HopAsn:
					returnValue = asnValue;
					break;
				case AvailableLightCustomReportNonDateKey.HopCity:
					returnValue = locationCityId;
					break;
				case AvailableLightCustomReportNonDateKey.HopCountryContinent:
					// A country id of 0 means unknown and maps to continent 0 without a lookup.
					returnValue = locationCountryId == 0 ? 0 : FeederCountryJob.Instance?[locationCountryId]?.ContinentId ?? 0;
					break;
				case AvailableLightCustomReportNonDateKey.HopCountry:
					returnValue = locationCountryId;
					break;
				case AvailableLightCustomReportNonDateKey.HopCityState:
					returnValue = stateId;
					break;
			}

			return returnValue;
		}

		/// <summary>
		/// Method that get the trace route path by dimension
		/// </summary>
		/// <param name="dimensionType"></param>
		/// <param name="ping"></param>
		/// <param name="utcNow"></param>
		/// <param name="doMaxMindLookup"></param>
		/// <param name="clientId"></param>
		/// <param name="divisionId"></param>
		/// <returns></returns>
		public static string GetTraceRoutePathValue(AvailableLightCustomReportNonDateKey dimensionType, IPingProperties ping, DateTime? utcNow = null, bool doMaxMindLookup = false, int? clientId = null, int? divisionId = null)
		{
			string returnValue = string.Empty;
			// Only the IP address dimension uses the raw hop address. Every other dimension uses
			// the first non-private prioritized address, and an empty string is returned when that
			// is absent.
			var extraAddr = dimensionType == AvailableLightCustomReportNonDateKey.HopIpAddress ? ping.AddressStruct : ping.AddressStructFirstNonPrivateNetworkPrioritized;
			if (extraAddr == null) return returnValue;

			switch (dimensionType)
			{

				case AvailableLightCustomReportNonDateKey.HopIpAddress:
				case AvailableLightCustomReportNonDateKey.PathEm:
					returnValue = extraAddr.Value.ToString();
					break;

				case AvailableLightCustomReportNonDateKey.HopAsn:
					// ASN
					var asnValue = ping.AsnValue;
					if (asnValue.HasValue)
					{
						// An ASN reported on a private address is forced to 0. A MaxMind lookup is
						// done only when no ASN was reported at all.
						if (asnValue.Value != 0 && extraAddr is { } addr && SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addr))
						{
							// Private addresses will not return ASNs
							asnValue = 0;
						}
					}
					else if (doMaxMindLookup)
					{
						// Search the maxmind database for this entry
						var entry = GetMaxMindRecord(extraAddr.Value, utcNow);
						asnValue = entry?.Asn;
					}
					returnValue = (asnValue ?? 0).ToString();
					break;
				case AvailableLightCustomReportNonDateKey.HopCity:
					var cityId = ping.CityId;
					// A lookup result of 0 still counts as "found", so the value becomes "0"
					// rather than staying null.
					if (cityId == null && doMaxMindLookup)
						cityId = GetGeoIPValue(extraAddr.Value, dimensionType, utcNow, clientId, divisionId);
					returnValue = (cityId ?? 0).ToString();
					break;
				case AvailableLightCustomReportNonDateKey.HopCountry:
					// CountryId
					byte locationCountryId = ping.CountryId;
					if (locationCountryId == 0 && doMaxMindLookup)
						locationCountryId = (byte)GetGeoIPValue(extraAddr.Value, dimensionType, utcNow, clientId, divisionId);
					returnValue = locationCountryId.ToString();
					break;
				case AvailableLightCustomReportNonDateKey.HopCityState:
					short? stateId = ping.StateId;
					if (stateId == null && doMaxMindLookup)
						stateId = (short)GetGeoIPValue(extraAddr.Value, dimensionType, utcNow, clientId, divisionId);
					returnValue = (stateId ?? 0).ToString();
					break;
				case AvailableLightCustomReportNonDateKey.HopNetworkDevice:
					returnValue = ping.NetworkDeviceId.ToString();
					break;
				case AvailableLightCustomReportNonDateKey.HopNetworkDeviceName:
					returnValue = ping.NetworkDeviceName;
					if (returnValue == null)
					{
						var networkDeviceId = ping.NetworkDeviceId;
						returnValue = (0 < networkDeviceId ? FeederGlimpseSonarNetworkDeviceJob.Instance?[networkDeviceId]?.Name : null) ?? string.Empty;
					}
					break;
				case AvailableLightCustomReportNonDateKey.HopNetworkDeviceType:
					returnValue = ((byte)ping.NetworkDeviceType).ToString();
					break;
			}

			return returnValue;
		}

		private static bool EqualsRounded(double? v1, double? v2, int nrDecimalsToRound = 3)
		{
			if (!v1.HasValue || !v2.HasValue)
			{
				return v1 == v2;
			}
			return Math.Round(v1.Value, nrDecimalsToRound) == Math.Round(v2.Value, nrDecimalsToRound);
		}

		#endregion

		#region BaseObjectDataIO implementation

		/// <summary>
		/// Local version implementation
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			return new SyntheticNodeTraceRouteRawData(this);
		}

		/// <summary>
		/// Write data implementation
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			// VersionTraceRoute
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionTraceRoute, CurrentVersionValueTraceRoute));
			// Each nested level adds only the fields introduced at that version, so the byte order
			// is fixed: hops, then MSS and path MTU, then IsMtuReliable, HasLoops, DSCP and ECN,
			// and last the transport layer ECN id. The read method must mirror this nesting
			// exactly. A new field belongs in a new innermost block guarded by the next version
			// number.
			if (_versionTraceRoute > 1)
			{
				BinaryFileUtility.WriteCollection1(writer, _listHopData);
				if (_versionTraceRoute > 2)
				{
					BinaryFileUtility.WriteNullable(writer, MaxSegmentSize);
					BinaryFileUtility.WriteNullable(writer, PathMtu);
					if (_versionTraceRoute > 3)
					{
						writer.Write(IsMtuReliable);
						if (_versionTraceRoute > 4)
						{
							writer.Write(HasLoops);
							if (_versionTraceRoute > 5)
							{
								BinaryFileUtility.WriteNullable(writer, DscpValue);
								BinaryFileUtility.WriteNullable(writer, EcnValue);
								if (_versionTraceRoute > 6)
								{
									BinaryFileUtility.WriteNullable(writer, TransportLayerEcnId);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Read data implementation
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// VersionTraceRoute
			_versionTraceRoute = reader.ReadByte();
			// Reset every local field before the version-gated reads, so that fields absent from
			// an older record read as null, false or empty rather than keeping values from an
			// earlier read or use of this object. This also drops the cached unique counts, which
			// would otherwise describe the previous hop list.
			ClearLocal();
			// The nesting must match the write method level for level. For example, a version 4
			// record carries hops, MSS, path MTU and IsMtuReliable, but not HasLoops, DSCP, ECN or
			// the transport layer ECN id.
			if (_versionTraceRoute > 1)
			{
				BinaryFileUtility.ReadList1(reader, ref _listHopData);
				if (_versionTraceRoute > 2)
				{
					ushort? maxSegmentSize;
					BinaryFileUtility.ReadNullable(reader, out maxSegmentSize);
					MaxSegmentSize = maxSegmentSize;
					int? pathMtu;
					BinaryFileUtility.ReadNullable(reader, out pathMtu);
					PathMtu = pathMtu;
					if (_versionTraceRoute > 3)
					{
						IsMtuReliable = reader.ReadBoolean();
						if (_versionTraceRoute > 4)
						{
							HasLoops = reader.ReadBoolean();
							if (_versionTraceRoute > 5)
							{
								byte? dscpValue;
								BinaryFileUtility.ReadNullable(reader, out dscpValue);
								DscpValue = dscpValue;
								// The dscpValue local is reused as the out target for the ECN
								// value, so this read must stay after DscpValue has been assigned
								// from it.
								BinaryFileUtility.ReadNullable(reader, out dscpValue);
								EcnValue = dscpValue;
								if (_versionTraceRoute > 6)
								{
									BinaryFileUtility.ReadNullable(reader, out dscpValue);
									TransportLayerEcnId = dscpValue;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Write data implementation
		/// </summary>
		/// <param name="dictionary">Dictionary used for writing</param>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			// Write base level data
			base.Write(dictionary);

			if (DscpValue.HasValue) dictionary[JsonKeyDscpValue] = new JsonObject(DscpValue.Value);
			if (EcnValue.HasValue) dictionary[JsonKeyEcnValue] = new JsonObject(EcnValue.Value);
			// Boolean flags are written as 1 only when they are true. A missing key is read back
			// as false, so false is never written.
			if (HasLoops) dictionary[JsonKeyHasLoops] = new JsonObject(1);
			var hops = CountHops;
			dictionary[JsonKeyHops] = new JsonObject(CountHops);
			if (IsMtuReliable) dictionary[JsonKeyIsMtuReliable] = new JsonObject(1);
			var jitter = Jitter;
			// Jitter comes from the destination ping and is absent when there was no ping.
			if (jitter.HasValue) dictionary[JsonKeyJitter] = new JsonObject(Jitter);
			if (MaxSegmentSize.HasValue) dictionary[JsonKeyMaxSegmentSize] = new JsonObject(MaxSegmentSize.Value);
			if (PathMtu.HasValue) dictionary[JsonKeyPathMtu] = new JsonObject(PathMtu.Value);
			// Loss and RTT are taken from the final hop. Read stores them only as parsed metrics,
			// not as hop data.
			if (0 < hops)
			{
				var hopData = _listHopData[hops - 1];
				{
					// Ping ping loss %
					var value = hopData.PacketLossPctNullable;
					if (value.HasValue) dictionary[JsonKeyPingPacketLossPct] = new JsonObject(value.Value);
				}
				{
					// Ping avg round trip time msec
					var value = hopData.RoundTripTimeMSecAvg;
					if (value.HasValue) dictionary[JsonKeyPingRoundTripTime] = new JsonObject(value.Value);
				}
			}
			if (TransportLayerEcnId.HasValue) dictionary[JsonKeyTransportLayerEcnId] = new JsonObject(TransportLayerEcnId.Value);
		}

		/// <summary>
		/// Read data implementation
		/// </summary>
		/// <param name="dictionary">Dictionary used for reading</param>
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			// Read base level data
			base.Read(dictionary);
			JsonObject value;

			// Assign local attributes
			if (dictionary.TryGetValue(JsonKeyDscpValue, out value)) DscpValue = (byte)value.IntegerObject;
			if (dictionary.TryGetValue(JsonKeyEcnValue, out value)) EcnValue = (byte)value.IntegerObject;
			if (dictionary.TryGetValue(JsonKeyHasLoops, out value)) HasLoops = 1 == value.IntegerObject;
			// Hops, jitter, loss and RTT go into the parsed metrics dictionary, because the hop
			// list itself is not carried in JSON or XML.
			if (dictionary.TryGetValue(JsonKeyHops, out value)) AddToJsonXmlDictionary(JsonKeyHops, (byte)value.IntegerObject);
			if (dictionary.TryGetValue(JsonKeyIsMtuReliable, out value)) IsMtuReliable = 1 == value.IntegerObject;
			if (dictionary.TryGetValue(JsonKeyJitter, out value)) AddToJsonXmlDictionary(JsonKeyJitter, value.FloatObject);
			// MSS and path MTU are accepted only when the value is an integer. Other numeric
			// fields are cast without that check.
			if (dictionary.TryGetValue(JsonKeyMaxSegmentSize, out value) && value.IsInteger) MaxSegmentSize = (ushort) value.IntegerObject;
			if (dictionary.TryGetValue(JsonKeyPathMtu, out value) && value.IsInteger) PathMtu = (int) value.IntegerObject;
			if (dictionary.TryGetValue(JsonKeyPingPacketLossPct, out value)) AddToJsonXmlDictionary(JsonKeyPingPacketLossPct, value.FloatObject);
			if (dictionary.TryGetValue(JsonKeyPingRoundTripTime, out value)) AddToJsonXmlDictionary(JsonKeyPingRoundTripTime, value.FloatObject);
			if (dictionary.TryGetValue(JsonKeyTransportLayerEcnId, out value)) TransportLayerEcnId = (byte)value.IntegerObject;
		}

		private void AddToJsonXmlDictionary(string key, double value)
		{
			if (_dictionaryJsonXmlMetrics == null)
				_dictionaryJsonXmlMetrics = new Dictionary<string, double>();
			// Values are stored rounded to 3 decimals, which is the precision EqualsRounded
			// compares at.
			_dictionaryJsonXmlMetrics[key] = Math.Round(value, 3);
		}
		private double? GetFromJsonXmlDictionary(string key)
		{
			double? value = null;
			double jsonValue = 0;

			// Returns null when nothing was parsed or when the key is absent.
			if (_dictionaryJsonXmlMetrics?.TryGetValue(key, out jsonValue) ?? false)
				value = jsonValue;

			return value;
		}

		/// <summary>
		/// Write data implementation
		/// </summary>
		/// <param name="parent">The XML node into which current data should be added</param>
		/// <param name="document">Document used to create children</param>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			// Write base level data
			base.Write(parent, document);

			if (DscpValue.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDscpValue, DscpValue.Value);
			if (EcnValue.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyEcnValue, EcnValue.Value);
			if (HasLoops)
			{
				// only writing a value in case we want to distinguish between false and true - Should never be false
				XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyHasLoops);
			}

			var hops = CountHops;
			XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyHops, hops);
			if (IsMtuReliable) XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyIsMtuReliable);
			var jitter = Jitter;
			if (jitter.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyJitter, jitter.Value);
			if (MaxSegmentSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyMaxSegmentSize, MaxSegmentSize.Value);
			if (PathMtu.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPathMtu, PathMtu.Value);
			if (0 < hops)
			{
				var hopData = _listHopData[hops - 1];
				{
					// Ping ping loss %
					var value = hopData.PacketLossPctNullable;
					if (value.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPingPacketLossPct, value.Value);
				}
				{
					// Ping avg round trip time msec
					var value = hopData.RoundTripTimeMSecAvg;
					if (value.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPingRoundTripTime, value.Value);
				}
			}
			if (TransportLayerEcnId.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyTransportLayerEcnId, TransportLayerEcnId.Value);
		}

		/// <summary>
		/// Read data implementation
		/// </summary>
		/// <param name="parent">XML node used to read data</param>
		public override void Read(XmlNode parent)
		{
			// Read base level data
			base.Read(parent);

			// Assign local attributes
			var xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDscpValue);
			if (xmlNode != null) DscpValue = XmlUtility.GetXmlNodeByte(xmlNode);
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyEcnValue);
			if (xmlNode != null) EcnValue = XmlUtility.GetXmlNodeByte(xmlNode);
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHasLoops);
			// Presence of the node alone means true, because the writer emits the node only for
			// true.
			HasLoops = xmlNode != null;
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHops);
			if (xmlNode != null) AddToJsonXmlDictionary(JsonKeyHops, XmlUtility.GetXmlNodeByte(xmlNode));
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyIsMtuReliable);
			IsMtuReliable = xmlNode != null;
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyJitter);
			if (xmlNode != null) AddToJsonXmlDictionary(JsonKeyJitter, XmlUtility.GetXmlNodeDouble(xmlNode));
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMaxSegmentSize);
			if (xmlNode != null) MaxSegmentSize = XmlUtility.GetXmlNodeUShort(xmlNode);
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPathMtu);
			if (xmlNode != null) PathMtu = XmlUtility.GetXmlNodeInt(xmlNode);
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPingPacketLossPct);
			if (xmlNode != null) AddToJsonXmlDictionary(JsonKeyPingPacketLossPct, XmlUtility.GetXmlNodeDouble(xmlNode));
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPingRoundTripTime);
			if (xmlNode != null) AddToJsonXmlDictionary(JsonKeyPingRoundTripTime, XmlUtility.GetXmlNodeDouble(xmlNode));
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTransportLayerEcnId);
			if (xmlNode != null) TransportLayerEcnId = XmlUtility.GetXmlNodeByte(xmlNode);
		}

		#endregion

		#region IEquatables

		/// <summary>
		/// <see cref="BaseSyntheticNodeRawData.Equals(BaseSyntheticNodeRawData, bool)" />
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			return other is SyntheticNodeTraceRouteRawData traceRouteData && Equals(traceRouteData);
		}

		/// <summary>
		/// Extended method checks localized fields
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(SyntheticNodeTraceRouteRawData other)
		{
			// The hop list is only compared when either side was read from binary. JSON and XML
			// carry only summary values, such as the hop count and the final hop's loss and RTT,
			// so the comparison above goes through the *Any getters. Those getters prefer the
			// parsed value and fall back to the computed one.
			bool isReadFromBinary = IsReadFromBinary || other.IsReadFromBinary;

			bool returnValue = base.Equals(other)
							   && ObjectUtility.Equals<int>(PathMtu, other.PathMtu)
							   && ObjectUtility.Equals<ushort>(MaxSegmentSize, other.MaxSegmentSize)
							   && IsMtuReliable.Equals(other.IsMtuReliable)
							   && HasLoops.Equals(other.HasLoops)
							   && DscpValue.Equals(other.DscpValue)
							   && EcnValue.Equals(other.EcnValue)
							   && TransportLayerEcnId.Equals(other.TransportLayerEcnId)
							   && CountHopsAny.Equals(other.CountHopsAny)
							   && EqualsRounded(GetJitterAny(), other.GetJitterAny())
							   && EqualsRounded(GetPingPacketLossPctDoubleAny(), other.GetPingPacketLossPctDoubleAny())
							   && EqualsRounded(GetPingRoundTripTimeMSecAvgDoubleAny(), other.GetPingRoundTripTimeMSecAvgDoubleAny());

			if (returnValue && isReadFromBinary)
			{
				// Only once the summaries match are the version, the exact hop count and each hop
				// compared in order. The loop stops at the first hop that differs.
				returnValue = _versionTraceRoute.Equals(other._versionTraceRoute)
							  && CountHops.Equals(other.CountHops);
				var hops = CountHops;

				if (returnValue && 0 < hops)
				{
					for (int index = 0; index < hops; index++)
					{
						returnValue = _listHopData[index].Equals(other._listHopData[index]);
						if (!returnValue)
						{
							// Mismatch
							break;
						}
					}
				}
			}

			return returnValue;
		}

		#endregion

		#region IRandomize

		/// <summary>
		/// IRandomize implementation
		/// </summary>
		/// <param name="parameters"></param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// The randomized version goes through the validating setter. The fields below are
			// filled only up to that version, following the same nesting as the binary format.
			VersionTraceRoute = RandomizeUtility.RandomByte(parameters, RandomizeVersionTraceRoute);
			if (_versionTraceRoute > 1)
			{
				RandomizeUtility.RandomizeList(ref _listHopData, RandomizeUtility.RandomByte(parameters, RandomizeCountHops), true);
				if (_versionTraceRoute > 2)
				{
					PathMtu = RandomizeUtility.RandomInt(parameters, RandomizePathMtu);
					MaxSegmentSize = RandomizeUtility.RandomUShort(parameters, RandomizeMaxSegmentSize);
					if (_versionTraceRoute > 3)
					{
						IsMtuReliable = RandomizeUtility.RandomBoolean(parameters, RandomizeIsMtuReliable);
						if (_versionTraceRoute > 4)
						{
							HasLoops = RandomizeUtility.RandomBoolean(parameters, RandomizeHasLoops);
							if (_versionTraceRoute > 5)
							{
								DscpValue = RandomizeUtility.RandomByte(parameters, RandomizeDscpValue);
								EcnValue = RandomizeUtility.RandomByte(parameters, RandomizeEcnValue);
								if (_versionTraceRoute > 6)
								{
									TransportLayerEcnId = RandomizeUtility.RandomByte(parameters, RandomizeTransportLayerEcnId);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the object
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			ClearLocal();
		}

		private void ClearLocal()
		{
			_listHopData.Clear();
			_countASNs = null;
			_countCities = null;
			_countCountries = null;
			_countHopAddresses = null;
			_dictionaryJsonXmlMetrics = null;
			DscpValue = null;
			EcnValue = null;
			HasLoops = false;
			IsMtuReliable = false;
			PathMtu = null;
			MaxSegmentSize = null;
			TransportLayerEcnId = null;
		}

		#endregion

		/// <summary>
		/// Overwritten method to extend update capabilities (if needed)
		/// </summary>
		/// <param name="data"></param>
		/// <param name="useTransactionValue">
		/// TRUE - <see cref="StepUserTimingMilliseconds" /> if available (not NULL or zero)<br />
		/// FALSE - <see cref="BaseSyntheticNodePageResourceRawData.ConnectTimeMSec" />
		/// </param>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// Nothing is changed, not even the base data, when the results are not trace route
			// results or carry no trace route.
			if (!(data is SyntheticNodeTraceRouteTestResultsData testResults)) return;
			var traceRouteData = testResults.TraceRoute;
			if (traceRouteData == null) return;

			base.Update(data, useTransactionValue);
			// ClearLocal runs after base.Update and before the hops are rebuilt, so the cached
			// unique counts and any parsed JSON or XML metrics never mix with the new hop list.
			ClearLocal();

			var pingData = traceRouteData.DestinationPing;
			HasDestinationPing = pingData != null;
			if (HasDestinationPing)
			{
				DestinationPing = new SyntheticNodePingRawData();
				DestinationPing.Ping = pingData;
				DestinationPing.AddressStruct = pingData.AddressStruct;
			}
			else
			{
				DestinationPing = null;
			}

			IsDebugOnErrorData = testResults.IsDebugOnErrorData;

			var listDataPings = traceRouteData.ListPingReplyData;
			var count = listDataPings.Count;
			// At most 255 hops are kept, since CountHops and the unique counters are bytes, and
			// consecutive trailing failed replies are not stored. Loop detection only sees the
			// hops kept here.
			var maxEntries = Math.Min(byte.MaxValue, traceRouteData.CountPingReplyDataExcludingConsecutiveTrailingFailures);
			var hostReferences = new HashSet<IPAddressStruct>();
			for (var step = 0; step < maxEntries; step++)
			{
				var hopPingData = listDataPings[step];
				_listHopData.Add(new SyntheticNodeTraceRouteRawHopData(hopPingData, false));
				var addressStruct = hopPingData.AddressStruct;
				// A loop is flagged the first time a non-null hop address repeats, and checking
				// then stops. Hops without an address, such as timeouts, never count toward a
				// loop.
				if (addressStruct.HasValue && !HasLoops)
				{
					// Try to detect loops - this is an inexpensive charge
					if (!hostReferences.Add(addressStruct.Value))
						HasLoops = true;
				}
			}

			PathMtu = traceRouteData.PathMtu;
			MaxSegmentSize = traceRouteData.MaxSegmentSize;
			IsMtuReliable = traceRouteData.IsMtuReliable;
			DscpValue = traceRouteData.DscpValue;
			EcnValue = traceRouteData.EcnValue;
			TransportLayerEcnId = traceRouteData.TransportLayerEcnId;
		}

		/// <summary>
		/// Extend handling for unregistered SimpleMetricType
		/// </summary>
		/// <param name="metricType"></param>
		/// <param name="helperData"></param>
		/// <returns></returns>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? value = null;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.HopsNumber:
					value = _listHopData.Count;
					break;
				case AvailablePartitionTestReportMetricType.Jitter:
					value = Jitter;
					break;
				case AvailablePartitionTestReportMetricType.MaxSegmentSize:
					var mss = MaxSegmentSize;
					value = mss.HasValue ? mss.GetValueOrDefault() : (double?)null;
					break;
				case AvailablePartitionTestReportMetricType.HasLoops:
					value = HasLoops ? 1 : 0;
					break;
				case AvailablePartitionTestReportMetricType.PathMtu:
					var mtu = PathMtu;
					value = mtu.HasValue ? mtu.GetValueOrDefault() : (double?)null;
					break;
				case AvailablePartitionTestReportMetricType.PingPacketLoss:
				case AvailablePartitionTestReportMetricType.PacketLossPercentage:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							value = _listHopData[count - 1].PacketLossPctNullable;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.PingPacketSent:
				case AvailablePartitionTestReportMetricType.PacketsLost:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							value = _listHopData[count - 1].PacketsSent;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.PingPacketSentSuccess:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							value = _listHopData[count - 1].PacketsSentSuccess;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.Ping:
				case AvailablePartitionTestReportMetricType.PingTimeMSec:
				case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							value = _listHopData[count - 1].RoundTripTimeMSecAvg;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.SyntheticExperienceScore:
					value = GetSyntheticExperienceScore();
					break;
				case AvailablePartitionTestReportMetricType.TraceTimeMSec:
					{
						var count = _listHopData.Count;
						value = (0 < count ? _listHopData[count - 1].SpanMSec : TotalTimeMSec);
					}
					break;
				case AvailablePartitionTestReportMetricType.HopsAsnCount:
					value = CountASNs;
					break;
				case AvailablePartitionTestReportMetricType.HopsCityCount:
					value = CountCities;
					break;
				case AvailablePartitionTestReportMetricType.HopsCountryCount:
					value = CountCountries;
					break;
				case AvailablePartitionTestReportMetricType.HopsAddressCount:
					value = CountHopAddresses;
					break;
				default:
					value = base.GetMetricValue(metricType, helperData);
					break;
			}
			return value;
		}

		/// <summary>
		/// Calculates the Synthetic Experience Score for the Traceroute
		/// <br />
		/// <br />
		/// Formula used: <c>=CheckWithinRange(J41-(MAX((L41-100),0)/40),0,Max/5)+CheckWithinRange((213650/MAX(O41,E41))^(0.74)-(Max*0.8),0,4*(Max/5))</c>
		/// </summary>
		/// <returns></returns>
		private double GetSyntheticExperienceScore()
		{
			// The score is 0 when there was no destination ping.
			return DestinationPing == null ? 0 : SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(DestinationPing.PacketLossPctDouble, DestinationPing.RoundTripTimeMSecAvg);
		}

		/// <summary>
		/// Aggregates a measurement
		/// </summary>
		/// <param name="measurement"></param>
		/// <param name="metricType"></param>
		/// <param name="helperData"></param>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			var returnValue = false;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.HopsNumber:
					helperData.AggregateHops(measurement, ListHopData.Count);
					returnValue = true;
					break;
				case AvailablePartitionTestReportMetricType.Jitter:
					returnValue = AggregateMeasurement(measurement, Jitter);
					break;
				case AvailablePartitionTestReportMetricType.MaxSegmentSize:
					returnValue = AggregateMeasurement(measurement, (int?)MaxSegmentSize);
					break;
				case AvailablePartitionTestReportMetricType.HasLoops:
					IncrementMeasurement(measurement, HasLoops);
					break;
				case AvailablePartitionTestReportMetricType.PathMtu:
					returnValue = AggregateMeasurement(measurement, PathMtu);
					break;
				case AvailablePartitionTestReportMetricType.PingPacketLoss:
				case AvailablePartitionTestReportMetricType.PacketLossPercentage:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							var hopData = _listHopData[count - 1];
							// Nothing is aggregated when the final hop sent no packets. A
							// percentage measurement receives failures out of sent packets rather
							// than a precomputed percentage.
							if (0 < hopData.PacketsSent)
							{
								if (metricType == AvailablePartitionTestReportMetricType.PacketLossPercentage && measurement is PercentageMeasurement)
									returnValue = AggregatePercentageMeasurement(measurement, hopData.PacketsSentFailure, hopData.PacketsSent);
								else
								    returnValue = AggregateMeasurement(measurement, hopData.PacketLossPctNullable);
							}
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.PingPacketSent:
				case AvailablePartitionTestReportMetricType.PacketsLost:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							returnValue = IncrementMeasurement(measurement, _listHopData[count - 1].PacketsSent);
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.PingPacketSentSuccess:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							returnValue = IncrementMeasurement(measurement, _listHopData[count - 1].PacketsSentSuccess);
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.Ping:
				case AvailablePartitionTestReportMetricType.PingTimeMSec:
				case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
					{
						var count = _listHopData.Count;
						if (0 < count)
						{
							var listRoundTripTimes = _listHopData[count - 1].ListRoundTripTimes;
							if (listRoundTripTimes != null)
							{
								// Every individual round trip time is aggregated. For Apdex based
								// fields a missing time counts as the worst value, long.MaxValue.
								foreach(var roundTripTime in listRoundTripTimes)
								{
									var value = roundTripTime.HasValue ? (short?) roundTripTime : null;
									if (value.HasValue)
										returnValue = AggregateMeasurement(measurement, value.Value);
									else if (helperData.IsApdexBasedField)
										// If the primary field is Apdex Based - max it out
										returnValue = AggregateMeasurement(measurement, long.MaxValue);
								}
							}
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.SyntheticExperienceScore:
					double score = GetSyntheticExperienceScore();
					measurement.Aggregate(score);
					returnValue = true;
					break;
				case AvailablePartitionTestReportMetricType.TraceTimeMSec:
					{
						// use the total time on the node to measure
						var count = _listHopData.Count;
						measurement.Aggregate(0 < count ? _listHopData[count - 1].SpanMSec : TotalTimeMSec);
						returnValue = true;
					}
					break;
				case AvailablePartitionTestReportMetricType.HopsAsnCount:
					{
						// ASNs
						var count = _listHopData.Count;
						for (var index = 0; index < count; index++)
						{
							Int32 asnValue = _listHopData[index].GetAsnValue();
							if (asnValue > 0 && AggregateMeasurement(measurement, asnValue))
								returnValue = true;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.HopsCityCount:
					{
						// Cities
						var count = _listHopData.Count;
						for (var index = 0; index < count; index++)
						{
							int? cityId = _listHopData[index].CityId;
							if (cityId.HasValue && AggregateMeasurement(measurement, cityId.Value))
								returnValue = true;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.HopsCountryCount:
					{
						// Countries
						var count = _listHopData.Count;
						for (var index = 0; index < count; index++)
						{
							int? locationCountryId = _listHopData[index].CountryId;
							// The count uses only country ids above 0, matching CountCountries.
							if (0 < locationCountryId.Value && AggregateMeasurement(measurement, locationCountryId.Value))
								returnValue = true;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.HopsAddressCount:
					{
						// Addresses
						var count = _listHopData.Count;
						for (var index = 0; index < count; index++)
						{
							var addr = _listHopData[index].AddressStruct;
							if (addr.HasValue && AggregateMeasurement(measurement, addr.Value.GetIPAddressAsHash64()))
								returnValue = true;
						}
					}
					break;
				default:
					returnValue = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}
			return returnValue;
		}

		/// <summary>
		/// Get the dimension key based on custom values
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="delGenerateObject"></param>
		/// <returns></returns>
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object returnValue = null;
			switch (filter.FilterType)
			{
				case AvailableLightCustomReportNonDateKey.HopMatchedPrefix:
					var hops = CountHops;
					if (0 < hops)
						returnValue = _listHopData[hops - 1].MatchedPrefix;
					break;
				case AvailableLightCustomReportNonDateKey.IsMtuReliable:
					returnValue = IsMtuReliable ? 1 : 0;
					break;
				case AvailableLightCustomReportNonDateKey.IsMssOversized:
					returnValue = IsMssOversized.GetValueOrDefault() ? 1 : 0;
					break;
				case AvailableLightCustomReportNonDateKey.IsMssUndersized:
					returnValue = IsMssUndersized.GetValueOrDefault() ? 1 : 0;
					break;
				case AvailableLightCustomReportNonDateKey.PathMtuIndex:
					returnValue = PathMtuIndex;
					break;
				case AvailableLightCustomReportNonDateKey.Path:
					returnValue = Path;
					break;
				case AvailableLightCustomReportNonDateKey.PathAsn:
					returnValue = PathASN;
					break;
				case AvailableLightCustomReportNonDateKey.TransportLayerEcnId:
					returnValue = TransportLayerEcnId;
					break;
				default:
					returnValue = base.GetDimensionKey(filter, delGenerateObject);
					break;
			}
			return returnValue;
		}

		/// <summary>
		/// Get the transaction step raw data
		/// </summary>
		/// <param name="transactionStepIndex"></param>
		/// <param name="prevData"></param>
		/// <returns></returns>
		public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
		{
			BaseSyntheticNodeRawData returnValue = null;
			if (0 < transactionStepIndex)
			{
				if (transactionStepIndex <= _listHopData.Count)
				{
					var reportObj = prevData as SyntheticNodeTraceRouteRawHopReportData ?? new SyntheticNodeTraceRouteRawHopReportData();
					// The step index is 1-based. Index 0 returns the whole record, and indices
					// beyond the hop count return null. The final hop's reachability is passed
					// along with each step.
					reportObj.Update(this, _listHopData[transactionStepIndex - 1], transactionStepIndex, false, true, transactionStepIndex == _listHopData.Count, _listHopData[_listHopData.Count - 1].IsHopReachable);
					returnValue = reportObj;
				}
			}
			else
			{
				// Full record involving all steps
				returnValue = this;
			}
			return returnValue;
		}

		#region IHandleMacros

		/// <summary>
		/// Get the value of the keyword
		/// </summary>
		/// <param name="keyword">Keyword to retrieve value for</param>
		/// <param name="parameters">Macros drawn from the custom string</param>
		/// <param name="result">Value of the keyword, null if the keyword was not found</param>
		/// <returns>false - means that no value was assigned to keyword</returns>
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			// The keyword is matched without regard to case. The result is true when a value was
			// assigned, and missing numeric values become an empty string so that the known
			// keywords still return true.
			result = null;
			keyword = keyword.ToLowerInvariant();
			var hops = _listHopData.Count;
			switch (keyword)
			{
				case "asns":
					// ASNs
					byte countASNs = CountASNs;
					result = countASNs.ToString();
					break;
				case "cities":
					// Cities
					byte countCities = CountCities;
					result = countCities.ToString();
					break;
				case "countries":
					// Countries
					byte countCountries = CountCountries;
					result = countCountries.ToString();
					break;
				case "hasloops":
					result = HasLoops.ToString();
					break;
				case "ismtureliable":
					result = IsMtuReliable.ToString();
					break;
				case "hops":
					result = hops.ToString();
					break;
				case "jitter":
					var jitter = Jitter;
					result = jitter.HasValue ? jitter.Value.ToString() : string.Empty;
					break;
				case "mss":
					var mss = MaxSegmentSize;
					result = (mss.HasValue ? mss.GetValueOrDefault().ToString() : null) ?? string.Empty;
					break;
				case "mtu":
					var mtu = PathMtu;
					result = (mtu.HasValue ? mtu.GetValueOrDefault().ToString() : null) ?? string.Empty;
					break;
				case "pingpacketlosspct":
					if (0 < hops)
					{
						var packetLossPctDouble = PingPacketLossPctDouble;
						result = packetLossPctDouble.HasValue ? packetLossPctDouble.Value.ToString() : null;
					}
					result = result ?? string.Empty;
					break;
				case "pingroundtriptimeavg":
					if (0 < hops)
					{
						var roundTripTimeMSesAvgDouble = PingRoundTripTimeMSecAvgDouble;
						if (roundTripTimeMSesAvgDouble.HasValue) result = roundTripTimeMSesAvgDouble.Value.ToString();
					}
					result = result ?? string.Empty;
					break;
				case "timingtotal":
					// Total time read
					result = 0 >= hops ? TotalTimeMSec.ToString() : _listHopData[hops - 1].SpanMSec.ToString();
					break;
				default:
					base.HandleMacros(keyword, parameters, out result);
					break;
			}
			return result != null;
		}

		#endregion

		/// <summary>
		/// Prepares the object and all its hops for caching
		/// </summary>
		public override void PrepareForCache()
		{
			base.PrepareForCache();
			for (int index = 0, count = _listHopData.Count; index < count; index++)
				_listHopData[index].PrepareForCache();
		}

		/// <summary>
		/// Write properties needed for monitor page (<see cref="GetMonitorHeader" />)
		/// </summary>
		/// <param name="format"></param>
		/// <returns></returns>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			{
				html
					.Th(JsonKeyHops)
					.Th("ASNs")
					.Th("Cities")
					.Th("Countries")
					.Th("Path-MTU")
					.Th(JsonKeyMaxSegmentSize)
					.Th("Is-MTU-Reliable?")
					.Th("Has-Loops?")
					.Th("Dscp-Value")
					.Th("Ecn-Value")
					.Td("Transport-Layer-Ecn-Id");
			}
			return html.ToString();
		}

		/// <summary>
		/// Write properties needed for monitor page (<see cref="GetMonitorContent" />)
		/// </summary>
		/// <param name="format"></param>
		/// <returns></returns>
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			{
				html.Td();

				byte count = CountHops;
				if (0 < count)
				{
					SyntheticNodeTraceRouteRawHopData hopData = _listHopData[0];
					// The inner hop table takes its header from the first hop. Each row number is
					// the hop's 1-based position.
					html.Table().Tr().Th("#").Append(hopData.GetMonitorHeaderAdditional(format)).TrEnd();
					for (byte index = 0; index < count; index++)
					{
						hopData = _listHopData[index];
						html.Tr().Td(index + 1).Append(hopData.GetMonitorContentAdditional(format)).TrEnd();
					}
					html.TableEnd();
				}
				else
				{
					html.Space();
				}

				html
					.TdEnd()
					.Td(CountASNs, "right")
					.Td(CountCities, "right")
					.Td(CountCountries, "right")
					.Td(PathMtu.HasValue ? PathMtu.Value.ToString() : "&nbsp;")
					.Td(MaxSegmentSize.HasValue ? MaxSegmentSize.Value.ToString() : "&nbsp;")
					.Td(IsMtuReliable)
					.Td(HasLoops)
					.Td(DscpValue.HasValue ? DscpValue.Value.ToString() : "&nbsp;")
					.Td(EcnValue.HasValue ? EcnValue.Value.ToString() : "&nbsp;")
					.Td(TransportLayerEcnId.HasValue ? TransportLayerEcnId.ToString() : "&nbsp;");
			}
			return html.ToString();
		}

		public double? GetJitterAny()
		{
			var jitterJsonXml = JitterJsonXml;
			return jitterJsonXml.HasValue
					   ? jitterJsonXml
					   : Jitter;
		}
		public double? GetPingPacketLossPctDoubleAny()
		{
			var prop = PingPacketLossPctDoubleJsonXml;
			return prop.HasValue
					   ? prop
					   : PingPacketLossPctDouble;
		}
		public double? GetPingRoundTripTimeMSecAvgDoubleAny()
		{
			var prop = PingRoundTripTimeMSecAvgDoubleJsonXml;
			return prop.HasValue
					   ? prop
					   : PingRoundTripTimeMSecAvgDouble;
		}
	}
}
