/*
 * Holds one synthetic trace-route result: a list of per-hop records plus path-level values
 * (maximum segment size, path MTU, loop flag, DSCP, ECN and transport-layer ECN id). These values
 * are exposed to reporting as metrics, dimension keys, macros and monitor HTML. Data arrives
 * through Update from test results, through the version-gated binary reader, or through the JSON
 * and XML readers. The binary form restores the full hop list, while JSON and XML restore only
 * summary numbers, which go into a side dictionary that the *Any getters and Equals read back.
 * Counts of distinct ASNs, cities, countries and hop addresses are computed lazily from the hop
 * list and cached until ClearLocal runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Every override either calls the base member first (serialization, Clear, PrepareForCache) or
	/// falls back to it in its default branch (metrics, aggregation, dimension keys, macros), so
	/// this class only handles the trace-route-specific fields and keys.
	/// </summary>
	public class SyntheticNodeTraceRouteRawData : MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.BaseSyntheticNodeRawData, MivoRia.Hawk.Common.BackEndDataObjects.Common.IAddressHostProperties, IEquatable<MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData>, MivoRia.Common.Core.Randomize.IRandomize
	{
		/// <summary>
		/// The private setter checks the value with ValidateVersionForReading against
		/// CurrentVersionValueTraceRoute. Only Randomize goes through it; ReadNoEndOfRecord assigns
		/// the backing field directly.
		/// </summary>
		public byte VersionTraceRoute 
		{ 
			get 
			{
				return _versionTraceRoute;
			}
			
			private set
			{
				_versionTraceRoute = MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForReading(value, MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.CurrentVersionValueTraceRoute);
			}
		}
		/// <summary>
		/// Starts at the current version, so a new or updated instance is serialized with the
		/// newest field layout unless ValidateVersionForWriting changes the field.
		/// </summary>
		private byte _versionTraceRoute = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.CurrentVersionValueTraceRoute;
		
		/// <summary>
		/// Comes from the destination ping, not from any hop, and is null whenever DestinationPing
		/// is null.
		/// </summary>
		public double? Jitter
		{
			get
			{
				return DestinationPing?.Jitter;
			}
		}
		
		/// <summary>
		/// Only filled by the JSON and XML readers (rounded to 3 decimals); GetJitterAny prefers it
		/// over the live Jitter.
		/// </summary>
		private double? JitterJsonXml
		{
			get
			{
				return GetFromJsonXmlDictionary(JsonKeyJitter);
			}
		}
		
		/// <summary>
		/// The setter ignores null, so _listHopData is never null and every loop over it can skip a
		/// null check. Replacing the list does not reset the cached counts below; only ClearLocal
		/// does.
		/// </summary>
		public List<SyntheticNodeTraceRouteRawHopData> ListHopData 
		{ 
			get 
			{
				return _listHopData;
			}
			
			set
			{
				if (null != value)
				{
					_listHopData = value;
				}
			}
		}
		private List<SyntheticNodeTraceRouteRawHopData> _listHopData = new List<SyntheticNodeTraceRouteRawHopData>(20);
		
		/// <summary>
		/// Feeds each hop's positive ASN into a UniqueIntMeasurement, which is created only when
		/// the first such value appears, and caches its Counter capped at 255. With no hops, or
		/// only zero or negative ASNs, the result is 0. The cache stays until ClearLocal runs
		/// (Clear, ReadNoEndOfRecord, Update).
		/// </summary>
		public byte CountASNs
		{
			get
			{
				if (!_countASNs.HasValue)
				{
					UniqueIntMeasurement uniq = null;
					for (int i = _listHopData.Count, j = 0, v; j < i; j++)
					{
						v = _listHopData[j].GetAsnValue();
						
						if (0 < v)
						{
							if (null == uniq)
							{
								uniq = new UniqueIntMeasurement(DefaultUniqueCapacity);
							}
							
							uniq.Aggregate(v);
						}
					}
				
					_countASNs = null != uniq ? (byte)Math.Min((long)Byte.MaxValue, uniq.Counter) : (byte)0;
				}
				
				return _countASNs.Value;
			}
		}
		private byte? _countASNs;
		
		/// <summary>
		/// Any city id that has a value is fed in, including 0, whereas the ASN and country counts
		/// skip values that are not positive. The result is capped at 255 and cached like
		/// CountASNs.
		/// </summary>
		public byte CountCities
		{
			get
			{
				if (!_countCities.HasValue)
				{
					UniqueIntMeasurement uniq = null;
					for (int i = _listHopData.Count, j = 0; j < i; j++)
					{
						int? v = _listHopData[j].CityId;
						
						if (v.HasValue)
						{
							if (null == uniq)
							{
								uniq = new UniqueIntMeasurement(DefaultUniqueCapacity);
							}
							
							uniq.Aggregate(v.Value);
						}
					}
				
					_countCities = null != uniq ? (byte)Math.Min((long)Byte.MaxValue, uniq.Counter) : (byte)0;
				}
				
				return _countCities.Value;
			}
		}
		private byte? _countCities;
		
		/// <summary>
		/// CountryId is a plain number in which 0 stands for none, so only positive ids are fed in;
		/// the result is capped at 255 and cached until ClearLocal.
		/// </summary>
		public byte CountCountries
		{
			get
			{
				if (!_countCountries.HasValue)
				{
					UniqueIntMeasurement uniq = null;
					for (int i = _listHopData.Count, j = 0, v; j < i; j++)
					{
						v = _listHopData[j].CountryId;
						
						if (0 < v)
						{
							if (null == uniq)
							{
								uniq = new UniqueIntMeasurement(DefaultUniqueCapacity);
							}
							
							uniq.Aggregate(v);
						}
					}
				
					_countCountries = null != uniq ? (byte)Math.Min((long)Byte.MaxValue, uniq.Counter) : (byte)0;
				}
				
				return _countCountries.Value;
			}
		}
		private byte? _countCountries;
		
		/// <summary>
		/// The cast keeps only the low byte of the list count, so it matches the list only while
		/// the list holds at most 255 hops; Update caps the list at that size. Many loops and the
		/// copy constructor use this value as their bound.
		/// </summary>
		public byte CountHops
		{
			get
			{
				return (byte)(0 < _listHopData.Count ? _listHopData.Count : 0);
			}
		}

		/// <summary>
		/// Hop addresses are reduced to a 64-bit hash with GetIPAddressAsHash64 before going into
		/// the unique measurement. The count is capped at Int16.MaxValue rather than 255 and is
		/// cached until ClearLocal.
		/// </summary>
		public short CountHopAddresses
		{
			get
			{
				if (!_countHopAddresses.HasValue)
				{
					UniqueLongMeasurement uniq = null;
					for (int i = _listHopData.Count, j = 0; j < i; j++)
					{
						IPAddressStruct? addr = _listHopData[j].AddressStruct;
						
						if (addr.HasValue)
						{
							if (null == uniq)
							{
								uniq = new UniqueLongMeasurement(DefaultUniqueCapacity);
							}
							
							uniq.Aggregate(addr.Value.GetIPAddressAsHash64());
						}
					}
				
					_countHopAddresses = null != uniq ? (short)Math.Min((long)Int16.MaxValue, uniq.Counter) : (short)0;
				}
				
				return _countHopAddresses.GetValueOrDefault();
			}
		}
		private short? _countHopAddresses;
		
		/// <summary>
		/// Prefers the hop count read from JSON or XML, because those readers never rebuild the hop
		/// list; otherwise it uses the live list count. Equals compares this value so that a
		/// round-tripped instance still matches.
		/// </summary>
		public byte CountHopsAny
		{
			get
			{
				byte? val = CountHopsJsonXml;
				
				return null != val ? val.GetValueOrDefault() : CountHops;
			}
		}
		
		/// <summary>
		/// The stored double is cast back to byte; null when no Hops entry was read.
		/// </summary>
		private byte? CountHopsJsonXml
		{
			get
			{
				double? val = GetFromJsonXmlDictionary(JsonKeyHops);
				
				return null != val ? (byte)val.GetValueOrDefault() : (byte?)null;
			}
		}
		
		public SyntheticNodeTraceRouteRawData() : base()
		{
		}
		
		/// <summary>
		/// Copies each hop through the hop copy constructor, so the two instances share no hop
		/// objects. The count caches and the JSON/XML dictionary start empty in the copy, so counts
		/// are recomputed on first access and the *Any getters fall back to live values.
		/// </summary>
		public SyntheticNodeTraceRouteRawData(SyntheticNodeTraceRouteRawData copyFrom) : base(copyFrom)
		{
			_versionTraceRoute = copyFrom._versionTraceRoute;
			
			// The bound comes from CountHops, so at most 255 hops are copied.
			for (byte i = copyFrom.CountHops, j = 0; j < i; j++)
			{
				_listHopData.Add(new SyntheticNodeTraceRouteRawHopData(copyFrom._listHopData[j]));
			}
			
			MaxSegmentSize = copyFrom.MaxSegmentSize;
			PathMtu = copyFrom.PathMtu;
			IsMtuReliable = copyFrom.IsMtuReliable;
			HasLoops = copyFrom.HasLoops;
			DscpValue = copyFrom.DscpValue;
			EcnValue = copyFrom.EcnValue;
			TransportLayerEcnId = copyFrom.TransportLayerEcnId;
		}
		
		public byte? DscpValue { get; set; }
		public byte? EcnValue { get; set; }
		/// <summary>
		/// Last hop of the list, or null when there are no hops.
		/// </summary>
		public SyntheticNodeTraceRouteRawHopData FinalHopData
		{
			get
			{
				return 0 < _listHopData.Count ? _listHopData[_listHopData.Count - 1] : null;
			}
		}
		public bool HasLoops { get; set; }
		public bool IsMtuReliable { get; set; }
		public UInt16? MaxSegmentSize { get; set; }
		/// <summary>
		/// Highest layout written by WriteNoEndOfRecord. Raising it requires a new innermost "N
		/// &lt; _versionTraceRoute" branch in WriteNoEndOfRecord, ReadNoEndOfRecord and Randomize,
		/// kept in the same field order in all three.
		/// </summary>
		public const byte CurrentVersionValueTraceRoute = 7;
		/// <summary>
		/// Return values of GetTransmissionBucket: below, equal to, or above
		/// TransmissionBucketLimit.
		/// </summary>
		public const byte TransmissionBucketMin = 0;
		public const byte TransmissionBucketMid = 1;
		public const byte TransmissionBucketMax = 2;
		/// <summary>
		/// Header bytes subtracted from the path MTU in GetIsMaxSegmentSizeOversized, picked by
		/// address family.
		/// </summary>
		public const int MaxSegmentSizeHeaderSizeIpV4 = 40;
		public const int MaxSegmentSizeHeaderSizeIpV6 = 60;
		/// <summary>
		/// Segment sizes below these limits make GetIsMaxSegmentSizeUndersized return true, per
		/// address family.
		/// </summary>
		public const int MaxSegmentSizeLimitWhereBelowIsUndersizedIpV4 = 1380;
		public const int MaxSegmentSizeLimitWhereBelowIsUndersizedIpV6 = 1220;
		public const int TransmissionBucketLimit = 1500;
		
		public int? PathMtu { get; set; }
		
		/// <summary>
		/// Uses the last hop's loss, not DestinationPing; null with no hops or when the last hop
		/// has no value.
		/// </summary>
		public double? PingPacketLossPctDouble
		{
			get
			{
				int iHop = CountHops;
				
				return 0 < iHop ? _listHopData[iHop - 1].PacketLossPctNullable : null;
			}
		}
		
		private double? PingPacketLossPctDoubleJsonXml
		{
			get
			{
				return GetFromJsonXmlDictionary(JsonKeyPingPacketLossPct);
			}
		}
		
		/// <summary>
		/// Last hop's average round-trip time, or null with no hops.
		/// </summary>
		public double? PingRoundTripTimeMSecAvgDouble
		{
			get
			{
				int iHop = CountHops;
				
				return 0 < iHop ? _listHopData[iHop - 1].RoundTripTimeMSecAvg : null;
			}
		}
		
		private double? PingRoundTripTimeMSecAvgDoubleJsonXml
		{
			get
			{
				return GetFromJsonXmlDictionary(JsonKeyPingRoundTripTime);
			}
		}
		public byte? TransportLayerEcnId { get; set; }

		/// <summary>
		/// Both IAddressHostProperties host members return null for every instance.
		/// </summary>
		public string HostName
		{
			get
			{
				return null;
			}
		}

		public ulong? HostNameHashDJB2
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// True only when there is at least one hop and the last one reports IsHopReachable.
		/// </summary>
		public override bool IsLastRecordReachable
		{
			get
			{
				byte iHop = CountHops;
				
				return 0 < iHop && _listHopData[iHop - 1].IsHopReachable;
			}
		}

		public override byte JsonVersion
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Builds a new list on each call: this class's dimensions first, then the base ones
		/// appended after them.
		/// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				List<AvailableLightCustomReportNonDateKey> retVal = new List<AvailableLightCustomReportNonDateKey>();
				
				retVal.Add(AvailableLightCustomReportNonDateKey.MATCHED_PREFIX);
				retVal.Add(AvailableLightCustomReportNonDateKey.LOOP_HOP_IP_COUNTRY_NAME);
				retVal.Add(AvailableLightCustomReportNonDateKey.LOOP_HOP_IP_CITY_NAME);
				retVal.Add(AvailableLightCustomReportNonDateKey.IS_MTU_RELIABLE);
				retVal.Add(AvailableLightCustomReportNonDateKey.IS_MSS_OVERSIZED);
				retVal.Add(AvailableLightCustomReportNonDateKey.IS_MSS_UNDERSIZED);
				retVal.Add(AvailableLightCustomReportNonDateKey.PATH_MTU_INDEX);
				retVal.Add(AvailableLightCustomReportNonDateKey.HOP_IP_ADDRESSES);
				retVal.Add(AvailableLightCustomReportNonDateKey.HOP_ASN_VALUE);
				retVal.Add(AvailableLightCustomReportNonDateKey.TRANSPORT_LAYER_ECN_ID);
				
				retVal.AddRange(base.RegisteredDimensions);
				
				return retVal;
			}
		}

		/// <summary>
		/// Builds a new list on each call with the trace-route metrics ahead of the base metrics.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				List<AvailablePartitionTestReportMetricType> retVal = new List<AvailablePartitionTestReportMetricType>();
				
				retVal.Add(AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_HOPS);
				retVal.Add(AvailablePartitionTestReportMetricType.MAX_SEGMENT_SIZE);
				retVal.Add(AvailablePartitionTestReportMetricType.HAS_LOOPS);
				retVal.Add(AvailablePartitionTestReportMetricType.PATH_MTU);
				retVal.Add(AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT);
				retVal.Add(AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT_ALT);
				retVal.Add(AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME_MSEC_AVG);
				retVal.Add(AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_ASNS_ENCOUNTERED);
				retVal.Add(AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_CITIES_ENCOUNTERED);
				retVal.Add(AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_COUNTRIES_ENCOUNTERED);
				retVal.Add(AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_UNIQUE_HOP_ADDRESSES);
				
				retVal.AddRange(base.RegisteredMetrics);
				
				return retVal;
			}
		}

		/// <summary>
		/// Elapsed time of the last hop (SpanMSec); falls back to the base TotalTimeMSec when there
		/// are no hops.
		/// </summary>
		public override int TotalPageLoadTimeMSec
		{
			get
			{
				int iHop = _listHopData.Count;
				
				return 0 < iHop ? _listHopData[iHop - 1].SpanMSec : TotalTimeMSec;
			}
		}
		
		/// <summary>
		/// Hop addresses joined by '-' (see GetTraceRoutePath). This string is used as the
		/// HOP_IP_ADDRESSES dimension key.
		/// </summary>
		public string Path
		{
			get
			{
				return GetTraceRoutePath(AvailableLightCustomReportNonDateKey.HOP_IP_ADDRESS, ListHopData);
			}
		}
		
		/// <summary>
		/// Same path built from ASNs, with lookup enabled, so hops without a stored ASN may be
		/// resolved through GetMaxMindRecord.
		/// </summary>
		public string PathASN
		{
			get
			{
				return GetTraceRoutePath(AvailableLightCustomReportNonDateKey.ASN_VALUE, ListHopData, null, true);
			}
		}
		
		/// <summary>
		/// Buckets the path MTU: for example 1400 gives 0, 1500 gives 1, 9000 gives 2, and null
		/// stays null.
		/// </summary>
		public int? PathMtuIndex
		{
			get
			{
				return GetTransmissionBucket(PathMtu);
			}
		}
		
		/// <summary>
		/// The address family comes from this record's own AddressStruct. Although typed bool?, the
		/// static helper returns false rather than null when the MSS, MTU or address is missing.
		/// </summary>
		public bool? IsMssOversized
		{
			get
			{
				return GetIsMaxSegmentSizeOversized(MaxSegmentSize, PathMtu, AddressStruct?.IsIPv4);
			}
		}
		
		public bool? IsMssUndersized
		{
			get
			{
				return GetIsMaxSegmentSizeUndersized(MaxSegmentSize, AddressStruct?.IsIPv4);
			}
		}
		
		/// <summary>
		/// Set by Update from the test result's destination ping, or null when that result has
		/// none. Jitter and the synthetic experience score read it.
		/// </summary>
		public MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodePingRawData DestinationPing
		{
			get
			{
				return _destinationPing;
			}
			
			set
			{
				_destinationPing = value;
			}
		}
		private SyntheticNodePingRawData _destinationPing;
		
		/// <summary>
		/// Oversized means MSS &gt; PathMtu minus header size. Example: an IPv4 path MTU of 1500
		/// gives a limit of 1460, so an MSS of 1461 returns true and 1460 returns false; for IPv6
		/// the limit would be 1440. Returns false when any argument is null.
		/// </summary>
		public static bool GetIsMaxSegmentSizeOversized(UInt16? maxSegmentSize, int? pathMtu, bool? isIPv4)
		{
			bool retVal = false;
			
			if (maxSegmentSize.HasValue && pathMtu.HasValue && isIPv4.HasValue)
			{
				retVal = maxSegmentSize.Value > pathMtu.Value - (isIPv4.Value ? MaxSegmentSizeHeaderSizeIpV4 : MaxSegmentSizeHeaderSizeIpV6);
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Example: an IPv4 MSS of 1300 is below 1380 and returns true; an IPv6 MSS of 1300 is not
		/// below 1220 and returns false. Returns false when either argument is null.
		/// </summary>
		public static bool GetIsMaxSegmentSizeUndersized(UInt16? maxSegmentSize, bool? isIPv4)
		{
			bool retVal = false;
			
			if (maxSegmentSize.HasValue && isIPv4.HasValue)
			{
				retVal = maxSegmentSize.Value < (isIPv4.Value ? MaxSegmentSizeLimitWhereBelowIsUndersizedIpV4 : MaxSegmentSizeLimitWhereBelowIsUndersizedIpV6);
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Only the exact value 1500 lands in the middle bucket; 1499 gives 0 and 1501 gives 2.
		/// </summary>
		public static byte? GetTransmissionBucket(long? value)
		{
			if (!value.HasValue)
			{
				return null;
			}
			
			if (value.Value < TransmissionBucketLimit)
			{
				return TransmissionBucketMin;
			}
			
			if (value.Value == TransmissionBucketLimit)
			{
				return TransmissionBucketMid;
			}
			
			return TransmissionBucketMax;
		}
		
		/// <summary>
		/// Walks the hops in order. Consecutive hops that yield the same value collapse into one
		/// entry, and a run of hops without an address is written as "(n)" just before the next new
		/// value. Example with addresses A, none, none, B, B, C: the result is "A(2)-B-C". With
		/// none followed by A, the result is "(1)A", because no separator precedes the first value.
		/// </summary>
		public static string GetTraceRoutePath(AvailableLightCustomReportNonDateKey dimensionType, List<SyntheticNodeTraceRouteRawHopData> listHops, DateTime? utcNow = null, bool doMaxMindLookupForAsn = false)
		{
			StringBuilder retVal = new StringBuilder();
			int upper = listHops.Count;
			int repeatCount = 0;
			int currIndex = 0;
			string prevVal = null;
			
			for (int i = 0; i < upper; i++)
			{
				SyntheticNodeTraceRouteRawHopData hop = listHops[i];
				
				// The skip test always uses the hop's own AddressStruct, even when the value comes
				// from another dimension such as ASN.
				if (hop.AddressStruct.HasValue)
				{
					string val = GetTraceRoutePathValue(dimensionType, hop, utcNow, doMaxMindLookupForAsn);
					
					// Equal neighbours are not appended again; their count is not recorded, and
					// any pending repeatCount carries over to the next differing value.
					if (!String.Equals(val, prevVal))
					{
						if (0 < repeatCount)
						{
							// Flushes the count of address-less hops seen since the last appended
							// value; the count is written even when that value turned out to be
							// equal to the previous one.
							retVal.AppendFormat(String.Format("({0})", repeatCount));
							repeatCount = 0;
						}
						
						// The post-increment puts a separator before every appended value except
						// the first.
						if (0 < currIndex++)
						{
							retVal.Append(PathSeparator);
						}
						
						retVal.Append(val);
						
						prevVal = val;
					}
				}
				else
				{
					// Hops without an address only increase the pending count, so address-less
					// hops at the end of the list leave no trace in the path.
					repeatCount++;
				}
			}
			
			return retVal.ToString();
		}
		
		/// <summary>
		/// Private addresses get no record. Otherwise the range job is asked for the address at
		/// utcNow or the current UTC time, and the result is null when the job instance is null.
		/// </summary>
		private static FeederGeographyIpRange GetMaxMindRecord(IPAddressStruct addr, DateTime? utcNow = null)
		{
			return SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addr) ? null : FeederGeographyIpRangeJob.Instance?.Find(addr, utcNow ?? DateTime.UtcNow, true);
		}
		
		/// <summary>
		/// Returns 0 for private addresses, for unknown keys and for lookups that find nothing. All
		/// geo values are resolved at once through PingData.AssignGeoIpValues and then the one
		/// matching dimensionKey is returned.
		/// </summary>
		private static int GetGeoIPValue(IPAddressStruct addr, AvailableLightCustomReportNonDateKey dimensionKey, DateTime? utcNow = null, int? clientId = null, int? divisionId = null)
		{
			if (SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addr))
			{
				return 0;
			}
			
			int cityId = 0, asn = 0;
			short stateId = 0;
			byte countryId = 0;
			
			PingData.AssignGeoIpValues(AvailableGeoIpLookupOptions.CITY_COUNTRY_STATE_ASN, addr, clientId, divisionId, false, ref cityId, ref stateId, ref countryId, ref asn, utcNow);
			
			switch (dimensionKey)
			{
				case AvailableLightCustomReportNonDateKey.ASN_VALUE:
					return asn;
				case AvailableLightCustomReportNonDateKey.CITY_ID:
					return cityId;
				case AvailableLightCustomReportNonDateKey.CONTINENT_NAME:
					// CONTINENT_NAME yields the continent id of the resolved country, or 0 when
					// the country is 0 or either lookup is missing.
					return 0 < countryId ? FeederCountryJob.Instance?[countryId]?.ContinentId ?? 0 : 0;
				case AvailableLightCustomReportNonDateKey.COUNTRY_ID:
					return countryId;
				case AvailableLightCustomReportNonDateKey.STATE_ID:
					return stateId;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Turns one hop or ping into its string for the requested dimension. Stored values win;
		/// geo lookups run only when doMaxMindLookup is set. Missing numeric values render as "0",
		/// and unknown dimensions or a missing address give an empty string.
		/// </summary>
		public static string GetTraceRoutePathValue(AvailableLightCustomReportNonDateKey dimensionType, IPingProperties ping, DateTime? utcNow = null, bool doMaxMindLookup = false, int? clientId = null, int? divisionId = null)
		{
			string retVal = String.Empty;
			// Only HOP_IP_ADDRESS uses the raw address; every other dimension uses the first
			// non-private address the ping offers.
			IPAddressStruct? thisAddress = AvailableLightCustomReportNonDateKey.HOP_IP_ADDRESS == dimensionType ? ping.AddressStruct : ping.AddressStructFirstNonPrivateNetworkPrioritized;

			if (!thisAddress.HasValue)
			{
				return retVal;
			}
			
			switch (dimensionType)
			{
				// With no stored ASN, the lookup result is used when enabled. A stored non-zero
				// ASN on a private address is forced to 0, so private hops render as "0" either
				// way.
				case AvailableLightCustomReportNonDateKey.ASN_VALUE:
					{
						int? asn = ping.AsnValue;
						
						if (!asn.HasValue)
						{
							if (doMaxMindLookup)
							{
								FeederGeographyIpRange rng = GetMaxMindRecord(thisAddress.Value, utcNow);
								
								if (null != rng)
								{
									asn = rng.Asn;
								}
							}
						}
						else if (0 != asn.GetValueOrDefault())
						{
							if (!thisAddress.HasValue || SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(thisAddress.Value))
							{
								asn = 0;
							}
						}

						// A missing ASN renders as "0", never as an empty string.
						retVal = asn.GetValueOrDefault().ToString();
					}
					break;
				case AvailableLightCustomReportNonDateKey.CITY_ID:
					{
						int? cityId = ping.CityId;
						
						if (!cityId.HasValue)
						{
							if (doMaxMindLookup)
							{
								cityId = GetGeoIPValue(thisAddress.Value, dimensionType, utcNow, clientId, divisionId);
							}
						}
						
						retVal = cityId.GetValueOrDefault().ToString();
					}
					break;
				case AvailableLightCustomReportNonDateKey.COUNTRY_ID:
					{
						byte countryId = ping.CountryId;
						
						// A country id of 0 stands for unknown here, since the property is a plain
						// byte; the lookup result is cast back to byte.
						if (0 == countryId)
						{
							if (doMaxMindLookup)
							{
								countryId = (byte)GetGeoIPValue(thisAddress.Value, dimensionType, utcNow, clientId, divisionId);
							}
						}
						
						retVal = countryId.ToString();
					}
					break;
				case AvailableLightCustomReportNonDateKey.STATE_ID:
					{
						short? stateId = ping.StateId;
						
						if (!stateId.HasValue)
						{
							if (doMaxMindLookup)
							{
								// The lookup returns int, so the state id is narrowed to short.
								stateId = (short)GetGeoIPValue(thisAddress.Value, dimensionType, utcNow, clientId, divisionId);
							}
						}
						
						retVal = stateId.GetValueOrDefault().ToString();
					}
					break;
				case AvailableLightCustomReportNonDateKey.NETWORK_DEVICE_ID:
					retVal = ping.NetworkDeviceId.ToString();
					break;
				case AvailableLightCustomReportNonDateKey.LABS_NODE_ID:
					// Prefers the stored device name; otherwise it looks the name up by id when
					// the id is positive, and falls back to an empty string.
					retVal = ping.NetworkDeviceName ?? ((0 < ping.NetworkDeviceId) ? FeederGlimpseSonarNetworkDeviceJob.Instance?[ping.NetworkDeviceId]?.Name ?? String.Empty : String.Empty);
					break;
				case AvailableLightCustomReportNonDateKey.NODE_TYPE_ID:
					retVal = ((byte)ping.NetworkDeviceType).ToString();
					break;
				case AvailableLightCustomReportNonDateKey.HOP_IP_ADDRESS:
				case AvailableLightCustomReportNonDateKey.HOP_IP_ADDRESS_NON_PRIVATE:
					// The nullable is known to have a value here, so ToString prints the address
					// itself.
					retVal = thisAddress.ToString();
					break;
				default:
					break;
			}
			
			return retVal;
		}

		/// <summary>
		/// Two nulls are equal and null never equals a number; otherwise both values are rounded to
		/// 3 decimals first. Example: 2.0004 and 2.0001 both round to 2.0 and compare equal. This
		/// matches the rounding in AddToJsonXmlDictionary, so values that went through JSON or XML
		/// still compare equal.
		/// </summary>
		private static bool EqualsRounded(double? v1, double? v2, int nrDecimalsToRound = 3)
		{
			return !v1.HasValue || !v2.HasValue ? v1 == v2 : Math.Round(v1.Value, nrDecimalsToRound) == Math.Round(v2.Value, nrDecimalsToRound);
		}
		
		/// <summary>
		/// A copy through the copy constructor, with its own hop objects.
		/// </summary>
		public override object Clone()
		{
			return new SyntheticNodeTraceRouteRawData(this);
		}
		
		/// <summary>
		/// Binary layout after the base record: version byte, then each field group only if the
		/// version exceeds its threshold (1: hops; 2: MSS and path MTU; 3: MTU-reliable flag; 4:
		/// loop flag; 5: DSCP and ECN; 6: transport-layer ECN id). ReadNoEndOfRecord and Randomize
		/// must keep the same order.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			
			// The field is passed by ref and the branches below test it after this call, so they
			// follow whatever value ValidateVersionForWriting leaves in it.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionTraceRoute, CurrentVersionValueTraceRoute));
			
			if (1 < _versionTraceRoute)
			{
				BinaryFileUtility.WriteCollection1(writer, _listHopData);
				
				if (2 < _versionTraceRoute)
				{
					BinaryFileUtility.WriteNullable(writer, MaxSegmentSize);
					BinaryFileUtility.WriteNullable(writer, PathMtu);
					
					if (3 < _versionTraceRoute)
					{
						writer.Write(IsMtuReliable);
						
						if (4 < _versionTraceRoute)
						{
							writer.Write(HasLoops);
							
							if (5 < _versionTraceRoute)
							{
								BinaryFileUtility.WriteNullable(writer, DscpValue);
								BinaryFileUtility.WriteNullable(writer, EcnValue);
								
								if (6 < _versionTraceRoute)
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
		/// Reads in the exact order WriteNoEndOfRecord writes. Older versions simply stop early.
		/// </summary>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			
			_versionTraceRoute = reader.ReadByte();
			
			// Clearing after the version byte but before the fields means that anything an older
			// version does not carry ends up null, false or empty, and that stale cached counts
			// and JSON/XML metrics are dropped.
			ClearLocal();
			
			if (1 < _versionTraceRoute)
			{
				BinaryFileUtility.ReadList1(reader, ref _listHopData);
				
				if (2 < _versionTraceRoute)
				{
					UInt16? mss;
					BinaryFileUtility.ReadNullable(reader, out mss);
					MaxSegmentSize = mss;
					int? pm;
					BinaryFileUtility.ReadNullable(reader, out pm);
					PathMtu = pm;
					
					if (3 < _versionTraceRoute)
					{
						IsMtuReliable = reader.ReadBoolean();
						
						if (4 < _versionTraceRoute)
						{
							HasLoops = reader.ReadBoolean();
							
							if (5 < _versionTraceRoute)
							{
								byte? v;
								BinaryFileUtility.ReadNullable(reader, out v);
								DscpValue = v;
								BinaryFileUtility.ReadNullable(reader, out v);
								EcnValue = v;
								
								if (6 < _versionTraceRoute)
								{
									BinaryFileUtility.ReadNullable(reader, out v);
									TransportLayerEcnId = v;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// These names are the JSON keys, the XML element names, and one monitor header.
		/// </summary>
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
		/// Optional values are written only when present. Jitter, packet loss and round-trip time
		/// are derived at write time from the destination ping and the last hop.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);
			
			if (DscpValue.HasValue)
			{
				dictionary[JsonKeyDscpValue] = new JsonObject(DscpValue.Value);
			}
			
			if (EcnValue.HasValue)
			{
				dictionary[JsonKeyEcnValue] = new JsonObject(EcnValue.Value);
			}
			
			// The flags are written as 1 and only when true; a missing key reads back as false
			// only if the value was false before Read.
			if (HasLoops)
			{
				dictionary[JsonKeyHasLoops] = new JsonObject(1);
			}
			
			int iHop = CountHops;
			
			// The hop count is always written, even when it is 0.
			dictionary[JsonKeyHops] = new JsonObject(CountHops);

			if (IsMtuReliable)
			{
				dictionary[JsonKeyIsMtuReliable] = new JsonObject(1);
			}
			
			double? jitter = Jitter;
			
			if (jitter.HasValue)
			{
				dictionary[JsonKeyJitter] = new JsonObject(Jitter);
			}
			
			if (MaxSegmentSize.HasValue)
			{
				dictionary[JsonKeyMaxSegmentSize] = new JsonObject(MaxSegmentSize.Value);
			}
			
			if (PathMtu.HasValue)
			{
				dictionary[JsonKeyPathMtu] = new JsonObject(PathMtu.Value);
			}
			
			// Loss and round-trip time come from the last hop, the same source as
			// PingPacketLossPctDouble and PingRoundTripTimeMSecAvgDouble.
			if (0 < iHop)
			{
				SyntheticNodeTraceRouteRawHopData hop = _listHopData[iHop - 1];
				double? pingPacketLossPct = hop.PacketLossPctNullable;
				
				if (pingPacketLossPct.HasValue)
				{
					dictionary[JsonKeyPingPacketLossPct] = new JsonObject(pingPacketLossPct.Value);
				}
				
				double? pingRoundTripTime = hop.RoundTripTimeMSecAvg;
				
				if (pingRoundTripTime.HasValue)
				{
					dictionary[JsonKeyPingRoundTripTime] = new JsonObject(pingRoundTripTime.Value);
				}
			}
			
			if (TransportLayerEcnId.HasValue)
			{
				dictionary[JsonKeyTransportLayerEcnId] = new JsonObject(TransportLayerEcnId.Value);
			}
		}
		
		/// <summary>
		/// Keys that are absent leave the current values unchanged; nothing is cleared first. Hop
		/// count, jitter, loss and round-trip time cannot rebuild hops or the destination ping, so
		/// they are kept in the side dictionary.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);
			
			JsonObject val;
			
			if (dictionary.TryGetValue(JsonKeyDscpValue, out val))
			{
				DscpValue = (byte)val.IntegerObject;
			}
			
			if (dictionary.TryGetValue(JsonKeyEcnValue, out val))
			{
				EcnValue = (byte)val.IntegerObject;
			}
			
			if (dictionary.TryGetValue(JsonKeyHasLoops, out val))
			{
				HasLoops = 1 == val.IntegerObject;
			}
			
			if (dictionary.TryGetValue(JsonKeyHops, out val))
			{
				// The hop count goes into the dictionary as a double and is read back through
				// CountHopsJsonXml.
				AddToJsonXmlDictionary(JsonKeyHops, (byte)val.IntegerObject);
			}
			
			if (dictionary.TryGetValue(JsonKeyIsMtuReliable, out val))
			{
				IsMtuReliable = 1 == val.IntegerObject;
			}
			
			if (dictionary.TryGetValue(JsonKeyJitter, out val))
			{
				AddToJsonXmlDictionary(JsonKeyJitter, val.FloatObject);
			}
			
			// MSS and path MTU are taken only when the JSON value is an integer; any other value
			// type is ignored.
			if (dictionary.TryGetValue(JsonKeyMaxSegmentSize, out val) && val.IsInteger)
			{
				MaxSegmentSize = (ushort)val.IntegerObject;
			}
			
			if (dictionary.TryGetValue(JsonKeyPathMtu, out val) && val.IsInteger)
			{
				PathMtu = (int)val.IntegerObject;
			}
			
			if (dictionary.TryGetValue(JsonKeyPingPacketLossPct, out val))
			{
				AddToJsonXmlDictionary(JsonKeyPingPacketLossPct, val.FloatObject);
			}
			
			if (dictionary.TryGetValue(JsonKeyPingRoundTripTime, out val))
			{
				AddToJsonXmlDictionary(JsonKeyPingRoundTripTime, val.FloatObject);
			}
			
			if (dictionary.TryGetValue(JsonKeyTransportLayerEcnId, out val))
			{
				TransportLayerEcnId = (byte)val.IntegerObject;
			}
		}
		
		/// <summary>
		/// Creates the dictionary on first use and rounds to 3 decimals, so later comparisons
		/// through EqualsRounded stay stable.
		/// </summary>
		private void AddToJsonXmlDictionary(string key, double value)
		{
			if (null == _dictionaryJsonXmlMetrics)
			{
				_dictionaryJsonXmlMetrics = new Dictionary<string, double>();
			}

			_dictionaryJsonXmlMetrics[key] = Math.Round(value, 3);
		}
		
		/// <summary>
		/// Null when the dictionary was never created or lacks the key, which lets callers fall
		/// back to live values.
		/// </summary>
		private double? GetFromJsonXmlDictionary(string key)
		{
			double? retVal = null;
			double d = 0;
			
			if (_dictionaryJsonXmlMetrics?.TryGetValue(key, out d) ?? false)
			{
				retVal = d;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Stays null unless a JSON or XML reader stored metrics; ClearLocal drops it.
		/// </summary>
		private Dictionary<string, double> _dictionaryJsonXmlMetrics;
		private const char PathSeparator = '-';

		/// <summary>
		/// Same fields as the JSON writer. The two flags become empty elements whose presence means
		/// true.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			
			if (DscpValue.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDscpValue, DscpValue.Value);
			}
			
			if (EcnValue.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyEcnValue, EcnValue.Value);
			}
			
			if (HasLoops)
			{
				XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyHasLoops);
			}
			
			int iHop = CountHops;
			
			XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyHops, iHop);

			if (IsMtuReliable)
			{
				XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyIsMtuReliable);
			}
			
			double? jitter = Jitter;
			
			if (jitter.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyJitter, jitter.Value);
			}
			
			if (MaxSegmentSize.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyMaxSegmentSize, MaxSegmentSize.Value);
			}
			
			if (PathMtu.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPathMtu, PathMtu.Value);
			}
			
			if (0 < iHop)
			{
				SyntheticNodeTraceRouteRawHopData hop = _listHopData[iHop - 1];
				double? pingPacketLossPct = hop.PacketLossPctNullable;
				
				if (pingPacketLossPct.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPingPacketLossPct, pingPacketLossPct.Value);
				}
				
				double? pingRoundTripTime = hop.RoundTripTimeMSecAvg;
				
				if (pingRoundTripTime.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPingRoundTripTime, pingRoundTripTime.Value);
				}
			}
			
			if (TransportLayerEcnId.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyTransportLayerEcnId, TransportLayerEcnId.Value);
			}
		}
		
		/// <summary>
		/// Unlike the JSON reader, the two flags are always assigned here: an absent element sets
		/// them to false.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			base.Read(parent);
			
			XmlNode node;
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDscpValue)))
			{
				DscpValue = XmlUtility.GetXmlNodeByte(node);
			}
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyEcnValue)))
			{
				EcnValue = XmlUtility.GetXmlNodeByte(node);
			}
			
			node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHasLoops);
			HasLoops = null != node;
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHops)))
			{
				AddToJsonXmlDictionary(JsonKeyHops, XmlUtility.GetXmlNodeByte(node));
			}
			
			node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyIsMtuReliable);
			IsMtuReliable = null != node;
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyJitter)))
			{
				AddToJsonXmlDictionary(JsonKeyJitter, XmlUtility.GetXmlNodeDouble(node));
			}
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMaxSegmentSize)))
			{
				MaxSegmentSize = XmlUtility.GetXmlNodeUShort(node);
			}
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPathMtu)))
			{
				PathMtu = XmlUtility.GetXmlNodeInt(node);
			}
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPingPacketLossPct)))
			{
				AddToJsonXmlDictionary(JsonKeyPingPacketLossPct, XmlUtility.GetXmlNodeDouble(node));
			}
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPingRoundTripTime)))
			{
				AddToJsonXmlDictionary(JsonKeyPingRoundTripTime, XmlUtility.GetXmlNodeDouble(node));
			}
			
			if (null != (node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTransportLayerEcnId)))
			{
				TransportLayerEcnId = XmlUtility.GetXmlNodeByte(node);
			}
		}

		/// <summary>
		/// Returns false for any other subclass, then compares with the typed overload.
		/// </summary>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			return other is SyntheticNodeTraceRouteRawData traceRouteData && Equals(traceRouteData);
		}

		/// <summary>
		/// First compares scalar fields and the summary values through the *Any getters, so an
		/// instance restored from JSON or XML (no hops) can match a live one. Hops are compared one
		/// by one only when either side came from binary, where the full list exists.
		/// </summary>
		public bool Equals(SyntheticNodeTraceRouteRawData other)
		{
			bool isAnyReadFromItem = IsReadFromBinary || other.IsReadFromBinary;
			bool retVal = base.Equals(other) && ObjectUtility.Equals(PathMtu, other.PathMtu) && ObjectUtility.Equals(MaxSegmentSize, other.MaxSegmentSize);
			
			retVal = retVal && IsMtuReliable.Equals(other.IsMtuReliable) && HasLoops.Equals(other.HasLoops) && DscpValue.Equals(other.DscpValue) && EcnValue.Equals(other.EcnValue) && TransportLayerEcnId.Equals(other.TransportLayerEcnId);
			// Jitter, loss and round-trip time are compared after rounding to 3 decimals, matching
			// what the JSON and XML readers store.
			retVal = retVal && CountHopsAny.Equals(other.CountHopsAny) && EqualsRounded(GetJitterAny(), other.GetJitterAny()) && EqualsRounded(GetPingPacketLossPctDoubleAny(), other.GetPingPacketLossPctDoubleAny()) && EqualsRounded(GetPingRoundTripTimeMSecAvgDoubleAny(), other.GetPingRoundTripTimeMSecAvgDoubleAny());
			
			if (retVal && isAnyReadFromItem)
			{
				// The versions must match as well, and equal hop counts let the loop index both
				// lists with the same bound.
				retVal = _versionTraceRoute.Equals(other._versionTraceRoute) && CountHops.Equals(other.CountHops);
				
				int iHop = CountHops;
				
				if (retVal && 0 < iHop)
				{
					for (int i = 0; i < iHop; i++)
					{
						retVal = _listHopData[i].Equals(other._listHopData[i]);
						
						if (!retVal)
						{
							break;
						}
					}
				}
			}
			
			return retVal;
		}
		/// <summary>
		/// Initial capacity passed to each unique measurement created by the Count* getters.
		/// </summary>
		private const int DefaultUniqueCapacity = 11;
		/// <summary>
		/// Each randomize parameter is built from its matching public key constant; the version
		/// parameter carries CurrentVersionValueTraceRoute.
		/// </summary>
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersionTraceRoute = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeVersionTraceRouteKey, MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.CurrentVersionValueTraceRoute);
		public const string ClassName = "SyntheticNodeTraceRouteRawData";
		public const string RandomizeVersionTraceRouteKey = "SyntheticNodeTraceRouteRawData.Version";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeCountHops = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeCountHopsKey, 10, 20);
		public const string RandomizeCountHopsKey = "SyntheticNodeTraceRouteRawData.CountHops";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeDscpValue = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeDscpValueKey, 0, 10);
		public const string RandomizeDscpValueKey = "SyntheticNodeTraceRouteRawData.DscpValue";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeEcnValue = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeEcnValueKey, 0, 4);
		public const string RandomizeEcnValueKey = "SyntheticNodeTraceRouteRawData.EcnValue";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasLoops = new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeHasLoopsKey, 10);
		public const string RandomizeHasLoopsKey = "SyntheticNodeTraceRouteRawData.HasLoops";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeIsMtuReliable = new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeIsMtuReliableKey, 50);
		public const string RandomizeIsMtuReliableKey = "SyntheticNodeTraceRouteRawData.IsMtuReliable";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeMaxSegmentSize = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeMaxSegmentSizeKey, 1, 3000);
		public const string RandomizeMaxSegmentSizeKey = "SyntheticNodeTraceRouteRawData.MaxSegmentSize";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizePathMtu = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizePathMtuKey, 1, 3000);
		public const string RandomizePathMtuKey = "SyntheticNodeTraceRouteRawData.PathMtu";
		private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeTransportLayerEcnId = new MivoRia.Common.Core.Randomize.RandomizeParameter(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTraceRouteRawData.RandomizeTransportLayerEcnIdKey, 0, 7);
		public const string RandomizeTransportLayerEcnIdKey = "SyntheticNodeTraceRouteRawData.TransportLayerEcnId";

		/// <summary>
		/// Builds the base parameters first, then lets RandomizeUtility adjust them for the
		/// requested trace-route version under RandomizeVersionTraceRouteKey.
		/// </summary>
		public static IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
		{
			IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> retVal = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
			
			return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, retVal, CurrentVersionValueTraceRoute, RandomizeVersionTraceRouteKey);
		}

		/// <summary>
		/// Draws the version first, then fills only the field groups that version carries, in the
		/// same nested order as the binary format. A randomized instance therefore holds only
		/// fields that would survive a binary round trip.
		/// </summary>
		public override void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			
			// Goes through the validating setter, unlike ReadNoEndOfRecord.
			VersionTraceRoute = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersionTraceRoute);
			
			if (1 < _versionTraceRoute)
			{
				MivoRia.Common.Core.Randomize.RandomizeUtility.RandomizeList(ref _listHopData, MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeCountHops), true);
				
				if (2 < _versionTraceRoute)
				{
					PathMtu = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizePathMtu);
					MaxSegmentSize = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomUShort(parameters, RandomizeMaxSegmentSize);
					
					if (3 < _versionTraceRoute)
					{
						IsMtuReliable = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeIsMtuReliable);
						
						if (4 < _versionTraceRoute)
						{
							HasLoops = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasLoops);
							
							if (5 < _versionTraceRoute)
							{
								DscpValue = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeDscpValue);
								EcnValue = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeEcnValue);
								
								if (6 < _versionTraceRoute)
								{
									TransportLayerEcnId = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeTransportLayerEcnId);
								}
							}
						}
					}
				}
			}
		}
		
		public override void Clear()
		{
			base.Clear();
			ClearLocal();
		}
		
		/// <summary>
		/// Resets every trace-route field and cache except the version and DestinationPing; Update
		/// sets DestinationPing itself right after calling this.
		/// </summary>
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
		
		/// <summary>
		/// Rebuilds this record from a trace-route test result. Anything other than a trace-route
		/// result, or one without TraceRoute data, returns before base.Update runs, leaving the
		/// record unchanged.
		/// </summary>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			SyntheticNodeTraceRouteTestResultsData rData = data as SyntheticNodeTraceRouteTestResultsData;
			
			if (null == rData)
			{
				return;
			}
			
			TraceRouteData src = rData.TraceRoute;
			
			if (null == src)
			{
				return;
			}
			
			base.Update(data, useTransactionValue);
			
			// Clears after base.Update so that the hop list and the cached counts start empty
			// before they are rebuilt.
			ClearLocal();

			{
				PingData pD = src.DestinationPing;
				
				HasDestinationPing = null != pD;
				
				// The destination ping is wrapped in a fresh ping raw-data object with its address
				// copied alongside it.
				if (HasDestinationPing)
				{
					DestinationPing = new SyntheticNodePingRawData{Ping = pD, AddressStruct = pD.AddressStruct};
				}
				else
				{
					DestinationPing = null;
				}
			}
			
			IsDebugOnErrorData = rData.IsDebugOnErrorData;
			
			List<PingData> list = src.ListPingReplyData;
			HashSet<IPAddressStruct> seenAddresses = new HashSet<IPAddressStruct>();
			
			// Takes at most 255 replies, so CountHops (a byte) stays equal to the list count.
			// Replies after the count that excludes consecutive trailing failures are dropped.
			for (int i = 0, limit = list.Count, useCount = Math.Min((int)Byte.MaxValue, src.CountPingReplyDataExcludingConsecutiveTrailingFailures); i < useCount; i++)
			{
				PingData ping = list[i];
				
				_listHopData.Add(new SyntheticNodeTraceRouteRawHopData(ping, false));
				
				IPAddressStruct? add = ping.AddressStruct;
				
				// HashSet.Add returns false for an address already seen, which marks a loop.
				// Example: addresses A, B, A set HasLoops on the third hop. Once set, the
				// short-circuit skips further Add calls. Hops without an address never count
				// toward a loop.
				if (add.HasValue && !HasLoops && !seenAddresses.Add(add.Value))
				{
					HasLoops = true;
				}
			}
			
			PathMtu = src.PathMtu;
			MaxSegmentSize = src.MaxSegmentSize;
			IsMtuReliable = src.IsMtuReliable;
			DscpValue = src.DscpValue;
			EcnValue = src.EcnValue;
			TransportLayerEcnId = src.TransportLayerEcnId;
		}

		/// <summary>
		/// Single-record metric values. Loss, packets and round-trip time come from the last hop
		/// and are null with no hops; elapsed time falls back to TotalTimeMSec; distinct counts use
		/// the cached getters. Unknown metrics go to the base.
		/// </summary>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? retVal = null;
			
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_HOPS:
					retVal = (double)_listHopData.Count;
					break;

				case AvailablePartitionTestReportMetricType.JITTER:
					retVal = Jitter;
					break;
					
				case AvailablePartitionTestReportMetricType.MAX_SEGMENT_SIZE:
					UInt16? maxSegmentSize = MaxSegmentSize;
					retVal = maxSegmentSize.HasValue ? (double?)maxSegmentSize.GetValueOrDefault() : null;
					break;
					
				case AvailablePartitionTestReportMetricType.HAS_LOOPS:
					retVal = HasLoops ? 1 : 0;
					break;
					
				case AvailablePartitionTestReportMetricType.PATH_MTU:
					int? pathMtu = PathMtu;
					retVal = pathMtu.HasValue ? (double?)pathMtu.GetValueOrDefault() : null;
					break;
					
				// Both loss metric variants read the last hop's nullable percentage.
				case AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT:
				case AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT_ALT:
					int iHop = _listHopData.Count;
					
					if (0 < iHop)
					{
						retVal = _listHopData[iHop - 1].PacketLossPctNullable;
					}
					break;
					
				case AvailablePartitionTestReportMetricType.PACKETS_SENT:
				case AvailablePartitionTestReportMetricType.PACKETS_SENT_ALT:
					iHop = _listHopData.Count;
					
					if (0 < iHop)
					{
						retVal = (double)_listHopData[iHop - 1].PacketsSent;
					}
					break;
					
				case AvailablePartitionTestReportMetricType.PACKETS_SENT_SUCCESS:
					iHop = _listHopData.Count;
					
					if (0 < iHop)
					{
						retVal = (double)_listHopData[iHop - 1].PacketsSentSuccess;
					}
					break;
					
				case AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME:
				case AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME_MSEC_AVG:
				case AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME_MSEC_AVG_ALT:
					iHop = _listHopData.Count;
					
					if (0 < iHop)
					{
						retVal = _listHopData[iHop - 1].RoundTripTimeMSecAvg;
					}
					break;
					
				case AvailablePartitionTestReportMetricType.SYNTHETIC_EXPERIENCE_SCORE:
					retVal = GetSyntheticExperienceScore();
					break;

				case AvailablePartitionTestReportMetricType.ELAPSED_TIME_MSEC:
					iHop = _listHopData.Count;
					retVal = 0 < iHop ? _listHopData[iHop - 1].SpanMSec : TotalTimeMSec;
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_ASNS_ENCOUNTERED:
					retVal = CountASNs;
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_CITIES_ENCOUNTERED:
					retVal = CountCities;
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_COUNTRIES_ENCOUNTERED:
					retVal = CountCountries;
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_UNIQUE_HOP_ADDRESSES:
					retVal = CountHopAddresses;
					break;
					
				default:
					retVal = base.GetMetricValue(metricType, helperData);
					break;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Uses the destination ping's loss and average round-trip time, not the last hop's; 0 when
		/// there is no destination ping.
		/// </summary>
		private double GetSyntheticExperienceScore()
		{
			double retVal = 0;
			
			if (null != DestinationPing)
			{
				double? pctLoss = DestinationPing.PacketLossPctDouble;
				double? sum = DestinationPing.RoundTripTimeMSecAvg;
				
				retVal = SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(pctLoss, sum);
			}
			
			return retVal;
		}

		/// <summary>
		/// Feeds this record into an aggregate measurement. Count metrics feed every hop's positive
		/// ASN, country or address hash, or any city id with a value, leaving de-duplication to the
		/// measurement. Returns whether anything was aggregated.
		/// </summary>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			bool retVal = false;
			
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_HOPS:
					helperData.AggregateHops(measurement, ListHopData.Count);
					retVal = true;
					break;

				case AvailablePartitionTestReportMetricType.JITTER:
					retVal = AggregateMeasurement(measurement, Jitter);
					break;
					
				case AvailablePartitionTestReportMetricType.MAX_SEGMENT_SIZE:
					retVal = AggregateMeasurement(measurement, MaxSegmentSize);
					break;
					
				case AvailablePartitionTestReportMetricType.HAS_LOOPS:
					IncrementMeasurement(measurement, HasLoops);
					break;
					
				case AvailablePartitionTestReportMetricType.PATH_MTU:
					retVal = AggregateMeasurement(measurement, PathMtu);
					break;
					
				case AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT:
				case AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT_ALT:
					int iHop = _listHopData.Count;
					
					if (0 < iHop)
					{
						SyntheticNodeTraceRouteRawHopData v = _listHopData[iHop - 1];

						// Loss is only aggregated when the last hop sent packets, so a hop with
						// zero sends adds nothing.
						if (0 < v.PacketsSent)
						{
							// For PACKET_LOSS_PCT into a PercentageMeasurement, failure and sent
							// counts are aggregated instead of a percentage, so records are
							// weighted by packets. Example: 1 of 4 and 0 of 6 combine to 1 of 10,
							// not to the average of 25% and 0%.
							if (AvailablePartitionTestReportMetricType.PACKET_LOSS_PCT == metricType && measurement is PercentageMeasurement)
							{
								retVal = AggregatePercentageMeasurement(measurement, v.PacketsSentFailure, v.PacketsSent);
							}
							else
							{
								retVal = AggregateMeasurement(measurement, v.PacketLossPctNullable);
							}
						}
					}
					break;
					
				case AvailablePartitionTestReportMetricType.PACKETS_SENT:
				case AvailablePartitionTestReportMetricType.PACKETS_SENT_ALT:
					iHop = _listHopData.Count;
					if (0 < iHop)
					{
						retVal = IncrementMeasurement(measurement, _listHopData[iHop - 1].PacketsSent);
					}
					break;

				case AvailablePartitionTestReportMetricType.PACKETS_SENT_SUCCESS:
					iHop = _listHopData.Count;
					if (0 < iHop)
					{
						retVal = IncrementMeasurement(measurement, _listHopData[iHop - 1].PacketsSentSuccess);
					}
					break;
					
				case AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME:
				case AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME_MSEC_AVG:
				case AvailablePartitionTestReportMetricType.ROUND_TRIP_TIME_MSEC_AVG_ALT:
					iHop = _listHopData.Count;
					if (0 < iHop)
					{
						// Every individual round-trip sample of the last hop is aggregated, not
						// the average.
						List<int?> iList = _listHopData[iHop - 1].ListRoundTripTimes;
						
						if (null != iList)
						{
							foreach (int? rtt in iList)
							{
								short? r = rtt.HasValue ? (short?)rtt.GetValueOrDefault() : null;
								
								if (r.HasValue)
								{
									retVal = AggregateMeasurement(measurement, r.Value);
								}
								else if (helperData.IsApdexBasedField)
								{
									retVal = AggregateMeasurement(measurement, Int64.MaxValue);
								}
							}
						}
					}
					break;
					
				case AvailablePartitionTestReportMetricType.SYNTHETIC_EXPERIENCE_SCORE:
					double syntheticExperienceScore = GetSyntheticExperienceScore();
					measurement.Aggregate(syntheticExperienceScore);
					retVal = true;
					break;

				case AvailablePartitionTestReportMetricType.ELAPSED_TIME_MSEC:
					iHop = _listHopData.Count;
					measurement.Aggregate(0 < iHop ? _listHopData[iHop - 1].SpanMSec : TotalTimeMSec);
					retVal = true;
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_ASNS_ENCOUNTERED:
					iHop = _listHopData.Count;
					// Zero and negative ASNs are skipped, as in CountASNs; retVal becomes true if
					// any value was accepted.
					for (int i = 0, v; i < iHop; i++)
					{
						v = _listHopData[i].GetAsnValue();
						
						if (0 < v && AggregateMeasurement(measurement, v))
						{
							retVal = true;
						}
					}
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_CITIES_ENCOUNTERED:
					iHop = _listHopData.Count;
					for (int i = 0; i < iHop; i++)
					{
						int? v = _listHopData[i].CityId;
						
						if (v.HasValue && AggregateMeasurement(measurement, v.Value))
						{
							retVal = true;
						}
					}
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_COUNTRIES_ENCOUNTERED:
					iHop = _listHopData.Count;
					for (int i = 0, v; i < iHop; i++)
					{
						v = _listHopData[i].CountryId;
						
						if (0 < v && AggregateMeasurement(measurement, v))
						{
							retVal = true;
						}
					}
					break;
					
				case AvailablePartitionTestReportMetricType.TOTAL_NUMBER_OF_UNIQUE_HOP_ADDRESSES:
					iHop = _listHopData.Count;
					for (int i = 0; i < iHop; i++)
					{
						IPAddressStruct? addr = _listHopData[i].AddressStruct;
						
						if (addr.HasValue && AggregateMeasurement(measurement, addr.Value.GetIPAddressAsHash64()))
						{
							retVal = true;
						}
					}
					break;
					
				default:
					retVal = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}
			
			return retVal;
		}

		/// <summary>
		/// Boolean dimensions become 1 or 0 and a missing MSS verdict counts as 0. Prefixes come
		/// from the last hop; path dimensions use the collapsed path strings.
		/// </summary>
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object retVal = null;

			switch (filter.FilterType)
			{
				case AvailableLightCustomReportNonDateKey.MATCHED_PREFIX:
					int iHop = CountHops;
					if (0 < iHop)
					{
						retVal = _listHopData[iHop - 1].MatchedPrefix;
					}
					break;
					
				case AvailableLightCustomReportNonDateKey.IS_MTU_RELIABLE:
					retVal = IsMtuReliable ? 1 : 0;
					break;
					
				case AvailableLightCustomReportNonDateKey.IS_MSS_OVERSIZED:
					retVal = IsMssOversized.GetValueOrDefault() ? 1 : 0;
					break;
					
				case AvailableLightCustomReportNonDateKey.IS_MSS_UNDERSIZED:
					retVal = IsMssUndersized.GetValueOrDefault() ? 1 : 0;
					break;
					
				case AvailableLightCustomReportNonDateKey.PATH_MTU_INDEX:
					retVal = PathMtuIndex;
					break;
					
				case AvailableLightCustomReportNonDateKey.HOP_IP_ADDRESSES:
					retVal = Path;
					break;
					
				case AvailableLightCustomReportNonDateKey.HOP_ASN_VALUE:
					retVal = PathASN;
					break;
					
				case AvailableLightCustomReportNonDateKey.TRANSPORT_LAYER_ECN_ID:
					retVal = TransportLayerEcnId;
					break;
					
				default:
					retVal = base.GetDimensionKey(filter, delGenerateObject);
					break;
			}
			
			return retVal;
		}

		/// <summary>
		/// Index 0 returns this record. Indexes 1 to the hop count return a hop report for hop
		/// index-1, reusing prevData when it is already a hop report. Larger indexes give null. The
		/// hop report is told whether this is the last hop and whether the last hop was reachable.
		/// </summary>
		public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
		{
			BaseSyntheticNodeRawData retVal = null;
			
			if (0 < transactionStepIndex)
			{
				if (transactionStepIndex <= _listHopData.Count)
				{
					SyntheticNodeTraceRouteRawHopReportData data = prevData as SyntheticNodeTraceRouteRawHopReportData;
					
					if (null == data)
					{
						data = new SyntheticNodeTraceRouteRawHopReportData();
					}
					
					data.Update(this, _listHopData[transactionStepIndex - 1], transactionStepIndex, false, true, transactionStepIndex == _listHopData.Count, _listHopData[_listHopData.Count - 1].IsHopReachable);
					retVal = data;
				}
			}
			else
			{
				retVal = this;
			}
			
			return retVal;
		}

		/// <summary>
		/// The keyword is matched case-insensitively. Returns true when a result was produced. Loss
		/// and round-trip time turn a missing value into an empty string, so those keywords always
		/// succeed, while unknown keywords depend on the base.
		/// </summary>
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			keyword = keyword.ToLowerInvariant();
			int iHop = _listHopData.Count;
			
			switch (keyword)
			{
				case "asns":
					result = CountASNs.ToString();
					break;

				case "cities":
					result = CountCities.ToString();
					break;
					
				case "countries":
					result = CountCountries.ToString();
					break;

				case "hasloops":
					// The flags render through bool.ToString, as "True" or "False".
					result = HasLoops.ToString();
					break;
					
				case "ismtureliable":
					result = IsMtuReliable.ToString();
					break;
					
				// Counts the live hop list, not the count read from JSON or XML.
				case "hops":
					result = iHop.ToString();
					break;
					
				case "jitter":
					double? jitter = Jitter;
					result = jitter.HasValue ? jitter.Value.ToString() : String.Empty;
					break;
					
				case "mss":
					ushort? mss = MaxSegmentSize;
					result = mss.HasValue ? mss.GetValueOrDefault().ToString() : String.Empty;
					break;
					
				case "mtu":
					int? mtu = PathMtu;
					result = mtu.HasValue ? mtu.GetValueOrDefault().ToString() : String.Empty;
					break;
					
				case "pingpacketlosspct":
					if (0 < iHop)
					{
						double? val = PingPacketLossPctDouble;
						
						result = val.HasValue ? val.GetValueOrDefault().ToString(): null;
					}
					
					result = null != result ? result : String.Empty;
					break;
					
				case "pingroundtriptimeavg":
					if (0 < iHop)
					{
						double? val = PingRoundTripTimeMSecAvgDouble;
						
						if (val.HasValue)
						{
							result = val.Value.ToString();
						}
					}
					
					result = null != result ? result : String.Empty;
					break;
					
				case "timingtotal":
					// Same rule as TotalPageLoadTimeMSec: last hop SpanMSec, otherwise
					// TotalTimeMSec.
					result = 0 < iHop ? _listHopData[iHop - 1].SpanMSec.ToString() : TotalTimeMSec.ToString();
					break;

				default:
					base.HandleMacros(keyword, parameters, out result);
					break;
			}
			
			return null != result;
		}
		
		/// <summary>
		/// After the base preparation, each hop is prepared too.
		/// </summary>
		public override void PrepareForCache()
		{
			base.PrepareForCache();
			
			for (int i = 0, limit = _listHopData.Count; i < limit; i++)
			{
				_listHopData[i].PrepareForCache();
			}
		}
		
		/// <summary>
		/// Column headers in the same order as the cells written by GetMonitorContentAdditional.
		/// </summary>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			
			writer.Th(JsonKeyHops).Th("ASNs").Th("Cities").Th("Countries").Th("Path-MTU").Th(JsonKeyMaxSegmentSize).Th("Is-MTU-Reliable?").Th("Has-Loops?").Th("Dscp-Value").Th("Ecn-Value").Td("Transport-Layer-Ecn-Id");
			
			return writer.ToString();
		}

		/// <summary>
		/// The first cell holds a nested table with one row per hop, numbered from 1, whose header
		/// comes from the first hop; a non-breaking space stands in when there are no hops. The
		/// summary cells follow, with non-breaking spaces for missing optional values.
		/// </summary>
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			
			writer.Td();
			
			byte iCount = CountHops;
			
			if (0 < iCount)
			{
				SyntheticNodeTraceRouteRawHopData hop = _listHopData[0];
				
				writer.Table().Tr().Th("#").Append(hop.GetMonitorHeaderAdditional(format)).TrEnd();
				
				for (byte i = 0; i < iCount; i++)
				{
					hop = _listHopData[i];
					writer.Tr().Td(i + 1).Append(hop.GetMonitorContentAdditional(format)).TrEnd();;
				}
				
				writer.TableEnd();
			}
			else
			{
				writer.Space();
			}
			
			writer.TdEnd().Td(CountASNs, "right").Td(CountCities, "right").Td(CountCountries, "right").Td(PathMtu.HasValue ? PathMtu.Value.ToString() : "&nbsp;").Td(MaxSegmentSize.HasValue ? MaxSegmentSize.Value.ToString() : "&nbsp;").Td(IsMtuReliable).Td(HasLoops).Td(DscpValue.HasValue ? DscpValue.Value.ToString() : "&nbsp;").Td(EcnValue.HasValue ? EcnValue.Value.ToString() : "&nbsp;").Td(TransportLayerEcnId.HasValue ? TransportLayerEcnId.ToString() : "&nbsp;");
			
			return writer.ToString();
		}

		/// <summary>
		/// Each of the three *Any getters prefers the value read from JSON or XML and falls back to
		/// the live value derived from the destination ping or the last hop; Equals compares their
		/// results.
		/// </summary>
		public double? GetJitterAny()
		{
			double? retVal = JitterJsonXml;
			
			return null != retVal ? retVal : Jitter;
		}
		
		public double? GetPingPacketLossPctDoubleAny()
		{
			double? retVal = PingPacketLossPctDoubleJsonXml;
			
			return null != retVal ? retVal : PingPacketLossPctDouble;
		}
		
		public double? GetPingRoundTripTimeMSecAvgDoubleAny()
		{
			double? retVal = PingRoundTripTimeMSecAvgDoubleJsonXml;
			
			return null != retVal ? retVal : PingRoundTripTimeMSecAvgDouble;
		}
	}
}
