/*
 * Holds one emulated synthetic test step as a record and links it to the following step, so a
 * whole transaction forms a singly linked chain of these records. Update fills the record from
 * test results and, in transaction mode, calls itself with each following step, so byte totals,
 * item counts, error flags, the page-speed mean and service data accumulate on the head record.
 * The record round-trips through a versioned binary layout, JSON and XML, and each form writes and
 * reads the next step recursively. The reporting members then turn these fields into metric
 * values, measurement aggregates, dimension keys and macro results, and pass any case they do not
 * handle to the base class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Each instance is one step, and _nextStepRawData points to the following one. Clone, the
	/// binary, JSON and XML serializers, Randomize and PrepareForCache all pass through that
	/// reference, so they act on the whole chain that starts at this record.
	/// </summary>
	public class SyntheticNodeEmulatedRawData : SyntheticNodeSingleObjectRawData, IEquatable<SyntheticNodeEmulatedRawData>, ISyntheticTestRawStepData, ISyntheticTestRawData
	{
		#region Protected Fields

		/// <summary>
		/// Parent key for the page-speed score. JSON uses it as a nested dictionary key and XML
		/// uses it as a node name. It is protected, so derived classes can reach the same key.
		/// </summary>
		protected const string JsonKeyScores = "Score";

		#endregion

		#region Private Fields

		/// <summary>
		/// The two byte-total sub-keys sit under the byte-counter response node, both in JSON and
		/// in XML.
		/// </summary>
		private const string JsonSubKeyContentBytesTotal = "TotalContent";
		private const string JsonSubKeyHeaderBytesTotal = "TotalHeaders";
		/// <summary>
		/// Sub-key under JsonKeyScores that carries the page-speed score.
		/// </summary>
		private const string JsonSubKeyPageSpeedScore = "PageSpeed";
		/// <summary>
		/// Unlike the byte totals and the score, the command-failure text sits directly on the
		/// record's own dictionary or node, not inside a nested one.
		/// </summary>
		private const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";
		/// <summary>
		/// The default choice list holds only CurrentVersionValueSNE, so a plain Randomize draws
		/// the newest layout. GetVersionParameters works with the same key when a test needs a
		/// different version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionSNE = new RandomizeParameter(RandomizeVersionSNEKey, new long[] {CurrentVersionValueSNE});
		/// <summary>
		/// The two numbers are the bounds for the randomized content total. ContentBytesTotalActual
		/// is later capped at whatever total is drawn here.
		/// </summary>
		private static readonly RandomizeParameter RandomizeContentBytesTotal = new RandomizeParameter(RandomizeContentBytesTotalKey, 100, 10000000);
		private static readonly RandomizeParameter RandomizeContentBytesTotalActual = new RandomizeParameter(RandomizeContentBytesTotalActualKey, 100, 10000000);
		private static readonly RandomizeParameter RandomizeCountStackMapServices = new RandomizeParameter(RandomizeCountStackMapServicesKey, 1, 5);
		/// <summary>
		/// Only one of the five listed values is 1, so with even picks about one randomized record
		/// in five gets a randomized next step. Each new step then draws again, which keeps the
		/// chains short.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, new long[] {0, 0, 0, 0, 1});
		/// <summary>
		/// One of the four values is 1, so about a quarter of the randomized records reach the
		/// step-index and step-name block in Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasStepName = new RandomizeParameter(RandomizeHasStepNameKey, new long[] {0, 0, 0, 1});
		/// <summary>
		/// The header byte total is drawn between 2,000 and 10,000.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHeaderBytesTotal = new RandomizeParameter(RandomizeHeaderBytesTotalKey, 2000, 10000);
		private static readonly RandomizeParameter RandomizePageSpeedScore = new RandomizeParameter(RandomizePageSpeedScoreKey, new long[] {0, 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100});
		/// <summary>
		/// Randomized step names are English strings of 8 to 16 characters. They still go through
		/// the StepName setter, which validates and hashes them.
		/// </summary>
		private static readonly RandomizeParameter RandomizeStepName = new EnglishStringRandomizeParameter(RandomizeStepNameKey, 8, 16);
		private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, new long[] {0, 0, 0, 1, 2, 3});
		/// <summary>
		/// Randomized failure texts are 16 to 64 characters long and may mix upper and lower case.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.Both, 16, 64);
		/// <summary>
		/// A new instance starts at the current version. The binary reader and Randomize replace
		/// this value. The writer passes the field by reference to ValidateVersionForWriting before
		/// it writes the version byte.
		/// </summary>
		private byte _versionSNE = CurrentVersionValueSNE;

		/// <summary>
		/// Response content bytes summed over the non-cached waterfall items. It stays null until
		/// Update finds waterfall data or a reader supplies a value.
		/// </summary>
		private int? _contentBytesTotal;
		/// <summary>
		/// Serialized only from version 10 on. For older versions, CountBytesTotalActual uses
		/// _contentBytesTotal in its place.
		/// </summary>
		private int? _contentBytesTotalActual;
		/// <summary>
		/// Maps each error type to the set of internet service ids seen with it.
		/// UpdateErrorTypeToServiceDictionary builds it and keeps at most 32 ids per type. The
		/// binary form carries it from version 13 on.
		/// </summary>
		private Dictionary<AvailableSyntheticErrorType, HashSet<short>>? _dictionaryErrorTypeToInternetServices;
		/// <summary>
		/// Working map that StackMapServiceData.AggregateFromWaterfalls fills during Update. Once
		/// Update finds it non-empty, it turns the map into StackMapDataCollection and sets it back
		/// to null. It is never serialized or copied.
		/// </summary>
		private Dictionary<int, StackMapServiceData>? _dictionaryStackMapData;
		/// <summary>
		/// Hash of the truncated step name. It is null when there is no name or when the hash works
		/// out to 0. While it is set, the binary form stores only the hash and not the name text.
		/// </summary>
		private ulong? _hashDJB2StepName;
		private int? _headerBytesTotal;
		/// <summary>
		/// Page-speed score from 0 to 100. Update keeps it as a rounded running mean over the steps
		/// that report a score.
		/// </summary>
		private byte? _pageSpeedScore;
		/// <summary>
		/// The count and the sum behind the running page-speed mean. Neither is serialized, copied
		/// or cleared, so both carry over between Update calls on the same instance.
		/// </summary>
		private int _pageSpeedCountScores;
		private int _pageSpeedScoreSummaryTotal;
		/// <summary>
		/// Protected so that derived classes can read their own next-step type in
		/// ReadNextStepRawData. The getter, setter, serializers and Clone all use this one field.
		/// </summary>
		protected SyntheticNodeEmulatedRawData _nextStepRawData;
		/// <summary>
		/// When a JSON or XML read finds nothing, the field is null rather than an empty stats
		/// object, so HasRequestStatsData and the null checks in the metric switches agree.
		/// </summary>
		private HttpRequestStatsData? _requestStatsData;
		/// <summary>
		/// Can be null while a hash exists, because PrepareForCache drops the text and the binary
		/// form stores it only when the hash is null.
		/// </summary>
		private string? _stepName;
		/// <summary>
		/// 1-based position of the step in its transaction. Null means the record carries no step
		/// index, and IsLastRecord and IsLastRecordReachable then return false.
		/// </summary>
		private ushort? _stepNameIndex;
		/// <summary>
		/// Always assigned through TransactionCommandFailure, so the stored text is interned.
		/// </summary>
		private string? _transactionCommandFailure;

		#endregion

		#region Public Fields

		/// <summary>
		/// Both the binary writer and the binary reader branch on this value in matching nested
		/// blocks. A new version needs a new innermost block on both sides.
		/// </summary>
		public const byte CurrentVersionValueSNE = 14;
		public const string ClassName = "SyntheticNodeEmulatedRawData";
		/// <summary>
		/// Randomize keys are ClassName plus a suffix, for example
		/// "SyntheticNodeEmulatedRawData.Version". This keeps them apart from the keys of other
		/// record types in the same parameter dictionary.
		/// </summary>
		public const string RandomizeVersionSNEKey = ClassName + ".Version";
		public const string RandomizeContentBytesTotalKey = ClassName + ".ContentBytesTotal";
		public const string RandomizeContentBytesTotalActualKey = ClassName + ".ContentBytesTotalActual";
		public const string RandomizeCountStackMapServicesKey = ClassName + ".CountStackMapServices";
		public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";
		public const string RandomizeHasStepNameKey = ClassName + ".HasStepName";
		public const string RandomizeHeaderBytesTotalKey = ClassName + ".HeaderBytesTotal";
		public const string RandomizePageSpeedScoreKey = ClassName + ".PageSpeedScore";
		public const string RandomizeStepNameKey = ClassName + ".StepName";
		public const string RandomizeStepNameIndexKey = ClassName + ".StepNameIndex";
		public const string RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";
		/// <summary>
		/// Holds the next step's own JSON object, or the XML child node that contains the next
		/// step's fields.
		/// </summary>
		internal const string JsonKeyNextStep = "NextStep";

		#endregion

		#region Public Properties

		public byte VersionSNE
		{
			get => _versionSNE;
			// Only the binary reader and Randomize set the version, and each value passes through
			// ValidateVersionForReading against the current version first.
			private set => _versionSNE = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNE);
		}

		public override int? ContentBytesTotal
		{
			get => _contentBytesTotal;
			set => _contentBytesTotal = value;
		}

		public override int? ContentBytesTotalActual
		{
			get => _contentBytesTotalActual;
			set => _contentBytesTotalActual = value;
		}

		/// <summary>
		/// Adds the header and content totals through GetSummedValueWithNullCheck. For example,
		/// 3,000 header bytes and 50,000 content bytes give 53,000.
		/// </summary>
		public int? CountBytesTotal => GetSummedValueWithNullCheck(_headerBytesTotal, _contentBytesTotal);

		/// <summary>
		/// Before version 10 the actual content bytes were not stored, so the total content count
		/// takes their place.
		/// </summary>
		public int? CountBytesTotalActual => GetSummedValueWithNullCheck(_headerBytesTotal, _versionSNE < 10 ? _contentBytesTotal : _contentBytesTotalActual);

		/// <summary>
		/// The getter can return null although the declared type is not nullable, because the
		/// backing field is nullable and stays null until something fills it.
		/// </summary>
		public Dictionary<AvailableSyntheticErrorType, HashSet<short>> DictionaryErrorTypeToInternetServices
		{
			get => _dictionaryErrorTypeToInternetServices;
			set => _dictionaryErrorTypeToInternetServices = value;
		}

		/// <summary>
		/// Requires both a stats object and a non-empty one. Randomize uses this check to drop
		/// empty random stats.
		/// </summary>
		public bool HasRequestStatsData => _requestStatsData != null && !_requestStatsData.IsEmpty;

		public override int? HeaderBytesTotal
		{
			get => _headerBytesTotal;
			set => _headerBytesTotal = value;
		}

		public override bool IsPageAvailable =>
#pragma warning disable 618
			IsPageAvailableStatic(ErrorCode, HasErrorLoad, HasErrorSsl, HasErrorObjectContentSystem, HasErrorTimeout, HasErrorPageContent, HasErrorOther, HasErrorTransaction);
#pragma warning restore 618

		/// <summary>
		/// IsLastRecordReachable uses this property, so page availability is judged on the final
		/// step of the chain.
		/// </summary>
		public SyntheticNodeEmulatedRawData LastStepRawData
		{
			get
			{
				// Follows the chain of next steps to the end; a record with no next step returns
				// itself.
				SyntheticNodeEmulatedRawData testData = this;
				while (testData._nextStepRawData != null) testData = testData._nextStepRawData;
				return testData;
			}
		}

		/// <summary>
		/// Setting this replaces the whole tail of the chain. The old following steps are no longer
		/// reachable from this record.
		/// </summary>
		public SyntheticNodeEmulatedRawData NextStepRawData
		{
			get => _nextStepRawData;
			set => _nextStepRawData = value;
		}

		public byte? PageSpeedScore
		{
			get => _pageSpeedScore;
			set => _pageSpeedScore = value;
		}

		public HttpRequestStatsData? RequestStatsData
		{
			get => _requestStatsData;
			set => _requestStatsData = value;
		}

		/// <summary>
		/// Auto-property with no backing field. Update fills it from _dictionaryStackMapData with
		/// at most 32 entries, and the binary form writes it only from version 14.
		/// </summary>
		public StackMapServiceData[] StackMapDataCollection { get; set; }

		public string TransactionCommandFailure
		{
			get => _transactionCommandFailure;
			// Interning makes repeated failure texts share one string instance. A null value stays
			// null.
			set => _transactionCommandFailure = value == null ? null : string.Intern(value);
		}

		#endregion

		#region BaseVersionedData Implementation

		/// <summary>
		/// Versions 4 and up use JSON layout 2; older versions use layout 1.
		/// </summary>
		public override byte JsonVersion => (byte) (_versionSNE > 3 ? 2 : 1);

		public override bool AllowChildRequestData
		{
			get
			{
				// Read once into a local so that CountItems is not evaluated twice in the
				// comparison below.
				ushort countItems = CountItems;
				// Child request data is allowed only if more than one item was loaded and at least
				// one of the items beyond the first was not a redirect. For example, 5 items with
				// 3 redirects pass, while 5 items with 4 redirects do not.
				bool allowChildRequestData = 1 < countItems && CountRedirects < countItems - 1;
				return allowChildRequestData;
			}
		}

		public override ulong? HashDJB2StepName => _hashDJB2StepName;

		/// <summary>
		/// Only records that carry a step index count as transaction records.
		/// </summary>
		public override bool IsLastRecord => _stepNameIndex.HasValue && _nextStepRawData == null;

		/// <summary>
		/// Requires a step index on this record, then checks page availability on the last record
		/// in the chain, not on this one.
		/// </summary>
		public override bool IsLastRecordReachable => _stepNameIndex.HasValue && LastStepRawData.IsPageAvailable;

		public ISyntheticTestRawStepData? NextStepData
		{
			get => _nextStepRawData;
			// The cast throws for any other ISyntheticTestRawStepData implementation. A null value
			// passes and ends the chain here.
			set => _nextStepRawData = (SyntheticNodeEmulatedRawData) value;
		}

		public override BaseSyntheticNodeRawData? NextStepObject => _nextStepRawData;

		/// <summary>
		/// Builds a new list on every call: the six user and transaction dimensions that
		/// GetDimensionKey handles here, followed by whatever the base class registers.
		/// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				List<AvailableLightCustomReportNonDateKey> registeredDimensions = new List<AvailableLightCustomReportNonDateKey>
				{
					AvailableLightCustomReportNonDateKey.DimensionGeneralUserFilter,
					AvailableLightCustomReportNonDateKey.DimensionGeneralUserSplit,
					AvailableLightCustomReportNonDateKey.DimensionDetailsTransactionCommandFailure,
					AvailableLightCustomReportNonDateKey.DimensionDetailsTransaction,
					AvailableLightCustomReportNonDateKey.DimensionDetailsTransactionStep,
					AvailableLightCustomReportNonDateKey.DimensionDetailsTransactionStepMax
				};
				registeredDimensions.AddRange(base.RegisteredDimensions);
				return registeredDimensions;
			}
		}

		/// <summary>
		/// Builds a new list on every call. It holds the byte, time and count metrics for nine
		/// content kinds, plus page speed, object connect failure, redirects and the two byte
		/// totals, and then the base list. Every entry here has a case in both GetMetricValue and
		/// AggregateMeasurement.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				List<AvailablePartitionTestReportMetricType> registeredMetrics = new List<AvailablePartitionTestReportMetricType>
				{
					AvailablePartitionTestReportMetricType.MetricObjectBytesCss,
					AvailablePartitionTestReportMetricType.MetricObjectBytesFlash,
					AvailablePartitionTestReportMetricType.MetricObjectBytesFont,
					AvailablePartitionTestReportMetricType.MetricObjectBytesHtml,
					AvailablePartitionTestReportMetricType.MetricObjectBytesImage,
					AvailablePartitionTestReportMetricType.MetricObjectBytesMedia,
					AvailablePartitionTestReportMetricType.MetricObjectBytesOther,
					AvailablePartitionTestReportMetricType.MetricObjectBytesScript,
					AvailablePartitionTestReportMetricType.MetricObjectBytesXml,
					AvailablePartitionTestReportMetricType.MetricObjectTimeCss,
					AvailablePartitionTestReportMetricType.MetricObjectTimeFlash,
					AvailablePartitionTestReportMetricType.MetricObjectTimeFont,
					AvailablePartitionTestReportMetricType.MetricObjectTimeHtml,
					AvailablePartitionTestReportMetricType.MetricObjectTimeImage,
					AvailablePartitionTestReportMetricType.MetricObjectTimeMedia,
					AvailablePartitionTestReportMetricType.MetricObjectTimeOther,
					AvailablePartitionTestReportMetricType.MetricObjectTimeScript,
					AvailablePartitionTestReportMetricType.MetricObjectTimeXml,
					AvailablePartitionTestReportMetricType.MetricObjectTypeCss,
					AvailablePartitionTestReportMetricType.MetricObjectTypeFlash,
					AvailablePartitionTestReportMetricType.MetricObjectTypeFont,
					AvailablePartitionTestReportMetricType.MetricObjectTypeHtml,
					AvailablePartitionTestReportMetricType.MetricObjectTypeImage,
					AvailablePartitionTestReportMetricType.MetricObjectTypeMedia,
					AvailablePartitionTestReportMetricType.MetricObjectTypeOther,
					AvailablePartitionTestReportMetricType.MetricObjectTypeScript,
					AvailablePartitionTestReportMetricType.MetricObjectTypeXml,
					AvailablePartitionTestReportMetricType.MetricScorePageSpeed,
					AvailablePartitionTestReportMetricType.MetricErrorObjectConnectFailure,
					AvailablePartitionTestReportMetricType.MetricCountRedirects,
					AvailablePartitionTestReportMetricType.MetricByteCountTotal,
					AvailablePartitionTestReportMetricType.MetricByteCountTotalServer
				};
				registeredMetrics.AddRange(base.RegisteredMetrics);
				return registeredMetrics;
			}
		}

		public override HashSet<short>? SetInternetServicesUsed
		{
			get
			{
				// When the error-type dictionary has entries, the services are taken from it and
				// the base value is bypassed; the setter ignores any value it is given.
				if (_dictionaryErrorTypeToInternetServices.SafeCount() > 0) return GetInternetServicesUsedDimensionValue(_dictionaryErrorTypeToInternetServices);
				return base.SetInternetServicesUsed;
			}
			set { }
		}

		/// <summary>
		/// The setter sets or clears the hash that stands for the name. Assigning _stepName
		/// directly, as the copy constructor, the binary reader and Update in transaction mode do,
		/// leaves the hash unchanged.
		/// </summary>
		public string? StepName
		{
			get => _stepName;
			set
			{
				_stepName = value;
				if (!string.IsNullOrEmpty(_stepName))
				{
					// Validation runs before the length cut, so the 64-character limit applies to
					// the validated text.
					_stepName = ValidatePathOrStepName(_stepName);
					// Step names are cut to 64 characters before hashing, so two names that agree
					// in their first 64 characters share a hash.
					if (64 < _stepName.Length) _stepName = _stepName.Substring(0, 64);
					// The hash is taken over the at most 64 characters kept above. Equals and the
					// binary form rely on this hash in place of the text.
					_hashDJB2StepName = HashUtility.DJB2_64(_stepName);
					// A hash of 0 is treated as "no hash", so the name text itself is serialized
					// instead.
					if (_hashDJB2StepName.Value == 0)
					{
						_hashDJB2StepName = null;
						return;
					}
				}
				else
				{
					// A null or empty name clears the hash. An empty string itself is kept in
					// _stepName.
					_hashDJB2StepName = null;
				}
			}
		}

		public override ushort? StepNameIndex => _stepNameIndex;

		/// <summary>
		/// A null byte total counts as 0 bytes here rather than giving no throughput.
		/// </summary>
		public override double? TotalThroughput => SyntheticUtility.CalculateThroughput(CountBytesTotal ?? 0, TotalTimeMSec);

		#endregion

		#region Constructor, Copy Constructor and Cloning Methods

		/// <summary>
		/// All nullable fields start null, and the version starts at the current value.
		/// </summary>
		public SyntheticNodeEmulatedRawData()
		{
		}

		/// <summary>
		/// Copies every serialized field and clones the stats and the next step. The stack-map
		/// working map and the page-speed sum and count are not copied, so a copy starts a fresh
		/// running mean if Update runs on it.
		/// </summary>
		public SyntheticNodeEmulatedRawData(SyntheticNodeEmulatedRawData copyFrom)
			: base(copyFrom)
		{
			_versionSNE = copyFrom._versionSNE;
			_contentBytesTotal = copyFrom._contentBytesTotal;
			_contentBytesTotalActual = copyFrom._contentBytesTotalActual;
			// The error-type dictionary is shared by reference with the source rather than copied.
			_dictionaryErrorTypeToInternetServices = copyFrom._dictionaryErrorTypeToInternetServices;
			_headerBytesTotal = copyFrom._headerBytesTotal;
			_pageSpeedScore = copyFrom._pageSpeedScore;
			// Passes through the property, so the text is interned again even though the source
			// already holds an interned string.
			TransactionCommandFailure = copyFrom._transactionCommandFailure;
			// Builds a separate stats object, so Apply during a later Update on the copy does not
			// change the source.
			if (copyFrom._requestStatsData != null) _requestStatsData = new HttpRequestStatsData(copyFrom._requestStatsData);
			// The next step is cloned deeply, so changes to one copy's chain do not reach the
			// other.
			if (copyFrom._nextStepRawData != null) _nextStepRawData = (SyntheticNodeEmulatedRawData) copyFrom._nextStepRawData.Clone();
			// The name, index and hash are copied as they stand. The StepName setter is skipped,
			// so the hash is not recomputed and a cached record with a hash but no text stays that
			// way.
			_stepName = copyFrom._stepName;
			_stepNameIndex = copyFrom._stepNameIndex;
			_hashDJB2StepName = copyFrom._hashDJB2StepName;
			// A null or empty source collection leaves StackMapDataCollection null. A non-empty
			// one is copied into a new array, so replacing items in one array does not affect the
			// other.
			int stackMapServiceCount = copyFrom.StackMapDataCollection?.Length ?? 0;
			if (0 < stackMapServiceCount)
			{
				StackMapDataCollection = new StackMapServiceData[stackMapServiceCount];
				Array.Copy(copyFrom.StackMapDataCollection, StackMapDataCollection, stackMapServiceCount);
			}
		}

		#endregion

		#region Public Static Methods

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base class parameters are pinned at its version 11, whatever version is
			// requested here.
			IDictionary<string, RandomizeParameter> newParameters = SyntheticNodeSingleObjectRawData.GetVersionParameters(11, parameters);
			// Applies this class's version setting on top of the base parameters, using the
			// current version and the version key of this class.
			return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueSNE, RandomizeVersionSNEKey);
		}

		/// <summary>
		/// Feeds the page metric, then every synthetic-node metric in each domain waterfall, into
		/// the dictionary. The dictionary is passed by ref so it can be created on first use, and
		/// it stays null if no metric reports services.
		/// </summary>
		public static void UpdateErrorTypeToServiceDictionary(ref Dictionary<AvailableSyntheticErrorType, HashSet<short>>? dictionaryErrorTypeToInternetServices,
			SyntheticNodeEmulatedTestResultsData sneData)
		{
			SyntheticNodeWaterfallMetric? pageMetric = sneData.PageMetric;
			if (pageMetric != null) UpdateErrorTypeToServiceDictionaryForPageMetric(ref dictionaryErrorTypeToInternetServices, pageMetric);
			// Null waterfall values are skipped. Items whose metric is not a
			// SyntheticNodeWaterfallMetric are skipped as well.
			Dictionary<UrlCompact, TestWaterfall>? dictionaryWaterfalls = sneData.DictionaryDomainWaterfalls;
			if (dictionaryWaterfalls != null)
			{
				foreach (KeyValuePair<UrlCompact, TestWaterfall> kvpWaterfalls in dictionaryWaterfalls)
				{
					TestWaterfall? waterFall = kvpWaterfalls.Value;
					if (waterFall != null)
					{
						foreach (TestWaterfallItem waterfallItem in waterFall.ListWaterfallItems)
						{
							if (waterfallItem.BaseWaterfallMetric is SyntheticNodeWaterfallMetric waterfallMetric) UpdateErrorTypeToServiceDictionaryForPageMetric(ref dictionaryErrorTypeToInternetServices, waterfallMetric);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the service ids of a metric and of each of its redirects under the error type
		/// chosen for that metric. Because the values are hash sets, an id seen again under the
		/// same type is stored once.
		/// </summary>
		public static void UpdateErrorTypeToServiceDictionaryForPageMetric(
			ref Dictionary<AvailableSyntheticErrorType, HashSet<short>>? dictionaryErrorTypeToInternetServices, SyntheticNodeWaterfallMetric pageMetric)
		{
			// Follows the redirect chain; the first metric with no services ends the walk for the
			// whole chain.
			while (pageMetric != null)
			{
				// A null or empty service set ends the whole method, so later redirects in the
				// chain are not visited.
				HashSet<short>? internetServicesUsed = pageMetric.SetInternetServicesUsed;
				if (internetServicesUsed == null || internetServicesUsed.Count == 0) return;
				// Cancelled requests and ignorable status codes are recorded under NONE rather
				// than under their own error type.
				AvailableSyntheticErrorType errorType = pageMetric.IsCancelledError ? AvailableSyntheticErrorType.NONE : pageMetric.ErrorType;
				if (IsResponseErrorStatusCodeIgnorable(pageMetric.ErrorCode, pageMetric.ReturnCode))
					errorType = AvailableSyntheticErrorType.NONE;
				else if (pageMetric.IsUnexpectedBrowserError)
				{
					// An unexpected browser error takes the error type of the agent error when one
					// is found. Otherwise the type chosen above stays.
					FeederAgentMonitorError? agentError = pageMetric.GetAgentBrowserError(true);
					if (agentError != null) errorType = agentError.ErrorType;
				}

				HashSet<short>? internetServices = null;
				// Stays true until the first service id of this metric arrives, so the entry
				// lookup or creation runs at most once per metric.
				bool doNotBuildErrorTypeDictionary = true;
				foreach (short internetService in internetServicesUsed)
				{
					// The dictionary entry is looked up or created once per metric, only when
					// there is at least one service to add.
					if (doNotBuildErrorTypeDictionary)
					{
						// TryGetValue on a null dictionary gives null rather than true, so a
						// missing dictionary also takes this branch.
						if (dictionaryErrorTypeToInternetServices?.TryGetValue(errorType, out internetServices) != true)
						{
							if (dictionaryErrorTypeToInternetServices == null) dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>();
							internetServices = new HashSet<short>();
							// The new set is stored before any id is added, so ids added in the
							// loop land in the stored dictionary.
							dictionaryErrorTypeToInternetServices[errorType] = internetServices;
						}

						doNotBuildErrorTypeDictionary = false;
					}

					// Each error type keeps at most 32 services; later services are skipped.
					if (32 <= internetServices!.Count) break;
					// ReSharper disable once PossibleNullReferenceException
					internetServices.Add(internetService);
				}

				// Moves to the redirect target. A null redirect ends the loop normally.
				pageMetric = pageMetric.MetricRedirect;
			}
		}

		/// <summary>
		/// IsPageAvailableStatic - by which this page is marked as success or fail.
		/// </summary>
		public static bool IsPageAvailableStatic(int errorCode, bool hasErrorLoad, bool hasErrorSsl, bool hasErrorObjectContentSystem, bool hasErrorTimeout, bool hasErrorPageContent,
			bool hasErrorOther, bool hasErrorTransaction)
		{
			// Starts as a pass, so a zero or negative error code returns true without reading any
			// flag.
			bool pass = true;
			// A zero or negative error code always passes, whatever the flags are.
			if (0 < errorCode)
			{
				// Needs the seven-flag overload to pass and also fails on the transaction flag or
				// on a code classified as a transaction or other error. For example, error code
				// 500 with no flags set passes only if neither classifier matches 500.
				pass = IsPageAvailableStatic(errorCode, hasErrorLoad, hasErrorSsl, hasErrorObjectContentSystem, hasErrorTimeout, hasErrorPageContent, hasErrorOther) && !hasErrorTransaction &&
				       !SyntheticNodeWaterfallMetric.IsErrorTransaction((ushort) errorCode) && !SyntheticNodeWaterfallMetric.IsErrorOther((ushort) errorCode);
			}

			return pass;
		}

		#endregion

		#region Public Methods

		public override object Clone()
		{
			// Goes through the copy constructor, so the clone gets its own copy of the whole
			// next-step chain.
			return new SyntheticNodeEmulatedRawData(this);
		}

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// The base fields come first in the stream, and ReadNoEndOfRecord reads them in the
			// same order.
			base.WriteNoEndOfRecord(writer);
			// The version byte written here decides which of the fields below follow, and
			// ReadNoEndOfRecord branches on the same thresholds, so a field must be added in the
			// same nested position on both sides.
			writer.Write(ValidateVersionForWriting(ref _versionSNE, CurrentVersionValueSNE));
			// Both byte totals are written for every version, in this order, and as nullable
			// values so that null survives the round trip.
			BinaryFileUtility.WriteNullable(writer, _headerBytesTotal);
			BinaryFileUtility.WriteNullable(writer, _contentBytesTotal);
			// Version 1 carries a placeholder boolean, always written as false. The reader reads
			// it and drops it.
			if (_versionSNE == 1) writer.Write(false);
			if (_versionSNE > 2)
			{
				BinaryFileUtility.WriteNullable(writer, _pageSpeedScore);
				if (_versionSNE > 6)
				{
					// From version 7 the stats object follows the page-speed score. The reader
					// reads it with ReadObject into the same field.
					BinaryFileUtility.WriteObject(writer, _requestStatsData);
					if (_versionSNE > 7)
					{
						// The step index appears from version 8, and its hash from version 9.
						BinaryFileUtility.WriteNullable(writer, _stepNameIndex);
						if (_versionSNE > 8)
						{
							BinaryFileUtility.WriteNullable(writer, _hashDJB2StepName);
							if (_versionSNE > 9)
							{
								// The actual content total appears from version 10.
								BinaryFileUtility.WriteNullable(writer, _contentBytesTotalActual);
								if (_versionSNE > 10)
								{
									// The step name text is stored only when no hash exists; when
									// a hash is present only the hash is written, and the reader
									// restores the text only under the same condition.
									if (_hashDJB2StepName == null) BinaryFileUtility.WriteVarString1(writer, _stepName);
									if (_versionSNE > 11)
									{
										// The failure text appears from version 12, right after
										// the optional step name.
										BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
										if (_versionSNE > 12)
										{
											// The count is written as one byte, so a dictionary of
											// more than 255 error types would wrap the count and
											// leave the stream out of step with the records that
											// follow.
											byte countErrorTypeToServiceRecords = (byte) _dictionaryErrorTypeToInternetServices.SafeCount();
											writer.Write(countErrorTypeToServiceRecords);
											if (0 < countErrorTypeToServiceRecords)
											{
												foreach (KeyValuePair<AvailableSyntheticErrorType, HashSet<short>> kvpErrorTypeToServices in _dictionaryErrorTypeToInternetServices!)
												{
													// The error type enum is written as a single byte,
													// and the reader casts that byte back to the enum.
													writer.Write((byte) kvpErrorTypeToServices.Key);
													BinaryFileUtility.WriteShortCollection2(writer, kvpErrorTypeToServices.Value);
												}
											}

											// Stack-map data is the innermost field and appears
											// only from version 14.
											if (_versionSNE > 13) BinaryFileUtility.WriteCollection1(writer, StackMapDataCollection);
										}
									}
								}
							}
						}
					}
				}
			}

			// Version 5 alone carried the content-zone and host-collection counts after the
			// versioned block; the reader skips them for every other version.
			if (_versionSNE == 5)
			{
				// These counts come from the base properties. The reader assigns them back through
				// the same properties.
				BinaryFileUtility.WriteNullable(writer, CountContentZones);
				BinaryFileUtility.WriteNullable(writer, CountHostCollections);
			}

			// The next step is written last and recursively, so a whole transaction chain travels
			// as one record.
			BinaryFileUtility.WriteObject(writer, _nextStepRawData);
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// The version must be known before any branch below, because it selects which fields
			// follow. It is validated through the private setter.
			VersionSNE = reader.ReadByte();
			// The byte totals are read for every version, so they need no reset.
			BinaryFileUtility.ReadNullable(reader, out _headerBytesTotal);
			BinaryFileUtility.ReadNullable(reader, out _contentBytesTotal);
			// These fields are reset first because older versions do not carry them and would
			// otherwise keep values from a previous read of the same object.
			_pageSpeedScore = null;
			_requestStatsData = null;
			_stepNameIndex = null;
			_hashDJB2StepName = null;
			_contentBytesTotalActual = null;
			// Version 1 carried one extra boolean that is read and dropped to keep the stream
			// aligned.
			if (_versionSNE == 1) reader.ReadBoolean();
			if (_versionSNE > 2)
			{
				BinaryFileUtility.ReadNullable(reader, out _pageSpeedScore);
				if (_versionSNE > 6)
				{
					// ReadObject fills the stats field by ref. The field was set to null just
					// above, so a record that holds no stats in the stream keeps null.
					BinaryFileUtility.ReadObject<HttpRequestStatsData>(reader, ref _requestStatsData);
					if (_versionSNE > 7)
					{
						BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);
						if (_versionSNE > 8)
						{
							BinaryFileUtility.ReadNullable(reader, out _hashDJB2StepName);
							if (_versionSNE > 9)
							{
								BinaryFileUtility.ReadNullable(reader, out _contentBytesTotalActual);
								if (_versionSNE > 10)
								{
									// The text is read only when the stored hash is null,
									// mirroring the writer.
									if (_hashDJB2StepName == null) BinaryFileUtility.ReadVarString1(reader, ref _stepName);
									if (_versionSNE > 11)
									{
										// Goes through the property so the loaded text is interned
										// like any other assignment.
										string strDummy = string.Empty;
										BinaryFileUtility.ReadVarString1(reader, ref strDummy);
										// An empty string from the stream is stored as an interned
										// empty string, not as null.
										TransactionCommandFailure = strDummy;
										if (_versionSNE > 12)
										{
											// A count of 0 skips the block, and the field keeps
											// whatever it held before this read.
											byte countErrorTypeToServiceRecords = reader.ReadByte();
											if (0 < countErrorTypeToServiceRecords)
											{
												// Sized from the stored count. The stream gives each
												// error type once, so each entry is filled by a
												// single assignment.
												Dictionary<AvailableSyntheticErrorType, HashSet<short>> dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>(countErrorTypeToServiceRecords);
												for (int i = 0; i < countErrorTypeToServiceRecords; i++)
												{
													byte errorType = reader.ReadByte();
													// The set is copied into a new HashSet before it is
													// stored.
													HashSet<short>? internetServices = BinaryFileUtility.ReadShortHashSet2(reader);
													// A null service set for an error type is dropped
													// rather than stored as an empty entry.
													if (internetServices != null) dictionaryErrorTypeToInternetServices[(AvailableSyntheticErrorType) errorType] = new HashSet<short>(internetServices);
												}

												_dictionaryErrorTypeToInternetServices = dictionaryErrorTypeToInternetServices;
											}

											if (_versionSNE > 13)
											{
												StackMapServiceData[]? stackMapDataCollection = null;
												// Read into a local first, so the property is
												// assigned only once the array is complete.
												BinaryFileUtility.ReadArray1(reader, ref stackMapDataCollection);
												StackMapDataCollection = stackMapDataCollection;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			if (_versionSNE == 5)
			{
				// The counts are read into locals and assigned through the base properties,
				// matching what the writer took from the same properties.
				BinaryFileUtility.ReadNullable(reader, out short? countContentZonesDummy);
				CountContentZones = countContentZonesDummy;
				BinaryFileUtility.ReadNullable(reader, out short? countHostCollectionsDummy);
				CountHostCollections = countHostCollectionsDummy;
			}

			// Virtual so that a derived class can read its own next-step type.
			ReadNextStepRawData(reader);
		}

		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);
			// The byte-counter branch is created only when at least one total exists, and each
			// total is written only if it is set.
			if (_contentBytesTotal != null || _headerBytesTotal != null)
			{
				IDictionary<string, JsonObject>? dictionaryBytes = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
				IDictionary<string, JsonObject>? dictionaryResponse = JsonObject.GetJsonDictionaryForWriting(dictionaryBytes, JsonKeyByteCountersResponse);
				if (_contentBytesTotal != null) dictionaryResponse[JsonSubKeyContentBytesTotal] = new JsonObject(_contentBytesTotal.Value);
				if (_headerBytesTotal != null) dictionaryResponse[JsonSubKeyHeaderBytesTotal] = new JsonObject(_headerBytesTotal.Value);
			}

			if (_pageSpeedScore != null)
			{
				// The score dictionary is created only when a score exists. Other writers can
				// reach it through the protected JsonKeyScores key.
				IDictionary<string, JsonObject>? dictionaryScore = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyScores);
				dictionaryScore[JsonSubKeyPageSpeedScore] = new JsonObject(_pageSpeedScore.Value);
			}

			// The stats object writes its own keys straight into the record's dictionary, not
			// under a sub-key.
			if (_requestStatsData != null) _requestStatsData.Write(dictionary);
			// An empty failure text is not written, so after a JSON round trip it reads back as
			// null rather than an empty string.
			if (!string.IsNullOrEmpty(_transactionCommandFailure)) dictionary[JsonSubKeyTransactionCommandFailure] = new JsonObject(_transactionCommandFailure!);
			if (_nextStepRawData != null)
			{
				// The next step is written as a complete JSON object of its own and nested under
				// JsonKeyNextStep, so a chain becomes nested objects.
				_nextStepRawData.Write(out JsonObject jsonNext);
				dictionary[JsonKeyNextStep] = jsonNext;
			}
		}

		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);
			// A key that is missing from the dictionary leaves the matching field unchanged. The
			// reader does not clear fields first.
			IDictionary<string, JsonObject>? dictionaryBytes = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
			if (dictionaryBytes != null)
			{
				IDictionary<string, JsonObject>? dictionaryResponse = JsonObject.GetJsonDictionaryForReading(dictionaryBytes, JsonKeyByteCountersResponse);
				if (dictionaryResponse != null)
				{
					// Values that are not integers are ignored. Integer values pass through
					// ValidateInt before they are stored.
					if (dictionaryResponse.TryGetValue(JsonSubKeyContentBytesTotal, out JsonObject jsonObject) && jsonObject.IsInteger)
						_contentBytesTotal = jsonObject.IntegerObject.ValidateInt();
					if (dictionaryResponse.TryGetValue(JsonSubKeyHeaderBytesTotal, out jsonObject) && jsonObject.IsInteger)
						_headerBytesTotal = jsonObject.IntegerObject.ValidateInt();
				}
			}

			// The score must be an integer, and it passes through ValidateByte before it is
			// stored.
			IDictionary<string, JsonObject>? dictionaryScore = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyScores);
			if (dictionaryScore != null && dictionaryScore.TryGetValue(JsonSubKeyPageSpeedScore, out JsonObject jsonPageSpeedScore) && jsonPageSpeedScore.IsInteger)
				_pageSpeedScore = jsonPageSpeedScore.IntegerObject.ValidateByte();
			// A fresh stats object is always read and then discarded when empty, so
			// HasRequestStatsData never sees an empty instance after a JSON load.
			_requestStatsData = new HttpRequestStatsData();
			_requestStatsData.Read(dictionary);
			if (_requestStatsData.IsEmpty) _requestStatsData = null;
			// Only a string value is accepted. It is stored through the property so the text is
			// interned.
			if (dictionary.TryGetValue(JsonSubKeyTransactionCommandFailure, out JsonObject jsonFailure) && jsonFailure.IsString) TransactionCommandFailure = jsonFailure.StringObject;
			if (dictionary.TryGetValue(JsonKeyNextStep, out JsonObject jsonNext))
			{
				// The factory keeps the next step the same concrete type as a derived parent.
				_nextStepRawData = CreateNextStepRawData();
				// The new step reads its own fields from the nested object, and it reads its own
				// NextStep key the same way, so the whole chain is rebuilt.
				_nextStepRawData.Read(jsonNext);
			}
		}

		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			// Mirrors the JSON writer with nested nodes. Byte totals and the score are written
			// only when set.
			if (_contentBytesTotal != null || _headerBytesTotal != null)
			{
				XmlNode nodeByteCounters = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
				XmlNode nodeResponse = nodeByteCounters.GetXmlNodeForWriting(document, JsonKeyByteCountersResponse);
				if (_contentBytesTotal != null) nodeResponse.GetXmlNodeForWritingValue(document, JsonSubKeyContentBytesTotal, _contentBytesTotal.Value);
				if (_headerBytesTotal != null) nodeResponse.GetXmlNodeForWritingValue(document, JsonSubKeyHeaderBytesTotal, _headerBytesTotal.Value);
			}

			if (_pageSpeedScore != null)
			{
				XmlNode nodeScore = parent.GetXmlNodeForWriting(document, JsonKeyScores);
				nodeScore.GetXmlNodeForWritingValue(document, JsonSubKeyPageSpeedScore, _pageSpeedScore.Value);
			}

			// Here the failure text comes before the stats nodes, which is the reverse of the JSON
			// writer. Readers look the nodes up by name, so the order does not matter to them.
			if (!string.IsNullOrEmpty(_transactionCommandFailure)) parent.GetXmlNodeForWritingValue(document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure!);
			if (_requestStatsData != null) _requestStatsData.Write(parent, document);
			if (_nextStepRawData != null)
			{
				// The next step writes into its own child node, which nests the chain the same way
				// as in JSON.
				XmlNode nodeNext = parent.GetXmlNodeForWriting(document, JsonKeyNextStep);
				_nextStepRawData.Write(nodeNext, document);
			}
		}

		public override void Read(XmlNode parent)
		{
			base.Read(parent);
			XmlNode? nodeBytesCounters = parent.GetXmlNodeForReading(JsonKeyByteCounters);
			if (nodeBytesCounters != null)
			{
				XmlNode? nodeResponse = nodeBytesCounters.GetXmlNodeForReading(JsonKeyByteCountersResponse);
				if (nodeResponse != null)
				{
					XmlNode? node;
					// Each value is read only when its node exists. A missing node leaves the
					// field unchanged.
					if ((node = nodeResponse.GetXmlNodeForReading(JsonSubKeyContentBytesTotal)) != null) _contentBytesTotal = node.GetXmlNodeInt();
					if ((node = nodeResponse.GetXmlNodeForReading(JsonSubKeyHeaderBytesTotal)) != null) _headerBytesTotal = node.GetXmlNodeInt();
				}
			}

			XmlNode? nodeScore = parent.GetXmlNodeForReading(JsonKeyScores);
			if (nodeScore != null)
			{
				XmlNode? node = nodeScore.GetXmlNodeForReading(JsonSubKeyPageSpeedScore);
				if (node != null) _pageSpeedScore = node.GetXmlNodeByte();
			}

			// Same rule as the JSON reader: an empty stats object is dropped to null.
			_requestStatsData = new HttpRequestStatsData();
			// The stats object reads from the record's own node, just as its writer wrote into
			// that node.
			_requestStatsData.Read(parent);
			if (_requestStatsData.IsEmpty) _requestStatsData = null;
			XmlNode? nodeFailure = parent.GetXmlNodeForReading(JsonSubKeyTransactionCommandFailure);
			if (nodeFailure != null) TransactionCommandFailure = nodeFailure.GetXmlNodeString();
			XmlNode? nodeNext = parent.GetXmlNodeForReading(JsonKeyNextStep);
			if (nodeNext != null)
			{
				// Created by the virtual factory, so a derived parent reads a next step of its own
				// type.
				_nextStepRawData = CreateNextStepRawData();
				_nextStepRawData.Read(nodeNext);
			}
		}

		#endregion

		#region IEquatable<BaseSyntheticNodeRawData> Implementation

		public override bool Equals(BaseSyntheticNodeRawData? other)
		{
			// A record of any other type never equals this one, even when the base fields match.
			return other is SyntheticNodeEmulatedRawData rawData && Equals(rawData);
		}

		#endregion

		#region IEquatable<SyntheticNodeEmulatedRawData> Implementation

		public bool Equals(SyntheticNodeEmulatedRawData? other)
		{
			// Version, step index, hashes, actual content bytes, step name, error-type dictionary
			// and stack-map data are compared only when one side came from binary, since the JSON
			// and XML forms do not carry them.
			bool testVersion = IsReadFromBinary || other!.IsReadFromBinary;
			// The step name text is compared only when one side came from binary, there is no hash
			// on this side and the version is 10 or higher. Wherever a hash exists, the hash
			// comparison stands in for the text. The stack-map working map and the page-speed sum
			// and count are never compared.
			bool equals = base.Equals(other) && (!testVersion || _versionSNE.Equals(other._versionSNE)) && _headerBytesTotal.Equals(other._headerBytesTotal) &&
			              _contentBytesTotal.Equals(other._contentBytesTotal) && _pageSpeedScore.Equals(other._pageSpeedScore) &&
			              ObjectUtility.Equals<SyntheticNodeEmulatedRawData>(_nextStepRawData, other._nextStepRawData) &&
			              ObjectUtility.Equals<HttpRequestStatsData>(_requestStatsData, other._requestStatsData) && string.Equals(_transactionCommandFailure, other._transactionCommandFailure) &&
			              (!testVersion || _stepNameIndex.Equals(other._stepNameIndex)) && (!testVersion || _hashDJB2StepName.Equals(other._hashDJB2StepName)) &&
			              (!testVersion || _contentBytesTotalActual.Equals(other._contentBytesTotalActual)) &&
			              (!testVersion || _hashDJB2StepName.HasValue || ((_versionSNE <= 9) || string.Equals(_stepName, other._stepName))) &&
			              (!testVersion || AreErrorTypeDictionariesEqual(_dictionaryErrorTypeToInternetServices, other._dictionaryErrorTypeToInternetServices)) &&
			              (!testVersion || StackMapDataCollection.SafeSequenceEqual(other!.StackMapDataCollection));
			return equals;
		}

		#endregion

		#region BaseSyntheticNodeRawData Overridden Methods

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// Clears the base stack-map set before the randomized fields are filled.
			SetStackMapServicesUsed = null;
			// The version is drawn first because every following field is randomized only when the
			// drawn version would serialize it.
			VersionSNE = parameters.RandomByte(RandomizeVersionSNE);
			// A load error leaves the byte totals and the next step unset.
			if (!HasErrorLoad)
			{
				// Header and content totals are drawn for every version once there is no load
				// error, because the writer stores them for every version.
				_headerBytesTotal = parameters.RandomInt(RandomizeHeaderBytesTotal);
				_contentBytesTotal = parameters.RandomInt(RandomizeContentBytesTotal);
				if (parameters.RandomBoolean(RandomizeHasNextStep))
				{
					// The next step comes from the virtual factory, and its Randomize call draws
					// its own version and fields, possibly including another next step.
					_nextStepRawData = CreateNextStepRawData();
					_nextStepRawData.Randomize(parameters);
				}
			}

			if (2 < _versionSNE)
			{
				_pageSpeedScore = parameters.RandomByte(RandomizePageSpeedScore);
				// A zero score is drawn in two of the twelve slots, and zero is mapped to null so
				// that roughly one in six records has no score.
				if (_pageSpeedScore.Value == 0) _pageSpeedScore = null;
				if (4 <= _versionSNE && _versionSNE <= 5)
				{
					// Content zones and host collections are added only when none exist yet. The
					// two version-5 counts below are set only for dictionaries made here.
					bool hasContentZones = ContentZoneDictionary == null && parameters.RandomBoolean(RandomizeHasContentZones);
					if (hasContentZones) ContentZoneDictionary = parameters.RandomizeObject<SyntheticNodeContentZoneDictionary>();
					bool hasHostCollections = HostCollectionDictionary == null && parameters.RandomBoolean(RandomizeHasHostCollections);
					if (hasHostCollections) HostCollectionDictionary = parameters.RandomizeObject<SyntheticNodeHostCollectionDictionary>();
					if (_versionSNE == 5)
					{
						if (hasContentZones && CountContentZones == null) CountContentZones = parameters.RandomShort(RandomizeCountContentZones);
						if (hasHostCollections && CountHostCollections == null) CountHostCollections = parameters.RandomShort(RandomizeCountHostCollections);
					}
				}

				if (6 < _versionSNE)
				{
					// A random stats object that comes out empty is dropped to null, the same rule
					// the JSON and XML readers follow.
					_requestStatsData = parameters.RandomizeObject<HttpRequestStatsData>();
					if (!HasRequestStatsData) _requestStatsData = null;
					if (7 < _versionSNE && parameters.RandomBoolean(RandomizeHasStepName))
					{
						_stepNameIndex = parameters.RandomUShort(RandomizeStepNameIndex);
						// Index 0 comes up in half the draws and is mapped to null, matching
						// records that are not part of a transaction step.
						if (_stepNameIndex.Value == 0) _stepNameIndex = null;
						if (8 < _versionSNE)
						{
							// Assigned through the setter, so the name is validated, cut to 64
							// characters and hashed like real data.
							StepName = parameters.RandomString(RandomizeStepName);
							if (9 < _versionSNE)
							{
								// The actual content bytes are capped at the total drawn above;
								// when the total is null the cap is 0, so the actual value becomes
								// 0.
								_contentBytesTotalActual = Math.Min(parameters.RandomInt(RandomizeContentBytesTotalActual), _contentBytesTotal.GetValueOrDefault());
								if (11 < _versionSNE)
								{
									// Assigned through the property, so the random text is
									// interned.
									TransactionCommandFailure = parameters.RandomString(RandomizeTransactionCommandFailure);
									if (12 < _versionSNE)
									{
										// Puts the record's service set under its own ErrorType.
										// This makes the version 13 dictionary non-empty whenever
										// the base reports services.
										HashSet<short>? internetServices = SetInternetServicesUsed;
										if (internetServices != null)
										{
											_dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>();
											_dictionaryErrorTypeToInternetServices[ErrorType] = internetServices;
										}
									}

									if (13 < _versionSNE && parameters.RandomBoolean(RandomizeHasStackMapServices))
									{
										// Builds an array whose length is drawn from the count
										// parameter, from 1 to 5, and fills each slot with a
										// separately randomized service object.
										StackMapDataCollection = Enumerable.Range(0, parameters.RandomByte(RandomizeCountStackMapServices)).Select(i => parameters.RandomizeObject<StackMapServiceData>()).ToArray();
									}
								}
							}
						}
					}
				}
			}

			// Keeps AllowChildRequestData depending only on CountItems for randomized data.
			CountRedirects = 0;
		}

		public override void Clear()
		{
			// Resets the base fields first, then every field this class serializes. The version,
			// the stack-map working map and the page-speed sum and count keep their values.
			base.Clear();
			_contentBytesTotal = null;
			_contentBytesTotalActual = null;
			StackMapDataCollection = null;
			_dictionaryErrorTypeToInternetServices = null;
			_hashDJB2StepName = null;
			_headerBytesTotal = null;
			// Only the reference is dropped. The former next-step objects are not cleared
			// themselves.
			_nextStepRawData = null;
			_pageSpeedScore = null;
			_requestStatsData = null;
			_stepName = null;
			_stepNameIndex = null;
			_transactionCommandFailure = null;
		}

		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// Results of any other type are ignored and leave the record untouched.
			SyntheticNodeEmulatedTestResultsData? sneData = data as SyntheticNodeEmulatedTestResultsData;
			if (sneData == null) return;
			// Decided before base.Update runs so that the recursive call further down follows the
			// chain only when whole-transaction values are requested.
			bool nextStep = useTransactionValue && sneData.NextStep != null;
			// The base update runs before the byte and error fields below, so the flags it sets,
			// such as HasErrorLoad, can be adjusted afterwards.
			base.Update(data, useTransactionValue);
			SyntheticNodeWaterfallMetric pageMetric = sneData.PageMetric;
			SyntheticNodeWaterfallMetric? finalMetric = pageMetric.GetFinalMetric();
			// In single-step mode an override text wins over the step's own failure. In
			// transaction mode the text comes from TransactionCommandFailureAny.
			TransactionCommandFailure = !useTransactionValue ? sneData.TransactionCommandFailureOverride ?? sneData.TransactionCommandFailure : sneData.TransactionCommandFailureAny;
			if (HasErrorLoad)
			{
				// A load error on a step that is followed by another step is cleared, because the
				// transaction went on.
				if (nextStep)
					HasErrorLoad = false;
				else if (sneData.HasWaterfallData)
				{
					AvailableSyntheticErrorType errorType = pageMetric.ErrorType;
					// Without a next step the error still stays unless its type is in the ignore
					// list.
					if (!SyntheticNodeEmulatedTestResultsData.ErrorTypesToIgnoreIfHasNextStep.Contains(errorType)) HasErrorLoad = false;
				}
			}

			// Only sets the flag and never clears it, so a transaction error in any step of the
			// recursive walk stays on the head record.
			if (pageMetric.IsTransactionError) HasErrorTransaction = true;
			if (!useTransactionValue)
			{
				// Goes through the setter, so the new name is hashed. A null name clears both the
				// name and the hash.
				StepName = sneData.StepName;
			}
			else
			{
				// In transaction mode the step name is cleared, since the record spans every step.
				_stepName = null;
				_hashDJB2StepName = null;
			}

			// Cleared again after the next-step recursion further down, so the base set is
			// recomputed at each level.
			SetStackMapServicesUsed = null;
			// Only logable results add byte totals, item counts, object errors, page speed, stats
			// and stack-map data.
			if (sneData.IsLogable)
			{
				IDictionary<UrlCompact, TestWaterfall>? dictionaryWaterfalls = sneData.DictionaryDomainWaterfalls;
				if (dictionaryWaterfalls != null)
				{
					// Totals start at 0 only when null, so later steps in the recursive call add
					// onto earlier ones.
					if (_headerBytesTotal == null) _headerBytesTotal = 0;
					if (_contentBytesTotal == null)
					{
						_contentBytesTotal = 0;
						// The actual content bytes are reset only together with the content total,
						// so an earlier step's total is never dropped.
						_contentBytesTotalActual = 0;
					}

					foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in dictionaryWaterfalls)
					{
						string urlHost = kvp.Key.FullUrl;
						// Each domain's host, and below it each redirect metric, goes into the
						// base host collection that CountHosts is computed from.
						_externalHostData.Add(urlHost);
						IList<TestWaterfallItem>? waterfallItems = kvp.Value.ListWaterfallItems;
						if (waterfallItems != null)
						{
							// Local copies of the base flags let each flag be set at most once per
							// domain, instead of on every waterfall item.
							bool includeCookieCollections = HasCookieCollections;
							bool includeCapturedHeaders = HasCapturedHeaders;
							bool includeCapturedContent = HasCapturedResponseContent;
							foreach (TestWaterfallItem testWaterfallItem in waterfallItems)
							{
								if (!(testWaterfallItem.WaterfallMetric is SyntheticNodeWaterfallMetric waterfallMetric)) continue;
								if (!includeCookieCollections && waterfallMetric.HasCookieCollections)
								{
									HasCookieCollections = true;
									includeCookieCollections = true;
								}

								if (!includeCapturedHeaders && waterfallMetric.HasCapturedHeadersAny)
								{
									HasCapturedHeaders = true;
									includeCapturedHeaders = true;
								}

								if (!includeCapturedContent && waterfallMetric.HasCapturedResponseContentAny)
								{
									HasCapturedResponseContent = true;
									includeCapturedContent = true;
								}

								// Every item adds its own total, including cached ones. Only the
								// byte sums below skip cached items.
								CountItems += (ushort) waterfallMetric.GetTotalItems();
								// Cached items are left out of the byte totals because they were
								// not downloaded.
								if (!waterfallMetric.IsCached)
								{
									// These additions never meet null, because the totals were set
									// to 0 above whenever they were null.
									_headerBytesTotal += waterfallMetric.GetHeaderBytes();
									_contentBytesTotal += waterfallMetric.GetContentBytes();
									_contentBytesTotalActual += waterfallMetric.GetContentBytesActual();
								}

								SyntheticNodeWaterfallMetric? redirectMetric = waterfallMetric.MetricRedirect;
								if (redirectMetric != null) _externalHostData.Add(redirectMetric);

								// Cancelled errors are not counted. The first classification that
								// matches sets exactly one object-error flag, and anything that
								// matches none sets the other-error flag.
								if (SyntheticNodeWaterfallMetric.IsErrorNonCancelledAny(waterfallMetric))
								{
									++CountItemErrors;
									HasErrorLoadObjects = true;
									ushort errorCode = waterfallMetric.ErrorCodeAny;
									if (SyntheticNodeWaterfallMetric.IsErrorResponse(errorCode))
										HasErrorLoadObjectsResponse = true;
									else if (SyntheticNodeWaterfallMetric.IsErrorDns(errorCode))
										HasErrorLoadObjectsDns = true;
									else if (SyntheticNodeWaterfallMetric.IsErrorConnection(errorCode))
										HasErrorLoadObjectsConnection = true;
									else if (SyntheticNodeWaterfallMetric.IsErrorSsl(errorCode))
										HasErrorLoadObjectsSsl = true;
									else if (SyntheticNodeWaterfallMetric.IsErrorNoResponse(errorCode))
										HasErrorLoadObjectsNoResponse = true;
									else if (SyntheticNodeWaterfallMetric.IsErrorObjectContentSystemRequest(errorCode))
										HasErrorLoadObjectsSystemLimit = true;
									else if (SyntheticNodeWaterfallMetric.IsErrorTimeoutRequest(errorCode))
										HasErrorLoadObjectsTimeout = true;
									else
										HasErrorLoadObjectsOther = true;
								}
							}
						}
					}
				}

				// The host count is clamped so that the cast to ushort cannot wrap.
				CountHosts = (ushort) Math.Min(ushort.MaxValue, _externalHostData.CountHosts);
				// A single object error is enough to mark the record as having some error.
				if (0 < CountItemErrors) HasErrorAny = true;

				PageSpeedOutput? pageSpeed = sneData.PageSpeed;
				if (pageSpeed != null)
				{
					// A missing total score adds 0 but still raises the count, so it pulls the
					// mean down.
					_pageSpeedScoreSummaryTotal += pageSpeed.TotalScore.GetValueOrDefault();
					// Kept as a running mean over every step with a score; for example, scores 80
					// and 91 give a total of 171 over 2, which rounds to 86.
					_pageSpeedScore = (byte) Math.Round((double) _pageSpeedScoreSummaryTotal / ++_pageSpeedCountScores);
				}

				HttpRequestStatsData? requestStats = sneData.RequestStatsData;
				// The first step's stats are copied. Stats from later steps are merged into that
				// copy with Apply, so the source objects are never changed.
				if (requestStats != null)
				{
					if (_requestStatsData == null)
						_requestStatsData = new HttpRequestStatsData(requestStats);
					else
						_requestStatsData.Apply(requestStats);
				}

				// Stack-map data is gathered only from the first step in transaction mode, or
				// always in single-step mode.
				StackMapServiceData.AggregateFromWaterfalls(ref _dictionaryStackMapData, sneData, this, !useTransactionValue || sneData == sneData.FirstStep);
			}

			// Recursion into the next step happens before the stack-map array is built and the
			// index is set, so both reflect the whole chain.
			if (nextStep) Update(sneData.NextStep!, true);
			// Cleared again after the recursion, so the base set of stack-map services is worked
			// out from this level's final state.
			SetStackMapServicesUsed = null;
			if (_dictionaryStackMapData?.Count > 0)
			{
				// At most 32 services are kept; beyond that the 32 with the most records win.
				if (_dictionaryStackMapData.Count <= 32)
				{
					// When there are 32 or fewer entries, every service is kept in the map's own
					// order.
					StackMapDataCollection = _dictionaryStackMapData.Values.ToArray();
				}
				else
				{
					// When there are more than 32, the services are ordered by CountRecords,
					// highest first, and the first 32 are kept. For example, 40 services keep the
					// 32 with the most records.
					StackMapDataCollection = _dictionaryStackMapData.Values.OrderByDescending(c => c.CountRecords).Take(32).ToArray();
				}

				_dictionaryStackMapData = null;
			}

			// The index counts from 1; for example, a first step with 4 steps and a current step
			// with 2 remaining gives 4 - 2 + 1 = 3. In transaction mode with a following step the
			// index is null.
			_stepNameIndex = useTransactionValue && sneData.NextStep != null ? (ushort?) null : (ushort?) (sneData.FirstStep.CountTransactionSteps - sneData.CountTransactionSteps + 1);
			// Runs at each level of the recursion, so the head record collects services from its
			// own step and from every following step.
			UpdateErrorTypeToServiceDictionary(ref _dictionaryErrorTypeToInternetServices, sneData);
			// Cleared so that SetInternetServicesUsed is worked out again from the new dictionary.
			_setInternetServicesUsed = null;
		}

		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// A null result means there is no value. Request-stat metrics stay null without stats,
			// and the byte totals can also be null.
			double? value = null;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.MetricObjectBytesCss:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesCss;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesFlash:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesFlash;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesFont:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesFont;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesHtml:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesHtml;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesImage:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesImage;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesMedia:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesMedia;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesOther:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesOther;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesScript:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesScript;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesXml:
					if (_requestStatsData != null) value = _requestStatsData.CountBytesXml;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeCss:
					if (_requestStatsData != null) value = _requestStatsData.TimingCssMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeFlash:
					if (_requestStatsData != null) value = _requestStatsData.TimingFlashMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeFont:
					if (_requestStatsData != null) value = _requestStatsData.TimingFontMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeHtml:
					if (_requestStatsData != null) value = _requestStatsData.TimingHtmlMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeImage:
					if (_requestStatsData != null) value = _requestStatsData.TimingImageMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeMedia:
					if (_requestStatsData != null) value = _requestStatsData.TimingMediaMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeOther:
					if (_requestStatsData != null) value = _requestStatsData.TimingOtherMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeScript:
					if (_requestStatsData != null) value = _requestStatsData.TimingScriptMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeXml:
					if (_requestStatsData != null) value = _requestStatsData.TimingXmlMSec;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeCss:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeCss;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeFlash:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeFlash;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeFont:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeFont;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeHtml:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeHtml;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeImage:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeImage;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeMedia:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeMedia;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeOther:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeOther;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeScript:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeScript;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeXml:
					if (_requestStatsData != null) value = _requestStatsData.CountContentTypeXml;
					break;
				case AvailablePartitionTestReportMetricType.MetricScorePageSpeed:
					if (_pageSpeedScore != null) value = _pageSpeedScore.Value;
					break;
				case AvailablePartitionTestReportMetricType.MetricErrorObjectConnectFailure:
					// The only metric here that always returns a number: 1 or 0, whether or not
					// other data exists.
					value = HasErrorLoadObjects ? 1 : 0;
					break;
				case AvailablePartitionTestReportMetricType.MetricCountRedirects:
					if (_requestStatsData != null) value = _requestStatsData.CountRedirections;
					break;
				case AvailablePartitionTestReportMetricType.MetricByteCountTotal:
					// Header plus content bytes. For versions below 10, the server total falls
					// back to the content total, as CountBytesTotalActual shows.
					value = CountBytesTotal;
					break;
				case AvailablePartitionTestReportMetricType.MetricByteCountTotalServer:
					value = CountBytesTotalActual;
					break;
				default:
					// Every metric that is not registered in this class is answered by the base
					// class.
					value = base.GetMetricValue(metricType, helperData);
					break;
			}

			return value;
		}

		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Returns false when the metric has no value to aggregate, so the caller can tell a
			// missing value from a zero.
			bool success = true;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.MetricObjectBytesCss:
					// Byte and time metrics need the specific value to be non-null, not only a
					// stats object.
					if (_requestStatsData?.CountBytesCss != null)
						measurement.Aggregate(_requestStatsData.CountBytesCss.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesFlash:
					if (_requestStatsData?.CountBytesFlash != null)
						measurement.Aggregate(_requestStatsData.CountBytesFlash.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesFont:
					if (_requestStatsData?.CountBytesFont != null)
						measurement.Aggregate(_requestStatsData.CountBytesFont.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesHtml:
					if (_requestStatsData?.CountBytesHtml != null)
						measurement.Aggregate(_requestStatsData.CountBytesHtml.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesImage:
					if (_requestStatsData?.CountBytesImage != null)
						measurement.Aggregate(_requestStatsData.CountBytesImage.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesMedia:
					if (_requestStatsData?.CountBytesMedia != null)
						measurement.Aggregate(_requestStatsData.CountBytesMedia.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesOther:
					if (_requestStatsData?.CountBytesOther != null)
						measurement.Aggregate(_requestStatsData.CountBytesOther.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesScript:
					if (_requestStatsData?.CountBytesScript != null)
						measurement.Aggregate(_requestStatsData.CountBytesScript.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectBytesXml:
					if (_requestStatsData?.CountBytesXml != null)
						measurement.Aggregate(_requestStatsData.CountBytesXml.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeCss:
					if (_requestStatsData?.TimingCssMSec != null)
						measurement.Aggregate(_requestStatsData.TimingCssMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeFlash:
					if (_requestStatsData?.TimingFlashMSec != null)
						measurement.Aggregate(_requestStatsData.TimingFlashMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeFont:
					if (_requestStatsData?.TimingFontMSec != null)
						measurement.Aggregate(_requestStatsData.TimingFontMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeHtml:
					if (_requestStatsData?.TimingHtmlMSec != null)
						measurement.Aggregate(_requestStatsData.TimingHtmlMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeImage:
					if (_requestStatsData?.TimingImageMSec != null)
						measurement.Aggregate(_requestStatsData.TimingImageMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeMedia:
					if (_requestStatsData?.TimingMediaMSec != null)
						measurement.Aggregate(_requestStatsData.TimingMediaMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeOther:
					if (_requestStatsData?.TimingOtherMSec != null)
						measurement.Aggregate(_requestStatsData.TimingOtherMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeScript:
					if (_requestStatsData?.TimingScriptMSec != null)
						measurement.Aggregate(_requestStatsData.TimingScriptMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTimeXml:
					if (_requestStatsData?.TimingXmlMSec != null)
						measurement.Aggregate(_requestStatsData.TimingXmlMSec.Value);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeCss:
					// Count metrics aggregate whenever a stats object exists, because these counts
					// are read without a null check.
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeCss);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeFlash:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeFlash);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeFont:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeFont);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeHtml:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeHtml);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeImage:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeImage);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeMedia:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeMedia);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeOther:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeOther);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeScript:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeScript);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricObjectTypeXml:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeXml);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricScorePageSpeed:
					// The helper overloads decide success for nullable values and for the error
					// flag.
					success = AggregateMeasurement(measurement, _pageSpeedScore);
					break;
				case AvailablePartitionTestReportMetricType.MetricErrorObjectConnectFailure:
					success = IncrementMeasurement(measurement, HasErrorLoadObjects);
					break;
				case AvailablePartitionTestReportMetricType.MetricCountRedirects:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountRedirections);
					else
						success = false;
					break;
				case AvailablePartitionTestReportMetricType.MetricByteCountTotal:
					success = AggregateMeasurement(measurement, CountBytesTotal);
					break;
				case AvailablePartitionTestReportMetricType.MetricByteCountTotalServer:
					success = AggregateMeasurement(measurement, CountBytesTotalActual);
					break;
				default:
					success = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}

			return success;
		}

		public override object? GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate? delGenerateObject)
		{
			// Null stays as the key when no case sets one, for example a command-failure dimension
			// on a record with no failure text.
			object? key = null;
			switch (filter.FilterType)
			{
				// The transaction dimension has two modes. Text-based filters defer to the
				// delegate, and the others group by the step index.
				case AvailableLightCustomReportNonDateKey.DimensionDetailsTransaction:
					if (filter.IsFilterTextBased)
					{
						// In text mode the delegate decides the key, and a null result becomes an
						// empty string.
						key = delGenerateObject!(this, filter) ?? string.Empty;
					}
					else
					{
						// Records without a step index count as step 1.
						key = _stepNameIndex ?? (ushort) 1;
					}

					break;
				case AvailableLightCustomReportNonDateKey.DimensionDetailsTransactionCommandFailure:
					// Records without a failure text give a null key.
					key = _transactionCommandFailure;
					break;
				case AvailableLightCustomReportNonDateKey.DimensionDetailsTransactionStep:
					// The key falls back from the stored name, to the delegate, to a default name
					// built from the index, and to an empty string when there is no index.
					key = _stepName ?? delGenerateObject!(this, filter) ??
					      (!_stepNameIndex.HasValue ? string.Empty : DataViewDimensionHelper.CreateDefaultTransactionStepName(_stepNameIndex.Value));
					break;
				case AvailableLightCustomReportNonDateKey.DimensionDetailsTransactionStepMax:
					// With both a step index and a non-empty name, the key joins the two.
					// Otherwise the delegate decides first, then an index-only name is built, and
					// with no index the key is an empty string.
					bool hasTransactionStepIndex = _stepNameIndex.HasValue;
					if (!hasTransactionStepIndex || string.IsNullOrEmpty(_stepName))
						key = delGenerateObject!(this, filter) ?? (!hasTransactionStepIndex ? string.Empty : DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex!.Value, null));
					else
						key = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex!.Value, _stepName);
					break;
				default:
					key = base.GetDimensionKey(filter, delGenerateObject);
					break;
			}

			return key;
		}

		public override BaseSyntheticNodeRawData? GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData? prevData = null)
		{
			// Index 0 is this record, and each step further along the chain is one more. For a
			// chain A to B to C, index 2 returns C and index 5 returns null.
			SyntheticNodeEmulatedRawData? rawData = this;
			// Index 0 returns this record after adjusting timeout error codes across the chain.
			if (transactionStepIndex == 0)
			{
				// The adjustment runs only for index 0, and it is given the next step rather than
				// this record.
				AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
				return rawData;
			}

			if (_nextStepRawData != null)
			{
				// Walks the chain, so an index past the last step yields null.
				while (0 < transactionStepIndex && rawData != null)
				{
					// The walk starts at this record. For a chain A to B, index 1 takes one step
					// and returns B.
					rawData = rawData._nextStepRawData;
					--transactionStepIndex;
				}

				return rawData;
			}

			// Without a chain, indices 0 and 1 both map to this record.
			return 1 < transactionStepIndex ? null : rawData;
		}

		public override bool HandleMacros(string keyword, string[] parameters, out string? result)
		{
			result = null;
			// Macro keywords are matched without regard to case.
			keyword = keyword.ToLowerInvariant();
			switch (keyword)
			{
				case "byteresponsetotalcontent":
					// Known keywords always make the method return true. A missing value gives an
					// empty string. Numbers use ToString with no format or culture.
					result = _contentBytesTotal == null ? string.Empty : _contentBytesTotal.Value.ToString();
					break;
				case "byteresponsetotalheaders":
					result = _headerBytesTotal == null ? string.Empty : _headerBytesTotal.Value.ToString();
					break;
				case "scorepagespeed":
					result = _pageSpeedScore == null ? string.Empty : _pageSpeedScore.Value.ToString();
					break;
				case "stepname":
					// A null or empty name gives an empty string. Only the stored text is used,
					// even when a hash exists.
					result = string.IsNullOrEmpty(_stepName) ? string.Empty : _stepName;
					break;
				default:
					// Unknown keywords are offered to the request stats first and then to the base
					// class; a null result means no handler matched.
					_requestStatsData?.HandleMacros(keyword, parameters, out result);
					// The base class is asked only when the stats object is missing or did not
					// match the keyword.
					if (result == null) base.HandleMacros(keyword, parameters, out result);
					break;
			}

			return result != null;
		}

		public override void PrepareForCache()
		{
			// Prepares the base fields, then this record, then the next step, so the whole chain
			// gets ready for caching.
			base.PrepareForCache();
			// The name text is dropped once a hash stands for it; the hash is kept.
			if (_hashDJB2StepName != null) _stepName = null;
			_nextStepRawData?.PrepareForCache();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Call this while _stepName still holds the text. After PrepareForCache has dropped the
		/// text, clearing the hash leaves neither the name nor its hash to write.
		/// </summary>
		public void ForceStepNameSerialization()
		{
			// With the hash cleared, the binary writer stores the step name text instead.
			_hashDJB2StepName = null;
		}

		public override IEnumerable<string>? GetErrorTypeToInternetServicesPairs()
		{
			// When the dictionary exists, the pairs come from it, even if it is empty, and the
			// base class is not consulted.
			if (_dictionaryErrorTypeToInternetServices != null) return GetErrorTypeToInternetServicesPairs(_dictionaryErrorTypeToInternetServices);
			return base.GetErrorTypeToInternetServicesPairs();
		}

		#endregion

		#region BaseSyntheticNodeRawData Implementation

		public override IEnumerable<StackMapServiceData>? GetStackMapServiceData()
		{
			// Each call updates the stored elements themselves, giving them a reference back to
			// this record and, where the service is listed as used, the additional monitor data.
			if (StackMapDataCollection != null)
			{
				foreach (StackMapServiceData stackMapServiceData in StackMapDataCollection)
				{
					// The additional monitor data is attached only to services that it lists as
					// used.
					if (AdditionalMonitorRawData?.SetStackMapServicesUsed?.Contains(stackMapServiceData.StackMapServiceId) == true)
						stackMapServiceData.AdditionalMonitorRawData = AdditionalMonitorRawData;
					// The back-reference is set on every call, so an element shared with another
					// record points to whichever record listed it last.
					stackMapServiceData.RawData = this;
				}
			}

			return StackMapDataCollection;
		}

		#endregion

		#region Protected Methods

		protected virtual SyntheticNodeEmulatedRawData CreateNextStepRawData()
		{
			// Derived classes override this factory so that JSON, XML and Randomize build next
			// steps of their own type.
			return new SyntheticNodeEmulatedRawData();
		}

		protected virtual void ReadNextStepRawData(BinaryReader reader)
		{
			// Reads the next step with ReadObject into the protected field. A derived class
			// overrides this method to read a different concrete type.
			BinaryFileUtility.ReadObject(reader, ref _nextStepRawData);
		}

		#endregion

		#region Protected Methods Implementation

		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			// Adds six columns after the base columns. The cells in GetMonitorContentAdditional
			// must follow the same order.
			writer.Append(base.GetMonitorHeaderAdditional(format))
				.Th("Header<br/>Bytes-Total")
				.Th("Content<br/>Bytes-Total")
				.Th("Page-Speed-Score")
				.Th("Step-Name")
				.Th("Transaction-Command-Failure")
				.Th("Next-Step");
			return writer.ToString();
		}

		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			// The byte totals use the "n0" format with the invariant culture, so 53000 shows as
			// 53,000. A missing value shows as a non-breaking space. The last cell renders the
			// next step as a nested monitor block.
			writer.Append(base.GetMonitorContentAdditional(format))
				.Td(_headerBytesTotal == null ? "&nbsp;" : _headerBytesTotal.Value.ToString("n0", CultureInfo.InvariantCulture))
				.Td(_contentBytesTotal == null ? "&nbsp;" : _contentBytesTotal.Value.ToString("n0", CultureInfo.InvariantCulture))
				.Td(_pageSpeedScore == null ? "&nbsp;" : _pageSpeedScore.Value.ToString(CultureInfo.InvariantCulture))
				.Td(_stepNameIndex == null ? "&nbsp;" : _stepNameIndex.Value.ToString(CultureInfo.InvariantCulture))
				.Td(_transactionCommandFailure)
				.Td(_nextStepRawData == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStepRawData));
			return writer.ToString();
		}

		#endregion

		#region Public Methods

		public bool TryGetInternetServicesForErrorType(AvailableSyntheticErrorType errorType, out HashSet<short>? internetServices)
		{
			internetServices = null;
			// Returns false when the dictionary is null or has no entry for the type. In both
			// cases the out value stays null.
			return _dictionaryErrorTypeToInternetServices?.TryGetValue(errorType, out internetServices) == true;
		}

		#endregion
	}
}
