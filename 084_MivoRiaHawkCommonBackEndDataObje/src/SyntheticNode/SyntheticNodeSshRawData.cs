/*
 * Holds one SSH synthetic test result: DNS, connect, key-exchange, authentication,
 * banner-exchange, service-request-exchange and command timings, the size of the command's
 * results, its return code and output, and optional dimension and metric overrides taken from
 * custom test data. Data comes in from Update (a live test result), from the two
 * custom-aggregation methods, from Randomize (generated data), or from the binary, JSON and XML
 * readers. It goes out through the matching writers, through the metric and dimension lookups used
 * in report aggregation, through macro expansion and through HTML monitor cells. The binary layout
 * is versioned by _versionSsh, so ReadNoEndOfRecord and WriteNoEndOfRecord must keep the same
 * field order and the same version gates. Static sets built once in the static constructor limit
 * which overrides custom data may set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// SSH record layered on BaseSyntheticNodeCustomRawData; every override here calls the base
	/// member first or falls back to it, so base fields always travel with the SSH ones.
	/// </summary>
	public class SyntheticNodeSshRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSshRawData>
	{
		/// <summary>
		/// Binary layout version written by WriteNoEndOfRecord. Above 1 adds the return code, above
		/// 2 adds the two override dictionaries, above 3 adds banner and service-request times, and
		/// above 4 writes dimension keys as two bytes instead of one.
		/// </summary>
		public const byte CurrentVersionValueSsh = 5;
		/// <summary>
		/// Returned by JsonVersion; it is independent of the binary layout version above.
		/// </summary>
		public const byte CurrentJsonVersion = 1;
		public const string ClassName = "SyntheticNodeSshRawData";
		/// <summary>
		/// Names of the randomization parameters declared further down, each prefixed with
		/// ClassName; each RandomizeParameter field is built with one of these keys.
		/// </summary>
		public const string RandomizeVersionSshKey = ClassName + ".Version";
		public const string RandomizeBannerExchangeTimeMSecKey = ClassName + ".BannerExchangeTimeMsec";
		public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
		public const string RandomizeAuthTimeMSecKey = ClassName + ".AuthTimeMSec";
		public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
		public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";
		public const string RandomizeExecCommandResultsSizeKey = ClassName + ".ExecCommandResultsSize";
		public const string RandomizeExecCommandTimeMSecKey = ClassName + ".ExecCommandTimeMSec";
		public const string RandomizeHasOutputKey = ClassName + ".HasOutput";
		public const string RandomizeKeyExchangeTimeMSecKey = ClassName + ".KeyExchTimeMSec";
		public const string RandomizeOutputKey = ClassName + ".Output";
		public const string RandomizeReturnCodeKey = ClassName + ".ReturnCode";
		public const string RandomizeDimensionOverrideCountKey = ClassName + ".DimensinoCount";
		public const string RandomizeMetricOverrideCountKey = ClassName + ".MetricCount";
		public const string RandomizeDimensionKeyKey = ClassName + "DimensionKey";
		public const string RandomizeMetricKeyKey = ClassName + "MetricKey";
		public const string RandomizeDimensionValueKey = ClassName + "DimensionValue";
		public const string RandomizeMetricValueKey = ClassName + "MetricValue";
		public const string RandomizeServiceRequestExchangeTimeMSecKey = ClassName + ".ServiceRequestExchangeTimeMsec";

		/// <summary>
		/// Dimensions that custom data may override, checked in
		/// AggregateCustomDimensionAsDimension; its size also bounds the random dimension-override
		/// count. Filled once in the static constructor.
		/// </summary>
		private static readonly HashSet<AvailableLightCustomReportNonDateKey> _hashSetAllowedDimensionOverride;
		/// <summary>
		/// Metric types that custom data may override, checked in AggregateCustomMetricAsMetric;
		/// its size also bounds the random metric-override count and it supplies the random metric
		/// keys.
		/// </summary>
		private static readonly HashSet<AvailablePartitionTestReportMetricType> _hashSetAllowedMetricOverride;

		/// <summary>
		/// New objects start at the current layout version; ReadNoEndOfRecord replaces it with the
		/// byte stored in the file.
		/// </summary>
		private byte _versionSsh = CurrentVersionValueSsh;

		public byte VersionSsh
		{
			get { return _versionSsh; }
			// The setter passes the value through ValidateVersionForReading against version 5;
			// Randomize goes through it, while ReadNoEndOfRecord and the copy constructor assign
			// the field directly.
			private set { _versionSsh = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsh); }
		}

		private int? _authTimeMSec;
		public int? AuthTimeMSec
		{
			get { return _authTimeMSec; }
			set { _authTimeMSec = value; }
		}

		/// <summary>
		/// JSON and XML carry this value under the BannerExchange subkey of the timings group
		/// whatever the binary version.
		/// </summary>
		public int? BannerExchangeTimeMSec { get; set; }	// since version 4

		private int? _connectTimeMSec;
		public int? ConnectTimeMSec
		{
			get { return _connectTimeMSec; }
			set { _connectTimeMSec = value; }
		}

		private int? _dnsTimeMSec;
		public int? DnsTimeMSec
		{
			get { return _dnsTimeMSec; }
			set { _dnsTimeMSec = value; }
		}

		private int? _execCommandResultsSize;
		public int? ExecCommandResultsSize
		{
			get { return _execCommandResultsSize; }
			set { _execCommandResultsSize = value; }
		}

		private int? _execCommandTimeMSec;
		public int? ExecCommandTimeMSec
		{
			get { return _execCommandTimeMSec; }
			set { _execCommandTimeMSec = value; }
		}

		/// <summary>
		/// Key-exchange time is stored under the "Ssl" subkey in JSON and XML and comes from
		/// ResponseTimeMSecSsl in Update.
		/// </summary>
		private int? _keyExchTimeMSec;
		public int? KeyExchangeTimeMSec
		{
			get { return _keyExchTimeMSec; }
			set { _keyExchTimeMSec = value; }
		}

		/// <summary>
		/// JSON and XML carry it under the ServiceRequestExchange subkey of the timings group.
		/// </summary>
		public int? ServiceRequestExchangeTimeMSec { get; set; }	// since version 4

		/// <summary>
		/// Unsigned so the full 32-bit range fits; JSON writes it widened to long and reads it back
		/// through ValidateUInt against uint.MaxValue.
		/// </summary>
		private uint? _returnCode;
		public uint? ReturnCode
		{
			get { return _returnCode; }
			set { _returnCode = value; }
		}

		/// <summary>
		/// Derived on each read, never stored. A null size or time is passed as 0, so
		/// CalculateThroughput decides the result in that case; for 5000 bytes in 250 ms it
		/// receives 5000.0 and 250.0.
		/// </summary>
		public double? Throughput
		{
			get => SyntheticUtility.CalculateThroughput((double)_execCommandResultsSize.GetValueOrDefault(), (double)_execCommandTimeMSec.GetValueOrDefault());
		}

		/// <summary>
		/// Set only by the bool constructor. Both custom-aggregation methods return false at once
		/// while it is false, and the copy constructor does not carry it, so clones start with it
		/// off.
		/// </summary>
		private bool _doCustomInsightHandling = false;

		/// <summary>
		/// Dimension overrides keyed by report dimension; null until an entry is added.
		/// GetDimensionKey consults it after ReturnCode, and binary storage writes its count as a
		/// single byte.
		/// </summary>
		private Dictionary<AvailableLightCustomReportNonDateKey, string> _dictionaryDimensionOverride;
		public Dictionary<AvailableLightCustomReportNonDateKey, string> DictionaryDimensionOverride
		{
			get { return _dictionaryDimensionOverride; }
			set { _dictionaryDimensionOverride = value; }
		}

		/// <summary>
		/// Metric overrides; each entry accumulates every value aggregated into it, and
		/// GetMetricValue reports its Average. Null until an entry is added.
		/// </summary>
		private Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement> _dictionaryMetricOverride;

		private string _output;
		public string Output
		{
			get => _output;
			// Goes through ConfigParameter.SetMember with the 10000 limit and the output randomize
			// key; Update, Randomize and the JSON and XML readers use this setter, while the copy
			// constructor writes the field directly.
			set => ConfigParameter.SetMember(ref _output, value, OutputMaxLength, RandomizeOutputKey);
		}

		private const int OutputMaxLength = 10000;

		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				// A new list is built on each get, so callers may change it without touching this
				// object; the SSH dimension comes ahead of the base ones.
				List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>();
				list.Add(AvailableLightCustomReportNonDateKey.ReturnCode);	// Do not move this one
				list.AddRange(base.RegisteredDimensions);
				return list;
			}
		}

		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				// The nine SSH metrics listed here are exactly the cases handled in GetMetricValue
				// and AggregateMeasurement; when one is added, all three places must change
				// together.
				List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();
				list.Add(AvailablePartitionTestReportMetricType.AuthenticationTime);
				list.Add(AvailablePartitionTestReportMetricType.BannerExchangeTime);
				list.Add(AvailablePartitionTestReportMetricType.ConnectionTime);
				list.Add(AvailablePartitionTestReportMetricType.DnsTime);
				list.Add(AvailablePartitionTestReportMetricType.ExecCommandByteReceive);
				list.Add(AvailablePartitionTestReportMetricType.KeyExchangeTime);
				list.Add(AvailablePartitionTestReportMetricType.Throughput);
				list.Add(AvailablePartitionTestReportMetricType.ExecCommandTime);
				list.Add(AvailablePartitionTestReportMetricType.ServiceRequestExchangeTime);
				list.AddRange(base.RegisteredMetrics);
				return list;
			}
		}

		private static readonly RandomizeParameter RandomizeVersionSsh = new RandomizeParameter(RandomizeVersionSshKey, CurrentVersionValueSsh);
		/// <summary>
		/// Error codes for Randomize; zero appears five times among the nine listed values.
		/// </summary>
		private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 2, 3, 4, 5);
		/// <summary>
		/// Timing ranges in milliseconds for the randomized stages; Randomize assigns each stage
		/// only if no earlier stage failed.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAuthTimeMSec = new RandomizeParameter(RandomizeAuthTimeMSecKey, 0, 2000);
		private static readonly RandomizeParameter RandomizeBannerExchangeTimeMSec = new RandomizeParameter(RandomizeBannerExchangeTimeMSecKey, 1, 2000);
		private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);
		private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);
		private static readonly RandomizeParameter RandomizeExecCommandResultsSize = new RandomizeParameter(RandomizeExecCommandResultsSizeKey, 100, 10000);
		private static readonly RandomizeParameter RandomizeExecCommandTimeMSec = new RandomizeParameter(RandomizeExecCommandTimeMSecKey, 0, 2000);
		private static readonly RandomizeParameter RandomizeKeyExchangeTimeMSec = new RandomizeParameter(RandomizeKeyExchangeTimeMSecKey, 0, 2000);
		private static readonly RandomizeParameter RandomizeHasOutput = new BooleanRandomizeParameter(RandomizeOutputKey, 33);
		private static readonly RandomizeParameter RandomizeOutput = new EnglishStringRandomizeParameter(RandomizeOutputKey, 0, 1000);
		/// <summary>
		/// Return codes drawn by Randomize when _versionSsh is above 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey, 0, 0, 0, 1, 2, 3, 0x80000000);
		/// <summary>
		/// These four depend on the allowed-override sets, so they have no initializer and are
		/// assigned at the end of the static constructor.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDimensionOverrideCount;
		private static readonly RandomizeParameter RandomizeMetricOverrideCount;
		private static readonly RandomizeParameter RandomizeDimensionKey;
		private static readonly RandomizeParameter RandomizeMetricKey;
		private static readonly RandomizeParameter RandomizeDimensionValue = new EnglishStringRandomizeParameter(RandomizeDimensionValueKey, (RandomizeStringCase)3, 1, 64);
		private static readonly RandomizeParameter RandomizeMetricValue = new RandomizeParameter(RandomizeMetricValueKey, 1, 10000);
		private static readonly RandomizeParameter RandomizeServiceRequestExchangeTimeMSec = new RandomizeParameter(RandomizeServiceRequestExchangeTimeMSecKey, 1, 1000);

		/// <summary>
		/// Builds the allowed-override sets first, then the four randomizers whose ranges and key
		/// lists are derived from them; reversing that order would read null sets.
		/// </summary>
		static SyntheticNodeSshRawData()
		{
			HashSet<AvailableLightCustomReportNonDateKey> keysDimensionOverride = new HashSet<AvailableLightCustomReportNonDateKey>();
			keysDimensionOverride.Add(AvailableLightCustomReportNonDateKey.CurlHost);
			keysDimensionOverride.Add(AvailableLightCustomReportNonDateKey.ExecutionStage);
			keysDimensionOverride.Add(AvailableLightCustomReportNonDateKey.CommandRange);
			keysDimensionOverride.Add(AvailableLightCustomReportNonDateKey.ExceptionType);
			keysDimensionOverride.Add(AvailableLightCustomReportNonDateKey.RawContentLabel);
			_hashSetAllowedDimensionOverride = keysDimensionOverride;
			// Metric types allowed as overrides, given as raw enum values. The set stores each
			// value once, so its Count is the number of distinct values, 101 here.
			int[] allowedMetricOverrideValues =
			{
				2, 5, 7, 8, 10, 11, 12, 14, 15, 16,
				23, 24, 25, 27, 28, 47, 48, 52, 53, 54,
				55, 56, 57, 60, 61, 69, 70, 71, 72, 72,
				73, 74, 75, 76, 77, 78, 79, 80, 81, 82,
				83, 84, 85, 86, 88, 91, 97, 98, 107, 108,
				109, 110, 111, 112, 113, 114, 115, 116, 117, 122,
				123, 124, 125, 126, 127, 128, 129, 132, 133, 134,
				135, 136, 138, 140, 142, 143, 144, 145, 147, 148,
				149, 150, 155, 156, 161, 162, 163, 164, 164, 165,
				166, 167, 168, 169, 199, 200, 201, 202, 203, 204,
				213, 214, 215
			};
			HashSet<AvailablePartitionTestReportMetricType> keysMetricOverride = new HashSet<AvailablePartitionTestReportMetricType>();
			foreach (int metricValue in allowedMetricOverrideValues)
				keysMetricOverride.Add((AvailablePartitionTestReportMetricType)metricValue);
			_hashSetAllowedMetricOverride = keysMetricOverride;
			// Integer division sets the upper count bound: 5 allowed dimensions / 5 = 1, and 101
			// allowed metrics / 5 = 20.
			RandomizeDimensionOverrideCount = new RandomizeParameter(RandomizeDimensionOverrideCountKey, 0, _hashSetAllowedDimensionOverride.Count / 5);
			RandomizeMetricOverrideCount = new RandomizeParameter(RandomizeMetricOverrideCountKey, 0, _hashSetAllowedMetricOverride.Count / 5);
			// The candidate keys are the set members cast to long, in the set's enumeration order.
			RandomizeDimensionKey = new RandomizeParameter(RandomizeDimensionKeyKey, _hashSetAllowedDimensionOverride.Select(x => (long)x).ToArray());
			RandomizeMetricKey = new RandomizeParameter(RandomizeMetricKeyKey, _hashSetAllowedMetricOverride.Select(x => (long)x).ToArray());
		}

		/// <summary>
		/// Leaves _doCustomInsightHandling false, so custom data is never turned into overrides on
		/// this instance.
		/// </summary>
		public SyntheticNodeSshRawData()
			: base()
		{
		}

		/// <summary>
		/// The only way to enable custom-insight handling, which lets
		/// AggregateCustomDimensionAsDimension and AggregateCustomMetricAsMetric fill the override
		/// dictionaries.
		/// </summary>
		public SyntheticNodeSshRawData(bool doCustomInsightHandling)
			: base()
		{
			_doCustomInsightHandling = doCustomInsightHandling;
		}

		/// <summary>
		/// Field-by-field copy used by Clone. The dimension dictionary gets a new dictionary
		/// holding the same strings, and each metric measurement gets a new
		/// ThinFloatMedianMeasurement built from the source one instead of sharing the reference.
		/// </summary>
		public SyntheticNodeSshRawData(SyntheticNodeSshRawData copyFrom)
			: base(copyFrom)
		{
			_versionSsh = copyFrom._versionSsh;
			_authTimeMSec = copyFrom._authTimeMSec;
			BannerExchangeTimeMSec = copyFrom.BannerExchangeTimeMSec;
			_connectTimeMSec = copyFrom._connectTimeMSec;
			_dnsTimeMSec = copyFrom._dnsTimeMSec;
			_execCommandResultsSize = copyFrom._execCommandResultsSize;
			_execCommandTimeMSec = copyFrom._execCommandTimeMSec;
			_keyExchTimeMSec = copyFrom._keyExchTimeMSec;
			_output = copyFrom._output;
			_returnCode = copyFrom._returnCode;
			ServiceRequestExchangeTimeMSec = copyFrom.ServiceRequestExchangeTimeMSec;
			if (copyFrom._dictionaryDimensionOverride != null) this._dictionaryDimensionOverride = new Dictionary<AvailableLightCustomReportNonDateKey, string>(copyFrom._dictionaryDimensionOverride);
			if (copyFrom._dictionaryMetricOverride != null)
			{
				this._dictionaryMetricOverride = new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>();
				foreach (KeyValuePair<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement> pair in copyFrom._dictionaryMetricOverride) _dictionaryMetricOverride[pair.Key] = new ThinFloatMedianMeasurement(pair.Value);
			}
		}

		/// <summary>
		/// Base parameters are always taken at version 4 whatever version is requested;
		/// RandomizeUtility then adds the SSH version entry for the requested version under
		/// RandomizeVersionSshKey.
		/// </summary>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> parametersReturn;
			parametersReturn = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);	// This does not include version of end of record version
			return RandomizeUtility.GetVersionParameters(version, parametersReturn, CurrentVersionValueSsh, RandomizeVersionSshKey);
		}

		/// <summary>
		/// Any other subclass, or null, compares unequal; a matching type goes on to the typed
		/// overload.
		/// </summary>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			SyntheticNodeSshRawData otherSsh = other as SyntheticNodeSshRawData;
			return (otherSsh != null && Equals(otherSsh));
		}

		public bool Equals(SyntheticNodeSshRawData other)
		{
			if (base.Equals(other))
			{
				// True when either side, not only both, came from binary storage.
				bool bothReadFromBinaryFile = (this.IsReadFromBinary || other.IsReadFromBinary);

				// Binary storage carries the version and override dictionaries but not the output,
				// so records from binary compare those three; otherwise output is compared
				// instead. The timing fields, size and return code are compared in every case.
				if ((bothReadFromBinaryFile
						? this._versionSsh.Equals(other._versionSsh) && ObjectUtility.Equals(this._dictionaryDimensionOverride, other._dictionaryDimensionOverride) && ObjectUtility.Equals(this._dictionaryMetricOverride, other._dictionaryMetricOverride)
						: string.Equals(this._output, other._output)
					)
					&& _authTimeMSec.Equals(other._authTimeMSec)
					&& BannerExchangeTimeMSec.Equals(other.BannerExchangeTimeMSec)
					&& _connectTimeMSec.Equals(other._connectTimeMSec)
					&& _dnsTimeMSec.Equals(other._dnsTimeMSec)
					&& _execCommandResultsSize.Equals(other._execCommandResultsSize)
					&& _execCommandTimeMSec.Equals(other._execCommandTimeMSec)
					&& _keyExchTimeMSec.Equals(other._keyExchTimeMSec)
					&& ObjectUtility.Equals(this._returnCode, other._returnCode)
					&& ServiceRequestExchangeTimeMSec.Equals(other.ServiceRequestExchangeTimeMSec)
				)
				{
					return true;
				}
			}
			return false;
		}

		public override byte JsonVersion
		{
			get { return CurrentJsonVersion; }
		}

		/// <summary>
		/// Nulls every measured field and both dictionaries, but leaves _versionSsh and
		/// _doCustomInsightHandling as they were.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			this._authTimeMSec = null;
			this.BannerExchangeTimeMSec = null;
			this._connectTimeMSec = null;
			this._dnsTimeMSec = null;
			this._execCommandResultsSize = null;
			this._execCommandTimeMSec = null;
			this._keyExchTimeMSec = null;
			this._output = null;
			this._returnCode = null;
			this.ServiceRequestExchangeTimeMSec = null;
			this._dictionaryDimensionOverride = null;
			this._dictionaryMetricOverride = null;
		}

		/// <summary>
		/// Returns a copy built by the copy constructor, so it has its own override dictionaries.
		/// </summary>
		public override object Clone()
		{
			return new SyntheticNodeSshRawData(this);
		}

		/// <summary>
		/// The nine SSH metrics map to their fields as doubles, null when unmeasured. Any other
		/// metric type is looked up in the metric overrides, returning that measurement's Average,
		/// and only then passed to the base class. A metric type with a case in the switch
		/// therefore never reaches the override dictionary here.
		/// </summary>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? doubleReturn = null;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.AuthenticationTime:
				doubleReturn = (_authTimeMSec.HasValue ? (double)_authTimeMSec.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.BannerExchangeTime:
				doubleReturn = (BannerExchangeTimeMSec.HasValue ? (double)BannerExchangeTimeMSec.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.ConnectionTime:
				doubleReturn = (_connectTimeMSec.HasValue ? (double)_connectTimeMSec.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.DnsTime:
				doubleReturn = (_dnsTimeMSec.HasValue ? (double)_dnsTimeMSec.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.ExecCommandByteReceive:
				doubleReturn = (_execCommandResultsSize.HasValue ? (double)_execCommandResultsSize.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.ServiceRequestExchangeTime:
				doubleReturn = (ServiceRequestExchangeTimeMSec.HasValue ? (double)ServiceRequestExchangeTimeMSec.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.KeyExchangeTime:
				doubleReturn = (_keyExchTimeMSec.HasValue ? (double)_keyExchTimeMSec.Value : (double?)null);
				break;

				case AvailablePartitionTestReportMetricType.Throughput:
				doubleReturn = Throughput;
				break;

				case AvailablePartitionTestReportMetricType.ExecCommandTime:
				doubleReturn = (_execCommandTimeMSec.HasValue ? (double)_execCommandTimeMSec.Value : (double?)null);
				break;

				default:
				ThinFloatMedianMeasurement measurement = null;
				// With a null dictionary the null-conditional gives null, and GetValueOrDefault
				// turns that into false, so the base class is asked.
				if ((_dictionaryMetricOverride?.TryGetValue(metricType, out measurement)).GetValueOrDefault())
				{
					doubleReturn = measurement.Average;
				}
				else
				{
					doubleReturn = base.GetMetricValue(metricType, helperData);
				}
				break;
			}
			return doubleReturn;
		}

		/// <summary>
		/// Same dispatch as GetMetricValue, but feeds the field into the given measurement and
		/// reports whether a value was found; the static base helper decides what an absent field
		/// means.
		/// </summary>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			bool foundReturn;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.AuthenticationTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _authTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.BannerExchangeTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, BannerExchangeTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.ConnectionTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _connectTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.DnsTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _dnsTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.ExecCommandByteReceive:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _execCommandResultsSize);
					break;

				case AvailablePartitionTestReportMetricType.ServiceRequestExchangeTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, ServiceRequestExchangeTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.KeyExchangeTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _keyExchTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.Throughput:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, Throughput);
					break;

				case AvailablePartitionTestReportMetricType.ExecCommandTime:
					foundReturn = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _execCommandTimeMSec);
					break;

				default:
				ThinFloatMedianMeasurement measurementThese = null;
				if ((_dictionaryMetricOverride?.TryGetValue(metricType, out measurementThese)).GetValueOrDefault())
				{
					foundReturn = true;
					// The whole accumulated override measurement is merged in, not only its
					// average.
					measurement.Aggregate(measurementThese);
				}
				else
				{
					foundReturn = base.AggregateMeasurement(measurement, metricType, helperData);
				}
				break;
			}
			return foundReturn;
		}

		/// <summary>
		/// ReturnCode is answered first, so no dimension override can replace it; it returns the
		/// nullable uint boxed, which is null when no code was recorded. Other dimensions use the
		/// override string when present, then the base class.
		/// </summary>
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			string stringValue = null;
			if (filter.FilterType == AvailableLightCustomReportNonDateKey.ReturnCode)
				return ReturnCode;
			if ((_dictionaryDimensionOverride?.TryGetValue(filter.FilterType, out stringValue)).GetValueOrDefault())
				return stringValue;
			return base.GetDimensionKey(filter, delGenerateObject);
		}

		/// <summary>
		/// Only CurlHost and CommandRange are checked; every other dimension is accepted as is.
		/// </summary>
		private bool ValidateDimension(AvailableLightCustomReportNonDateKey dimension, string value)
		{
			bool isValid = true;

			switch (dimension)
			{
				case AvailableLightCustomReportNonDateKey.CurlHost:
					{
						IPAddress iPAddress;
						isValid = IPAddress.TryParse(value, out iPAddress);
					}
					break;
				case AvailableLightCustomReportNonDateKey.CommandRange:
					{
						int commandRange;
						// Accepts whole numbers from 100 up to 599: "404" passes, while "600",
						// "99" and "abc" fail.
						if (!(int.TryParse(value, out commandRange) && (commandRange >= 100) && (commandRange < 600)))
							isValid = false;
					}
					break;
			}
			return isValid;
		}

		/// <summary>
		/// Fills the object with generated data in stage order: DNS, connect, authentication, key
		/// exchange, then command. Each error check stops the chain, so fields after the failing
		/// stage stay null.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			int i;
			// Clearing first is what leaves later stages null after an early return; without it,
			// values from an earlier call would remain.
			Clear();
			base.Randomize(parameters);
			VersionSsh = RandomizeUtility.RandomByte(parameters, RandomizeVersionSsh);
			AvailableSshErrorCode errorCode = (AvailableSshErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
			// The error code is stored only when the base Version is above 1, but it still
			// controls the early returns below.
			if (this.Version > 1) this.ErrorCode = (int)errorCode;
			_dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
			// Example: if IsErrorConnection is true, only the DNS and connect times are set and
			// everything after remains null.
			if (SshData.IsErrorDns(errorCode)) return;
			_connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
			if (SshData.IsErrorConnection(errorCode)) return;
			_authTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAuthTimeMSec);
			if (SshData.IsErrorAuthentication(errorCode)) return;
			_keyExchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeKeyExchangeTimeMSec);
			if (SshData.IsErrorExecCommand(errorCode)) return;
			_execCommandResultsSize = RandomizeUtility.RandomInt(parameters, RandomizeExecCommandResultsSize);
			_execCommandTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeExecCommandTimeMSec);
			// The version gates match the binary layout, so generated data always holds only
			// fields that the drawn version can write.
			if (this._versionSsh > 1)
			{
				this._returnCode = RandomizeUtility.RandomUInt(parameters, RandomizeReturnCode);
				if (this._versionSsh > 2)
				{
					byte overrideCount = RandomizeUtility.RandomByte(parameters, RandomizeDimensionOverrideCount);
					if (0 < overrideCount)
					{
						// Capacity 1 + 2 × count keeps the dictionary from resizing while filling.
						this._dictionaryDimensionOverride = new Dictionary<AvailableLightCustomReportNonDateKey, string>(1 + 2 * overrideCount);
						for (i = 0; i < overrideCount; i++)
						{
							// Keys are drawn independently, so a repeated key overwrites the
							// earlier entry and the dictionary may end with fewer entries than the
							// drawn count.
							this._dictionaryDimensionOverride[(AvailableLightCustomReportNonDateKey)(ushort)RandomizeUtility.RandomInt(parameters, RandomizeDimensionKey)] = RandomizeUtility.RandomString(parameters, RandomizeDimensionValue);
						}
					}

					overrideCount = RandomizeUtility.RandomByte(parameters, RandomizeMetricOverrideCount);
					if (0 < overrideCount)
					{
						this._dictionaryMetricOverride = new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>(1 + 2 * overrideCount);
						for (i = 0; i < overrideCount; i++)
						{
							// Each metric override holds a single random value from 1 to 10000, so
							// its Average equals that value.
							this._dictionaryMetricOverride[(AvailablePartitionTestReportMetricType)RandomizeUtility.RandomInt(parameters, RandomizeMetricKey)] = new ThinFloatMedianMeasurement((float)RandomizeUtility.RandomInt(parameters, RandomizeMetricValue));
						}
					}
					if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasOutput)) Output = RandomizeUtility.RandomString(parameters, RandomizeOutput);
					if (this._versionSsh > 3)
					{
						this.BannerExchangeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBannerExchangeTimeMSec);
						this.ServiceRequestExchangeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeServiceRequestExchangeTimeMSec);
					}
				}
			}
		}

		/// <summary>
		/// Copies results from an SSH test only; any other result type returns before even the base
		/// update runs.
		/// </summary>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			if (!(data is SyntheticNodeSshTestResultsData sshData))
				return;

			base.Update(data, useTransactionValue);
			// The DNS time and the output are always taken; Output becomes null when ContentData
			// is not a string.
			this._dnsTimeMSec = sshData.ResponseTimeMSecDns;
			this.Output = data.ContentData as string;
			// Each later stage is copied only when the previous stage did not fail or still
			// reported a positive time. Example: a DNS failure with a connect time of 0 leaves
			// connect, key exchange, authentication and command fields untouched.
			if (!sshData.HasDnsFailure || 0 < sshData.ResponseTimeMSecConnect)
			{
				this._connectTimeMSec = sshData.ResponseTimeMSecConnect;
				if (!sshData.HasConnectionFailure || 0 < sshData.ResponseTimeMSecSsl || (0 < sshData.ResponseTimeMSecAuthentication))
				{
					this._keyExchTimeMSec = sshData.ResponseTimeMSecSsl;
					this._authTimeMSec = sshData.ResponseTimeMSecAuthentication;
					this.BannerExchangeTimeMSec = sshData.BannerExchangeTimeMSec;
					this.ServiceRequestExchangeTimeMSec = sshData.ServiceRequestExchangeTimeMSec;
					// Command timing, result size and return code are copied only if neither
					// authentication nor command execution failed, or if a positive receive time
					// was still measured.
					if (!(sshData.HasAuthenticationFailure || sshData.HasExecCommandFailure) || 0 < sshData.ResponseTimeMSecReceive)
					{
						this._execCommandTimeMSec = sshData.ResponseTimeMSecReceive;
						this._execCommandResultsSize = sshData.ExecCommandResultsBytes;
						this._returnCode = sshData.ReturnCode;
					}
				}
			}
		}

		/// <summary>
		/// Reads the SSH part after the base part, in the exact order WriteNoEndOfRecord writes it;
		/// any change to one must be mirrored in the other.
		/// </summary>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			string stringBuffer = null;

			base.ReadNoEndOfRecord(reader);
			// Binary storage never holds output, and holds the return code only above version 1,
			// so both are reset to keep values from a previous read out of this record.
			this._returnCode = null;
			this._output = null;
			// Assigned directly, bypassing the VersionSsh setter's validation, so later gates use
			// the stored byte as is.
			this._versionSsh = reader.ReadByte();
			BinaryFileUtility.ReadNullable(reader, out this._authTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out this._connectTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out this._dnsTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out this._execCommandResultsSize);
			BinaryFileUtility.ReadNullable(reader, out this._execCommandTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out this._keyExchTimeMSec);
			if (this._versionSsh > 1)
			{
				BinaryFileUtility.ReadNullable(reader, out this._returnCode);
				if (this._versionSsh > 2)
				{
					// A zero count stores null rather than an empty dictionary, matching the null
					// default.
					byte count = reader.ReadByte();
					if (0 < count)
					{
						this._dictionaryDimensionOverride = new Dictionary<AvailableLightCustomReportNonDateKey, string>();
						for (int i = 0; i < count; i++)
						{
							AvailableLightCustomReportNonDateKey key;
							// Versions above 4 store dimension keys in two bytes; older files use
							// one byte, so the width must follow the record's version and not the
							// current one.
							if (this._versionSsh > 4)
								key = (AvailableLightCustomReportNonDateKey)reader.ReadUInt16();
							else
								key = (AvailableLightCustomReportNonDateKey)reader.ReadByte();
							BinaryFileUtility.ReadVarString1(reader, ref stringBuffer);
							this._dictionaryDimensionOverride[key] = stringBuffer;
						}
					}
					else
					{
						this._dictionaryDimensionOverride = null;
					}
					count = reader.ReadByte();
					if (0 < count)
					{
						this._dictionaryMetricOverride = new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>();
						AvailablePartitionTestReportMetricType metricType;
						ThinFloatMedianMeasurement measurement;
						for (int i = 0; i < count; i++)
						{
							// Metric keys are always two signed bytes, followed by the
							// measurement's own serialized form.
							metricType = (AvailablePartitionTestReportMetricType)reader.ReadInt16();
							measurement = new ThinFloatMedianMeasurement();
							measurement.Read(reader);
							this._dictionaryMetricOverride[metricType] = measurement;
						}
					}
					else
					{
						this._dictionaryMetricOverride = null;
					}
					// Without this block, banner and service-request times keep whatever value
					// they held before the read.
					if (this._versionSsh > 3)
					{
						int? timeMSec;
						BinaryFileUtility.ReadNullable(reader, out timeMSec);
						BannerExchangeTimeMSec = timeMSec;
						BinaryFileUtility.ReadNullable(reader, out timeMSec);
						ServiceRequestExchangeTimeMSec = timeMSec;
					}
				}
			}
		}

		/// <summary>
		/// Writes the SSH part after the base part in the order ReadNoEndOfRecord expects, with the
		/// same version gates.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			// The version byte comes from ValidateVersionForWriting, which takes the field by
			// reference and so may change _versionSsh before the gates below read it.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionSsh, CurrentVersionValueSsh));
			BinaryFileUtility.WriteNullable(writer, this._authTimeMSec);
			BinaryFileUtility.WriteNullable(writer, this._connectTimeMSec);
			BinaryFileUtility.WriteNullable(writer, this._dnsTimeMSec);
			BinaryFileUtility.WriteNullable(writer, this._execCommandResultsSize);
			BinaryFileUtility.WriteNullable(writer, this._execCommandTimeMSec);
			BinaryFileUtility.WriteNullable(writer, this._keyExchTimeMSec);
			if (this._versionSsh > 1)
			{
				BinaryFileUtility.WriteNullable(writer, this._returnCode);
				if (this._versionSsh > 2)
				{
					// A null dictionary writes count 0 and no entries; the count is cast to byte,
					// so it is one byte on disk.
					byte count = (byte)(this._dictionaryDimensionOverride?.Count).GetValueOrDefault();
					writer.Write(count);
					if (0 != count)
					{
						foreach (AvailableLightCustomReportNonDateKey key in this._dictionaryDimensionOverride.Keys)
						{
							// Key width follows the version being written: two bytes above version
							// 4, one byte otherwise.
							if (this._versionSsh > 4)
								writer.Write((ushort)key);
							else
								writer.Write((byte)key);
							BinaryFileUtility.WriteVarString1(writer, this._dictionaryDimensionOverride[key]);
						}
					}
					// Each metric entry is a two-byte key followed by the measurement's Write
					// output, which is the form measurement.Read expects.
					count = (byte)(this._dictionaryMetricOverride?.Count).GetValueOrDefault();
					writer.Write(count);
					if (0 != count)
					{
						foreach (AvailablePartitionTestReportMetricType key in this._dictionaryMetricOverride.Keys)
						{
							writer.Write((short)key);
							this._dictionaryMetricOverride[key].Write(writer);
						}
					}
					if (this._versionSsh > 3)
					{
						BinaryFileUtility.WriteNullable(writer, BannerExchangeTimeMSec);
						BinaryFileUtility.WriteNullable(writer, ServiceRequestExchangeTimeMSec);
					}
				}
			}
		}

		/// <summary>
		/// Sets only fields whose key is present with an integer or string value; missing or
		/// mistyped keys leave the current values alone. The version and override dictionaries are
		/// not part of JSON.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);
			// The return code passes through ValidateUInt with uint.MaxValue as the limit before
			// it is stored.
			if (dictionary.TryGetValue(JsonKeyReturnCode, out var value) && value.IsInteger) this._returnCode = MathUtility.ValidateUInt(value.IntegerObject, uint.MaxValue);
			if (dictionary.TryGetValue(JsonKeyOutput, out value) && value.IsString) this.Output = value.StringObject;
			// Timings sit in a nested group; when the group is absent, every timing stays
			// unchanged.
			var dictionaryTimings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
			if (null != dictionaryTimings)
			{
				if (dictionaryTimings.TryGetValue("Auth", out value) && value.IsInteger) this._authTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
				if (dictionaryTimings.TryGetValue("Connect", out value) && value.IsInteger) this._connectTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
				if (dictionaryTimings.TryGetValue("Dns", out value) && value.IsInteger) this._dnsTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
				if (dictionaryTimings.TryGetValue(JsonSubkeyExecCmdTimeMSec, out value) && value.IsInteger) this._execCommandTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
				if (dictionaryTimings.TryGetValue("Ssl", out value) && value.IsInteger) this._keyExchTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
				if (dictionaryTimings.TryGetValue(JsonSubKeyBannerExchangeTimeMSec, out value) && value.IsInteger) this.BannerExchangeTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
				if (dictionaryTimings.TryGetValue(JsonSubKeyServiceRequestExchangeTimeMSec, out value) && value.IsInteger) this.ServiceRequestExchangeTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
			}
			var dictionaryByteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
			if (null != dictionaryByteCounters)
			{
				if (dictionaryByteCounters.TryGetValue(JsonSubkeyExecCmdResultsSize, out value) && value.IsInteger) this._execCommandResultsSize = MathUtility.ValidateInt(value.IntegerObject);
			}
		}

		/// <summary>
		/// Null fields and an empty or null output are left out, so a round trip through Read
		/// leaves those fields unchanged rather than setting them to null.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);
			if (this._returnCode.HasValue) dictionary[JsonKeyReturnCode] = new JsonObject((long)this._returnCode.Value);
			if (!string.IsNullOrEmpty(this._output)) dictionary[JsonKeyOutput] = new JsonObject(this._output);
			// The timings and byte-counter groups are requested whether or not any value is
			// written into them.
			IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
			if (this._authTimeMSec.HasValue) dictionaryTimings["Auth"] = new JsonObject((long)this._authTimeMSec.Value);
			if (this.BannerExchangeTimeMSec.HasValue) dictionaryTimings[JsonSubKeyBannerExchangeTimeMSec] = new JsonObject((long)this.BannerExchangeTimeMSec.Value);
			if (this._connectTimeMSec.HasValue) dictionaryTimings["Connect"] = new JsonObject((long)this._connectTimeMSec.Value);
			if (this._dnsTimeMSec.HasValue) dictionaryTimings["Dns"] = new JsonObject((long)this._dnsTimeMSec.Value);
			if (this._execCommandTimeMSec.HasValue) dictionaryTimings[JsonSubkeyExecCmdTimeMSec] = new JsonObject((long)this._execCommandTimeMSec.Value);
			if (this._keyExchTimeMSec.HasValue) dictionaryTimings["Ssl"] = new JsonObject((long)this._keyExchTimeMSec.Value);
			if (this.ServiceRequestExchangeTimeMSec.HasValue) dictionaryTimings[JsonSubKeyServiceRequestExchangeTimeMSec] = new JsonObject((long)this.ServiceRequestExchangeTimeMSec.Value);
			IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
			if (this._execCommandResultsSize.HasValue) dictionaryByteCounters[JsonSubkeyExecCmdResultsSize] = new JsonObject((long)this._execCommandResultsSize.Value);
		}

		/// <summary>
		/// Subkey and key names shared by the JSON and XML readers and writers; renaming one breaks
		/// reading of data already written.
		/// </summary>
		internal const string JsonSubKeyBannerExchangeTimeMSec = "BannerExchange";
		private const string JsonSubkeyExecCmdTimeMSec = "Wait";
		private const string JsonSubkeyExecCmdSize = "Command";
		private const string JsonSubkeyExecCmdResultsSize = "Receive";
		internal const string JsonSubKeyServiceRequestExchangeTimeMSec = "ServiceRequestExchange";
		private const string JsonKeyOutput = "Output";
		private const string JsonKeyReturnCode = "ReturnCode";

		/// <summary>
		/// Mirrors the JSON reader with element names: each field is set only when its element
		/// exists, timings sit under the timings element and result size under the byte-counter
		/// element.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			base.Read(parent);
			XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyReturnCode);
			if (null != node) this._returnCode = XmlUtility.GetXmlNodeUInt(node);
			node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyOutput);
			if (null != node) this.Output = XmlUtility.GetXmlNodeString(node);
			XmlNode nodeTimings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
			if (null != nodeTimings)
			{
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, "Auth");
				if (null != node) this._authTimeMSec = XmlUtility.GetXmlNodeInt(node);
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, "Connect");
				if (null != node) this._connectTimeMSec = XmlUtility.GetXmlNodeInt(node);
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, "Dns");
				if (null != node) this._dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, JsonSubkeyExecCmdTimeMSec);
				if (null != node) this._execCommandTimeMSec = XmlUtility.GetXmlNodeInt(node);
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, "Ssl");
				if (null != node) this._keyExchTimeMSec = XmlUtility.GetXmlNodeInt(node);
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, JsonSubKeyBannerExchangeTimeMSec);
				if (null != node) this.BannerExchangeTimeMSec = XmlUtility.GetXmlNodeInt(node);
				node = XmlUtility.GetXmlNodeForReading(nodeTimings, JsonSubKeyServiceRequestExchangeTimeMSec);
				if (null != node) this.ServiceRequestExchangeTimeMSec = XmlUtility.GetXmlNodeInt(node);
			}
			XmlNode nodeByteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
			if (null != nodeByteCounters)
			{
				node = XmlUtility.GetXmlNodeForReading(nodeByteCounters, JsonSubkeyExecCmdResultsSize);
				if (null != node) this._execCommandResultsSize = XmlUtility.GetXmlNodeInt(node);
			}
		}

		/// <summary>
		/// Mirrors the JSON writer: only fields with values get an element, and output is written
		/// only when non-empty.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			if (this._returnCode.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyReturnCode, this._returnCode.Value);
			if (!string.IsNullOrEmpty(this._output)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyOutput, this._output);
			XmlNode nodeTimings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
			if (this.BannerExchangeTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, JsonSubKeyBannerExchangeTimeMSec, this.BannerExchangeTimeMSec.Value);
			if (this._dnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, "Dns", this._dnsTimeMSec.Value);
			if (this._connectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, "Connect", this._connectTimeMSec.Value);
			if (this._keyExchTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, "Ssl", this._keyExchTimeMSec.Value);
			if (this._authTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, "Auth", this._authTimeMSec.Value);
			if (this._execCommandTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, JsonSubkeyExecCmdTimeMSec, this._execCommandTimeMSec.Value);
			if (this.ServiceRequestExchangeTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeTimings, document, JsonSubKeyServiceRequestExchangeTimeMSec, this.ServiceRequestExchangeTimeMSec.Value);
			XmlNode nodeByteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
			if (this._execCommandResultsSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(nodeByteCounters, document, JsonSubkeyExecCmdResultsSize, this._execCommandResultsSize.Value);
		}

		/// <summary>
		/// Keywords are compared lowercased, and both spellings of the byte-receive keyword are
		/// accepted. Unmeasured values and null output expand to an empty string, so every keyword
		/// handled here returns true; anything else goes to the base class.
		/// </summary>
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			switch (keyword.ToLowerInvariant())
			{
				case "byterecieve":
				case "bytereceive":
				result = (this._execCommandResultsSize.HasValue ? this._execCommandResultsSize.Value.ToString() : string.Empty);
				break;

				case "output":
				result = this._output ?? string.Empty;
				break;

				case "returncode":
				result = (this._returnCode.HasValue ? this._returnCode.Value.ToString() : string.Empty);
				break;

				case "timingauth":
				result = (this._authTimeMSec.HasValue ? this._authTimeMSec.Value.ToString() : string.Empty);
				break;

				case "timingbannerexchange":
				result = (this.BannerExchangeTimeMSec.HasValue ? this.BannerExchangeTimeMSec.Value.ToString() : string.Empty);
				break;

				case "timingconnect":
				result = (this._connectTimeMSec.HasValue ? this._connectTimeMSec.Value.ToString() : string.Empty);
				break;

				case "timingdns":
				result = (this._dnsTimeMSec.HasValue ? this._dnsTimeMSec.Value.ToString() : string.Empty);
				break;

				case "timingservicerequestexchange":
				result = (this.ServiceRequestExchangeTimeMSec.HasValue ? this.ServiceRequestExchangeTimeMSec.Value.ToString() : string.Empty);
				break;

				case "timingssl":
				result = (this._keyExchTimeMSec.HasValue ? this._keyExchTimeMSec.Value.ToString() : string.Empty);
				break;

				case "timingwait":
				result = (this._execCommandTimeMSec.HasValue ? this._execCommandTimeMSec.Value.ToString() : string.Empty);
				break;

				default:
				return base.HandleMacros(keyword, parameters, out result);
			}
			return (null != result);
		}

		/// <summary>
		/// Turns a custom dimension into a report dimension override when custom-insight handling
		/// is on and its feeder element names an allowed dimension. It returns true for any allowed
		/// override even when the value is rejected or an earlier value is kept, so the first valid
		/// value for a dimension wins. Example: CommandRange "700" returns true but stores nothing.
		/// </summary>
		public override bool AggregateCustomDimensionAsDimension(SyntheticNodeCustomTestDataElementDimension dimension)
		{
			if (!this._doCustomInsightHandling)
				return false;
			bool foundReturn = false;
			// A missing job instance or unknown id gives null, so the method returns false.
			FeederCustomTestDataElement feederCustomTestDataElement = FeederCustomTestDataElementJob.Instance?[dimension.Id];
			if (feederCustomTestDataElement != null)
			{
				AvailableLightCustomReportNonDateKey? filterOverride = feederCustomTestDataElement.DimensionOverride;
				if (filterOverride.HasValue && _hashSetAllowedDimensionOverride.Contains(filterOverride.Value))
				{
					foundReturn = true;
					// The dictionary is created as soon as an allowed override arrives, even if
					// the value is then rejected.
					this._dictionaryDimensionOverride ??= new Dictionary<AvailableLightCustomReportNonDateKey, string>();
					if (!this._dictionaryDimensionOverride.ContainsKey(filterOverride.Value) && ValidateDimension(filterOverride.Value, dimension.Value))
						this._dictionaryDimensionOverride[filterOverride.Value] = dimension.Value;
				}
			}
			return foundReturn;
		}

		/// <summary>
		/// Like the dimension version, but every value for the same allowed metric type is
		/// aggregated into one measurement, so repeated custom metrics combine and GetMetricValue
		/// reports their average.
		/// </summary>
		public override bool AggregateCustomMetricAsMetric(SyntheticNodeCustomTestDataElementMetric metric)
		{
			if (!this._doCustomInsightHandling)
				return false;
			bool foundReturn = false;
			FeederCustomTestDataElement feederCustomTestDataElement = FeederCustomTestDataElementJob.Instance?[metric.Id];
			if (null != feederCustomTestDataElement)
			{
				AvailablePartitionTestReportMetricType? metricTypeOverride = feederCustomTestDataElement.MetricOverride;
				if (metricTypeOverride.HasValue && _hashSetAllowedMetricOverride.Contains(metricTypeOverride.Value))
				{
					foundReturn = true;
					this._dictionaryMetricOverride = this._dictionaryMetricOverride ?? new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>();
					ThinFloatMedianMeasurement measurement;
					if (!this._dictionaryMetricOverride.TryGetValue(metricTypeOverride.Value, out measurement))
					{
						measurement = new ThinFloatMedianMeasurement();
						this._dictionaryMetricOverride[metricTypeOverride.Value] = measurement;
					}
					// Aggregation starts from an empty measurement the first time a metric type is
					// seen.
					measurement.Aggregate(metric.Value);
				}
			}
			return foundReturn;
		}

		/// <summary>
		/// Adds the SSH column headings after the base ones for the monitor table.
		/// </summary>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			html.Append(base.GetMonitorHeaderAdditional(format));
			html.Th("DNS<br/>Time").Th("Connect<br/>Time").Th("Key-Exchange<br/>Time").Th("Authentication<br/>Time").Th("Exec-Command<br/>Size").Th("Exec-Command<br/>Time").Th("Exec-Command-Results<br/>Size").Th("Return-Code").Th("Banner-Exchange<br>Time").Th("Service-Exchange<br>Time").Th("Dimension-Overrides").Th("Metric-Overrides");
			return html.ToString();
		}

		/// <summary>
		/// Adds the SSH cells after the base ones; unmeasured values go through MakeTdString.
		/// </summary>
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();

			html.Append(base.GetMonitorContentAdditional(format));
			html.Td(MakeTdString(_dnsTimeMSec)).Td(MakeTdString(_connectTimeMSec)).Td(MakeTdString(_keyExchTimeMSec)).Td(MakeTdString(_authTimeMSec)).Td(MakeTdString(_execCommandTimeMSec)).Td(MakeTdString(_execCommandResultsSize)).Td(MakeTdString(_returnCode)).Td(MakeTdString(BannerExchangeTimeMSec)).Td(MakeTdString(ServiceRequestExchangeTimeMSec));
			// Each override dictionary is shown as a nested key-value table in one cell, or a
			// non-breaking space when it is null so the row keeps its cell count.
			if (null != this._dictionaryDimensionOverride)
			{
				html.Td().TableKeyValueHeader();
				foreach (KeyValuePair<AvailableLightCustomReportNonDateKey, string> pair in this._dictionaryDimensionOverride)
				{
					html.TableKeyValueRecord(pair.Key.ToString(), pair.Value);
				}
				html.TdEnd();
			}
			else
			{
				html.Td("&nbsp;");
			}
			if (null != this._dictionaryMetricOverride)
			{
				html.Td().TableKeyValueHeader();
				foreach (KeyValuePair<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement> pair in this._dictionaryMetricOverride)
				{
					// Metric overrides are shown by their average, the same value GetMetricValue
					// returns.
					html.TableKeyValueRecord(pair.Key.ToString(), pair.Value.Average);
				}
				html.TdEnd();
			}
			else
			{
				html.Td("&nbsp;");
			}
			return html.ToString();
		}

		private delegate IMeasurement GetMeasurementFn(SyntheticNodeSshRawData data);
	}
}
