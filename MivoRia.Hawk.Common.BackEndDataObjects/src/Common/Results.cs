/*
 * Models one stored monitoring result: an envelope of division, machine, partition, product, id,
 * timestamp, monitor type and client address wrapped around a primary IResultsData payload and an
 * optional secondary payload. ResultsDataFinal returns the secondary payload when it is present,
 * and most typed accessors, key strings, waterfall flags and the ping, trace-route, DNS-trace and
 * Wi-Fi lookups cast that value. Write and Read lay the fields out in a binary order that depends
 * on the version, optionally compressing everything after the compression flag, and Read builds
 * each payload from the monitor type through CreateTestResultsData. Randomize,
 * PrepareReaderWriterComparison and Equals let a random record be written, read back and compared
 * with the original. Extra constructors derive ping, trace-route, DNS-trace and Wi-Fi records from
 * a primary record, and CompareTo orders records by division and then by a payload comparison
 * chosen by monitor type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// The CPMember order numbers and JSON keys on DivisionId, IsInstantaneous, MonitorTypeValue,
	/// ResultsData, ResultsDataSecondary and ResultsId repeat the ByteKey and JsonKey constants
	/// declared below, so a change to one set has to be made to the other as well.
	/// </summary>
	[CPDataContract(72)]
	[DataContract]
	[Serializable]
	public class Results : BaseVersionedData, ICloneable, IComparable<Results>, IEquatable<Results>, IKey, IRandomize
	{
		/// <summary>
		/// Equal to the literal 18 used by CurrentVersion, RandomizeVersion and
		/// GetVersionParameters. Raising the format version means updating all four and adding a
		/// matching branch to Write, Read and Randomize.
		/// </summary>
		public const byte CurrentVersionValue = 18;

		public const byte MinVersionValue = 2;

		/// <summary>
		/// Randomize swaps a BGP peer-status monitor type for SyntheticNodeHttpPageLoad when the
		/// version is below this value.
		/// </summary>
		public const byte MinVersionValueForBgpPushStatus = 6;

		/// <summary>
		/// Write and Read store the IsInstantaneous flag only from this version on, through their
		/// version &gt; 4 checks.
		/// </summary>
		public const byte MinVersionValueForInstantTest = 5;

		public const string ClassName = "Results";

		/// <summary>
		/// Keys into the parameters dictionary that Randomize receives. Each key equals the name
		/// given to the matching static RandomizeParameter below.
		/// </summary>
		public const string RandomizeDivisionIdKey = "Results.DivisionId";

		public const string RandomizeMachineIdKey = "Results.MachineId";

		public const string RandomizeHasOriginalActualRuntimeKey = "Results.HasOriginalActualRuntime";

		public const string RandomizeIsCompressedKey = "Results.IsCompressed";

		public const string RandomizeMonitorTypeKey = "Results.MonitorType";

		public const string RandomizeOriginalActualRuntimeKey = "Results.OriginalActualRuntime";

		public const string RandomizePartitionIdKey = "Results.PartitionId";

		public const string RandomizeProductIdKey = "Results.ProductId";

		public const string RandomizeResultsIdKey = "Results.ResultsId";

		public const string RandomizeIsInstantaneousdKey = "Results.IsInstantaneous";

		public const string RandomizeResultsSecondaryKey = "Results.ResultsSecondary";

		public const string RandomizeResultsVersionKey = "Results.ResultsVersion";

		public const string RandomizeDebugOnErrorTransactionStepIndexKey = "Results.DebugOnErrorTransactionStepIndex";

		public const string RandomizeTimestampKey = "Results.Timestamp";

		public const string RandomizeTimeZoneIdKey = "Results.TimeZoneId";

		public const string RandomizeUserHostAddressKey = "Results.UserHostAddress";

		public const string RandomizeUtcNowKey = "Results.UtcNow";

		public const string RandomizeVersionKey = "Results.Version";

		public const int TimePaddedHours = 2;

		public const int MaxUrlLength = 1000;

		public const int MaxStepNameLength = 64;

		/// <summary>
		/// ConvertToByteArray passes the same value, written there as a literal, to
		/// BinaryFileUtility.
		/// </summary>
		private const int DefaultConvertToBytesSize = 8192;

		/// <summary>
		/// Short JSON property names. Each one equals the JsonKey on the matching CPMember
		/// property.
		/// </summary>
		private const string JsonKeyDivisionId = "D";

		private const string JsonKeyIsInstantaneous = "IN";

		private const string JsonKeyMonitorType = "MT";

		private const string JsonKeyResultsData = "R";

		private const string JsonKeyResultsDataSecondary = "R2";

		private const string JsonKeyResultsId = "ID";

		/// <summary>
		/// Field numbers for the byte encoding. Each equals the CPMember order number of the
		/// property it names.
		/// </summary>
		private const byte ByteKeyDivisionId = 1;

		private const byte ByteKeyIsInstantaneous = 2;

		private const byte ByteKeyMonitorType = 3;

		private const byte ByteKeyResultsData = 4;

		private const byte ByteKeyResultsDataSecondary = 5;

		private const byte ByteKeyResultsId = 6;

		private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter("Results.DivisionId", 1L, 10L);

		private static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter("Results.MachineId", 1L, 10L);

		private static readonly RandomizeParameter RandomizeHasOriginalActualRuntime = new BooleanRandomizeParameter("Results.HasOriginalActualRuntime", 10);

		private static readonly RandomizeParameter RandomizeIsCompressed = new BooleanRandomizeParameter("Results.IsCompressed");

		/// <summary>
		/// The candidate monitor types are the billing types from SyntheticUtility with two extra
		/// raw values appended to the list.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter("Results.MonitorType", (from monitor in SyntheticUtility.MonitorTypesForBilling
			select (long)monitor).Concat(new long[2] { 1L, 44L }).ToArray());

		private static readonly RandomizeParameter RandomizeOriginalActualRuntime = new RandomizeParameter("Results.OriginalActualRuntime", 1L, 24L);

		private static readonly RandomizeParameter RandomizePartitionId = new RandomizeParameter("Results.PartitionId", 1L, 3L);

		private static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter("Results.ProductId", 1L, 10L);

		private static readonly RandomizeParameter RandomizeResultsId = new RandomizeParameter("Results.ResultsId", 1L, 100L);

		/// <summary>
		/// Randomize reads this parameter only for synthetic monitor types and only when the
		/// version is above 4.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsInstantaneous = new BooleanRandomizeParameter("Results.IsInstantaneous", 0);

		/// <summary>
		/// The list holds four zeros and a single 1. Randomize reads it through RandomBoolean to
		/// decide whether to build a secondary payload.
		/// </summary>
		private static readonly RandomizeParameter RandomizeResultsSecondary = new RandomizeParameter("Results.ResultsSecondary", 0L, 0L, 0L, 0L, 1L);

		private static readonly RandomizeParameter RandomizeResultsVersion = new RandomizeParameter("Results.ResultsVersion", 1L, 2L);

		/// <summary>
		/// Eight of the ten listed values are 0. Randomize draws from this list only for
		/// transactional synthetic types when the version is above 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDebugOnErrorTransactionStepIndex = new RandomizeParameter("Results.DebugOnErrorTransactionStepIndex", new long[10] { 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 1L, 2L });

		private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter("Results.Timestamp", 1L, 12L);

		private static readonly RandomizeParameter RandomizeTimeZoneId = new RandomizeParameter("Results.TimeZoneId", 0L, 4L);

		/// <summary>
		/// Every candidate is a dotted IPv4 string, so when the version is above 2 the
		/// UserHostAddress setter parses each one into _userHostAddressObject.
		/// </summary>
		private static readonly RandomizeParameter RandomizeUserHostAddress = new RandomizeParameter("Results.UserHostAddress", "127.0.0.1", "203.0.113.2", "192.168.1.3", "192.168.1.4", "192.168.1.5");

		/// <summary>
		/// This parameter holds the current version as its only value. GetVersionParameters passes
		/// the same key to RandomizeUtility when another version is requested.
		/// </summary>
		internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("Results.Version", 18L);

		private AvailableMonitorType _monitorType;

		/// <summary>
		/// A zero-based transaction step index. Write and Read store it only for synthetic types,
		/// or for any type at version 2 and below, and only from version 2 on.
		/// </summary>
		private byte _debugOnErrorTransactionStepIndex;

		private byte _resultsVersion;

		private byte _timeZoneId;

		private DateTime _timestamp;

		private int _divisionId;

		private int _machineId;

		private int _partitionId;

		private int _productId;

		/// <summary>
		/// The primary payload, which Write always serializes. Its concrete type follows the
		/// monitor type, and CreateTestResultsData builds it from that type.
		/// </summary>
		private IResultsData _resultsData;

		/// <summary>
		/// An optional second payload. While it is non-null it shadows _resultsData in
		/// ResultsDataFinal and in every accessor built on it.
		/// </summary>
		private IResultsData _resultsDataSecondary;

		/// <summary>
		/// Backing field shared by ResultsId, TestId and InstantaneousId. Whether it holds a test
		/// id or an instantaneous id depends on _isInstantaneous, and for BGP peer-status records
		/// Read and Randomize set it to the division id.
		/// </summary>
		private long _resultsId;

		private bool _isInstantaneous;

		/// <summary>
		/// From version 3 on, the client address is held as a parsed IPAddress and serialized as
		/// raw address bytes. Up to version 2 it is held as the string in _userHostAddress.
		/// </summary>
		private IPAddress _userHostAddressObject;

		private bool _isCompressed;

		/// <summary>
		/// Set by Read. Equals compares the full envelope, including timestamp, ids and address,
		/// only when either record came from Read.
		/// </summary>
		private bool _isReadFromBinary;

		/// <summary>
		/// When this has a value it replaces the payload-derived ErrorCode.
		/// </summary>
		private int? _errorCodeOverride;

		private string _userHostAddress;

		private int? _maxTestTimeSecOverride;

		public override byte CurrentVersion => 18;

		/// <summary>
		/// KeyString is empty when no recognized payload is present, so all such records share the
		/// same key.
		/// </summary>
		public virtual object Key => KeyString;

		/// <summary>
		/// BGP monitor types report the payload's window time instead of its run time. Records with
		/// no synthetic-node payload fall back to TimestampRealUser, which prefers the Glimpse
		/// record's override timestamp.
		/// </summary>
		public DateTime ActualRuntime
		{
			get
			{
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					if (SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType))
					{
						return primaryBaseSyntheticNodeTestResults.ReportWindowTime;
					}
					return primaryBaseSyntheticNodeTestResults.ActualRuntime;
				}
				return TimestampRealUser;
			}
		}

		/// <summary>
		/// Same selection as ActualRuntime, except the fallback is the raw _timestamp and ignores
		/// any Glimpse override timestamp.
		/// </summary>
		public DateTime ActualRuntimeForIdempotency
		{
			get
			{
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					if (SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType))
					{
						return primaryBaseSyntheticNodeTestResults.ReportWindowTime;
					}
					return primaryBaseSyntheticNodeTestResults.ActualRuntime;
				}
				return _timestamp;
			}
		}

		public DateTime Actual5MinuteReportTime
		{
			get
			{
				if (PrimaryBaseSyntheticNodeTestResults != null)
				{
					return PrimaryBaseSyntheticNodeTestResults.Actual5MinuteReportTime;
				}
				// Rounds _timestamp down to a five-minute boundary and drops seconds and ticks.
				// For example, 14:37:52 becomes the date plus 14 hours plus (37 - 37 % 5 = 35)
				// minutes, which gives 14:35:00.
				DateTime result = _timestamp.Date;
				result = result.AddHours(_timestamp.Hour);
				return result.AddMinutes(_timestamp.Minute - _timestamp.Minute % 5);
			}
		}

		public BaseSyntheticNodeTestResultsData BaseSyntheticNodeTestResults => ResultsDataFinal as BaseSyntheticNodeTestResultsData;

		/// <summary>
		/// The setter writes the primary slot and ignores null. The getter reads ResultsDataFinal,
		/// so while a secondary payload is present it returns the secondary cast, not the value
		/// just set.
		/// </summary>
		public BgpPeerStatusResultsData BgpPeerStatusResults
		{
			get
			{
				return ResultsDataFinal as BgpPeerStatusResultsData;
			}
			set
			{
				if (value != null)
				{
					_resultsData = value;
				}
			}
		}

		/// <summary>
		/// Only browser/emulated and WebSocket monitor types report a step count. Every other type,
		/// or a payload of the wrong class, yields 0.
		/// </summary>
		public byte CountTransactionSteps
		{
			get
			{
				byte result = 0;
				if (SyntheticUtility.IsSyntheticBrowserOrEmulatedMonitorType(_monitorType))
				{
					SyntheticNodeEmulatedTestResultsData syntheticNodeEmulatedTestResults = SyntheticNodeEmulatedTestResults;
					if (syntheticNodeEmulatedTestResults != null)
					{
						result = syntheticNodeEmulatedTestResults.CountTransactionSteps;
					}
				}
				else if (SyntheticUtility.IsSyntheticWebSocketMonitorType(_monitorType))
				{
					SyntheticNodeWebSocketTestResultsData syntheticNodeWebSocketTestResults = SyntheticNodeWebSocketTestResults;
					if (syntheticNodeWebSocketTestResults != null)
					{
						result = syntheticNodeWebSocketTestResults.CountTransactionSteps;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Read, Randomize and Clear reset this to null.
		/// </summary>
		public byte? CountTransactionStepsFromKey { get; private set; }

		[DataMember]
		public byte DebugOnErrorTransactionStepIndex
		{
			get
			{
				return _debugOnErrorTransactionStepIndex;
			}
			set
			{
				_debugOnErrorTransactionStepIndex = value;
			}
		}

		public int DomTimeMSec
		{
			get
			{
				IDomTestResultsWaterfallData domTestResultsWaterfallData = DomTestResultsWaterfallData;
				if (domTestResultsWaterfallData == null)
				{
					return 0;
				}
				return domTestResultsWaterfallData.DomTimeMSec;
			}
		}

		public IDomTestResultsWaterfallData DomTestResultsWaterfallData => ResultsDataFinal as IDomTestResultsWaterfallData;

		[CPMember(1, IsRequired = true, JsonKey = "D")]
		[DataMember]
		public int DivisionId
		{
			get
			{
				return _divisionId;
			}
			set
			{
				_divisionId = value;
			}
		}

		[IgnoreDataMember]
		public int? ErrorCodeOverride
		{
			get
			{
				return _errorCodeOverride;
			}
			set
			{
				_errorCodeOverride = value;
			}
		}

		/// <summary>
		/// The setter is empty, so any assignment, including one made during data-contract
		/// deserialization, is lost; set ErrorCodeOverride instead. Without an override the value
		/// is the synthetic payload's ErrorCodeTransaction, or 0 when there is no such payload.
		/// </summary>
		[DataMember]
		public int ErrorCode
		{
			get
			{
				int errorCode = 0;
				if (!_errorCodeOverride.HasValue)
				{
					PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
					if (primaryBaseSyntheticNodeTestResults != null)
					{
						errorCode = primaryBaseSyntheticNodeTestResults.ErrorCodeTransaction;
					}
				}
				else
				{
					errorCode = _errorCodeOverride.Value;
				}
				return errorCode;
			}
			set
			{
			}
		}

		public bool HasResultsDataSecondary => _resultsDataSecondary != null;

		/// <summary>
		/// Unlike the typed accessors, this checks the primary slot directly and ignores any
		/// secondary payload.
		/// </summary>
		public bool HasGlimpseData
		{
			get
			{
				if (_resultsData != null)
				{
					return _resultsData is GlimpseTestResultsData;
				}
				return false;
			}
		}

		public bool HasSyntheticNodeData
		{
			get
			{
				if (_resultsData != null)
				{
					return _resultsData is PrimaryBaseSyntheticNodeTestResultsData;
				}
				return false;
			}
		}

		/// <summary>
		/// Reading returns 0 for records that are not instantaneous. Setting 0 only clears the flag
		/// and leaves _resultsId alone, so the id-based constructor assigns TestId first and then
		/// InstantaneousId. With testId 42 and instantaneousId 0 the id stays 42; with
		/// instantaneousId 7 it becomes 7 and the flag is set.
		/// </summary>
		public long InstantaneousId
		{
			get
			{
				if (!_isInstantaneous)
				{
					return 0L;
				}
				return _resultsId;
			}
			set
			{
				if (value == 0L)
				{
					_isInstantaneous = false;
					return;
				}
				_resultsId = value;
				_isInstantaneous = true;
			}
		}

		public bool IsBgpRISLive
		{
			get
			{
				if (SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType))
				{
					return PrimaryBaseSyntheticNodeTestResults?.IsBgpRISLive ?? false;
				}
				return false;
			}
		}

		[CPMember(2, JsonKey = "IN")]
		[DataMember]
		public bool IsInstantaneous
		{
			get
			{
				return _isInstantaneous;
			}
			set
			{
				_isInstantaneous = value;
			}
		}

		[DataMember]
		public bool IsCompressed
		{
			get
			{
				return _isCompressed;
			}
			set
			{
				_isCompressed = value;
			}
		}

		/// <summary>
		/// An alias for the base Version, exposed so that data-contract serialization carries the
		/// format version.
		/// </summary>
		[DataMember]
		public byte LogVersion
		{
			get
			{
				return base.Version;
			}
			set
			{
				base.Version = value;
			}
		}

		/// <summary>
		/// Key formats, chosen by payload first and then by monitor type. A synthetic record gives
		/// "TestId,type byte,payload key", a real-user record gives "SiteId,type byte,Glimpse key",
		/// and a BGP peer-status record gives "DivisionId,type byte,location id,key-formatted
		/// timestamp". Any other case gives an empty string.
		/// </summary>
		public string KeyString
		{
			get
			{
				string result = string.Empty;
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					// The synthetic branch is chosen by payload class alone, so any monitor type
					// whose final payload is a PrimaryBaseSyntheticNodeTestResultsData takes this
					// form.
					result = $"{TestId},{(byte)_monitorType},{primaryBaseSyntheticNodeTestResults.KeyString}";
				}
				else if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
				{
					GlimpseTestResultsData glimpseTestResults = GlimpseTestResults;
					if (glimpseTestResults != null)
					{
						result = $"{glimpseTestResults.SiteId},{(byte)_monitorType},{glimpseTestResults.KeyString}";
					}
				}
				else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
				{
					BgpPeerStatusResultsData bgpPeerStatusResults = BgpPeerStatusResults;
					if (bgpPeerStatusResults != null)
					{
						result = $"{DivisionId},{(byte)_monitorType},{bgpPeerStatusResults.SyntheticLocationId},{bgpPeerStatusResults.Timestamp.GetString(DateTimeUtility.Format.Key)}";
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The same branches as KeyString without the leading id. For BGP peer status the location
		/// id is also dropped, leaving only the type and the timestamp. GetKeyStringWithoutId
		/// builds the synthetic form from its parts.
		/// </summary>
		public string KeyStringWithoutId
		{
			get
			{
				string result = string.Empty;
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					result = $"{(byte)_monitorType},{primaryBaseSyntheticNodeTestResults.KeyString}";
				}
				else if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
				{
					GlimpseTestResultsData glimpseTestResults = GlimpseTestResults;
					if (glimpseTestResults != null)
					{
						result = $"{(byte)_monitorType},{glimpseTestResults.KeyString}";
					}
				}
				else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
				{
					BgpPeerStatusResultsData bgpPeerStatusResults = BgpPeerStatusResults;
					if (bgpPeerStatusResults != null)
					{
						result = $"{(byte)_monitorType},{bgpPeerStatusResults.Timestamp.GetString(DateTimeUtility.Format.Key)}";
					}
				}
				return result;
			}
		}

		[DataMember]
		public int MachineId
		{
			get
			{
				return _machineId;
			}
			set
			{
				_machineId = value;
			}
		}

		[IgnoreDataMember]
		public int? MaxTestTimeSecOverride
		{
			get
			{
				return _maxTestTimeSecOverride;
			}
			set
			{
				_maxTestTimeSecOverride = value;
			}
		}

		/// <summary>
		/// The monitor type selects the payload class, the binary layout, the key form, the
		/// comparison path and the Equals path, so changing it on a populated record leaves those
		/// out of step with the payload.
		/// </summary>
		[DataMember]
		[CPMember(3, IsRequired = true, JsonKey = "MT")]
		public AvailableMonitorType MonitorTypeValue
		{
			get
			{
				return _monitorType;
			}
			set
			{
				_monitorType = value;
			}
		}

		/// <summary>
		/// Set by AdjustFutureTimestamp when it clamps a run time or timestamp to the future limit.
		/// Write and Read store it only at version 7 or above version 17.
		/// </summary>
		public DateTime? OriginalActualRuntime { get; private set; }

		[DataMember]
		public int PartitionId
		{
			get
			{
				return _partitionId;
			}
			set
			{
				_partitionId = value;
			}
		}

		/// <summary>
		/// Reads through ResultsDataFinal, so the secondary payload wins when present. The setter
		/// writes the primary slot and ignores null.
		/// </summary>
		[DataMember]
		public PrimaryBaseSyntheticNodeTestResultsData PrimaryBaseSyntheticNodeTestResults
		{
			get
			{
				return ResultsDataFinal as PrimaryBaseSyntheticNodeTestResultsData;
			}
			set
			{
				if (value != null)
				{
					_resultsData = value;
				}
			}
		}

		[IgnoreDataMember]
		public GlimpseTestResultsData GlimpseTestResults
		{
			get
			{
				return ResultsDataFinal as GlimpseTestResultsData;
			}
			set
			{
				if (value != null)
				{
					_resultsData = value;
				}
			}
		}

		/// <summary>
		/// The getter returns the synthetic payload's window time, or else the real-user timestamp
		/// truncated to the hour (14:37 becomes 14:00). The setter writes the window time or the
		/// raw _timestamp, so with a Glimpse override present the value just set is not the one
		/// read back.
		/// </summary>
		public DateTime ReportTimestamp
		{
			get
			{
				if (PrimaryBaseSyntheticNodeTestResults != null)
				{
					return PrimaryBaseSyntheticNodeTestResults.ReportWindowTime;
				}
				DateTime timestampRealUser = TimestampRealUser;
				return timestampRealUser.Date.AddHours(timestampRealUser.Hour);
			}
			set
			{
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					primaryBaseSyntheticNodeTestResults.ReportWindowTime = value;
				}
				else
				{
					_timestamp = value;
				}
			}
		}

		[DataMember]
		public int ProductId
		{
			get
			{
				return _productId;
			}
			set
			{
				_productId = value;
			}
		}

		/// <summary>
		/// Uses the primary slot only. Setting it has no effect unless the primary payload is
		/// Glimpse data.
		/// </summary>
		public int SiteId
		{
			get
			{
				if (!(_resultsData is GlimpseTestResultsData glimpseTestResultsData))
				{
					return 0;
				}
				return glimpseTestResultsData.SiteId;
			}
			set
			{
				if (_resultsData is GlimpseTestResultsData glimpseTestResultsData)
				{
					glimpseTestResultsData.SiteId = value;
				}
			}
		}

		public short SyntheticLocationId
		{
			get
			{
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults == null)
				{
					return 0;
				}
				return primaryBaseSyntheticNodeTestResults.SyntheticLocationId;
			}
		}

		public int SyntheticLocationIdSecondary => PrimaryBaseSyntheticNodeTestResults?.SyntheticLocationIdSecondary ?? 0;

		public SyntheticNodeEmulatedTestResultsData SyntheticNodeEmulatedTestResults => ResultsDataFinal as SyntheticNodeEmulatedTestResultsData;

		public SyntheticNodeSingleObjectTestResultsData SyntheticNodeSingleObjectTestResults => ResultsDataFinal as SyntheticNodeSingleObjectTestResultsData;

		public SyntheticNodeTestResultsData SyntheticNodeTestResults => ResultsDataFinal as SyntheticNodeTestResultsData;

		public SyntheticNodeSslTestResultsData SyntheticNodeSslTestResults => ResultsDataFinal as SyntheticNodeSslTestResultsData;

		public SyntheticNodeMqttTestResultsData SyntheticNodeMqttTestResults => ResultsDataFinal as SyntheticNodeMqttTestResultsData;

		public SyntheticNodeWebSocketTestResultsData SyntheticNodeWebSocketTestResults => ResultsDataFinal as SyntheticNodeWebSocketTestResultsData;

		public ITestResultsStepData TransactionTestResults => ResultsDataFinal as ITestResultsStepData;

		[DataMember]
		[CPMember(6, IsRequired = true, JsonKey = "ID")]
		public long ResultsId
		{
			get
			{
				return _resultsId;
			}
			set
			{
				_resultsId = value;
			}
		}

		[CPMember(4, IsNullable = false, IsRequired = true, JsonKey = "R")]
		public IResultsData ResultsData
		{
			get
			{
				return _resultsData;
			}
			set
			{
				_resultsData = value;
			}
		}

		/// <summary>
		/// The secondary payload, when present, takes precedence. Typed accessors casting this
		/// value therefore see the secondary record, while HasGlimpseData, HasSyntheticNodeData,
		/// SiteId and AdjustActualRuntimes start from the primary slot.
		/// </summary>
		public IResultsData ResultsDataFinal => _resultsDataSecondary ?? _resultsData;

		[CPMember(5, JsonKey = "R2")]
		public IResultsData ResultsDataSecondary
		{
			get
			{
				return _resultsDataSecondary;
			}
			set
			{
				_resultsDataSecondary = value;
			}
		}

		/// <summary>
		/// An alias for ResultsId that shares _resultsId with InstantaneousId.
		/// </summary>
		public long TestId
		{
			get
			{
				return _resultsId;
			}
			set
			{
				_resultsId = value;
			}
		}

		public string TestUrl
		{
			get
			{
				string result = null;
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					result = primaryBaseSyntheticNodeTestResults.Name;
				}
				return result;
			}
		}

		public ITestResultsData TestResultsData => ResultsDataFinal as ITestResultsData;

		public ITestResultsWaterfallData TestResultsWaterfallData => ResultsDataFinal as ITestResultsWaterfallData;

		public int TotalTimeMSec
		{
			get
			{
				ITestResultsData testResultsData = TestResultsData;
				if (testResultsData == null)
				{
					return 0;
				}
				return testResultsData.TotalTimeMSec;
			}
		}

		[DataMember]
		public byte ResultsVersion
		{
			get
			{
				return _resultsVersion;
			}
			set
			{
				_resultsVersion = value;
			}
		}

		/// <summary>
		/// An alias for ResultsVersion.
		/// </summary>
		public byte TestVersion
		{
			get
			{
				return _resultsVersion;
			}
			set
			{
				_resultsVersion = value;
			}
		}

		[DataMember]
		public DateTime Timestamp
		{
			get
			{
				return _timestamp;
			}
			set
			{
				_timestamp = value;
			}
		}

		/// <summary>
		/// Prefers the Glimpse record's TimestampOverrideUtc and falls back to _timestamp. The
		/// override is null when the final payload is not Glimpse data or has no record.
		/// </summary>
		public DateTime TimestampRealUser => TimestampRealUserOverride ?? _timestamp;

		public DateTime? TimestampRealUserOverride => GlimpseTestResults?.Record?.TimestampOverrideUtc;

		[DataMember]
		public byte TimeZoneId
		{
			get
			{
				return _timeZoneId;
			}
			set
			{
				_timeZoneId = value;
			}
		}

		/// <summary>
		/// The getter prefers the parsed address. The setter chooses the storage form from
		/// base.Version at the moment of assignment, so the version has to be set first, as
		/// Randomize does.
		/// </summary>
		[DataMember]
		public string UserHostAddress
		{
			get
			{
				if (_userHostAddressObject == null)
				{
					return _userHostAddress;
				}
				return _userHostAddressObject.ToString();
			}
			set
			{
				if (value != null)
				{
					// IPAddress.TryParse yields null for text it cannot parse, and the string
					// field is cleared as well, so an unparsable value reads back as null.
					if (base.Version > 2)
					{
						IPAddress.TryParse(value, out _userHostAddressObject);
						_userHostAddress = null;
					}
					else
					{
						// Version 2 and below keep the text as-is, with 255 passed to
						// ConfigParameter.SetMember as the length argument.
						ConfigParameter.SetMember(ref _userHostAddress, value, 255, "TestResults.UserHostAddress");
						_userHostAddressObject = null;
					}
				}
				else
				{
					_userHostAddress = null;
					_userHostAddressObject = null;
				}
			}
		}

		[DataMember]
		public IPAddress UserHostAddressObject
		{
			get
			{
				return _userHostAddressObject;
			}
			set
			{
				_userHostAddressObject = value;
			}
		}

		/// <summary>
		/// Flags are computed only when the final payload is a synthetic-node result. A secondary
		/// payload adds ObjectEntityBaseFailed, and the debug-on-error ping, trace-route and
		/// DNS-trace attachments add their own flags; Ping is skipped for ping monitor types.
		/// </summary>
		public AvailableSyntheticNodeWaterfallFlags WaterfallFlags
		{
			get
			{
				AvailableSyntheticNodeWaterfallFlags availableSyntheticNodeWaterfallFlags = default(AvailableSyntheticNodeWaterfallFlags);
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
				IDebugOnErrorTestResultsData debugOnErrorTestResultsData = null;
				if (primaryBaseSyntheticNodeTestResults != null)
				{
					if (_resultsDataSecondary != null)
					{
						availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.ObjectEntityBaseFailed;
					}
					// DNS experience and DNS direct types skip the debug-on-error cast and leave
					// that variable null. As a result they get only the DNS-trace payload's Ping
					// and TraceRoute flags here, and their error flag below comes from HasError
					// alone.
					if (_monitorType != AvailableMonitorType.SyntheticNodeDnsExperience && _monitorType != AvailableMonitorType.SyntheticNodeDnsDirect)
					{
						debugOnErrorTestResultsData = primaryBaseSyntheticNodeTestResults as IDebugOnErrorTestResultsData;
						if (debugOnErrorTestResultsData != null)
						{
							if (debugOnErrorTestResultsData.Ping != null && _monitorType != AvailableMonitorType.SyntheticNodePing)
							{
								availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.Ping;
							}
							if (debugOnErrorTestResultsData.TraceRoute != null)
							{
								availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.TraceRoute;
							}
							if (debugOnErrorTestResultsData.DnsTrace != null)
							{
								availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.DnsTrace;
							}
						}
					}
					else if (primaryBaseSyntheticNodeTestResults is SyntheticNodeDnsTraceTestResultsData dnsTraceTestResultsData)
					{
						if (dnsTraceTestResultsData.Ping != null)
						{
							availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.Ping;
						}
						if (dnsTraceTestResultsData.TraceRoute != null)
						{
							availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.TraceRoute;
						}
					}
					// The step-level flags apply only to debug-on-error payloads that are also
					// BaseSyntheticNodeTestResultsData. Such a payload with no loaded transaction
					// is flagged both Error and StepWithError.
					BaseSyntheticNodeTestResultsData baseSyntheticNodeTestResultsData = debugOnErrorTestResultsData as BaseSyntheticNodeTestResultsData;
					if (baseSyntheticNodeTestResultsData != null)
					{
						if (baseSyntheticNodeTestResultsData.HasLoadedTransaction)
						{
							if (baseSyntheticNodeTestResultsData.HasObjectContentSystemFailureTransaction || baseSyntheticNodeTestResultsData.HasTransactionFailureTransaction)
							{
								availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.StepWithFailure;
							}
							if (baseSyntheticNodeTestResultsData.HasErrorTransaction)
							{
								availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.StepWithError;
							}
						}
						else
						{
							availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.Error | AvailableSyntheticNodeWaterfallFlags.StepWithError;
						}
					}
					else if (primaryBaseSyntheticNodeTestResults.HasError)
					{
						availableSyntheticNodeWaterfallFlags |= AvailableSyntheticNodeWaterfallFlags.Error;
					}
				}
				return availableSyntheticNodeWaterfallFlags;
			}
		}

		public AvailableSyntheticNodeWaterfallFlags? WaterfallFlagsFromKey { get; private set; }

		/// <summary>
		/// A protobuf wrapper that carries a list of records as field 1.
		/// </summary>
		[ProtoContract]
		public class ListResults
		{
			public const int Tag = 1;

			[ProtoMember(1)]
			public List<Results> Items { get; set; }
		}

		/// <summary>
		/// Read sets this to the number of bytes the record took on a seekable stream, or to the
		/// decompressed length when the record was compressed.
		/// </summary>
		public int ContentLength { get; set; }

		public int ContentLengthDecompressed { get; set; }

		public byte[] DataBytes { get; set; }

		public bool IsAdditionalMonitorType { get; set; }

		public bool IsDestinationPing { get; set; }

		public bool IsDirty { get; set; }

		/// <summary>
		/// Records with this set sort ahead of otherwise equal records in CompareTo.
		/// </summary>
		public bool IsRealTimeCached { get; set; }

		public bool IsSLAPurged { get; set; }

		public int NewPartitionId { get; set; }

		/// <summary>
		/// Set only by the constructors that derive a ping, trace-route, DNS-trace or Wi-Fi record,
		/// and points back to the record it was derived from.
		/// </summary>
		public Results ResultsPrimaryRecord { get; private set; }

		public Results()
		{
		}

		/// <summary>
		/// Makes a deep copy: both payloads are cloned through the skipResultsData constructor.
		/// </summary>
		public Results(Results copyFrom)
			: this(copyFrom, skipResultsData: false)
		{
		}

		/// <summary>
		/// Copies the envelope without its payloads, then switches to the ping's own monitor type,
		/// or to SyntheticNodePing when it has none. The new payload is built from the source's
		/// final synthetic payload.
		/// </summary>
		public Results(Results copyFrom, PingData ping, bool isDestinationPing = false)
			: this(copyFrom, skipResultsData: true)
		{
			AvailableMonitorType? pingType = ping.PingType;
			_monitorType = pingType ?? AvailableMonitorType.SyntheticNodePing;
			_resultsData = new SyntheticNodePingTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, ping);
			// Goes back through the setter, so the address is stored again in the form that
			// matches this record's version.
			UserHostAddress = copyFrom.UserHostAddress;
			// A derived ping record is marked either as an additional monitor type or as a
			// destination ping, never both.
			if (!isDestinationPing)
			{
				IsAdditionalMonitorType = true;
			}
			else
			{
				IsDestinationPing = true;
			}
			ResultsPrimaryRecord = copyFrom;
		}

		public Results(Results copyFrom, TraceRouteData traceRoute)
			: this(copyFrom, skipResultsData: true)
		{
			// The same pattern as the ping constructor: the trace route's own type, or
			// SyntheticNodeTraceRoute by default, with a payload built from the source's final
			// synthetic payload.
			AvailableMonitorType? traceRouteType = traceRoute.TraceRouteType;
			_monitorType = traceRouteType ?? AvailableMonitorType.SyntheticNodeTraceRoute;
			_resultsData = new SyntheticNodeTraceRouteTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, traceRoute);
			IsAdditionalMonitorType = true;
			ResultsPrimaryRecord = copyFrom;
		}

		public Results(Results copyFrom, DnsTraceData dnsTrace)
			: this(copyFrom, skipResultsData: true)
		{
			_monitorType = AvailableMonitorType.SyntheticNodeDnsTrace;
			_resultsData = new SyntheticNodeDnsTraceTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, dnsTrace);
			IsAdditionalMonitorType = true;
			ResultsPrimaryRecord = copyFrom;
		}

		public Results(Results copyFrom, WifiData wifiData)
			: this(copyFrom, skipResultsData: true)
		{
			_monitorType = AvailableMonitorType.SyntheticNodeWifi;
			_resultsData = new SyntheticNodeWifiTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, wifiData);
			IsAdditionalMonitorType = true;
			ResultsPrimaryRecord = copyFrom;
		}

		/// <summary>
		/// Copies every envelope field, including both address forms and OriginalActualRuntime.
		/// ErrorCodeOverride, MaxTestTimeSecOverride, _isReadFromBinary, IsRealTimeCached,
		/// ContentLength and the other auto-properties are not copied and start at their defaults.
		/// </summary>
		public Results(Results copyFrom, bool skipResultsData)
			: base(copyFrom)
		{
			_resultsVersion = copyFrom._resultsVersion;
			_resultsId = copyFrom._resultsId;
			_isInstantaneous = copyFrom._isInstantaneous;
			_timestamp = copyFrom._timestamp;
			_timeZoneId = copyFrom._timeZoneId;
			_divisionId = copyFrom._divisionId;
			_machineId = copyFrom._machineId;
			_partitionId = copyFrom._partitionId;
			_productId = copyFrom._productId;
			_monitorType = copyFrom._monitorType;
			OriginalActualRuntime = copyFrom.OriginalActualRuntime;
			_userHostAddress = copyFrom._userHostAddress;
			_userHostAddressObject = copyFrom._userHostAddressObject;
			_debugOnErrorTransactionStepIndex = copyFrom._debugOnErrorTransactionStepIndex;
			_isCompressed = copyFrom._isCompressed;
			// The secondary payload is cloned only when the primary is cloned too. Each synthetic
			// clone has its ResultsObject pointed at the new record, so the clone refers to its
			// new owner instead of the source.
			if (!skipResultsData && copyFrom._resultsData != null)
			{
				_resultsData = (IResultsData)copyFrom._resultsData.Clone();
				if (_resultsData is PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData)
				{
					primaryBaseSyntheticNodeTestResultsData.ResultsObject = this;
				}
				if (copyFrom._resultsDataSecondary != null)
				{
					_resultsDataSecondary = (IResultsData)copyFrom._resultsDataSecondary.Clone();
					if (_resultsDataSecondary is PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData2)
					{
						primaryBaseSyntheticNodeTestResultsData2.ResultsObject = this;
					}
				}
			}
		}

		public Results(SyntheticNodeTest test, DateTime startTimeUtc, AvailableMonitorType monitorType, IResultsData resultsData)
			: this(test.TestId, test.InstantaneousId, test.DivisionId, startTimeUtc, monitorType, resultsData)
		{
		}

		/// <summary>
		/// The payload must be non-null. Unlike CreateTestResultsData, this constructor does not
		/// set the payload's ResultsObject.
		/// </summary>
		public Results(long testId, long instantaneousId, int divisionId, DateTime startTime, AvailableMonitorType monitorType, IResultsData resultsData)
		{
			if (resultsData == null)
			{
				throw new ArgumentNullException("resultsData");
			}
			TestId = testId;
			InstantaneousId = instantaneousId;
			Timestamp = startTime;
			DivisionId = divisionId;
			_monitorType = monitorType;
			_resultsData = resultsData;
		}

		/// <summary>
		/// Builds the synthetic form of KeyStringWithoutId from node ids and a window time, without
		/// needing a record.
		/// </summary>
		public static string GetKeyStringWithoutId(AvailableMonitorType monitorType, int nodeId, int nodeDestinationId, DateTime reportWindowTime)
		{
			return $"{(byte)monitorType},{PrimaryBaseSyntheticNodeTestResultsData.GetKey(nodeId, nodeDestinationId, reportWindowTime)}";
		}

		/// <summary>
		/// Delegates to RandomizeUtility with the current version, 18, and the version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, 18, "Results.Version");
		}

		/// <summary>
		/// Both arguments are Results instances. The reader is cleared, which drops its payloads,
		/// and then takes the writer's version and envelope fields. This includes fields, such as
		/// the results version and time zone, that a given version's layout does not store.
		/// </summary>
		public static void PrepareReaderWriterComparison(object reader, object writer)
		{
			Results results = reader as Results;
			Results results2 = writer as Results;
			results.Clear();
			results.Version = results2.Version;
			results._resultsId = results2._resultsId;
			results._resultsVersion = results2._resultsVersion;
			results._monitorType = results2._monitorType;
			results._timeZoneId = results2._timeZoneId;
			results._timestamp = results2._timestamp;
			results._divisionId = results2._divisionId;
			results._machineId = results2._machineId;
			results._partitionId = results2._partitionId;
			results._productId = results2._productId;
			results._userHostAddress = results2._userHostAddress;
			results._userHostAddressObject = results2._userHostAddressObject;
		}

		/// <summary>
		/// Anything that is not a Results, including null, compares as -1.
		/// </summary>
		public int CompareTo(object other)
		{
			if (other is Results other2)
			{
				return CompareTo(other2);
			}
			return -1;
		}

		/// <summary>
		/// Orders by division first. Within a division the path is chosen by this record's monitor
		/// type: real-user records by Glimpse data, then cache state, then effective timestamp; BGP
		/// peer status by its payload; everything else by instantaneous flag, id, synthetic
		/// payload, cache state, fields beyond the window time, and finally timestamp.
		/// </summary>
		public int CompareTo(Results other)
		{
			int comparison = _divisionId.CompareTo(other._divisionId);
			if (comparison == 0)
			{
				if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
				{
					GlimpseTestResultsData glimpseTestResults = GlimpseTestResults;
					GlimpseTestResultsData other2 = other.GlimpseTestResults;
					if (glimpseTestResults != null && other2 != null)
					{
						comparison = glimpseTestResults.CompareTo(other2);
						if (comparison == 0)
						{
							comparison = CompareToRealTimeCached(other);
							if (comparison == 0)
							{
								comparison = CompareToTimestampRealUser(glimpseTestResults, other2, other);
								if (comparison == 0)
								{
									comparison = glimpseTestResults.CompareToBeyondSiteId(other2);
								}
							}
						}
					}
					else
					{
						// When either side lacks a Glimpse payload, the order falls back to cache
						// state and then timestamp.
						comparison = CompareToRealTimeCachedTimestamp(other);
					}
				}
				else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
				{
					BgpPeerStatusResultsData bgpPeerStatusResults = BgpPeerStatusResults;
					BgpPeerStatusResultsData bgpPeerStatusResults2 = other.BgpPeerStatusResults;
					if (bgpPeerStatusResults != null && bgpPeerStatusResults2 != null)
					{
						comparison = bgpPeerStatusResults.CompareTo(bgpPeerStatusResults2);
					}
					else
					{
						comparison = CompareToRealTimeCachedTimestamp(other);
					}
				}
				else
				{
					// Records that are not instantaneous sort before instantaneous ones, because
					// false compares lower than true.
					comparison = _isInstantaneous.CompareTo(other._isInstantaneous);
					if (comparison == 0)
					{
						comparison = _resultsId.CompareTo(other._resultsId);
					}
					if (comparison == 0)
					{
						PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
						PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults2 = other.PrimaryBaseSyntheticNodeTestResults;
						if (primaryBaseSyntheticNodeTestResults != null && primaryBaseSyntheticNodeTestResults2 != null)
						{
							comparison = primaryBaseSyntheticNodeTestResults.CompareTo(primaryBaseSyntheticNodeTestResults2);
							if (comparison == 0)
							{
								comparison = CompareToRealTimeCached(other);
								if (comparison == 0)
								{
									comparison = primaryBaseSyntheticNodeTestResults.CompareToBeyondReportWindowTime(primaryBaseSyntheticNodeTestResults2);
									if (comparison == 0)
									{
										comparison = CompareToTimestamp(other);
									}
								}
							}
						}
						else
						{
							comparison = CompareToRealTimeCachedTimestamp(other);
						}
					}
				}
			}
			return comparison;
		}

		public int CompareToTimestamp(Results other)
		{
			return _timestamp.CompareTo(other._timestamp);
		}

		public int CompareToTimestampRealUser(GlimpseTestResultsData ruResults, GlimpseTestResultsData ruResultsOther, Results other)
		{
			return (ruResults.Record?.TimestampOverrideUtc ?? _timestamp).CompareTo(ruResultsOther.Record?.TimestampOverrideUtc ?? other._timestamp);
		}

		/// <summary>
		/// The arguments are reversed so that a cached record sorts first. With this record cached
		/// and the other not, false.CompareTo(true) gives -1.
		/// </summary>
		public int CompareToRealTimeCached(Results other)
		{
			return other.IsRealTimeCached.CompareTo(IsRealTimeCached);
		}

		public int CompareToRealTimeCachedTimestamp(Results other)
		{
			int comparison = CompareToRealTimeCached(other);
			if (comparison == 0)
			{
				comparison = CompareToTimestamp(other);
			}
			return comparison;
		}

		/// <summary>
		/// Layout: base header; from version 4 a compression flag; timestamp, machine id, type,
		/// partition and division; product and id for synthetic types; address; payload; secondary
		/// flag and step index; instantaneous flag and original run time. Up to version 2 the id
		/// and results version come before the type, and product, time zone and address string are
		/// written instead of address bytes.
		/// </summary>
		public override void Write(BinaryWriter diskWriter)
		{
			MemoryStream memoryStream = null;
			BinaryWriter binaryWriterAdapter = diskWriter;
			base.Write(binaryWriterAdapter);
			byte version = base.Version;
			if (version > 3)
			{
				binaryWriterAdapter.Write(_isCompressed);
				// With compression on, every later field goes into a memory buffer. At the end the
				// buffer is written compressed to the disk writer, and the end-of-record marker
				// follows on the disk writer itself.
				if (_isCompressed)
				{
					memoryStream = new MemoryStream();
					binaryWriterAdapter = new BinaryWriter(memoryStream);
				}
			}
			binaryWriterAdapter.WriteDateTime(_timestamp);
			binaryWriterAdapter.Write(_machineId);
			if (version > 2)
			{
				binaryWriterAdapter.Write((byte)_monitorType);
			}
			else
			{
				binaryWriterAdapter.Write(_resultsId);
				binaryWriterAdapter.Write(_resultsVersion);
				binaryWriterAdapter.Write((byte)_monitorType);
			}
			binaryWriterAdapter.Write(_partitionId);
			binaryWriterAdapter.Write(_divisionId);
			// Non-synthetic records from version 3 on store neither product id nor id. Read
			// restores the id only for BGP peer status, by copying the division id.
			bool isSynthetic = SyntheticUtility.IsSyntheticMonitorType(_monitorType, false);
			if (isSynthetic)
			{
				binaryWriterAdapter.Write(_productId);
				if (version > 2)
				{
					binaryWriterAdapter.Write(_resultsId);
				}
			}
			if (version > 2)
			{
				// The address is written as length-prefixed raw bytes, with null when no parsed
				// address is held.
				binaryWriterAdapter.WriteVarBinary1(_userHostAddressObject?.GetAddressBytes());
			}
			else
			{
				if (!isSynthetic)
				{
					binaryWriterAdapter.Write(_productId);
				}
				binaryWriterAdapter.Write(_timeZoneId);
				binaryWriterAdapter.WriteVarString1(_userHostAddress);
			}
			_resultsData.Write(binaryWriterAdapter);
			// The secondary payload and the step index are stored only for synthetic types, or for
			// every type at version 2 and below.
			if (isSynthetic || version <= 2)
			{
				bool value = _resultsDataSecondary != null;
				binaryWriterAdapter.Write(value);
				if (value)
				{
					_resultsDataSecondary.Write(binaryWriterAdapter);
				}
				if (version > 1)
				{
					binaryWriterAdapter.Write(_debugOnErrorTransactionStepIndex);
				}
			}
			if (version > 3)
			{
				if (version > 4)
				{
					binaryWriterAdapter.Write(_isInstantaneous);
					// The original run time is stored only at version 7 or above version 17, the
					// same condition that Read and Randomize use.
					if (version > 17 || version == 7)
					{
						binaryWriterAdapter.WriteNullable(OriginalActualRuntime);
					}
				}
				if (_isCompressed)
				{
					diskWriter.WriteVarBinary4Compressed(memoryStream.ToArray());
				}
			}
			diskWriter.WriteEndOfRecord();
		}

		/// <summary>
		/// Mirrors Write field by field and must stay in the same order. From version 3 on it does
		/// not touch the results version, the time zone, or the product id and id of non-synthetic,
		/// non-BGP types, so those keep whatever the instance held before.
		/// </summary>
		public override void Read(BinaryReader diskReader)
		{
			BinaryReader binaryReader = diskReader;
			Stream baseStream = diskReader.BaseStream;
			// The start position is recorded only on a seekable stream, so that ContentLength can
			// be measured after the end-of-record marker.
			long startPosition = (baseStream.CanSeek ? baseStream.Position : 0);
			_isReadFromBinary = true;
			base.Read(binaryReader);
			byte version = base.Version;
			_isCompressed = false;
			_isInstantaneous = false;
			ContentLengthDecompressed = 0;
			CountTransactionStepsFromKey = null;
			WaterfallFlagsFromKey = null;
			if (version > 3)
			{
				_isCompressed = binaryReader.ReadBoolean();
				if (_isCompressed)
				{
					byte[] output = null;
					binaryReader.ReadVarBinary4Compressed(ref output);
					MemoryStream input = new MemoryStream(output);
					BinaryReader binaryReader2 = new BinaryReader(input);
					binaryReader = binaryReader2;
					// For a compressed record, the reported length is the decompressed body plus
					// 3.
					ContentLengthDecompressed = output.Length + 3;
					ContentLength = ContentLengthDecompressed;
				}
			}
			binaryReader.ReadDateTime(ref _timestamp);
			_machineId = binaryReader.ReadInt32();
			if (version > 2)
			{
				_monitorType = (AvailableMonitorType)binaryReader.ReadByte();
			}
			else
			{
				_resultsId = binaryReader.ReadInt64();
				_resultsVersion = binaryReader.ReadByte();
				_monitorType = (AvailableMonitorType)binaryReader.ReadByte();
			}
			_partitionId = binaryReader.ReadInt32();
			_divisionId = binaryReader.ReadInt32();
			bool isSynthetic = SyntheticUtility.IsSyntheticMonitorType(_monitorType, false);
			if (isSynthetic)
			{
				_productId = binaryReader.ReadInt32();
				if (version > 2)
				{
					_resultsId = binaryReader.ReadInt64();
				}
			}
			else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
			{
				// BGP peer-status records do not store an id, so it is derived from the division,
				// as Randomize does.
				_resultsId = _divisionId;
			}
			if (version > 2)
			{
				byte[] output2 = null;
				binaryReader.ReadVarBinary1(ref output2);
				_userHostAddressObject = ((output2 != null) ? new IPAddress(output2) : null);
			}
			else
			{
				if (!isSynthetic)
				{
					_productId = binaryReader.ReadInt32();
				}
				_timeZoneId = binaryReader.ReadByte();
				binaryReader.ReadVarString1(ref _userHostAddress);
			}
			// The monitor type must already be read at this point, because it selects the payload
			// class.
			CreateTestResultsData(ref _resultsData);
			_resultsData.Read(binaryReader);
			_resultsDataSecondary = null;
			if (isSynthetic || version <= 2)
			{
				bool hasSecondary = binaryReader.ReadBoolean();
				if (hasSecondary)
				{
					CreateTestResultsData(ref _resultsDataSecondary);
					_resultsDataSecondary.Read(binaryReader);
				}
				_debugOnErrorTransactionStepIndex = 0;
				if (version > 1)
				{
					_debugOnErrorTransactionStepIndex = binaryReader.ReadByte();
				}
			}
			if (version > 4)
			{
				_isInstantaneous = binaryReader.ReadBoolean();
				if (version > 17 || version == 7)
				{
					binaryReader.ReadNullable(out DateTime? val);
					OriginalActualRuntime = val;
				}
			}
			// The end-of-record marker is read from the disk reader rather than from the
			// decompressed buffer, matching Write.
			diskReader.ReadEndOfRecord();
			if (ContentLengthDecompressed == 0)
			{
				if (baseStream.CanSeek)
				{
					ContentLength = (int)(baseStream.Position - startPosition);
				}
				else
				{
					ContentLength = 0;
				}
			}
		}

		/// <summary>
		/// Builds an HTML key/value table. The feeder jobs supply links for the ids, and the
		/// division link comes from ReportFeederDivisionJob when that instance is non-null. The
		/// error row appears only when the code is nonzero, and the format argument is passed only
		/// to the payloads.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			htmlWriter.TableKeyValueRecord("Version", base.Version);
			htmlWriter.TableKeyValueRecord("Timestamp (UTC)", _timestamp.GetString(DateTimeUtility.Format.Display));
			if (OriginalActualRuntime.HasValue)
			{
				htmlWriter.TableKeyValueRecord((PrimaryBaseSyntheticNodeTestResults == null) ? "Original Timestamp (UTC)" : "Original Actual Runtime (UTC)", OriginalActualRuntime.Value.GetString(DateTimeUtility.Format.Display));
			}
			htmlWriter.TableKeyValueRecord(_isInstantaneous ? "Instantaneous-Id" : "Test -ID", _resultsId);
			htmlWriter.TableKeyValueRecord("Test-Version", _resultsVersion);
			htmlWriter.TableKeyValueRecord("TimeZone-ID", FeederTimeZoneJob.Instance.GetMonitorAnchor(_timeZoneId, ((AvailableTimeZone)_timeZoneId).ToString()));
			htmlWriter.TableKeyValueRecord("Partition-ID", FeederPartitionJob.Instance.GetMonitorAnchor(_partitionId));
			htmlWriter.TableKeyValueRecord("Machine-ID", FeederMachineJob.Instance.GetMonitorAnchor(_machineId));
			htmlWriter.TableKeyValueRecord("Division-ID", ((IMonitorQuery)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance).GetMonitorAnchor(_divisionId));
			htmlWriter.TableKeyValueRecord("Product-ID", FeederProductJob.Instance.GetMonitorAnchor(_productId));
			htmlWriter.TableKeyValueRecord("Monitor-Type", SyntheticUtility.GetMonitorTypeAcronym(_monitorType));
			htmlWriter.TableKeyValueRecord("User-Host-Address", UserHostAddress ?? "&nbsp;");
			int errorCode = ErrorCode;
			if (errorCode != 0)
			{
				htmlWriter.TableKeyValueRecord("Error-Code", errorCode);
			}
			if (_resultsData != null)
			{
				htmlWriter.TableKeyValueRecord("Results-Data", _resultsData.GetMonitorContent(format));
			}
			if (_resultsDataSecondary != null)
			{
				htmlWriter.TableKeyValueRecord("Results-Data-Secondary", _resultsDataSecondary.GetMonitorContent(format));
			}
			return htmlWriter.ToString();
		}

		/// <summary>
		/// Returns a deep copy made through the copy constructor.
		/// </summary>
		public object Clone()
		{
			return new Results(this);
		}

		/// <summary>
		/// Always compares the base data, id, instantaneous flag, results version, monitor type and
		/// step index. The remaining envelope fields are compared only when either side came from
		/// Read, so two records built in memory can be equal even though their timestamps or
		/// divisions differ.
		/// </summary>
		public bool Equals(Results other)
		{
			if ((object)other == null)
			{
				return false;
			}
			bool isEqual = base.Equals((BaseVersionedData)other) && _resultsId.Equals(other._resultsId) && _isInstantaneous.Equals(other._isInstantaneous) && _resultsVersion.Equals(other._resultsVersion) && _monitorType.Equals(other._monitorType) && _debugOnErrorTransactionStepIndex.Equals(other._debugOnErrorTransactionStepIndex);
			bool eitherReadFromBinary = _isReadFromBinary || other._isReadFromBinary;
			if (isEqual & eitherReadFromBinary)
			{
				isEqual = _timeZoneId.Equals(other._timeZoneId) && _timestamp.Equals(other._timestamp) && _divisionId.Equals(other._divisionId) && _machineId.Equals(other._machineId) && _partitionId.Equals(other._partitionId) && _productId.Equals(other._productId) && string.Equals(_userHostAddress, other._userHostAddress) && ((_userHostAddressObject != null && other._userHostAddressObject != null && string.Equals(_userHostAddressObject.ToString(), other._userHostAddressObject.ToString())) || (_userHostAddressObject == null && other._userHostAddressObject == null)) && _isCompressed.Equals(other._isCompressed) && OriginalActualRuntime.Equals(other.OriginalActualRuntime);
			}
			if (isEqual)
			{
				// Real-user payloads are compared only above version 2, and BGP payloads only
				// above version 4. Every other type compares both primary and secondary synthetic
				// payloads through direct casts, so those branches require payloads of the named
				// classes.
				if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
				{
					if (base.Version > 2)
					{
						isEqual = ObjectUtility.Equals<GlimpseTestResultsData>((GlimpseTestResultsData)_resultsData, (GlimpseTestResultsData)other._resultsData);
					}
				}
				else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
				{
					if (base.Version > 4)
					{
						isEqual = ObjectUtility.Equals<BgpPeerStatusResultsData>(BgpPeerStatusResults, other.BgpPeerStatusResults);
					}
				}
				else
				{
					isEqual = ObjectUtility.Equals<PrimaryBaseSyntheticNodeTestResultsData>((PrimaryBaseSyntheticNodeTestResultsData)_resultsData, (PrimaryBaseSyntheticNodeTestResultsData)other._resultsData);
					if (isEqual)
					{
						isEqual = ObjectUtility.Equals<PrimaryBaseSyntheticNodeTestResultsData>((PrimaryBaseSyntheticNodeTestResultsData)_resultsDataSecondary, (PrimaryBaseSyntheticNodeTestResultsData)other._resultsDataSecondary);
					}
				}
			}
			return isEqual;
		}

		/// <summary>
		/// The version is drawn first because the type substitution, the layout-only fields and the
		/// UserHostAddress setter all depend on it. Fields that a version's layout does not store
		/// are set to defaults, so that a write and read round trip compares equal.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			byte version = base.Version;
			_monitorType = (AvailableMonitorType)RandomizeUtility.RandomInt(parameters, RandomizeMonitorType);
			bool isBgpPeerStatus = SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType);
			// BGP peer status is replaced with HTTP page load below version 6.
			if (isBgpPeerStatus && version < 6)
			{
				_monitorType = AvailableMonitorType.SyntheticNodeHttpPageLoad;
			}
			bool isSynthetic = SyntheticUtility.IsSyntheticMonitorType(_monitorType, false);
			if (version <= 2)
			{
				_resultsVersion = RandomizeUtility.RandomByte(parameters, RandomizeResultsVersion);
				_timeZoneId = RandomizeUtility.RandomByte(parameters, RandomizeTimeZoneId);
			}
			else
			{
				_resultsVersion = 0;
				_timeZoneId = 0;
			}
			_timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
			_divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
			_machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
			_partitionId = RandomizeUtility.RandomInt(parameters, RandomizePartitionId);
			if (isSynthetic)
			{
				_productId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
				_resultsId = RandomizeUtility.RandomLong(parameters, RandomizeResultsId);
			}
			else
			{
				_productId = 0;
				// This mirrors Read: non-synthetic records get product 0, and the id is the
				// division id for BGP peer status or 0 otherwise.
				_resultsId = (isBgpPeerStatus ? _divisionId : 0);
			}
			UserHostAddress = RandomizeUtility.RandomString(parameters, RandomizeUserHostAddress);
			CreateTestResultsData(ref _resultsData);
			_resultsData.Randomize(parameters);
			_resultsDataSecondary = null;
			_debugOnErrorTransactionStepIndex = 0;
			_isInstantaneous = false;
			CountTransactionStepsFromKey = null;
			WaterfallFlagsFromKey = null;
			OriginalActualRuntime = null;
			if (isSynthetic)
			{
				if (RandomizeUtility.RandomBoolean(parameters, RandomizeResultsSecondary))
				{
					CreateTestResultsData(ref _resultsDataSecondary);
					_resultsDataSecondary.Randomize(parameters);
					// The secondary payload shares the primary's window time, and its run time is
					// set 30 seconds later.
					if (_resultsData is PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData && _resultsDataSecondary is PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData2)
					{
						primaryBaseSyntheticNodeTestResultsData2.ReportWindowTime = primaryBaseSyntheticNodeTestResultsData.ReportWindowTime;
						primaryBaseSyntheticNodeTestResultsData2.ActualRuntime = primaryBaseSyntheticNodeTestResultsData.ActualRuntime.AddSeconds(30.0);
					}
				}
				if (version > 1 && SyntheticUtility.IsSyntheticTransactionalMonitorType(_monitorType))
				{
					_debugOnErrorTransactionStepIndex = RandomizeUtility.RandomByte(parameters, RandomizeDebugOnErrorTransactionStepIndex);
				}
				if (version > 4)
				{
					_isInstantaneous = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInstantaneous);
					if ((version > 17 || version == 7) && RandomizeUtility.RandomBoolean(parameters, RandomizeHasOriginalActualRuntime))
					{
						OriginalActualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeOriginalActualRuntime);
					}
				}
			}
			_isCompressed = false;
			if (version > 3)
			{
				_isCompressed = RandomizeUtility.RandomBoolean(parameters, RandomizeIsCompressed);
			}
		}

		/// <summary>
		/// Checks the base version first and then each payload that is present.
		/// </summary>
		public override void ValidateVersion()
		{
			base.ValidateVersion();
			_resultsData?.ValidateVersion();
			_resultsDataSecondary?.ValidateVersion();
		}

		public byte[] ConvertToByteArray()
		{
			return BinaryFileUtility.ConvertToByteArray(this, 8192);
		}

		public void WriteToStream(MemoryStream stream)
		{
			BinaryFileUtility.WriteToStream(this, stream);
		}

		/// <summary>
		/// DNS-trace records always return null. Otherwise the lookup starts from the final
		/// payload, which must implement IPingData. Emulated results fall back to the first child's
		/// debug-on-error ping and then walk the NextStep chain, checking each step's ping and then
		/// its child ping. Other step data walks NextStepData. The first ping found is returned.
		/// </summary>
		public PingData GetPingData()
		{
			if (_monitorType == AvailableMonitorType.SyntheticNodeDnsTrace)
			{
				return null;
			}
			IResultsData resultsDataFinal = ResultsDataFinal;
			if (!(resultsDataFinal is IPingData pingData))
			{
				return null;
			}
			PingData ping = pingData.Ping;
			if (ping == null)
			{
				if (resultsDataFinal is SyntheticNodeEmulatedTestResultsData syntheticNodeEmulatedTestResultsData)
				{
					ping = syntheticNodeEmulatedTestResultsData.PingDataDebugOnErrorFirstChild;
					if (ping == null)
					{
						for (syntheticNodeEmulatedTestResultsData = syntheticNodeEmulatedTestResultsData.NextStep; syntheticNodeEmulatedTestResultsData != null; syntheticNodeEmulatedTestResultsData = syntheticNodeEmulatedTestResultsData.NextStep)
						{
							ping = syntheticNodeEmulatedTestResultsData.Ping ?? syntheticNodeEmulatedTestResultsData.PingDataDebugOnErrorFirstChild;
							if (ping != null)
							{
								break;
							}
						}
					}
				}
				else if (resultsDataFinal is ITestResultsStepData testResultsStepData)
				{
					for (testResultsStepData = testResultsStepData.NextStepData; testResultsStepData != null; testResultsStepData = testResultsStepData.NextStepData)
					{
						pingData = testResultsStepData as IPingData;
						ping = pingData?.Ping;
						if (ping != null)
						{
							break;
						}
					}
				}
			}
			return ping;
		}

		/// <summary>
		/// Same approach as GetPingData, without the child fallback. The first trace route along
		/// the NextStepData chain is returned.
		/// </summary>
		public TraceRouteData GetTraceRouteData()
		{
			if (_monitorType == AvailableMonitorType.SyntheticNodeDnsTrace)
			{
				return null;
			}
			IResultsData resultsDataFinal = ResultsDataFinal;
			if (!(resultsDataFinal is ITraceRouteData traceRouteData))
			{
				return null;
			}
			TraceRouteData traceRoute = traceRouteData.TraceRoute;
			if (traceRoute == null && resultsDataFinal is ITestResultsStepData testResultsStepData)
			{
				for (testResultsStepData = testResultsStepData.NextStepData; testResultsStepData != null; testResultsStepData = testResultsStepData.NextStepData)
				{
					traceRouteData = testResultsStepData as ITraceRouteData;
					traceRoute = traceRouteData?.TraceRoute;
					if (traceRoute != null)
					{
						break;
					}
				}
			}
			return traceRoute;
		}

		/// <summary>
		/// When filterUnknownErrors is set, an unknown-error Wi-Fi result is returned as null. It
		/// is also removed from the payload that held it, so later calls return null for it even
		/// without the filter.
		/// </summary>
		public WifiData GetWifiData(bool filterUnknownErrors = false)
		{
			IResultsData resultsDataFinal = ResultsDataFinal;
			if (!(resultsDataFinal is IWifiData wifiData))
			{
				return null;
			}
			WifiData wifiData2 = wifiData.Wifi;
			if (wifiData2 == null && resultsDataFinal is ITestResultsStepData testResultsStepData)
			{
				for (testResultsStepData = testResultsStepData.NextStepData; testResultsStepData != null; testResultsStepData = testResultsStepData.NextStepData)
				{
					wifiData = testResultsStepData as IWifiData;
					wifiData2 = wifiData?.Wifi;
					if (wifiData2 != null)
					{
						if (filterUnknownErrors)
						{
							wifiData2 = FilterWifiUnknownError(wifiData);
						}
						break;
					}
				}
			}
			else if (filterUnknownErrors)
			{
				wifiData2 = FilterWifiUnknownError(wifiData);
			}
			return wifiData2;
		}

		private static WifiData FilterWifiUnknownError(IWifiData wifiData)
		{
			WifiData wifiData2 = wifiData.Wifi;
			if (wifiData2?.IsErrorUnknown == true)
			{
				wifiData2 = null;
				wifiData.Wifi = null;
			}
			return wifiData2;
		}

		/// <summary>
		/// Unlike the ping and trace-route lookups, this one has no monitor-type exclusion. It
		/// returns the first DNS trace found from the final payload along the NextStepData chain.
		/// </summary>
		public DnsTraceData GetDnsTraceData()
		{
			IResultsData resultsDataFinal = ResultsDataFinal;
			if (!(resultsDataFinal is IDnsTraceData dnsTraceData))
			{
				return null;
			}
			DnsTraceData dnsTraceData2 = dnsTraceData.DnsTrace;
			if (dnsTraceData2 == null && resultsDataFinal is ITestResultsStepData testResultsStepData)
			{
				for (testResultsStepData = testResultsStepData.NextStepData; testResultsStepData != null; testResultsStepData = testResultsStepData.NextStepData)
				{
					dnsTraceData = testResultsStepData as IDnsTraceData;
					dnsTraceData2 = dnsTraceData?.DnsTrace;
					if (dnsTraceData2 != null)
					{
						break;
					}
				}
			}
			return dnsTraceData2;
		}

		/// <summary>
		/// The index is zero-based. With three steps, index 2 returns the third step, and any index
		/// past the end returns null.
		/// </summary>
		public ITestResultsStepData GetTestResultDataByTransactionStepIndex(byte transactionStepIndex)
		{
			ITestResultsStepData transactionTestResults = TransactionTestResults;
			if (transactionTestResults == null)
			{
				return null;
			}
			for (byte b = 0; transactionTestResults != null && b < transactionStepIndex; transactionTestResults = transactionTestResults.NextStepData, b++)
			{
			}
			return transactionTestResults;
		}

		/// <summary>
		/// Passes each step's name and address, its one-based position and whether it is the last
		/// step to the alert filter, and returns the first match, or null when nothing matches.
		/// </summary>
		public ITestResultsStepData GetTestResultDataByTransactionStep(FeederAlertGroupItem alertGroupItem)
		{
			ITestResultsStepData transactionTestResults = TransactionTestResults;
			if (transactionTestResults == null)
			{
				return null;
			}
			ITestResultsStepData result = null;
			byte b = 0;
			ITestResultsStepData nextStepData;
			for (; transactionTestResults != null; transactionTestResults = nextStepData)
			{
				nextStepData = transactionTestResults.NextStepData;
				if (alertGroupItem.IsFilterMatch(transactionTestResults.StepName, transactionTestResults.Address, ++b, nextStepData == null))
				{
					result = transactionTestResults;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true when the alert finds the test unavailable, meaning alertValue is 0. The
		/// whole record is checked unless the filter has a type match other than "any" and the type
		/// is transactional; in that case the matching step is checked. Without a synthetic payload
		/// or a matching step it returns false and leaves both ref arguments unchanged.
		/// </summary>
		public bool GetAlertAvailability(FeederAlertGroupItem alertGroupItem, ref double? alertValue, ref int? errorCode)
		{
			PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
			if (primaryBaseSyntheticNodeTestResults == null)
			{
				return false;
			}
			bool result = false;
			if (!alertGroupItem.HasFilterTypeMatchExcludingAny || !SyntheticUtility.IsSyntheticTransactionalMonitorType(_monitorType))
			{
				alertValue = (primaryBaseSyntheticNodeTestResults.GetAlertAvailability(alertGroupItem, true) ? 1 : 0);
				result = alertValue.Value == 0.0;
				if (result)
				{
					errorCode = primaryBaseSyntheticNodeTestResults.ErrorCodeTransaction;
				}
			}
			else if (GetTestResultDataByTransactionStep(alertGroupItem) is PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData)
			{
				alertValue = (primaryBaseSyntheticNodeTestResultsData.GetAlertAvailability(alertGroupItem, false) ? 1 : 0);
				result = alertValue.Value == 0.0;
				if (result)
				{
					// The step path reports the record-level ErrorCode rather than the step's own
					// code.
					errorCode = primaryBaseSyntheticNodeTestResults.ErrorCode;
				}
			}
			return result;
		}

		public bool GetAlertAsn(FeederAlertGroupItem alertGroupItem, ref uint countTriggers)
		{
			PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
			if (primaryBaseSyntheticNodeTestResults == null)
			{
				return false;
			}
			return primaryBaseSyntheticNodeTestResults.GetAlertAsn(alertGroupItem, ref countTriggers);
		}

		/// <summary>
		/// Clears the record and drops both payloads.
		/// </summary>
		public void Clear()
		{
			Clear(true);
		}

		/// <summary>
		/// Resets most of the envelope, sets the results version to 1 and stamps the current UTC
		/// time. Machine id, product id and the format version are kept. Passing false clears the
		/// primary payload in place, which requires it to be non-null; the secondary payload is
		/// always dropped.
		/// </summary>
		public void Clear(bool nullifyResults)
		{
			_divisionId = 0;
			_partitionId = 0;
			_resultsId = 0L;
			_isInstantaneous = false;
			_resultsVersion = 1;
			_timeZoneId = 0;
			_monitorType = AvailableMonitorType.None;
			_userHostAddress = null;
			_userHostAddressObject = null;
			_debugOnErrorTransactionStepIndex = 0;
			_isCompressed = false;
			CountTransactionStepsFromKey = null;
			WaterfallFlagsFromKey = null;
			OriginalActualRuntime = null;
			if (nullifyResults)
			{
				_resultsData = null;
			}
			else
			{
				_resultsData.Clear();
			}
			_resultsDataSecondary = null;
			UpdateTimestamp(DateTime.UtcNow);
		}

		public void UpdateTimestamp(DateTime utcNow)
		{
			_timestamp = utcNow;
		}

		/// <summary>
		/// Starts from the primary slot. The secondary payload is adjusted only when the primary is
		/// a synthetic payload as well.
		/// </summary>
		public void AdjustActualRuntimes(SyntheticNodeTest test)
		{
			if (_resultsData is PrimaryBaseSyntheticNodeTestResultsData resultsData)
			{
				AdjustActualRuntimes(test, resultsData);
				if (_resultsDataSecondary != null && _resultsDataSecondary is PrimaryBaseSyntheticNodeTestResultsData resultsData2)
				{
					AdjustActualRuntimes(test, resultsData2);
				}
			}
		}

		/// <summary>
		/// Clamps run times at or past maxFutureTimestamp and keeps the old value in
		/// OriginalActualRuntime. With a limit of 12:00 and a run time of 12:05,
		/// OriginalActualRuntime becomes 12:05 and the run time becomes 12:00. BGP records are
		/// skipped. Real-user records move the Glimpse override when one is set, and the raw
		/// Timestamp otherwise.
		/// </summary>
		public void AdjustFutureTimestamp(DateTime maxFutureTimestamp)
		{
			PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResults = PrimaryBaseSyntheticNodeTestResults;
			if (primaryBaseSyntheticNodeTestResults != null && !SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType) && ActualRuntime >= maxFutureTimestamp)
			{
				OriginalActualRuntime = primaryBaseSyntheticNodeTestResults.ActualRuntime;
				primaryBaseSyntheticNodeTestResults.ActualRuntime = maxFutureTimestamp;
			}
			else if (primaryBaseSyntheticNodeTestResults == null && TimestampRealUser >= maxFutureTimestamp)
			{
				OriginalActualRuntime = TimestampRealUser;
				if (GlimpseTestResults?.Record?.TimestampOverrideUtc.HasValue ?? false)
				{
					GlimpseTestResults.Record.TimestampOverrideUtc = maxFutureTimestamp;
				}
				else
				{
					Timestamp = maxFutureTimestamp;
				}
			}
		}

		/// <summary>
		/// A run time of DateTime.MinValue falls back to the record timestamp before the test
		/// adjusts it. Emulated results recurse along the NextStep chain, so every step is
		/// adjusted.
		/// </summary>
		private void AdjustActualRuntimes(SyntheticNodeTest test, PrimaryBaseSyntheticNodeTestResultsData resultsData)
		{
			DateTime actualRuntime = resultsData.ActualRuntime;
			if (actualRuntime.Equals(DateTime.MinValue))
			{
				actualRuntime = _timestamp;
			}
			resultsData.ActualRuntime = test.GetAdjustedActualRuntime(actualRuntime);
			if (resultsData is SyntheticNodeEmulatedTestResultsData syntheticNodeEmulatedTestResultsData)
			{
				SyntheticNodeEmulatedTestResultsData nextStep = syntheticNodeEmulatedTestResultsData.NextStep;
				if (nextStep != null)
				{
					AdjustActualRuntimes(test, nextStep);
				}
			}
		}

		/// <summary>
		/// Builds an empty payload for the current monitor type and points it back at this record,
		/// so the type must be set first, as Read and Randomize do. Real-user data at version 2 or
		/// below throws InvalidDataException.
		/// </summary>
		private void CreateTestResultsData(ref IResultsData resultsData)
		{
			byte version = base.Version;
			if (version <= 2 && SyntheticUtility.IsRealUserMonitorType(_monitorType))
			{
				throw new InvalidDataException($"Unsupported version ({version}) for Glimpse data was found.");
			}
			resultsData = SyntheticNodeUtility.CreateTestResultsData(_monitorType);
			resultsData.ResultsObject = this;
		}
	}
}
