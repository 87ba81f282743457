using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// Stores the data for the traceroute parent-child aggregation.
	/// </summary>
	[Serializable]
	[DataContract]
	public class TraceRouteParentChildDatum : BaseVersionedData, ICloneable, IEquatable<TraceRouteParentChildDatum>, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IMonitorHeaderContentFooter, IMonitorHeader, IMonitorContent, IMonitorFooter, IRandomize
	{
		/// <summary>
		///  Corresponds to the current version, <see cref="BaseVersionedData.Version"/>
		/// </summary>
		public const byte CurrentVersionValue = 8;

		/// <summary>
		///  The identity of the class.
		/// </summary>
		public const string ClassName = "TraceRouteParentChildDatum";

		#region Randomize Constants

		/// <summary>
		/// Corresponds to the version.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// The parameter key for the count of changed DSCP fields.
		/// </summary>
		public const string RandomizeChangedDscpCountKey = ClassName + ".ChangedDscpCount";
		/// <summary>
		/// The parameter key for the count of a changed DSCP fields.
		/// </summary>
		public const string RandomizeChangedDscpCountIdKey = ClassName + ".ChangedDscpCountId";
		/// <summary>
		/// The parameter key for the count of a changed DSCP fields.
		/// </summary>
		public const string RandomizeChangedDscpCountValueKey = ClassName + ".ChangedDscpCountValue";
		/// <summary>
		/// The parameter key for the count of a changed original DSCP fields.
		/// </summary>
		public const string RandomizeChangedDscpOriginalCountKey = ClassName + ".ChangedDscpOriginalCount";
		/// <summary>
		/// The parameter key for the count of original changed ID fields.
		/// </summary>
		public const string RandomizeChangedDscpOriginalIdKey = ClassName + ".ChangedDscpOriginalId";
		/// <summary>
		/// The parameter key for the count of changed ECN fields.
		/// </summary>
		public const string RandomizeChangedEcnCountKey = ClassName + ".ChangedEcnCount";
		/// <summary>
		/// The parameter key for the count of a changed ECN fields.
		/// </summary>
		public const string RandomizeChangedEcnCountIdKey = ClassName + ".ChangedEcnCountId";
		/// <summary>
		/// The parameter key for the count of a changed ECN fields.
		/// </summary>
		public const string RandomizeChangedEcnCountValueKey = ClassName + ".ChangedEcnCountValue";
		/// <summary>
		/// The parameter key for the count of original changed ECN fields.
		/// </summary>
		public const string RandomizeChangedEcnOriginalCountKey = ClassName + ".ChangedEcnOriginalCount";
		/// <summary>
		/// The parameter key for the count of original changed ID ECN fields.
		/// </summary>
		public const string RandomizeChangedEcnOriginalIdKey = ClassName + ".ChangedEcnOriginalId";

		/// <summary>
		/// Corresponds to <see cref="CountDeadHopsInBetween"/>.
		/// </summary>
		public const string RandomizeCountDeadHopsInBetweenKey = ClassName + ".CountDeadHopsInBetween";
		/// <summary>
		/// Corresponds to <see cref="CountHopsWithJitter"/>.
		/// </summary>
		public const string RandomizeCountHopsWithJitterKey = ClassName + ".CountHopsWithJitter";
		/// <summary>
		/// Corresponds to <see cref="CountIsDestinationFailure"/>.
		/// </summary>
		public const string RandomizeCountIsDestinationFailureKey = ClassName + ".CountIsDestinationFailure";
		/// <summary>
		/// Corresponds to <see cref="CountIsDestinationSuccess"/>.
		/// </summary>
		public const string RandomizeCountIsDestinationSuccessKey = ClassName + ".CountIsDestinationSuccess";
		/// <summary>
		/// Corresponds to <see cref="DictionaryMplsDetails"/>.
		/// </summary>
		public const string RandomizeCountMplsDetailsKey = ClassName + ".CountMplsDetails";
		/// <summary>
		/// Corresponds to <see cref="CountMssOversized"/>.
		/// </summary>
		public const string RandomizeCountMssOversizedKey = ClassName + ".CountMssOversized";
		/// <summary>
		/// Corresponds to <see cref="CountMssUndersized"/>.
		/// </summary>
		public const string RandomizeCountMssUndersizedKey = ClassName + ".CountMssUndersized";
		/// <summary>
		/// Corresponds to <see cref="BottleneckMtuCounts"/>.
		/// </summary>
		public const string RandomizeCountMtuBucketKey = ClassName + ".CountMtuBucket";
		/// <summary>
		/// Corresponds to [<see cref="CountPacketsFailure"/>].
		/// </summary>
		public const string RandomizeCountPacketsFailureKey = ClassName + ".CountPacketsFailure";
		/// <summary>
		/// Corresponds to [<see cref="CountPacketsFailureFromDestinationFailure"/>].
		/// </summary>
		public const string RandomizeCountPacketsFailureFromDestinationFailureKey = ClassName + ".CountPacketsFailureFromDestinationFailure";
		/// <summary>
		/// Corresponds to [<see cref="CountPacketsSuccess"/>].
		/// </summary>
		public const string RandomizeCountPacketsSuccessKey = ClassName + ".CountPacketsSuccess";
		/// <summary>
		/// Corresponds to [<see cref="CountPacketsSuccessFromDestinationFailure"/>].
		/// </summary>
		public const string RandomizeCountPacketsSuccessFromDestinationFailureKey = ClassName + ".CountPacketsSuccessFromDestinationFailure";
		/// <summary>
		/// Corresponds to <see cref="CountPacketsFailureFromDestinationFailure"/>, <see cref="CountPacketsSuccessFromDestinationFailure"/>, <see cref="CountIsDestinationFailure"/>, <see cref="CountIsDestinationSuccess"/>.
		/// </summary>
		public const string RandomizeHasDestinationDataKey = ClassName + ".HasDestinationData";
		/// <summary>
		/// Corresponds to <see cref="IndexPath"/>.
		/// </summary>
		public const string RandomizeIndexPathKey = ClassName + ".IndexPath";
		/// <summary>
		/// Corresponds to <see cref="JitterTotal"/>.
		/// </summary>
		public const string RandomizeJitterTotalKey = ClassName + ".JitterTotal";
		/// <summary>
		/// Corresponds to <see cref="RoundTripTimeMSecTotal"/>.
		/// </summary>
		public const string RandomizeRoundTripTimeMSecTotalKey = ClassName + ".RoundTripTimeMSecTotal";
		/// <summary>
		/// Corresponds to <see cref="RoundTripTimeMSecTotalFromDestinationFailure"/>.
		/// </summary>
		public const string RandomizeRoundTripTimeMSecTotalFromDestinationFailureKey = ClassName + ".RoundTripTimeMSecTotalFromDestinationFailure";

		#endregion Randomize Constants

		/// <summary>
		/// The number of bytes in the version 1 JSON file.
		/// </summary>
		private const int JsonSizeV1 = 8;

		/// <summary>
		/// The number of bytes in the version 2 JSON file.
		/// </summary>
		private const int JsonSizeV2 = JsonSizeV1 + 3;

		/// <summary>
		/// The number of bytes in the version 3 JSON file.
		/// </summary>
		private const int JsonSizeV3 = JsonSizeV2 + 3;

		/// <summary>
		/// The number of bytes in the version 4 JSON file.
		/// </summary>
		private const int JsonSizeV4 = JsonSizeV3 + 2;

		/// <summary>
		/// The number of bytes in the version 5 JSON file.
		/// </summary>
		private const int JsonSizeV5 = JsonSizeV4 + 1;

		/// <summary>
		/// The number of bytes in the version 6 JSON file.
		/// </summary>
		private const int JsonSizeV6 = JsonSizeV5 + 2;

		/// <summary>
		/// The char divider for <see cref="_dictionaryChangedDscpCounts"/> and <see cref="_dictionaryChangedEcnCounts"/>.
		/// </summary>
		private const char KeyOriginalChildSeparator = ',';

		#region Private Random Parameters

		/// <summary>
		/// Corresponds to <see cref="RandomizeVersionKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
			RandomizeVersionKey,
			CurrentVersionValue);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedDscpCountKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedDscpCount = new RandomizeParameter(
			RandomizeChangedDscpCountKey,
			0,
			3);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedDscpCountIdKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedDscpCountId = new RandomizeParameter(
			RandomizeChangedDscpCountIdKey,
			0,
			16);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedDscpCountValueKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedDscpCountValue = new RandomizeParameter(
			RandomizeChangedDscpCountValueKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedDscpOriginalCountKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedDscpOriginalCount = new RandomizeParameter(
			RandomizeChangedDscpOriginalCountKey,
			1,
			2);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedDscpOriginalIdKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedDscpOriginalId = new RandomizeParameter(
			RandomizeChangedDscpOriginalIdKey,
			0,
			16);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedEcnCountKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedEcnCount = new RandomizeParameter(
			RandomizeChangedEcnCountKey,
			0,
			3);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedEcnCountIdKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedEcnCountId = new RandomizeParameter(
			RandomizeChangedEcnCountIdKey,
			0,
			16);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedEcnCountValueKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedEcnCountValue = new RandomizeParameter(
			RandomizeChangedEcnCountValueKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedEcnOriginalCountKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedEcnOriginalCount = new RandomizeParameter(
			RandomizeChangedEcnOriginalCountKey,
			1,
			2);

		/// <summary>
		/// Corresponds to <see cref="RandomizeChangedEcnOriginalIdKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangedEcnOriginalId = new RandomizeParameter(
			RandomizeChangedEcnOriginalIdKey,
			0,
			16);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountDeadHopsInBetweenKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountDeadHopsInBetween = new RandomizeParameter(
			RandomizeCountDeadHopsInBetweenKey,
			0,
			0,
			0,
			0,
			0,
			0,
			1,
			1,
			2,
			3);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountHopsWithJitterKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountHopsWithJitter = new RandomizeParameter(
			RandomizeCountHopsWithJitterKey,
			0,
			30);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountIsDestinationFailureKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountIsDestinationFailure = new RandomizeParameter(
			RandomizeCountIsDestinationFailureKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountIsDestinationSuccessKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountIsDestinationSuccess = new RandomizeParameter(
			RandomizeCountIsDestinationSuccessKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountMplsDetailsKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountMplsDetails = new RandomizeParameter(
			RandomizeCountMplsDetailsKey,
			1,
			10);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountMssOversizedKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountMssOversized = new RandomizeParameter(
			RandomizeCountMssOversizedKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountMssUndersizedKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountMssUndersized = new RandomizeParameter(
			RandomizeCountMssUndersizedKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountMtuBucketKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountMtuBucket = new RandomizeParameter(
			RandomizeCountMtuBucketKey,
			0,
			30);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountPacketsFailureKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsFailure = new RandomizeParameter(
			RandomizeCountPacketsFailureKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountPacketsFailureFromDestinationFailureKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsFailureFromDestinationFailure = new RandomizeParameter(
			RandomizeCountPacketsFailureFromDestinationFailureKey,
			1,
			50);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountPacketsSuccessKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsSuccess = new RandomizeParameter(
			RandomizeCountPacketsSuccessKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeCountPacketsSuccessFromDestinationFailureKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsSuccessFromDestinationFailure = new RandomizeParameter(
			RandomizeCountPacketsSuccessFromDestinationFailureKey,
			1,
			50);

		/// <summary>
		/// Corresponds to <see cref="RandomizeHasDestinationDataKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasDestinationData = new BooleanRandomizeParameter(
			RandomizeHasDestinationDataKey,
			50);

		/// <summary>
		/// Corresponds to <see cref="RandomizeIndexPathKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIndexPath = new RandomizeParameter(
			RandomizeIndexPathKey,
			1,
			100);

		/// <summary>
		/// Corresponds to <see cref="RandomizeJitterTotalKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeJitterTotal = new RandomizeParameter(
			RandomizeJitterTotalKey,
			100,
			10000);

		/// <summary>
		/// Corresponds to <see cref="RandomizeRoundTripTimeMSecTotalKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRoundTripTimeMSecTotal = new RandomizeParameter(
			RandomizeRoundTripTimeMSecTotalKey,
			1000,
			100000);

		/// <summary>
		/// Corresponds to <see cref="RandomizeRoundTripTimeMSecTotalFromDestinationFailureKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRoundTripTimeMSecTotalFromDestinationFailure = new RandomizeParameter(
			RandomizeRoundTripTimeMSecTotalFromDestinationFailureKey,
			500,
			50000);

		#endregion Private Random Parameters

		#region Private Fields

		/// <summary>
		/// Corresponds to <see cref="CountDeadHopsInBetween"/>.
		/// </summary>
		private byte _countDeadHopsInBetween;

		/// <summary>
		/// Corresponds to <see cref="CountHopsWithJitter"/> and [<see cref="JitterTotal"/>].
		/// </summary>
		private int _countHopsWithJitter;

		/// <summary>
		/// Corresponds to <see cref="CountIsDestinationFailure"/>.
		/// </summary>
		private int _countIsDestinationFailure;

		/// <summary>
		/// Corresponds to <see cref="CountIsDestinationSuccess"/>.
		/// </summary>
		private int _countIsDestinationSuccess;

		/// <summary>
		/// Corresponds to <see cref="CountMssOversized"/>.
		/// </summary>
		private int _countMssOversized;

		/// <summary>
		/// Corresponds to <see cref="CountMssUndersized"/>.
		/// </summary>
		private int _countMssUndersized;

		/// <summary>
		/// Corresponds to <see cref="CountPacketsFailure"/>.
		/// </summary>
		private int _countPacketsFailureAll;

		/// <summary>
		/// Corresponds to <see cref="CountPacketsSuccess"/>.
		/// </summary>
		private int _countPacketsSuccessAll;

		/// <summary>
		/// Corresponds to <see cref="IndexPath"/>.
		/// </summary>
		private int _indexPath;

		/// <summary>
		/// Corresponds to <see cref="RoundTripTimeMSecTotal"/>.
		/// </summary>
		private int _roundTripTimeMSecTotalAll;

		/// <summary>
		/// Corresponds to <see cref="CountPacketsFailureFromDestinationFailure"/>.
		/// </summary>
		private int? _countPacketsFailureFromDestinationFailure;

		/// <summary>
		/// Corresponds to <see cref="CountPacketsSuccessFromDestinationFailure"/>.
		/// </summary>
		private int? _countPacketsSuccessFromDestinationFailure;

		/// <summary>
		/// Corresponds to <see cref="DictionaryChangedDscpCounts"/>.
		/// </summary>
		private Dictionary<(byte Original, byte Child), int> _dictionaryChangedDscpCounts;

		/// <summary>
		/// Corresponds to <see cref="DictionaryChangedEcnpCounts"/>.
		/// </summary>
		private Dictionary<(byte Original, byte Child), int> _dictionaryChangedEcnCounts;

		/// <summary>
		/// Corresponds to <see cref="JitterTotal"/>.
		/// </summary>
		private double _jitterTotal;

		/// <summary>
		/// Corresponds to <see cref="RoundTripTimeMSecTotalFromDestinationFailure"/>.
		/// </summary>
		private int? _roundTripTimeMSecTotalFromDestinationFailure;

		/// <summary>
		/// Corresponds to <see cref="BottleneckMtuCounts"/>.
		/// </summary>
		private int[] _bottleneckMtuCounts;

		#endregion Private Fields

		#region IntermediatePersistedData (DataMember) Properties

		/// <summary>
		/// Count of dead hops between the parent's one and this one.
		/// </summary>
		[DataMember]
		public byte CountDeadHopsInBetween
		{
			get { return _countDeadHopsInBetween; }
			set { _countDeadHopsInBetween = value; }
		}

		/// <summary>
		/// The count of hops with jitter.
		/// Read at version 4.
		/// </summary>
		[DataMember]
		public int CountHopsWithJitter
		{
			get { return _countHopsWithJitter; }
			set { _countHopsWithJitter = value; }
		}

		/// <summary>
		/// Count of packets with outcome of destination as a failure.
		/// </summary>
		[DataMember]
		public int CountIsDestinationFailure
		{
			get { return _countIsDestinationFailure; }
			set { _countIsDestinationFailure = value; }
		}

		/// <summary>
		/// Count of packets with outcome of destination as a success.
		/// </summary>
		[DataMember]
		public int CountIsDestinationSuccess
		{
			get { return _countIsDestinationSuccess; }
			set { _countIsDestinationSuccess = value; }
		}

		/// <summary>
		/// The count of oversized MSS's.
		/// </summary>
		[DataMember]
		public int CountMssOversized
		{
			get { return _countMssOversized; }
			set { _countMssOversized = value; }
		}

		/// <summary>
		/// The count of undersized MSS's.
		/// </summary>
		[DataMember]
		public int CountMssUndersized
		{
			get { return _countMssUndersized; }
			set { _countMssUndersized = value; }
		}

		/// <summary>
		/// The count of packets that failed.
		/// </summary>
		[DataMember]
		public int CountPacketsFailure
		{
			get { return _countPacketsFailureAll; }
			set { _countPacketsFailureAll = value; }
		}

		/// <summary>
		/// The count of packets that failed that were for destination failure hops.
		/// </summary>
		[DataMember]
		public int? CountPacketsFailureFromDestinationFailure
		{
			get { return _countPacketsFailureFromDestinationFailure; }
			set { _countPacketsFailureFromDestinationFailure = value; }
		}

		/// <summary>
		/// The count of packets that failed that were for destination success hops.
		/// </summary>
		[DataMember]
		public int CountPacketsFailureFromDestinationSuccess
		{
			// Derived from two stored values, so the setter discards its input. A null
			// destination-failure count counts as zero. For example, 10 failures in all with 4
			// from destination failure gives 6 here.
			get { return _countPacketsFailureAll - _countPacketsFailureFromDestinationFailure.GetValueOrDefault(); }
			set { }
		}

		/// <summary>
		/// The count of packets that succeeded.
		/// </summary>
		[DataMember]
		public int CountPacketsSuccess
		{
			get { return _countPacketsSuccessAll; }
			set { _countPacketsSuccessAll = value; }
		}

		/// <summary>
		/// The count of packets that succeeded that were for destination failure hops.
		/// </summary>
		[DataMember]
		public int? CountPacketsSuccessFromDestinationFailure
		{
			get { return _countPacketsSuccessFromDestinationFailure; }
			set { _countPacketsSuccessFromDestinationFailure = value; }
		}

		/// <summary>
		/// The count of packets that succeeded that were for destination success hops.
		/// </summary>
		[DataMember]
		public int CountPacketsSuccessFromDestinationSuccess
		{
			// Derived the same way as the failure split. For example, 25 successes in all with
			// null from destination failure gives 25.
			get { return _countPacketsSuccessAll - _countPacketsSuccessFromDestinationFailure.GetValueOrDefault(); }
			set { }
		}

		/// <summary>
		/// The dictionary of DSCP to count changed IP Version 6 traffic class "Type-of-Service" (DSCP) values.
		/// </summary>
		[DataMember]
		public Dictionary<(byte Original, byte Child), int> DictionaryChangedDscpCounts
		{
			get { return _dictionaryChangedDscpCounts; }
			set { _dictionaryChangedDscpCounts = value; }
		}

		/// <summary>
		/// The dictionary of ECN to count changed IP Version 6 traffic class "Type-of-Service" (DSCP) values.
		/// </summary>
		[DataMember]
		public Dictionary<(byte Original, byte Child), int> DictionaryChangedEcnpCounts
		{
			get { return _dictionaryChangedEcnCounts; }
			set { _dictionaryChangedEcnCounts = value; }
		}

		/// <summary>
		/// The dictionary of multiprotocol label switching (MPLS) to the count of hops.
		/// </summary>
		[DataMember]
		public Dictionary<string, int> DictionaryMplsToCountHops
		{
			// Built fresh from DictionaryMplsDetails on every read, so changes to the returned
			// dictionary are not kept. The setter discards its input.
			get { return TraceRouteMplsDetails.GetDictionaryMplsToCountHopsFromDetails(DictionaryMplsDetails); }
			set { }
		}

		/// <summary>
		/// The dictionary of multiprotocol label switching (MPLS) to the details.
		/// Added in version 5.
		/// </summary>
		[DataMember]
		public Dictionary<string, TraceRouteMplsDetails> DictionaryMplsDetails { get; set; }

		/// <summary>
		/// The index path from the overall aggregation (base 100).
		/// </summary>
		[DataMember]
		public int IndexPath
		{
			get { return _indexPath; }
			set { _indexPath = value; }
		}

		/// <inheritdoc />
		public int JsonSize
		{
			get
			{
				// Each version adds fields to the JSON array, giving 8, 11, 14, 16, 17 and 19
				// entries for versions 1 to 6. Versions 6, 7 and 8 share the size of 19 because
				// later versions change field contents rather than add fields.
				return
						Version > 5 ? JsonSizeV6 :
						Version > 4 ? JsonSizeV5 :
						Version > 3 ? JsonSizeV4 :
						Version > 2 ? JsonSizeV3 :
						Version > 1 ? JsonSizeV2 :
						JsonSizeV1;
			}
		}

		/// <summary>
		/// The running total of jitter.
		/// This was read at version 4.
		/// </summary>
		[DataMember]
		public double JitterTotal
		{
			get { return _jitterTotal; }
			set { _jitterTotal = value; }
		}

		/// <summary>
		/// The total time in msec.
		/// </summary>
		[DataMember]
		public int RoundTripTimeMSecTotal
		{
			get { return _roundTripTimeMSecTotalAll; }
			set { _roundTripTimeMSecTotalAll = value; }
		}

		/// <summary>
		/// The total time in msec for destination failures.
		/// </summary>
		[DataMember]
		public int? RoundTripTimeMSecTotalFromDestinationFailure
		{
			get { return _roundTripTimeMSecTotalFromDestinationFailure; }
			set { _roundTripTimeMSecTotalFromDestinationFailure = value; }
		}

		/// <summary>
		/// The total time in msec for destination success.
		/// </summary>
		[DataMember]
		public int RoundTripTimeMSecTotalFromDestinationSuccess
		{
			// Derived, and the setter ignores its input. For example, a total of 1,200 msec with
			// 300 from destination failure gives 900.
			get { return _roundTripTimeMSecTotalAll - _roundTripTimeMSecTotalFromDestinationFailure.GetValueOrDefault(); }
			set { }
		}

		/// <summary>
		/// The count of nodes having an oversized frame.
		/// </summary>
		[DataMember]
		public int[] BottleneckMtuCounts
		{
			get { return _bottleneckMtuCounts; }

			set
			{
				// A null array or one with at most 255 buckets (the byte count Write stores) is
				// kept. A longer array is stored as null.
				if(value == null || value.Length <= byte.MaxValue)
					_bottleneckMtuCounts = value;

				else
					_bottleneckMtuCounts = null;
			}
		}

		#endregion IntermediatePersistedData (DataMember) Properties

		#region IMonitorRow Interface Properties

		/// <inheritdoc />
		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <inheritdoc />
		public object Key
		{
			// Rows are keyed by index path, so two data for the same path share a key.
			get { return _indexPath; }
		}

		#endregion IMonitorRow Interface Properties

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TraceRouteParentChildDatum() { }

		/// <summary>
		/// A basic constructor.
		/// </summary>
		/// <param name="indexPath"></param>
		/// <param name="pingChild"></param>
		/// <param name="isDestinationSuccess"></param>
		/// <param name="dscp">May be available here.</param>
		/// <param name="ecn">May be available here.</param>
		/// <param name="helperData">(Optional) The helper data.</param>
		public TraceRouteParentChildDatum(int indexPath, IPingProperties pingChild, bool? isDestinationSuccess, byte? dscp, byte? ecn, ReportAggregationHelperData helperData = null)
		{
			_indexPath = indexPath;
			Aggregate(pingChild, isDestinationSuccess, dscp, ecn, helperData);
		}

		/// <summary>
		/// A copy constructor.
		/// </summary>
		/// <param name="copyFrom">The object to be copied.</param>
		public TraceRouteParentChildDatum(TraceRouteParentChildDatum copyFrom) : base(copyFrom)
		{
			_countDeadHopsInBetween = copyFrom._countDeadHopsInBetween;
			_countHopsWithJitter = copyFrom._countHopsWithJitter;
			_countIsDestinationFailure = copyFrom._countIsDestinationFailure;
			_countIsDestinationSuccess = copyFrom._countIsDestinationSuccess;
			_countMssOversized = copyFrom._countMssOversized;
			_countMssUndersized = copyFrom._countMssUndersized;
			_countPacketsFailureAll = copyFrom._countPacketsFailureAll;
			_countPacketsFailureFromDestinationFailure = copyFrom._countPacketsFailureFromDestinationFailure;
			_countPacketsSuccessAll = copyFrom._countPacketsSuccessAll;
			_countPacketsSuccessFromDestinationFailure = copyFrom._countPacketsSuccessFromDestinationFailure;
			_indexPath = copyFrom._indexPath;
			_jitterTotal = copyFrom._jitterTotal;
			_roundTripTimeMSecTotalAll = copyFrom._roundTripTimeMSecTotalAll;
			_roundTripTimeMSecTotalFromDestinationFailure = copyFrom._roundTripTimeMSecTotalFromDestinationFailure;

			// Copy the bottleneck count array if any is initialized
			byte countMtuBuckets = (byte) (copyFrom._bottleneckMtuCounts?.Length ?? 0);

			if(0 < countMtuBuckets)
			{
				InitializeBottleneckMtuCounts(countMtuBuckets);

				for(int i = 0;
						i < countMtuBuckets;
						i++)
					_bottleneckMtuCounts[i] = copyFrom._bottleneckMtuCounts[i];
			}

			// Copy the dictionary of details if available
			int countMpls = copyFrom.DictionaryMplsDetails?.Count ?? 0;

			if(0 < countMpls)
			{
				// Each details object is copied with its copy constructor, so the clone shares no
				// MPLS state with the source.
				DictionaryMplsDetails = new Dictionary<string, TraceRouteMplsDetails>(countMpls);

				foreach(KeyValuePair<string, TraceRouteMplsDetails> kvp in copyFrom.DictionaryMplsDetails)
					DictionaryMplsDetails.Add(kvp.Key, new TraceRouteMplsDetails(kvp.Value));
			}

			if(copyFrom._dictionaryChangedDscpCounts != null)
				_dictionaryChangedDscpCounts = new Dictionary<(byte Original, byte Child), int>(copyFrom._dictionaryChangedDscpCounts);

			if(copyFrom._dictionaryChangedEcnCounts != null)
				_dictionaryChangedEcnCounts = new Dictionary<(byte Original, byte Child), int>(copyFrom._dictionaryChangedEcnCounts);
		}

		#endregion Constructors

		#region Public Static Methods

		/// <summary>
		/// Provides the eligible randomization parameters.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="parameters">The complete list of data object parameters.</param>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Aggregates the changed DSCP or ECN to the <paramref name="dictionaryChangedCounts"/>.
		/// </summary>
		/// <param name="dictionaryChangedCounts">The <see cref="DictionaryChangedDscpCounts"/> or <see cref="DictionaryChangedEcnpCounts"/>.</param>
		/// <param name="original">Original value.</param>
		/// <param name="child">Child value.</param>
		private static void AggregateChangedDscpOrEcnValue(ref Dictionary<(byte __OriginalDscpOrEcn, byte __ChildDscpOrEcn), int> dictionaryChangedCounts, byte? original, byte? child)
		{
			// A pair is counted only when both values are known and differ. Equal or missing
			// values leave the dictionary untouched, and it stays null if nothing changed.
			if(original.HasValue && child.HasValue && (original.Value != child.Value))
			{
				// Create a dictionary if none available 
				if(dictionaryChangedCounts == null)
					dictionaryChangedCounts = new Dictionary<(byte Original, byte Child), int>();

				(byte DscpOrEcn, byte Count) key = (original.Value, child.Value);

				// When the key is absent, TryGetValue leaves count at zero, so a first sighting
				// stores 1.
				dictionaryChangedCounts.TryGetValue(key, out int count);

				dictionaryChangedCounts[key] = count + 1;
			}
		}

		/// <summary>
		/// The two dictionaries are equal.
		/// </summary>
		/// <param name="a">The one.</param>
		/// <param name="b">The other one.</param>
		/// <returns></returns>
		private static bool Equals(Dictionary<(byte __OriginalDscpOrEcn, byte __ChildDscpOrEcn), int> a, Dictionary<(byte __OriginalDscpOrEcn, byte __ChildDscpOrEcn), int> b)
		{
			int countA = a?.Count ?? 0;
			int countB = b?.Count ?? 0;
			bool isEqual = (countA == countB);

			if(!isEqual)
				return false;

			// Two null dictionaries, or a null and an empty one, compare equal because both counts
			// are zero.
			if(countA == 0)
				return true;

			foreach(KeyValuePair<(byte Original, byte Child), int> kvp in a)
			{
				(byte Original, byte Child) key = kvp.Key;

				if(!b.TryGetValue(key, out int value) ||
					(kvp.Value != value))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Read the <see cref="DictionaryChangedDscpCounts"/>+ (and <see cref="DictionaryChangedEcnpCounts"/>) dictionaries.
		/// </summary>
		/// <param name="r"></param>
		/// <param name="version"></param>
		/// <param name="dictionaryChangedCounts"></param>
		private static void ReadChangedDscpOrEcnValues(BinaryReader r, byte version, out Dictionary<(byte Original, byte Child), int> dictionaryChangedCounts)
		{
			dictionaryChangedCounts = null;

			byte count = r.ReadByte();

			if(count == 0)
				return;

			// Only version 7 and later keep the pairs, each stored as original byte, child byte
			// and Int32 count. Version 6 entries are a single byte plus an Int32 each; they are
			// read and dropped so the stream stays aligned for the fields that follow.
			if(version > 6)
			{
				dictionaryChangedCounts = new Dictionary<(byte Original, byte Child), int>(count);

				for(byte i = 0;
						i < count;
						i++)
				{
					byte original = r.ReadByte();
					byte child = r.ReadByte();
					int value = r.ReadInt32();

					dictionaryChangedCounts[(original, child)] = value;
				}
			}

			// Discard
			else
			{
				for(byte i = 0;
						i < count;
						i++)
				{
					r.ReadByte();
					r.ReadInt32();
				}
			}
		}

		/// <summary>
		/// Read the <see cref="DictionaryChangedDscpCounts"/>+ (and <see cref="DictionaryChangedEcnpCounts"/>) dictionaries.
		/// </summary>
		/// <param name="json"></param>
		/// <param name="version"></param>
		/// <param name="dictionaryChangedCounts"></param>
		private static void ReadChangedDscpOrEcnValuesJson(JsonObject json, byte version, out Dictionary<(byte Original, byte Child), int> dictionaryChangedCounts)
		{
			dictionaryChangedCounts = null;

			IDictionary<string, JsonObject> jsonDictionary = json?.DictionaryObject;

			// JSON from version 6 or earlier yields no pairs even when the dictionary is present.
			// The changed-value dictionaries are only trusted from version 7 on.
			byte count = (byte) (version > 6 ? jsonDictionary?.Count ?? 0 : 0);

			if(count == 0)
				return;

			dictionaryChangedCounts = new Dictionary<(byte Original, byte Child), int>(count);

			foreach(KeyValuePair<string, JsonObject> kvp in jsonDictionary)
			{
				string key = kvp.Key;
				int indexOf = key.IndexOf(KeyOriginalChildSeparator);

				// Keys are expected as "original,child", e.g. "3,5" maps to (3, 5). Entries with a
				// missing or leading separator, a non-integer count, or a part that is not a byte
				// are skipped rather than failing the whole read.
				if( (indexOf <= 0) ||
						(indexOf >= key.Length) ||
						!kvp.Value.IsInteger ||
						!byte.TryParse(key.Substring(0, indexOf), out byte original) ||
						!byte.TryParse(key.Substring(indexOf + 1), out byte child))
				{
					continue;
				}

				dictionaryChangedCounts[(original, child)] = (int) kvp.Value.IntegerObject;
			}
		}

		/// <summary>
		/// Write the <see cref="DictionaryChangedDscpCounts"/>+ (and <see cref="DictionaryChangedEcnpCounts"/>) dictionaries.
		/// </summary>
		/// <param name="w"></param>
		/// <param name="version"></param>
		/// <param name="dictionaryChangedCounts"></param>
		private static void WriteChangedDscpOrEcnValues(BinaryWriter w, byte version, Dictionary<(byte Original, byte Child), int> dictionaryChangedCounts)
		{
			// Write the number of entries
			byte count = (byte) (version > 6 ? dictionaryChangedCounts?.Count ?? 0 : 0);

			w.Write(count);

			if(count == 0)
				return;

			foreach(KeyValuePair<(byte Original, byte Child), int> kvp in dictionaryChangedCounts)
			{
				w.Write(kvp.Key.Original);
				w.Write(kvp.Key.Child);
				w.Write(kvp.Value);
			}
		}

		/// <summary>
		/// Write the <see cref="DictionaryChangedDscpCounts"/>+ (and <see cref="DictionaryChangedEcnpCounts"/>) dictionaries.
		/// </summary>
		/// <param name="version"></param>
		/// <param name="dictionaryChangedCounts"></param>
		private static JsonObject WriteChangedDscpOrEcnValuesJson(byte version, Dictionary<(byte Original, byte Child), int> dictionaryChangedCounts)
		{
			// Write the number of entries
			byte count = (byte) (version > 6 ? dictionaryChangedCounts?.Count ?? 0 : 0);

			JsonObject jsonObject;

			if(0 < count)
			{
				Dictionary<string, JsonObject> jsonObjects = new Dictionary<string, JsonObject>(count);

				foreach(KeyValuePair<(byte Original, byte Child), int> kvp in dictionaryChangedCounts)
				{
					// Writes the "original,child" key form that ReadChangedDscpOrEcnValuesJson
					// splits on the same separator.
					string key = $"{kvp.Key.Original}{KeyOriginalChildSeparator}{kvp.Key.Child}";

					jsonObjects[key] = new JsonObject(kvp.Value);
				}

				jsonObject = new JsonObject(jsonObjects);
			}

			else
			{
				// An empty or absent dictionary is written as JSON null. This keeps the array
				// position occupied, so the field count still matches JsonSize.
				jsonObject = JsonObject.Null;
			}

			return jsonObject;
		}

		#endregion Public Static Methods

		#region ICloneable Implementation

		/// <inheritdoc />
		public object Clone()
		{
			return new TraceRouteParentChildDatum(this);
		}

		#endregion ICloneable Implementation

		#region IBufferedBase Interface

		/// <inheritdoc />
		public override void Write(BinaryWriter writer)
		{
			// Write the version. Because this is the first write, this sets the version
			base.Write(writer);

			byte version = Version;

			// Version 1
			writer.Write(_indexPath);
			writer.Write(_countDeadHopsInBetween);
			writer.Write(_countIsDestinationFailure);
			writer.Write(_countIsDestinationSuccess);
			writer.Write(_countPacketsFailureAll);
			writer.Write(_countPacketsSuccessAll);
			writer.Write(_roundTripTimeMSecTotalAll);

			// Version 2
			if(version > 1)
			{
				BinaryFileUtility.WriteNullable(writer, _countPacketsFailureFromDestinationFailure);
				BinaryFileUtility.WriteNullable(writer, _countPacketsSuccessFromDestinationFailure);
				BinaryFileUtility.WriteNullable(writer, _roundTripTimeMSecTotalFromDestinationFailure);

				// Version 3
				if(version > 2)
				{
					writer.Write(_countMssOversized);
					writer.Write(_countMssUndersized);

					// The bucket count is written before the values so the reader knows how many
					// Int32s follow.
					byte countMtuBuckets = (byte) (_bottleneckMtuCounts?.Length ?? 0);

					writer.Write(countMtuBuckets);

					if(0 < countMtuBuckets)
					{
						for(int i = 0;
								i < countMtuBuckets;
								i++)
							writer.Write(_bottleneckMtuCounts[i]);
					}

					// Version 4
					if(version > 3)
					{
						writer.Write(_countHopsWithJitter);
						writer.Write(_jitterTotal);

						// Version 5
						if(version > 4)
						{
							// Version 8
							if(version > 7)
								BinaryFileUtility.WriteCollection2(writer, DictionaryMplsDetails?.Values);

							else
								BinaryFileUtility.WriteDictionary2(writer, DictionaryMplsToCountHops);

							// Version 6
							if(version > 5)
							{
								WriteChangedDscpOrEcnValues(writer, version, _dictionaryChangedDscpCounts);
								WriteChangedDscpOrEcnValues(writer, version, _dictionaryChangedEcnCounts);
							}
						}
					}
				}
			}

			// Write the end-of-record marker
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <inheritdoc />
		public void Write(out JsonObject writer)
		{
			List<JsonObject> fields = new List<JsonObject>(JsonSizeV1);

			// Version 1
			byte version = Version;

			fields.Add(new JsonObject(version));
			fields.Add(new JsonObject(_indexPath));
			fields.Add(new JsonObject(_countDeadHopsInBetween));
			fields.Add(new JsonObject(_countIsDestinationFailure));
			fields.Add(new JsonObject(_countIsDestinationSuccess));
			fields.Add(new JsonObject(_countPacketsFailureAll));
			fields.Add(new JsonObject(_countPacketsSuccessAll));
			fields.Add(new JsonObject(_roundTripTimeMSecTotalAll));

			// Version 2
			if(version > 1)
			{
				fields.Add(new JsonObject(_countPacketsFailureFromDestinationFailure));
				fields.Add(new JsonObject(_countPacketsSuccessFromDestinationFailure));
				fields.Add(new JsonObject(_roundTripTimeMSecTotalFromDestinationFailure));

				// Version 3, 5.6
				if(version > 2)
				{
					fields.Add(new JsonObject(_countMssOversized));
					fields.Add(new JsonObject(_countMssUndersized));

					// Count the size of the array
					byte countMtuBuckets = (byte) (_bottleneckMtuCounts?.Length ?? 0);

					if(countMtuBuckets > 0)
					{
						List<JsonObject> itemsMtuCounts = new List<JsonObject>();

						foreach(int mtuCount in _bottleneckMtuCounts)
						{
							itemsMtuCounts.Add(new JsonObject(mtuCount));
						}

						fields.Add(new JsonObject(itemsMtuCounts));
					}

					else
					{
						// An absent MTU array still takes one array slot as null, so later fields
						// keep their positions.
						fields.Add(JsonObject.Null);
					}

					// Version 4
					if(version > 3)
					{
						fields.Add(new JsonObject(_countHopsWithJitter));
						fields.Add(new JsonObject(_jitterTotal));

						// Version 5
						if(version > 4)
						{
							if((DictionaryMplsDetails?.Count ?? 0) == 0)
							{
								// A null placeholder keeps the MPLS slot occupied when there are
								// no labels.
								fields.Add(JsonObject.Null);
							}

							else
							{
								IDictionary<string, JsonObject> dictionaryMplsProperties = new Dictionary<string, JsonObject>(DictionaryMplsDetails.Count);

								// Version 8
								if(version > 7)
								{
									foreach(KeyValuePair<string, TraceRouteMplsDetails> kvp in DictionaryMplsDetails)
									{
										kvp.Value.Write(out JsonObject jsonObject);

										dictionaryMplsProperties[kvp.Key] = jsonObject;
									}
								}

								else
								{
									Dictionary<string, int> dictionaryMplsCountHops = DictionaryMplsToCountHops;

									foreach(KeyValuePair<string, int> kvp in dictionaryMplsCountHops)
										dictionaryMplsProperties[kvp.Key] = new JsonObject(kvp.Value);
								}

								fields.Add(new JsonObject(dictionaryMplsProperties));
							}

							// Version 6
							if(version > 5)
							{
								fields.Add(WriteChangedDscpOrEcnValuesJson(version, _dictionaryChangedDscpCounts));
								fields.Add(WriteChangedDscpOrEcnValuesJson(version, _dictionaryChangedEcnCounts));
							}
						}
					}
				}
			}

			writer = new JsonObject(fields);
		}

		#endregion IBufferedBase Interface

		#region IBufferedRead Interface

		/// <inheritdoc />
		public override void Read(BinaryReader reader)
		{
			// ReSharper disable ArrangeStaticMemberQualifier

			base.Read(reader);

			byte version = Version;

			// Version 1
			_indexPath = reader.ReadInt32();
			_countDeadHopsInBetween = reader.ReadByte();
			_countIsDestinationFailure = reader.ReadInt32();
			_countIsDestinationSuccess = reader.ReadInt32();
			_countPacketsFailureAll = reader.ReadInt32();
			_countPacketsSuccessAll = reader.ReadInt32();
			_roundTripTimeMSecTotalAll = reader.ReadInt32();

			// Set defaults
			_countHopsWithJitter = 0;
			_countMssOversized = 0;
			_countMssUndersized = 0;
			_countPacketsFailureFromDestinationFailure = null;
			_jitterTotal = 0.0;
			_countPacketsSuccessFromDestinationFailure = null;
			_roundTripTimeMSecTotalFromDestinationFailure = null;
			_bottleneckMtuCounts = null;
			_dictionaryChangedDscpCounts = null;
			_dictionaryChangedEcnCounts = null;

			// Version 2
			if(version > 1)
			{
				BinaryFileUtility.ReadNullable(reader, out _countPacketsFailureFromDestinationFailure);
				BinaryFileUtility.ReadNullable(reader, out _countPacketsSuccessFromDestinationFailure);
				BinaryFileUtility.ReadNullable(reader, out _roundTripTimeMSecTotalFromDestinationFailure);

				// Version 3, 5.6
				if(version > 2)
				{
					_countMssOversized = reader.ReadInt32();
					_countMssUndersized = reader.ReadInt32();

					// Count the size of the array
					byte countMtuBuckets = reader.ReadByte();

					if(countMtuBuckets > 0)
					{
						// This allocates at least three buckets, or more when more were stored,
						// before the stored values are copied in.
						InitializeBottleneckMtuCounts(countMtuBuckets);

						for(int i = 0;
								i < countMtuBuckets;
								i++)
						{
							_bottleneckMtuCounts[i] = reader.ReadInt32();
						}
					}

					// Version 4
					if(version > 3)
					{
						_countHopsWithJitter = reader.ReadInt32();
						_jitterTotal = reader.ReadDouble();

						// Version 5
						if(version > 4)
						{
							// Version 8
							if(version > 7)
							{
								Dictionary<string, TraceRouteMplsDetails> dictionaryMplsDetails = DictionaryMplsDetails;

								// Version 8 stores full details. Older versions store only hop
								// counts, which are turned back into details below.
								BinaryFileUtility.ReadDictionary2(reader, ref dictionaryMplsDetails, 0);

								DictionaryMplsDetails = dictionaryMplsDetails;
							}

							else
							{
								Dictionary<string, int> dictionaryMplsCountHops = null;

								BinaryFileUtility.ReadDictionary2(reader, ref dictionaryMplsCountHops);

								DictionaryMplsDetails = TraceRouteMplsDetails.GetDictionaryDetailsFromMplsToCountHops(dictionaryMplsCountHops);
							}

							// Version 6
							if(version > 5)
							{
								ReadChangedDscpOrEcnValues(reader, version, out _dictionaryChangedDscpCounts);
								ReadChangedDscpOrEcnValues(reader, version, out _dictionaryChangedEcnCounts);
							}
						}
					}
				}
			}

			// Fails the read if the record's fields do not end where this version expects.
			BinaryFileUtility.ReadEndOfRecord(reader);

			// ReSharper enable ArrangeStaticMemberQualifier
		}

		/// <inheritdoc />
		public void Read(JsonObject reader)
		{
			// The first check needs only the version-1 length, because the version is not known
			// until the first element is read. The full length for that version is checked just
			// after.
			reader.ValidateArray(JsonSizeV1);

			IList<JsonObject> jsonObjects = reader.ArrayObject;
			int i = 0;

			// Version is the first element of the JSON array, matching the order used by Write(out
			// JsonObject).
			Version = (byte) jsonObjects[i++].IntegerObject;

			byte version = Version;

			reader.ValidateArray(JsonSize);

			// Version 1
			_indexPath = (int) jsonObjects[i++].IntegerObject;
			_countDeadHopsInBetween = (byte) jsonObjects[i++].IntegerObject;
			_countIsDestinationFailure = (int) jsonObjects[i++].IntegerObject;
			_countIsDestinationSuccess = (int) jsonObjects[i++].IntegerObject;
			_countPacketsFailureAll = (int) jsonObjects[i++].IntegerObject;
			_countPacketsSuccessAll = (int) jsonObjects[i++].IntegerObject;
			_roundTripTimeMSecTotalAll = (int) jsonObjects[i++].IntegerObject;

			// Set defaults
			_countHopsWithJitter = 0;
			_countMssOversized = 0;
			_countMssUndersized = 0;
			_countPacketsFailureFromDestinationFailure = null;
			_countPacketsSuccessFromDestinationFailure = null;
			_jitterTotal = 0.0;
			_roundTripTimeMSecTotalFromDestinationFailure = null;
			_bottleneckMtuCounts = null;
			_dictionaryChangedDscpCounts = null;
			_dictionaryChangedEcnCounts = null;

			// Version 2
			if(version > 1)
			{
				JsonObject jsonObject = jsonObjects[i++];
				_countPacketsFailureFromDestinationFailure = jsonObject.IsInteger ? (int) jsonObject.IntegerObject : (int?) null;

				jsonObject = jsonObjects[i++];
				_countPacketsSuccessFromDestinationFailure = jsonObject.IsInteger ? (int) jsonObject.IntegerObject : (int?) null;
				jsonObject = jsonObjects[i++];
				_roundTripTimeMSecTotalFromDestinationFailure = jsonObject.IsInteger ? (int) jsonObject.IntegerObject : (int?) null;

				// Version 3, 5.6
				if(version > 2)
				{
					jsonObject = jsonObjects[i++];
					_countMssOversized = jsonObject.IsInteger ? (int) jsonObject.IntegerObject : 0;

					jsonObject = jsonObjects[i++];
					_countMssUndersized = jsonObject.IsInteger ? (int) jsonObject.IntegerObject : 0;

					jsonObject = jsonObjects[i++];

					// A non-array value, such as the null placeholder, leaves the buckets null.
					// Stored buckets beyond the allocated length are ignored.
					if(jsonObject.IsArray)
					{
						// If there are 3 values, ignore. The bucket 3 is all or more
						InitializeBottleneckMtuCounts();

						IList<JsonObject> jsonMtuCounts = jsonObject.ArrayObject;
						int minLength = Math.Min(_bottleneckMtuCounts.Length, jsonMtuCounts.Count);

						for(int j = 0;
								j < minLength;
								j++)
						{
							_bottleneckMtuCounts[j] = (int) jsonMtuCounts[j].IntegerObject;
						}
					}

					// Version 4
					if(version > 3)
					{
						jsonObject = jsonObjects[i++];
						_countHopsWithJitter = jsonObject.IsInteger ? (int) jsonObject.IntegerObject : 0;

						jsonObject = jsonObjects[i++];
						// Only a float JSON value is taken. Any other kind gives zero jitter.
						_jitterTotal = jsonObject.IsFloat ? jsonObject.FloatObject : 0.0;

						// Version 5
						if(version > 4)
						{
							jsonObject = jsonObjects[i++];

							// A null placeholder leaves DictionaryMplsDetails unchanged. The slot
							// is still consumed because i was already advanced.
							if(jsonObject.IsDictionary)
							{
								// Version 8
								if(version > 7)
								{
									DictionaryMplsDetails = new Dictionary<string, TraceRouteMplsDetails>(jsonObject.DictionaryObject.Count);

									foreach(KeyValuePair<string, JsonObject> kvp in jsonObject.DictionaryObject)
									{
										TraceRouteMplsDetails details = new TraceRouteMplsDetails();

										details.Read(kvp.Value);

										DictionaryMplsDetails[kvp.Key] = details;
									}
								}

								else
								{
									Dictionary<string, int> dictionaryMplsProperties = new Dictionary<string, int>(jsonObject.DictionaryObject.Count);

									foreach(KeyValuePair<string, JsonObject> kvp in jsonObject.DictionaryObject)
									{
										if(kvp.Value.IsInteger)
											dictionaryMplsProperties[kvp.Key] = (int) kvp.Value.IntegerObject;
									}

									DictionaryMplsDetails = TraceRouteMplsDetails.GetDictionaryDetailsFromMplsToCountHops(dictionaryMplsProperties);
								}
							}

							// Version 6
							if(version > 5)
							{
								ReadChangedDscpOrEcnValuesJson(jsonObjects[i++], version, out _dictionaryChangedDscpCounts);
								ReadChangedDscpOrEcnValuesJson(jsonObjects[i++], version, out _dictionaryChangedEcnCounts);
							}
						}
					}
				}
			}
		}

		#endregion IBufferedRead Interface

		#region IMonitorHeaderContentFooter Interface

		/// <inheritdoc />
		public override string GetMonitorHeader(MonitorFormat format)
		{
			return GetMonitorHeader(format, true);
		}

		/// <summary>
		/// Show the header.
		/// </summary>
		/// <param name="format"></param>
		/// <param name="showIndexPath">True, show the index path; false count hops deadline.</param>
		/// <returns></returns>
		internal string GetMonitorHeader(MonitorFormat format, bool showIndexPath)
		{
			HtmlWriter writer = new HtmlWriter();

			// The first column shows either the index path or the dead-hop count.
			// GetMonitorContent must be called with the same flag so the columns line up.
			if(showIndexPath)
				writer.Th("Index<br/>Path");

			else
				writer.Th("Count<br/>Dead-Hops<br/>In-Between");

			writer
				.Th("Count<br/>Is-Destination<br/>Success")
				.Th("Count<br/>Is-Destination<br/>Failure")

				.Th("Packets-Success<br/>All")
				.Th("Packets-Success<br/>Failures-Only")
				.Th("Packets-Failure<br/>All")
				.Th("Packets-Failure<br/>Failures-Only")

				.Th("Round-Trip-Time<br/>Total (msec)<br/>All")
				.Th("Round-Trip-Time<br/>Total (msec)<br/>Failures-Only")
				.Th("MSS-Oversized")
				.Th("MSS-Undersized")
				.Th("Count<br/>Hops-With-Jitter")
				.Th("Jitter<br/>Total")
				.Th("MTU<br/>Buckets")
				.Th("Count-Hops-Per-Mpls")
				.Th("Count-Changed-DSCP")
				.Th("Count-Changed-ECN");

			return writer.ToString();
		}

		#endregion IMonitorHeaderContentFooter Interface

		#region IMonitorContent Interface

		/// <inheritdoc />
		public override string GetMonitorContent(MonitorFormat format)
		{
			return GetMonitorContent(format, true);
		}

		/// <summary>
		/// Show the content row.
		/// </summary>
		/// <param name="format"></param>
		/// <param name="showIndexPath">True, show the index path; false count hops deadline.</param>
		/// <returns></returns>
		internal string GetMonitorContent(MonitorFormat format, bool showIndexPath)
		{
			HtmlWriter writer = new HtmlWriter();

			if(showIndexPath)
				writer.Td(_indexPath, "right");

			else
				writer.Td(0 < _countDeadHopsInBetween ? $"{_countDeadHopsInBetween:n0}" : "&nbsp;", "right");

			writer
				.Td(0 < _countIsDestinationSuccess ? $"{_countIsDestinationSuccess:n0}" : "&nbsp;", "right")
				.Td(0 < _countIsDestinationFailure ? $"{_countIsDestinationFailure:n0}" : "&nbsp;", "right")

				.Td(0 < _countPacketsSuccessAll ? $"{_countPacketsSuccessAll:n0}" : "&nbsp;", "right")
				.Td(0 < _countPacketsSuccessFromDestinationFailure ? $"{_countPacketsSuccessFromDestinationFailure:n0}" : "&nbsp;")
				.Td(0 < _countPacketsFailureAll ? $"{_countPacketsFailureAll:n0}" : "&nbsp;", "right")
				.Td(0 < _countPacketsFailureFromDestinationFailure ? $"{_countPacketsFailureFromDestinationFailure:n0}" : "&nbsp;")

				.Td(0 < _roundTripTimeMSecTotalAll ? $"{_roundTripTimeMSecTotalAll:n0}" : "&nbsp;", "right")
				.Td(0 < _roundTripTimeMSecTotalFromDestinationFailure ? $"{_roundTripTimeMSecTotalFromDestinationFailure:n0}" : "&nbsp;")

				.Td(0 < _countMssOversized ? $"{_countMssOversized:n0}" : "&nbsp;", "right")
				.Td(0 < _countMssUndersized ? $"{_countMssUndersized:n0}" : "&nbsp;", "right")

				.Td(0 < _countHopsWithJitter ? $"{_countHopsWithJitter:n0}" : "&nbsp;", "right")
				.Td(0.0 < _jitterTotal ? $"{_jitterTotal:n0}" : "&nbsp;", "right");

			// MTU buckets, changed DSCP pairs and changed ECN pairs are each rendered as a nested
			// table inside a single cell, so the column count stays fixed whatever the sizes.
			int countMtuBuckets = _bottleneckMtuCounts?.Length ?? 0;

			if(0 < countMtuBuckets)
			{
				writer
					.Td()
					.Table()
					.Tr()
					.Th("Index")
					.Th("Count")
					.TrEnd();

				for(int i = 0;
						i < countMtuBuckets;
						i++)
				{
					writer
						.Tr()
						.Td(i)
						.Td(_bottleneckMtuCounts[i])
						.TrEnd();
				}

				writer
					.TableEnd()
					.TdEnd();
			}

			else
			{
				writer.Td("&nbsp;");
			}

			if((DictionaryMplsDetails?.Count ?? 0) > 0)
				writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.Html, DictionaryMplsDetails.Values));

			else
				writer.Td("&nbsp;");

			int countChangedDscps = _dictionaryChangedDscpCounts?.Count ?? 0;

			if(0 < countChangedDscps)
			{
				writer
					.Td()
					.Table()
					.Tr()
					.Th("Original")
					.Th("Child")
					.Th("Count")
					.TrEnd();

				foreach(KeyValuePair<(byte Original, byte Child), int> kvp in _dictionaryChangedDscpCounts)
				{
					writer
						.Tr()
						.Td(kvp.Key.Original)
						.Td(kvp.Key.Child)
						.Td(kvp.Value)
						.TrEnd();
				}

				writer
					.TableEnd()
					.TdEnd();
			}

			else
			{
				writer.Td("&nbsp;");
			}

			int countChangedEcns = _dictionaryChangedEcnCounts?.Count ?? 0;

			if(0 < countChangedEcns)
			{
				writer
					.Td()
					.Table()
					.Tr()
					.Th("Original")
					.Th("Child")
					.Th("Count")
					.TrEnd();

				foreach(KeyValuePair<(byte Original, byte Child), int> kvp in _dictionaryChangedEcnCounts)
				{
					writer
						.Tr()
						.Td(kvp.Key.Original)
						.Td(kvp.Key.Child)
						.Td(kvp.Value)
						.TrEnd();
				}

				writer
					.TableEnd()
					.TdEnd();
			}

			else
			{
				writer.Td("&nbsp;");
			}

			return writer.ToString();
		}

		#endregion IMonitorContent Interface

		#region IEquatable Implementation

		/// <inheritdoc />
		public bool Equals(TraceRouteParentChildDatum other)
		{
			return Equals(other, true);
		}

		/// <summary>
		/// Are the objects equivalent to each other?
		/// </summary>
		/// <param name="other">The other object.</param>
		/// <param name="includeIndexPath">True, compare the index path too.</param>
		/// <returns></returns>
		public bool Equals(TraceRouteParentChildDatum other, bool includeIndexPath)
		{
			// ReSharper disable ArrangeStaticMemberQualifier

			// First compare the non-nullable simpler properties
			bool areEqual = base.Equals(other) &&
											_countDeadHopsInBetween.Equals(other._countDeadHopsInBetween) &&
											_countHopsWithJitter.Equals(other._countHopsWithJitter) &&
											_countIsDestinationFailure.Equals(other._countIsDestinationFailure) &&
											_countIsDestinationSuccess.Equals(other._countIsDestinationSuccess) &&
											_countMssOversized.Equals(other._countMssOversized) &&
											_countMssUndersized.Equals(other._countMssUndersized) &&
											_countPacketsFailureAll.Equals(other._countPacketsFailureAll) &&
											ObjectUtility.Equals(_countPacketsSuccessFromDestinationFailure, other._countPacketsSuccessFromDestinationFailure) &&
											_countPacketsSuccessAll.Equals(other._countPacketsSuccessAll) &&
											ObjectUtility.Equals(_countPacketsFailureFromDestinationFailure, other._countPacketsFailureFromDestinationFailure) &&
											(Math.Abs(_jitterTotal - other._jitterTotal) < 1e-06) &&
											(!includeIndexPath || _indexPath.Equals(other._indexPath)) &&
											_roundTripTimeMSecTotalAll.Equals(other._roundTripTimeMSecTotalAll) &&
											ObjectUtility.Equals(_roundTripTimeMSecTotalFromDestinationFailure, other._roundTripTimeMSecTotalFromDestinationFailure);

			// Compare all the bottleneck counts
			if(areEqual)
			{
				int countBottlenecks = _bottleneckMtuCounts?.Length ?? 0;

				// Null and empty MTU arrays both count as length zero and compare equal.
				areEqual = countBottlenecks == (other._bottleneckMtuCounts?.Length ?? 0);

				if(areEqual && (countBottlenecks > 0))
				{
					for(int i = 0;
							i < countBottlenecks;
							i++)
					{
						if(!_bottleneckMtuCounts[i].Equals(other._bottleneckMtuCounts[i]))
						{
							areEqual = false;
							break;
						}
					}
				}
			}

			// Messy work, but compare the MPLS details
			if(areEqual)
			{
				// The changed DSCP and ECN dictionaries use the local overload, so null and empty
				// compare equal.
				areEqual = ObjectUtility.Equals(DictionaryMplsDetails, other.DictionaryMplsDetails) &&
									 Equals(_dictionaryChangedDscpCounts, other._dictionaryChangedDscpCounts) &&
									 Equals(_dictionaryChangedEcnCounts, other._dictionaryChangedEcnCounts);
			}

			return areEqual;
			// ReSharper restore ArrangeStaticMemberQualifier
		}

		#endregion IEquatable Implementation

		#region Other Public Methods

		/// <summary>
		/// Randomizes the properties of the class based upon the parameters in the dictionary.
		/// </summary>
		/// <param name="parameters">The parameters to be used.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clear the class
			Clear();

			// Get the version
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			byte version = Version;

			// Does the row have a destination?
			bool hasDestination = RandomizeUtility.RandomBoolean(parameters, RandomizeHasDestinationData);

			// Version 1
			_indexPath = RandomizeUtility.RandomInt(parameters, RandomizeIndexPath);
			_countDeadHopsInBetween = RandomizeUtility.RandomByte(parameters, RandomizeCountDeadHopsInBetween);

			// Without destination data, the destination counts stay zero and the version-2
			// destination-failure values stay null.
			if(hasDestination)
			{
				_countIsDestinationFailure = RandomizeUtility.RandomInt(parameters, RandomizeCountIsDestinationFailure);
				_countIsDestinationSuccess = RandomizeUtility.RandomInt(parameters, RandomizeCountIsDestinationSuccess);
			}

			_countPacketsFailureAll = RandomizeUtility.RandomInt(parameters, RandomizeCountPacketsFailure);
			_countPacketsSuccessAll = RandomizeUtility.RandomInt(parameters, RandomizeCountPacketsSuccess);

			_roundTripTimeMSecTotalAll = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecTotal);

			// Version 2
			if(version > 1)
			{
				// Constrain the destination failure values
				if(hasDestination)
				{
					// Each destination-failure value is capped by its overall total, so the
					// derived destination-success values never go negative. For example, 12
					// failures in all with a draw of 40 gives 12.
					_countPacketsFailureFromDestinationFailure = Math.Min(_countPacketsFailureAll, RandomizeUtility.RandomInt(parameters, RandomizeCountPacketsFailureFromDestinationFailure));
					_countPacketsSuccessFromDestinationFailure = Math.Min(_countPacketsSuccessAll, RandomizeUtility.RandomInt(parameters, RandomizeCountPacketsSuccessFromDestinationFailure));

					_roundTripTimeMSecTotalFromDestinationFailure = Math.Min(_roundTripTimeMSecTotalAll, RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecTotalFromDestinationFailure));
				}

				// Version 3, 5.6
				if(version > 2)
				{
					_countMssOversized = RandomizeUtility.RandomInt(parameters, RandomizeCountMssOversized);
					_countMssUndersized = RandomizeUtility.RandomInt(parameters, RandomizeCountMssUndersized);

					// The loop below fills every allocated bucket independently. If all draws are
					// zero, the array is dropped to null so it is not written as all zeros.
					InitializeBottleneckMtuCounts();

					// If an MTU is added, there must be a count
					bool hasMtuBuckets = false;

					for(byte i = 0;
							i < _bottleneckMtuCounts.Length;
							i++)
					{
						int value = RandomizeUtility.RandomInt(parameters, RandomizeCountMtuBucket);

						// Yeah, cheating here a bit by having all the buckets contain data
						if(value > 0)
						{
							hasMtuBuckets = true;
							_bottleneckMtuCounts[i] = value;
						}
					}

					// If we have all the option of all buckets being empty
					if(!hasMtuBuckets)
						_bottleneckMtuCounts = null;

					// Version 4
					if(version > 3)
					{
						_countHopsWithJitter = RandomizeUtility.RandomInt(parameters, RandomizeCountHopsWithJitter);

						// If there are hops with jitter, there must be jitter
						if(0 < _countHopsWithJitter)
						{
							_jitterTotal = RandomizeUtility.RandomDouble(parameters, RandomizeJitterTotal);
						}

						// Version 5
						if(version > 4)
						{
							// Create a few sets
							int countMpls = RandomizeUtility.RandomInt(parameters, RandomizeCountMplsDetails);

							// If we have any MPLS, must be at least 1
							if(countMpls > 0)
							{
								DictionaryMplsDetails = new Dictionary<string, TraceRouteMplsDetails>(countMpls);

								for(int i = 0;
										i < countMpls;
										i++)
								{
									TraceRouteMplsDetails mplsDetails = RandomizeUtility.RandomizeObject<TraceRouteMplsDetails>();

									// Details are keyed by their own label, so duplicate random
									// labels overwrite each other and the final count can be below
									// countMpls.
									DictionaryMplsDetails[mplsDetails.Mpls] = mplsDetails;

									// Clear the count and RTT
									if(version < 8)
									{
										mplsDetails.CountPackets = 0;
										mplsDetails.CountPacketsSuccess = 0;
										mplsDetails.TotalRoundTripTime = 0L;
									}
								}
							}

							// Version 7
							if(version > 6)
							{
								byte countOriginalChangedCounts = RandomizeUtility.RandomByte(parameters, RandomizeChangedDscpOriginalCount);

								if(countOriginalChangedCounts > 0)
								{
									// Create a dictionary
									_dictionaryChangedDscpCounts = new Dictionary<(byte Original, byte Child), int>(countOriginalChangedCounts);

									for(byte i = 0;
											i < countOriginalChangedCounts;
											i++)
									{
										// Get the original id
										byte original = RandomizeUtility.RandomByte(parameters, RandomizeChangedDscpOriginalId);

										// Add the child counts
										byte countChangedCounts = RandomizeUtility.RandomByte(parameters, RandomizeChangedDscpCount);

										for(byte childCounter = 0;
												childCounter < countChangedCounts;
												childCounter++)
										{
											byte child = RandomizeUtility.RandomByte(parameters, RandomizeChangedDscpCountId);

											// We don't want a pair with the same value
											if(child == original)
												continue;

											_dictionaryChangedDscpCounts[(original, child)] = RandomizeUtility.RandomInt(parameters, RandomizeChangedDscpCountValue);
										}
									}

									// Revert to null if the Dscps are bogus
									if(_dictionaryChangedDscpCounts.Count == 0)
										_dictionaryChangedDscpCounts = null;
								}

								countOriginalChangedCounts = RandomizeUtility.RandomByte(parameters, RandomizeChangedEcnOriginalCount);

								if(countOriginalChangedCounts > 0)
								{
									// Create a dictionary
									_dictionaryChangedEcnCounts = new Dictionary<(byte Original, byte Child), int>(countOriginalChangedCounts);

									for(byte i = 0;
											i < countOriginalChangedCounts;
											i++)
									{
										// Get the original id
										byte original = RandomizeUtility.RandomByte(parameters, RandomizeChangedEcnOriginalId);

										// Add the child counts
										byte countChangedCounts = RandomizeUtility.RandomByte(parameters, RandomizeChangedEcnCount);

										for(byte childCounter = 0;
												childCounter < countChangedCounts;
												childCounter++)
										{
											byte child = RandomizeUtility.RandomByte(parameters, RandomizeChangedEcnCountId);

											// We don't want a pair with the same value
											if(child == original)
												continue;

											_dictionaryChangedEcnCounts[(original, child)] = RandomizeUtility.RandomInt(parameters, RandomizeChangedEcnCountValue);
										}
									}

									// Revert to null if the Ecns are bogus
									if(_dictionaryChangedEcnCounts.Count == 0)
										_dictionaryChangedEcnCounts = null;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the values for all the data members.
		/// </summary>
		public void Clear()
		{
			// ReSharper disable UnusedVariable
			_indexPath = 0;
			_countDeadHopsInBetween = 0;
			_countHopsWithJitter = 0;
			_countMssOversized = 0;
			_countMssUndersized = 0;
			_countPacketsFailureAll = 0;
			_countPacketsFailureFromDestinationFailure = null;
			_countPacketsSuccessAll = 0;
			_countPacketsSuccessFromDestinationFailure = null;
			_countIsDestinationFailure = 0;
			_countIsDestinationSuccess = 0;
			_dictionaryChangedDscpCounts = null;
			_dictionaryChangedEcnCounts = null;
			DictionaryMplsDetails = null;
			_jitterTotal = 0.0;
			_roundTripTimeMSecTotalAll = 0;
			_roundTripTimeMSecTotalFromDestinationFailure = null;
			_bottleneckMtuCounts = null;
			// ReSharper enable UnusedVariable
		}

		/// <summary>
		/// Aggregate into the class the data from the packet.
		/// </summary>
		/// <param name="pingChild">Child ping object.</param>
		/// <param name="isDestinationSuccess">Does the child summary to success?</param>
		/// <param name="dscp">May be available in the route.</param>
		/// <param name="ecn">May be available in the route.</param>
		/// <param name="helperData">(Optional) The helper data.</param>
		public void Aggregate(IPingProperties pingChild, bool? isDestinationSuccess, byte? dscp, byte? ecn, ReportAggregationHelperData helperData = null)
		{
			// Only an explicit false marks this packet as a destination failure. Null counts
			// toward neither destination tally, and its round-trip times go only to the overall
			// totals.
			bool isDestinationFailure = false;

			// Success?
			if(isDestinationSuccess != null)
			{
				// ReSharper disable once PossibleInvalidOperationException
				if(isDestinationSuccess.Value)
				{
					_countIsDestinationSuccess++;
				}

				// Failure
				else
				{
					_countIsDestinationFailure++;
					isDestinationFailure = true;
				}
			}

			// Jitter?
			double? jitter = pingChild.Jitter;

			// Jitter total and hop count move together, so the average is JitterTotal /
			// CountHopsWithJitter. For example, 30.0 over 4 hops gives 7.5.
			if(jitter != null)
			{
				_jitterTotal += jitter.Value;
				_countHopsWithJitter++;
			}

			if(pingChild.BottleneckMtu > 0)
			{
				// Bottleneck Index
				InitializeBottleneckMtuCounts();

				// Add to the right bucket
				byte? bucketIndex = pingChild.BottleneckMtuIndex;

				// An index beyond the allocated buckets is ignored rather than growing the array.
				if((bucketIndex != null) &&
					(bucketIndex < _bottleneckMtuCounts.Length))
				{
					_bottleneckMtuCounts[bucketIndex.Value]++;
				}
			}

			// MPLS?
			object firstMpls = pingChild.MplsDataFirstObject;

			// At the moment, we're only concerned with the first label
			if(firstMpls != null)
			{
				// If we are not sure, test as string
				string mpls = firstMpls as string;

				// A label given as a ulong hash is turned into text through helperData. Without
				// helperData the label is skipped.
				if(string.IsNullOrEmpty(mpls) &&
					(firstMpls is ulong firstMplsAsHash))
				{
					mpls = helperData?.ActionStringFromHash(firstMplsAsHash);
				}

				if(!string.IsNullOrEmpty(mpls))
				{
					// Create the dictionary
					if(DictionaryMplsDetails == null)
						DictionaryMplsDetails = new Dictionary<string, TraceRouteMplsDetails>();

					if(!DictionaryMplsDetails.TryGetValue(mpls, out TraceRouteMplsDetails details))
					{
						details = new TraceRouteMplsDetails(mpls);
						DictionaryMplsDetails[mpls] = details;
					}

					details.Update(pingChild);
				}
			}

			// Check the DSCPs & ECNs
			AggregateChangedDscpOrEcnValue(ref _dictionaryChangedDscpCounts, dscp, pingChild.Dscp);
			AggregateChangedDscpOrEcnValue(ref _dictionaryChangedEcnCounts, ecn, pingChild.Ecn);

			// Success or failures?
			// #PingHop is DNS lookup + Rest ICMP/UDP sends
			List<int?> roundTripTimes = pingChild?.GetRoundTripTimes();

			// Without round-trip times there is nothing to add to the packet totals. Everything
			// above has already been counted.
			if( (roundTripTimes?.Count ?? 0) == 0)
				return;

			foreach(int? rtt in roundTripTimes)
			{
				// Sucessful packet sent
				if(rtt != null)
				{
					// ReSharper disable once PossibleInvalidOperationException
					int value = rtt.Value;

					_roundTripTimeMSecTotalAll += value;
					_countPacketsSuccessAll++;

					if(isDestinationFailure)
					{
						// The destination-failure totals start from null, so the first value makes
						// them non-null. They stay null while no destination failure is seen,
						// which keeps "no data" apart from zero.
						_roundTripTimeMSecTotalFromDestinationFailure = (_roundTripTimeMSecTotalFromDestinationFailure ?? 0) + value;

						_countPacketsSuccessFromDestinationFailure = (_countPacketsSuccessFromDestinationFailure ?? 0) + 1;
					}
				}

				// A failure
				else
				{
					_countPacketsFailureAll++;

					if(isDestinationFailure)
						_countPacketsFailureFromDestinationFailure = (_countPacketsFailureFromDestinationFailure ?? 0) + 1;
				}
			}
		}

		/// <summary>
		/// Initializes the bottleneck MTU counts.
		/// </summary>
		/// <param name="serializedCount"></param>
		private void InitializeBottleneckMtuCounts(byte? serializedCount = null)
		{
			// These are the bottleneck MTU buckets
			byte countMtuBuckets = 3;

			if(serializedCount != null)
				countMtuBuckets = Math.Max(countMtuBuckets, serializedCount.Value);

			// Does nothing if the array already exists, even when serializedCount asks for more
			// buckets.
			if(_bottleneckMtuCounts == null)
				_bottleneckMtuCounts = new int[countMtuBuckets];
		}

		/// <summary>
		/// Aggregates into this with data in <paramref name="data"/>.
		/// </summary>
		/// <param name="data"></param>
		public void Aggregate(TraceRouteParentChildDatum data)
		{
			// ReSharper disable once BadEmptyBracesLinePlacement
			{
				_countIsDestinationFailure += data._countIsDestinationFailure;
				_countIsDestinationSuccess += data._countIsDestinationSuccess;

				_countPacketsFailureAll += data._countPacketsFailureAll;
				// Nullable sums go through MathUtility.Add, keeping the null-versus-zero
				// distinction of the destination-failure fields.
				MathUtility.Add(ref _countPacketsFailureFromDestinationFailure, data._countPacketsFailureFromDestinationFailure);

				_countPacketsSuccessAll += data._countPacketsSuccessAll;
				MathUtility.Add(ref _countPacketsSuccessFromDestinationFailure, data._countPacketsSuccessFromDestinationFailure);

				_roundTripTimeMSecTotalAll += data._roundTripTimeMSecTotalAll;
				MathUtility.Add(ref _roundTripTimeMSecTotalFromDestinationFailure, data._roundTripTimeMSecTotalFromDestinationFailure);

				_countMssUndersized += data._countMssUndersized;
				_countMssOversized += data._countMssOversized;
			}

			_countHopsWithJitter += data._countHopsWithJitter;
			_jitterTotal += data._jitterTotal;

			// MTU Counts
			byte countBottleneckMtuCounts = (byte) (data._bottleneckMtuCounts?.Length ?? 0);

			if(0 < countBottleneckMtuCounts)
			{
				InitializeBottleneckMtuCounts();

				// These are probably 3 buckets to match
				byte maxMtu = Math.Min(countBottleneckMtuCounts, (byte) _bottleneckMtuCounts.Length);

				for(int i = 0;
						i < maxMtu;
						i++)
					_bottleneckMtuCounts[i] += data._bottleneckMtuCounts[i];
			}

			// MPLS must be in separate blocks due to verbosity Version 4 vs. 5
			// Aggregate all the maps
			Dictionary<string, TraceRouteMplsDetails> dictionary = DictionaryMplsDetails;

			// The local copy is needed because a property cannot be passed by ref. The result is
			// written back in case a new dictionary was created.
			Aggregate(data.DictionaryMplsDetails, ref dictionary);

			DictionaryMplsDetails = dictionary;

			// Changed values must be in separate blocks due to verbosity Version 5 vs. 6
			Aggregate(data._dictionaryChangedDscpCounts, ref _dictionaryChangedDscpCounts);
			Aggregate(data._dictionaryChangedEcnCounts, ref _dictionaryChangedEcnCounts);
		}

		/// <summary>
		/// Aggregates MPLS hops.
		/// </summary>
		/// <param name="dictionaryFrom">From these details into <paramref name="dictionaryTo"/>.</param>
		/// <param name="dictionaryTo">Into these details.</param>
		private static void Aggregate(Dictionary<string, TraceRouteMplsDetails> dictionaryFrom, ref Dictionary<string, TraceRouteMplsDetails> dictionaryTo)
		{
			int mplsCount = dictionaryFrom?.Count ?? 0;

			if(mplsCount == 0)
				return;

			// Create a dictionary if absent
			if(dictionaryTo == null)
				dictionaryTo = new Dictionary<string, TraceRouteMplsDetails>(mplsCount);

			foreach(KeyValuePair<string, TraceRouteMplsDetails> kvp in dictionaryFrom)
			{
				string mpls = kvp.Key;

				// Aggregating?
				if(!dictionaryTo.TryGetValue(mpls, out TraceRouteMplsDetails details))
				{
					// Create if absent
					details = new TraceRouteMplsDetails();
					dictionaryTo[mpls] = details;
				}

				details.Aggregate(kvp.Value);
			}
		}

		/// <summary>
		/// Aggregates counts keyed by <typeparamref name="TKey"/>.
		/// </summary>
		/// <param name="dictionaryFrom">From these details into <paramref name="dictionaryTo"/>.</param>
		/// <param name="dictionaryTo">Into these details.</param>
		private static void Aggregate<TKey>(Dictionary<TKey, int> dictionaryFrom, ref Dictionary<TKey, int> dictionaryTo)
		{
			int mplsCount = dictionaryFrom?.Count ?? 0;

			if(mplsCount == 0)
				return;

			// Create a dictionary if absent
			if(dictionaryTo == null)
				dictionaryTo = new Dictionary<TKey, int>(mplsCount);

			foreach(KeyValuePair<TKey, int> kvp in dictionaryFrom)
			{
				TKey key = kvp.Key;

				// Aggregating?
				dictionaryTo.TryGetValue(key, out int value);

				// Create if absent
				dictionaryTo[key] = value + kvp.Value;
			}
		}

		/// <summary>
		/// Aggregates nested MPLS hops.
		/// </summary>
		/// <param name="dictionaryFrom">From these details into <paramref name="dictionaryTo"/>.</param>
		/// <param name="dictionaryTo">Into these details.</param>
		private static void Aggregate<TKey>(Dictionary<TKey, Dictionary<TKey, int>> dictionaryFrom, ref Dictionary<TKey, Dictionary<TKey, int>> dictionaryTo)
		{
			int mplsCount = dictionaryFrom?.Count ?? 0;

			if(mplsCount == 0)
				return;

			// Create a dictionary if absent
			if(dictionaryTo == null)
				dictionaryTo = new Dictionary<TKey, Dictionary<TKey, int>>(mplsCount);

			foreach(KeyValuePair<TKey, Dictionary<TKey, int>> kvp in dictionaryFrom)
			{
				TKey key = kvp.Key;
				Dictionary<TKey, int> value = kvp.Value;

				// Aggregating?
				if(!dictionaryTo.TryGetValue(key, out Dictionary<TKey, int> aggregatedSingle))
				{
					// Create if absent
					aggregatedSingle = new Dictionary<TKey, int>(value.Count);
					dictionaryTo[key] = aggregatedSingle;
				}

				// Inner dictionaries are merged key by key with the flat overload rather than
				// replaced.
				Aggregate(value, ref aggregatedSingle);
			}
		}

		/// <summary>
		/// Adds the <paramref name="mss"/> to <see cref="CountMssOversized"/> if oversized. or <see cref="CountMssUndersized"/> if undersized.
		/// </summary>
		/// <param name="mss"></param>
		/// <param name="pathMtu"></param>
		/// <param name="isIpV4"></param>
		public void AggregateMaxSegmentSize(ushort? mss, int? pathMtu, bool? isIpV4)
		{
			// Oversized and undersized are checked independently, and both only ever increment.
			// The path MTU is used only for the oversized check.
			if(SyntheticNodeTraceRouteRawData.GetIsMaxSegmentSizeOversized(mss, pathMtu, isIpV4))
				_countMssOversized++;

			if(SyntheticNodeTraceRouteRawData.GetIsMaxSegmentSizeUndersized(mss, isIpV4))
				_countMssUndersized++;
		}

		#endregion Other Public Methods
	}
}
