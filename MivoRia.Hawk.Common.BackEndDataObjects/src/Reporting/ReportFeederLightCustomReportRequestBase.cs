using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting {
    //======================================================================================
    #region Data-Container

    [DataContract]
    public class ReportFeederLightCustomReportRequestBase: BaseVersionedData,
                ICloneable, IEquatable<ReportFeederLightCustomReportRequestBase>,
                IIsActive, IKey, IName, IRandomize {
        #region Constant Value(s) ...............................................
        /// <summary>
        /// Default version of new data. Write and Read switch to BSON for any version above 5, so
        /// data at this version goes through the JSON mapping. The randomize version parameter
        /// lists only this value, and the drawn version decides how deep Randomize's nested version
        /// checks go.
        /// </summary>
        public const byte CurrentVersionValue = 12;
        public const int Minutes5FileOffset = 5;
        public const int HourFileOffset = 2;
        public const int DayFileOffset = 2;
        /// <summary>
        /// Daily requests with a lookback of up to 40 days get Medium priority and longer ones get
        /// Low. For run-once requests the Medium limit is 24 times this value, which is 960 hours.
        /// </summary>
        public const int MaxDaysToUseFilesMediumPriority = 40;
        /// <summary>
        /// Hourly requests with a lookback above 24 and up to 960 hours get Medium priority. Longer
        /// lookbacks get Low, which selects the same once-a-day windowing as Medium in Prepare.
        /// </summary>
        public const int MaxHoursToUseFilesMediumPriority = 960;
        /// <summary>
        /// Hourly lookbacks of 24 hours or less get High priority, and so do run-once requests
        /// whose start is at most 24 rounded hours old. High priority makes Prepare step through
        /// UTC hours and use the five-minute default delay.
        /// </summary>
        public const int MaxHoursToUseFilesHighPriority = 24;
        /// <summary>
        /// Weekly and Weekday requests are Medium up to five weeks of lookback and Low above that.
        /// </summary>
        public const int MaxWeeksToUseFilesMediumPriority = 5;
        /// <summary>
        /// Monthly and MonthlyWeekday requests are Medium only up to a one-month lookback. Anything
        /// longer is Low.
        /// </summary>
        public const int MaxMonthsToUseFilesMediumPriority = 1;
        #endregion
        #region Class Name (Randomize) Key(s) ...................................
        /// <summary>
        /// Prefix that each randomize key below joins with a field name.
        /// </summary>
        public const string ClassName = "ReportFeederLightCustomReportRequestBase";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeApdexThresholdOverrideKey = ClassName + ".ApdexThresholdOverride";
        public const string RandomizeCacheHoursKey = ClassName + ".CacheHours";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeCheckpointDateKey = ClassName + ".CheckpointDate";
        public const string RandomizeCountEndpointsKey = ClassName + ".CountEndpoints";
        public const string RandomizeCountFiltersKey = ClassName + ".CountFilters";
        public const string RandomizeCountTestIdsKey = ClassName + ".CountTestIds";
        public const string RadomizeDataViewDisplayTypeIdKey = ClassName + "DataViewDisplayTypeId";
        public const string RandomizeDateAggregationTypeKey = ClassName + ".DateAggregationType";
        public const string RandomizeDelayMinutesKey = ClassName + ".DelayMinutes";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeFilterDayOfWeekBitFlagsKey = ClassName + ".FilterDayOfWeekBitFlags";
        public const string RandomizeFilterHourOfDayBitFlagsKey = ClassName + ".FilterHourOfDayBitFlags";
        public const string RandomizeHasDataViewDisplayTypeIdKey = ClassName + ".HasDataViewDisplayTypeId";
        public const string RandomizeHasDelayMinutesKey = ClassName + ".HasDelayMinutes";
        public const string RandomizeHasRunOnceDatesKey = ClassName + ".HasRunOnceDates";
        public const string RandomizeHasTrimTimingFieldIndexKey = ClassName + ".HasTrimTimingFieldIndex";
        public const string RandomizeHasTrimTimingValuesKey = ClassName + ".HasTrimTimingValues";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIntervalTypeKey = ClassName + ".IntervalType";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeJsonMacrosCountKey = ClassName + ".JsonMacrosCount";
        public const string RandomizeJsonMacrosKeyKey = ClassName + ".JsonMacrosKey";
        public const string RandomizeJsonMacrosValueKey = ClassName + ".JsonMacrosValue";
        public const string RandomizeLookbackIntervalMaxAmountKey = ClassName + ".LookbackIntervalMaxAmount";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
        public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
        public const string RandomizeParentReportRequestIdKey = ClassName + ".ParentReportRequestId";
        public const string RandomizePushApiEndpointIdKey = ClassName + ".PushApiEndpointId";
        public const string RandomizeRequestBitFlagsKey = ClassName + ".RequestBitFlags";
        public const string RandomizeRetentionDaysOverrideKey = ClassName + ".RetentionDaysOverride";
        public const string RandomizeRunOnceDateEndKey = ClassName + ".RunOnceDateEnd";
        public const string RandomizeRunOnceDateStartKey = ClassName + ".RunOnceDateStart";
        public const string RandomizeScheduleIdKey = ClassName + ".ScheduleId";
        public const string RandomizeTemplateIdKey = ClassName + ".TemplateId";
        public const string RandomizeTestReportQueryFilterFlagKey = ClassName + ".TestReportQueryFilterFlagKey";
        public const string RandomizeTimeZoneIdKey = ClassName + ".TimeZoneId";
        public const string RandomizeTopErrorsKey = ClassName + ".TopErrors";
        public const string RandomizeTrimTimingFieldIndexKey = ClassName + ".TrimTimingFieldIndex";
        public const string RandomizeTrimTimingMaxKey = ClassName + ".TrimTimingMax";
        public const string RandomizeTrimTimingMinKey = ClassName + ".TrimTimingMin";
        #endregion
        #region Fields ..........................................................
        /// <summary>
        /// Cap checked by AddEndpoint. It limits only ids added there, not lists assigned through
        /// ListPushApiEndpointIds or read from JSON.
        /// </summary>
        private const int MaxEndpoints = 4;
        /// <summary>
        /// Cap checked by AddFilter. Lists set through ListFilters or read from JSON or binary are
        /// not checked against it.
        /// </summary>
        private const int MaxFilters = 16;
        /// <summary>
        /// Separator between ids in the denormalized test-id string that ParseDenormalizedTestIds
        /// splits.
        /// </summary>
        private const char DenormalizedDelimeter = '|';

        #region Json Field(s) ...................................................
        /// <summary>
        /// Short keys under which the JSON Write stores each field and Read looks it up. A field's
        /// key must match in both methods. A renamed key leaves previously written data under the
        /// old name, where Read no longer looks, and the BSON binary format goes through the same
        /// mapping.
        /// </summary>
        private const string JsonKeyApdexThresholdOverride = "AT";
        private const string JsonKeyCacheHours = "CH";
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyCheckpointDate = "C";
        private const string JsonKeyDataViewDisplayTypeId = "DV";
        private const string JsonKeyDateAggregationType = "DA";
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyDelayMinutes = "DM";
        private const string JsonKeyFilterDayOfWeekBitFlags = "FD";
        private const string JsonKeyFilterHourOfDayBitFlags = "FH";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIntervalType = "IT";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyJsonMacrosString = "JMS";
        /// <summary>
        /// Read-only key: Write never emits it, and Read consults it only when no endpoint ids were
        /// found under the id-list key.
        /// </summary>
        private const string JsonKeyListEndpoints = "LE";
        private const string JsonKeyListFilters = "LF";
        private const string JsonKeyListObjectIds = "LO";
        private const string JsonKeyListPushApiEndpointIds = "LPI";
        private const string JsonKeyLookbackIntervalMaxAmount = "LI";
        private const string JsonKeyName = "N";
        private const string JsonKeyObjectType = "OT";
        private const string JsonKeyParentReportRequestId = "PID";
        private const string JsonKeyRequestBitFlags = "RB";
        private const string JsonKeyRetentionDaysOverride = "RDO";
        private const string JsonKeyRunOnceDateEnd = "RO";
        private const string JsonKeyRunOnceDateStart = "R";
        private const string JsonKeyScheduleId = "SI";
        private const string JsonKeyTemplateId = "TI";
        private const string JsonKeyTestReportQueryFilterFlags = "TQF";
        private const string JsonKeyTimeZoneId = "TZ";
        private const string JsonKeyTopErrors = "TE";
        private const string JsonKeyTrimTimingFieldIndex = "TT";
        private const string JsonKeyTrimTimingMax = "T";
        private const string JsonKeyTrimTimingMin = "TTM";
        #endregion

        /// <summary>
        /// Largest gap, in rounded days, between the next window and the delayed current time that
        /// GetNextReportWindow still catches up on. Beyond it the window jumps straight to the
        /// delayed current time. Data-view requests start from the job's own limit instead of this
        /// one.
        /// </summary>
        private const int MaxDaysToReprocessDefault = 10;
        /// <summary>
        /// Weekly, monthly and quarterly requests raise the limit to at least these values. For
        /// example, a monthly request whose next window is 40 days behind stays within 310 and is
        /// caught up rather than reset.
        /// </summary>
        private const int MaxDaysToReprocessWeek = 70;
        private const int MaxDaysToReprocessMonth = 310;
        private const int MaxDaysToReprocessQuarter = 920;

        private long _id;
        private byte?  _dataViewDisplayTypeId;
        private int _divisionId;
        private long _templateId;
        private bool _isActive;
        private string _name;
        private AvailableLightCustomReportLookbackIntervalType _intervalType;
        private AvailableDateAggregationType _dateAggregationType;
        private int _scheduleId;
        private AvailableLightCustomReportRequestFlagsBitWise _requestBitFlags;
        /// <summary>
        /// MinValue in the start date means the request is not run-once. Prepare compares both
        /// dates with the delayed UTC time and copies them into the UTC window fields.
        /// </summary>
        private DateTime _runOnceDateStart;
        private DateTime _runOnceDateEnd;
        /// <summary>
        /// Number of lookback units. The unit follows the interval type: hours for Hourly,
        /// intervals for the minute types, and days, weeks, months or quarters for the calendar
        /// types. Randomize leaves it at zero for run-once requests.
        /// </summary>
        private int _lookbackIntervalMaxAmount;
        private AvailableTestReportQueryFilterFlags _testReportQueryFilterFlags;
        private int _trimTimingMin;
        private int _trimTimingMax;
        private short? _trimTimingFieldIndex;
        private byte _filterDayOfWeekBitFlags;
        private int _filterHourOfDayBitFlags;
        private float _apdexThresholdOverride;
        private byte _topErrors;
        /// <summary>
        /// UTC checkpoint. MinValue means there is no previous run, and Prepare then treats the
        /// call as a first run, which lets every branch acquire a window.
        /// </summary>
        private DateTime _checkpointDate;
        private DateTime _changeDate;
        /// <summary>
        /// Null lets GetTimeZone take the division's zone, or lets Prepare use the zone it is
        /// given. Prepare writes the resolved zone's id back here.
        /// </summary>
        protected byte? _timeZoneId;
        private long _parentReportRequestId;
        private string _jsonMacrosString;
        /// <summary>
        /// Set by Prepare. It moves the week start used by the Weekly and Weekday windows, and by
        /// weekly stepping in GetNextReportWindow, from Sunday to Monday.
        /// </summary>
        private bool _isStartOfWeekMonday;
        /// <summary>
        /// Set by Prepare and copied by the copy constructor. It is excluded from the data contract
        /// and is left out of both the JSON and the binary formats.
        /// </summary>
        private int _partitionId;
        /// <summary>
        /// Set by UpdateReportFileTimeInterval at the start of Prepare. It picks the default delay
        /// and the hourly windowing mode.
        /// </summary>
        protected AvailableReportPriority _reportPriority;
        /// <summary>
        /// Window fields filled by Prepare. For calendar windows the local values are computed
        /// first and then converted to UTC. For UTC-based windows only the UTC values and the
        /// report timestamp are set.
        /// </summary>
        private DateTime _startTimeLocal;
        protected DateTime _startTimeUtc;
        private DateTime _endTimeLocal;
        protected DateTime _endTimeUtc;
        /// <summary>
        /// Local time that labels the report. For calendar windows it is the start of the day,
        /// week, month or quarter. For UTC-based windows it is the local form of the window end.
        /// </summary>
        protected DateTime _reportTimestampLocal;
        /// <summary>
        /// The utcNow passed to Prepare, before any delay is applied.
        /// </summary>
        protected DateTime _processingTimestampUtc;
        /// <summary>
        /// The ListObjectIds setter never makes this null, but JSON Read assigns it directly from
        /// the deserializer.
        /// </summary>
        private List<long> _listObjectIds = new List<long>();
        private AvailableObjectType _objectType = AvailableObjectType.Test;
        private List<ReportFeederLightCustomReportRequestFilter> _listFilters = new List<ReportFeederLightCustomReportRequestFilter>();

        /// <summary>
        /// Zone resolved by Prepare or GetTimeZone. ReportTimestampUtc needs it for run-once
        /// requests and falls back to the UTC end when it is null.
        /// </summary>
        private FeederTimeZone _timeZone;
        /// <summary>
        /// Parsed form of _jsonMacrosString. JsonMacros builds it on first access, and setting the
        /// string through its property drops it.
        /// </summary>
        private JsonObject _jsonMacros;

        /// <summary>
        /// Set by Prepare. It is protected, so derived classes can read it.
        /// </summary>
        protected string _dirParent;
        #endregion
        #region Randomize Support Info...........................................
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            new long[] { CurrentVersionValue }
        );
        private static readonly RandomizeParameter RandomizeApdexThresholdOverride = new RandomizeParameter(RandomizeApdexThresholdOverrideKey,
            new long[] {     0,      0,      0,      0,      0,   1000,   2500,   5000 }
        );
        private static readonly RandomizeParameter RandomizeCacheHours = new RandomizeParameter(RandomizeCacheHoursKey,
            new long[] {     0,      0,      0,      0,      0,      0,     24,    240 }
        );
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey,
            1, 100
        );
        private static readonly RandomizeParameter RandomizeCheckpointDate = new RandomizeParameter(RandomizeCheckpointDateKey,
            1, 100
        );
        private static readonly RandomizeParameter RandomizeCountEndpoints = new RandomizeParameter(RandomizeCountEndpointsKey,
            new long[] {     0,      0,      0,      1,      1,      2 }
        );

        private static readonly RandomizeParameter RandomizeCountFilters = new RandomizeParameter(RandomizeCountFiltersKey,
            new long[] {     0,      0,      0,      1,      2,      3 }
        );
        private static readonly RandomizeParameter RandomizeCountTestIds = new RandomizeParameter(RandomizeCountTestIdsKey,
            1, 10
        );
        private static readonly RandomizeParameter RandomizeTopErrors = new RandomizeParameter(RandomizeTopErrorsKey,
            new long[] {     0,      0,      0,      1,      2,      3 }
        );
        private static readonly RandomizeParameter RandomizeDataViewDisplayTypeId = new RandomizeParameter(RandomizeHasDataViewDisplayTypeIdKey,
            1, 5
        );
        private static readonly RandomizeParameter RandomizeDateAggregationType = new RandomizeParameter(RandomizeDateAggregationTypeKey,
            0, 10
        );
        private static readonly RandomizeParameter RandomizeDelayMinutes = new RandomizeParameter(RandomizeDelayMinutesKey,
            0, 60
        );
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey,
            100, 999
        );
        private static readonly RandomizeParameter RandomizeFilterDayOfWeekBitFlags = new RandomizeParameter(RandomizeFilterDayOfWeekBitFlagsKey,
            new long[] {     0,      0,      0,     1,     2 }
        );
        private static readonly RandomizeParameter RandomizeFilterHourOfDayBitFlags = new RandomizeParameter(RandomizeFilterHourOfDayBitFlagsKey,
            new long[] {     0,      0,      0,   511,  1023,  2047,  4095,  8191 }
        );
        private static readonly RandomizeParameter RandomizeRetentionDaysOverride = new RandomizeParameter(RandomizeRetentionDaysOverrideKey,
            new long[] {     0,      0,      0,      0,      2,     10,    100 }
        );
        private static readonly RandomizeParameter RandomizeHasDataViewDisplayTypeId = new BooleanRandomizeParameter(RandomizeHasDataViewDisplayTypeIdKey,
            50
        );
        private static readonly RandomizeParameter RandomizeHasDelayMinutes = new BooleanRandomizeParameter(RandomizeHasDelayMinutesKey,
            20
        );
        /// <summary>
        /// Drawn as a boolean in Randomize. When true, the request gets run-once dates and no
        /// lookback amount; otherwise it gets a lookback amount and no run-once dates.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRunOnceDates = new RandomizeParameter(RandomizeHasRunOnceDatesKey,
            new long[] {     0,      0,      0,      0,      1 }
        );
        private static readonly RandomizeParameter RandomizeHasTrimTimingFieldIndex = new RandomizeParameter(RandomizeHasTrimTimingFieldIndexKey,
            new long[] {     0,      0,      0,      0,      1 }
        );
        private static readonly RandomizeParameter RandomizeHasTrimTimingValues = new RandomizeParameter(RandomizeHasTrimTimingValuesKey,
            new long[] {     0,      0,      0,      0,      1 }
        );
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey,
            10000, 99999
        );
        private static readonly RandomizeParameter RandomizeIntervalType = new RandomizeParameter(RandomizeIntervalTypeKey,
            1, 5
        );
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey,
            new long[] {     1,      1,      1,      1,      0 }
        );
        private static readonly RandomizeParameter RandomizeJsonMacrosCount = new RandomizeParameter(RandomizeJsonMacrosCountKey,
            new long[] {     0,      0,      0,      0,      1,      2 }
        );
        private static readonly RandomizeParameter RandomizeJsonMacrosKey = new EnglishStringRandomizeParameter(RandomizeJsonMacrosKeyKey,
            3, 10
        );
        private static readonly RandomizeParameter RandomizeJsonMacrosValue = new EnglishStringRandomizeParameter(RandomizeJsonMacrosValueKey,
            3, 10
        );
        private static readonly RandomizeParameter RandomizeLookbackIntervalMaxAmount = new RandomizeParameter(RandomizeLookbackIntervalMaxAmountKey,
            1, 10
        );
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey,
            RandomizeStringCase.First, 8, 24
        );
        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey,
            100000, 999999
        );
        private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey,
            new long[] {    28,     30,      32 }
        );
        private static readonly RandomizeParameter RandomizeParentReportRequestId = new RandomizeParameter(RandomizeParentReportRequestIdKey,
            new long[] {     0,      0,      0,      0,      1,      2,      3 }
        );
        private static readonly RandomizeParameter RandomizePushApiEndpointId = new RandomizeParameter(RandomizePushApiEndpointIdKey,
            1, 100
        );
        private static readonly RandomizeParameter RandomizeRequestBitFlags = new RandomizeParameter(RandomizeRequestBitFlagsKey,
            0, 7
        );
        /// <summary>
        /// Its range lies above the run-once start range below, so the two ranges do not overlap.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRunOnceDateEnd = new RandomizeParameter(RandomizeRunOnceDateEndKey,
            50, 100
        );
        private static readonly RandomizeParameter RandomizeRunOnceDateStart = new RandomizeParameter(RandomizeRunOnceDateStartKey,
            0, 49
        );
        private static readonly RandomizeParameter RandomizeScheduleId = new RandomizeParameter(RandomizeScheduleIdKey,
            new long[] {     0,      0,      0,     1,     2,     3,     4,     5 }
        );
        private static readonly RandomizeParameter RandomizeTemplateId = new RandomizeParameter(RandomizeTemplateIdKey,
            1000, 9999
        );
        private static readonly RandomizeParameter RandomizeTestReportQueryFilterFlag = new RandomizeParameter(RandomizeTestReportQueryFilterFlagKey,
            0, 63
        );
        private static readonly RandomizeParameter RandomizeTimeZoneId = new RandomizeParameter(RandomizeTimeZoneIdKey,
            new long[] {    -1,      -1,      0,     0,      1,   2,      3,     4 }
        );
         private static readonly RandomizeParameter RandomizeTrimTimingFieldIndex = new RandomizeParameter(RandomizeTrimTimingFieldIndexKey,
            0, 5
        );
        private static readonly RandomizeParameter RandomizeTrimTimingMax = new RandomizeParameter(RandomizeTrimTimingMaxKey,
            new long[] {     0,      0,      0,      0,      0,   1000,   2500,   5000,  10000 }
        );
        private static readonly RandomizeParameter RandomizeTrimTimingMin = new RandomizeParameter(RandomizeTrimTimingMinKey,
            new long[] {     0,      0,      0,      0,      0,    100,    250,    500,   1000,   2500 }
        );
        #endregion
        #region Properties ......................................................
        [DataMember]
        public float ApdexThresholdOverride {
            get { return _apdexThresholdOverride; }
            set { _apdexThresholdOverride = value; }
        }
        /// <summary>
        /// Written in JSON and BSON but absent from the fixed binary layout. The monitor page shows
        /// it only when it is positive.
        /// </summary>
        [DataMember]
        public int CacheHours { get; set; }
        [DataMember]
        public DateTime ChangeDate {
            get { return _changeDate; }
            set { _changeDate = value; }
        }
        [DataMember]
        public DateTime CheckpointDate {
            get { return _checkpointDate; }
            set { _checkpointDate = value; }
        }
        public byte CountEndpoints {
            // Cast to a byte, so counts above 255 wrap around. AddEndpoint and AddFilter keep
            // their lists far below that.
            get { return (byte)(ListPushApiEndpointIds?.Count ?? 0); }
        }
        /// <summary>
        /// Reads the list directly, so it needs a non-null filter list, unlike CountEndpoints.
        /// </summary>
        public byte CountFilters {
            get { return (byte)_listFilters.Count; }
        }
        /// <summary>
        /// Write stores this byte as the id count of the fixed binary layout.
        /// </summary>
        public byte CountObjectIds {
            get { return (byte)_listObjectIds.Count; }
        }
        [DataMember]
        public byte? DataViewDisplayTypeId {
            get { return _dataViewDisplayTypeId; }
            set { _dataViewDisplayTypeId = value; }
        }
        [DataMember]
        public AvailableDateAggregationType DateAggregationType {
            get { return _dateAggregationType; }
            set { _dateAggregationType = value; }
        }
        /// <summary>
        /// Null or negative keeps the priority-based delay in ApplyDelayToCurrentTimestamp. Zero or
        /// more replaces that delay with this many minutes.
        /// </summary>
        [DataMember]
        public short? DelayMinutes { get; set; }
        [DataMember]
        public int DivisionId {
            get { return _divisionId; }
            set { _divisionId = value; }
        }
        [DataMember]
        public byte FilterDayOfWeekBitFlags {
            get { return _filterDayOfWeekBitFlags; }
            set { _filterDayOfWeekBitFlags = value; }
        }
        [DataMember]
        public int FilterHourOfDayBitFlags {
            get { return _filterHourOfDayBitFlags; }
            set { _filterHourOfDayBitFlags = value; }
        }
        [DataMember]
        public long Id {
            get { return _id; }
            set { _id = value; }
        }
        [DataMember]
        public AvailableLightCustomReportLookbackIntervalType IntervalType {
            get { return _intervalType; }
            set { _intervalType = value; }
        }
        /// <summary>
        /// Returns the stored flag without the job override that IsActive applies. The monitor page
        /// and Equals also use the stored flag.
        /// </summary>
        public bool IsActiveActual {
            get { return _isActive; }
        }
        public bool IsRunOnce {
            // A run-once request is one with a RunOnceDateStart set. RunOnceDateEnd is not checked
            // here.
            get { return !_runOnceDateStart.Equals(DateTime.MinValue); }
        }
        /// <summary>
        /// May be null. CountEndpoints, Clear and AddEndpoint accept null, and a light copy shares
        /// the same list instance.
        /// </summary>
        [DataMember]
        public List<int> ListPushApiEndpointIds { get; set; }
        [DataMember]
        public IList<ReportFeederLightCustomReportRequestFilter> ListFilters {
            get { return _listFilters; }
            // Null is stored as is. A List is kept by reference, and other collections are copied
            // into a new list.
            set {
                if (null == value) {
                    _listFilters = null;
                    return;
                }
                List<ReportFeederLightCustomReportRequestFilter> list = value as List<ReportFeederLightCustomReportRequestFilter>;
                if (null != list) {
                    _listFilters = list;
                    return;
                }
                _listFilters = value.ToList();
            }
        }
        [DataMember]
        public List<long> ListObjectIds {
            get { return _listObjectIds; }
            set {
                // A null value is ignored, so the id list never becomes null through this setter.
                if (null != value) {
                    _listObjectIds = value;
                }
            }
        }
        [DataMember]
        public int LookbackIntervalMaxAmount {
            get { return _lookbackIntervalMaxAmount; }
            set { _lookbackIntervalMaxAmount = value; }
        }
        [DataMember]
        public string JsonMacrosString {
            get { return _jsonMacrosString; }
            set {
                _jsonMacrosString = value;
                // Drops the cached parse, so JsonMacros parses the new string the next time it is
                // read.
                _jsonMacros = null;
            }
        }
        [DataMember]
        public string Name {
            get { return _name; }
            set {
                // Trims the value and truncates it with a limit of 128. JSON and binary Read
                // assign _name directly and skip this step.
                ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey,
                    ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.Truncate);
            }
        }
        [DataMember]
        public AvailableObjectType ObjectType {
            get { return _objectType; }
            set { _objectType = value; }
        }
        [DataMember]
        public long ParentReportRequestId {
            get { return _parentReportRequestId; }
            set { _parentReportRequestId = value; }
        }
        [DataMember]
        public AvailableLightCustomReportRequestFlagsBitWise RequestBitFlags {
            get { return _requestBitFlags; }
            set { _requestBitFlags = value; }
        }
        /// <summary>
        /// Zero means no override. The monitor page shows it only when positive, and the
        /// fixed-layout binary Read resets it to zero.
        /// </summary>
        [DataMember]
        public short RetentionDaysOverride { get; set; }
        [DataMember]
        public DateTime RunOnceDateStart {
            get { return _runOnceDateStart; }
            set { _runOnceDateStart = value; }
        }
        [DataMember]
        public DateTime RunOnceDateEnd {
            get { return _runOnceDateEnd; }
            set { _runOnceDateEnd = value; }
        }
        [DataMember]
        public int ScheduleId {
            get { return _scheduleId; }
            set { _scheduleId = value; }
        }
        [DataMember]
        public long TemplateId {
            get { return _templateId; }
            set { _templateId = value; }
        }
        [DataMember]
        public AvailableTestReportQueryFilterFlags TestReportQueryFilterFlags {
            get { return _testReportQueryFilterFlags; }
            set { _testReportQueryFilterFlags = value; }
        }
        [DataMember]
        public byte? TimeZoneId {
            get { return _timeZoneId; }
            set { _timeZoneId = value; }
        }
        [DataMember]
        public byte TopErrors {
            get { return _topErrors; }
            set { _topErrors = value; }
        }
        [DataMember]
        public int TrimTimingMin {
            get { return _trimTimingMin; }
            set { _trimTimingMin = value; }
        }
        [DataMember]
        public int TrimTimingMax {
            get { return _trimTimingMax; }
            set { _trimTimingMax = value; }
        }
        [DataMember]
        public short? TrimTimingFieldIndex {
            get { return _trimTimingFieldIndex; }
            set { _trimTimingFieldIndex = value; }
        }
        /// <summary>
        /// Bits of the request flags: 1 excludes days of the week, 2 excludes hours of the day, 4
        /// treats the request as a data view, 16 prevents compression and 32 prevents the addendum
        /// query.
        /// </summary>
        public bool ExcludeDayOfWeek {
            get { return 0 < ((int)_requestBitFlags & 1); }
        }
        public bool ExcludeHourOfDay {
            get { return 0 < ((int)_requestBitFlags & 2); }
        }
        public bool PreventAddendumQuery {
            get { return 0 < ((int)_requestBitFlags & 32); }
        }
        public bool PreventCompression {
            get { return 0 < ((int)_requestBitFlags & 16); }
        }
        public bool TreatAsDataView {
            get { return 0 < ((int)_requestBitFlags & 4); }
        }
        public DateTime EndTimeLocal {
            get { return _endTimeLocal; }
        }
        public DateTime EndTimeUtc {
            get { return _endTimeUtc; }
        }
        [IgnoreDataMember]
        public int PartitionId {
            get { return _partitionId; }
            set { _partitionId = value; }
        }
        public DateTime ProcessingTimestampUtc {
            get { return _processingTimestampUtc; }
        }
        public AvailableReportPriority ReportPriority {
            get { return _reportPriority; }
        }
        public DateTime ReportTimestampLocal {
            get { return _reportTimestampLocal; }
        }
        public DateTime ReportTimestampUtc {
            get {
                // A run-once request with a known zone converts its local timestamp. Otherwise the
                // timestamp is the UTC end plus the second that was removed to make it inclusive,
                // and MinValue when there is no end.
                if (IsRunOnce && null != _timeZone) {
                    return _timeZone.ToUniversalTime(_reportTimestampLocal);
                }
                if (_endTimeUtc.Equals(DateTime.MinValue)) {
                    return DateTime.MinValue;
                }
                return _endTimeUtc.AddSeconds(1);
            }
        }
        public DateTime StartTimeLocal {
            get { return _startTimeLocal; }
        }
        public DateTime StartTimeUtc {
            get { return _startTimeUtc; }
        }
        public JsonObject JsonMacros {
            get {
                // Parsed lazily and cached. A parse failure leaves it null, so the parse is
                // retried on the next access.
                if (null == _jsonMacros && !string.IsNullOrEmpty(_jsonMacrosString)) {
                    _jsonMacros = new JsonObject();
                    try {
                        _jsonMacros.Parse(_jsonMacrosString, default(JsonObject.StringType), false);
                    }
                    catch (Exception) {
                        _jsonMacros = null;
                    }
                }
                return _jsonMacros;
            }
        }
        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }
        public override int DictionaryCapacity {
            get { return 47; }
        }
        [DataMember]
        public bool IsActive {
            // Inactive requests still report as active when the request job allows inactive
            // requests; IsActiveActual returns the stored flag.
            get {
                bool isActive = _isActive;
                if (!isActive) {
                    // The job singleton may be null, in which case the stored flag alone decides.
                    ReportFeederLightCustomReportRequestJob job = ReportFeederLightCustomReportRequestJob.Instance;
                    isActive = null != job && job.AllowInactiveRequests;
                }
                return isActive;
            }
            set { _isActive = value; }
        }
        /// <summary>
        /// Returns the id boxed as an object. The id constructor builds an instance that matches on
        /// this key.
        /// </summary>
        public object Key {
            get { return _id; }
        }
        #endregion
        #region Constructor(s) ..................................................
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ReportFeederLightCustomReportRequestBase() {
        }

        /// <summary>
        /// ID Constructor: For Dictionary lookups
        /// </summary>
        /// <param name="id"></param>
        public ReportFeederLightCustomReportRequestBase(long id) {
            // Only the id is set. The lists come from the field initializers and every other field
            // keeps its default, which is enough for key lookups.
            _id = id;
        }

        /// <summary>
        /// Object source Constructor
        /// </summary>
        /// <param name="data"></param>
        public ReportFeederLightCustomReportRequestBase(LightCustomReportRequest data) {
            _listObjectIds = new List<long>();
            _objectType = AvailableObjectType.Test;
            _listFilters = new List<ReportFeederLightCustomReportRequestFilter>();

            // Nullable record columns become their type's default when null. For example, a null
            // ApdexThresholdOverride becomes 0 and a null CheckpointDate becomes MinValue, which
            // Prepare then treats as having no previous run.
            _apdexThresholdOverride = data.ApdexThresholdOverride.GetValueOrDefault();
            CacheHours = data.CacheHours.GetValueOrDefault();
            _changeDate = data.ChangeDate;
            _checkpointDate = data.CheckpointDate.GetValueOrDefault();
            _dataViewDisplayTypeId = data.DataViewDisplayTypeId;
            _dateAggregationType = (AvailableDateAggregationType)data.DateAggregationTypeId;

            //...Determine test-id list from denormalized list specified in data record.
            _listObjectIds = ParseDenormalizedTestIds(data.DenormalizedTestIds);

            _divisionId = data.DivisionId.GetValueOrDefault();
            _filterDayOfWeekBitFlags = data.FilterDayOfWeekBitFlags.GetValueOrDefault();
            _filterHourOfDayBitFlags = data.FilterHourOfDayBitFlags.GetValueOrDefault();
            _id = data.Id;
            // A null interval id becomes enum value 0. An id that matches no listed member reaches
            // the default branches of the interval switches in Prepare and GetNextReportWindow.
            _intervalType = (AvailableLightCustomReportLookbackIntervalType)data.IntervalTypeId.GetValueOrDefault();
            // Only status 0 counts as active.
            _isActive = 0 == data.StatusTypeId;
            // Set through the property so the cached parsed macros are discarded.
            JsonMacrosString = data.JsonMacros;
            _lookbackIntervalMaxAmount = data.LookbackIntervalMaxAmount.GetValueOrDefault();
            // Assigned through the property, so the record's name is trimmed and truncated.
            Name = data.Name;
            _objectType = (AvailableObjectType)data.ObjectTypeId;
            RetentionDaysOverride = data.RetentionDaysOverride.GetValueOrDefault();
            _requestBitFlags = (AvailableLightCustomReportRequestFlagsBitWise)data.RequestBitFlags.GetValueOrDefault();
            _runOnceDateEnd = data.RunOnceDateEnd.GetValueOrDefault();
            // A null start becomes MinValue, which makes IsRunOnce false.
            _runOnceDateStart = data.RunOnceDateStart.GetValueOrDefault();
            _scheduleId = data.ScheduleId.GetValueOrDefault();
            _templateId = data.TemplateId;
            _testReportQueryFilterFlags = (AvailableTestReportQueryFilterFlags)data.TestReportQueryFilterFlags.GetValueOrDefault();
            // Stays null when the record has no zone. Prepare fills it from the zone it resolves.
            _timeZoneId = data.TimeZoneId;
            _topErrors = data.TopErrors.GetValueOrDefault();
            _trimTimingFieldIndex = data.TrimTimingFieldIndex;
            _trimTimingMax = data.TrimTimingMax.GetValueOrDefault();
            _trimTimingMin = data.TrimTimingMin.GetValueOrDefault();
            _parentReportRequestId = data.ParentReportRequestId.GetValueOrDefault();
            // A null delay keeps the priority-based delay.
            DelayMinutes = data.DelayMinutes;
        }
        /// <summary>
        /// CopyFrom-Object Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public ReportFeederLightCustomReportRequestBase(ReportFeederLightCustomReportRequestBase copyFrom) : this(copyFrom, false) {
        }

        /// <summary>
        /// CopyFrom-Object Constructor; with light-weight option.
        /// </summary>
        /// <param name="copyFrom"></param>
        /// <param name="copyLight"></param>
        public ReportFeederLightCustomReportRequestBase(ReportFeederLightCustomReportRequestBase copyFrom, bool copyLight)
            : base(copyFrom) {
            // Copies the persistent settings only. The priority, zone, start-of-week flag, parent
            // directory and window fields set by Prepare start at their defaults in the copy, so
            // Prepare has to run again before the window properties mean anything.
            _apdexThresholdOverride = copyFrom._apdexThresholdOverride;
            CacheHours = copyFrom.CacheHours;
            _changeDate = copyFrom._changeDate;
            _checkpointDate = copyFrom._checkpointDate;
            _dataViewDisplayTypeId = copyFrom._dataViewDisplayTypeId;
            _dateAggregationType = copyFrom._dateAggregationType;
            DelayMinutes = copyFrom.DelayMinutes;
            // A light copy shares the id list, the filter list and the endpoint list with the
            // source, so changes through either instance show in both. A full copy duplicates
            // them. The parsed macros object is always shared.
            if (!copyLight) {
                // The new instance's own empty list, created by the field initializer, receives
                // the ids.
                for (int i = 0; i < copyFrom._listObjectIds.Count; i++) {
                    _listObjectIds.Add(copyFrom._listObjectIds[i]);
                }
            }
            else {
                _listObjectIds = copyFrom._listObjectIds;
            }
            _partitionId = copyFrom._partitionId;
            _divisionId = copyFrom._divisionId;
            _filterDayOfWeekBitFlags = copyFrom._filterDayOfWeekBitFlags;
            _filterHourOfDayBitFlags = copyFrom._filterHourOfDayBitFlags;
            _id = copyFrom._id;
            _intervalType = copyFrom._intervalType;
            _isActive = copyFrom._isActive;
            _jsonMacrosString = copyFrom._jsonMacrosString;
            _jsonMacros = copyFrom._jsonMacros;
            _lookbackIntervalMaxAmount = copyFrom._lookbackIntervalMaxAmount;
            _name = copyFrom._name;
            _objectType = copyFrom._objectType;
            _parentReportRequestId = copyFrom._parentReportRequestId;
            _requestBitFlags = copyFrom._requestBitFlags;
            RetentionDaysOverride = copyFrom.RetentionDaysOverride;
            _runOnceDateEnd = copyFrom._runOnceDateEnd;
            _runOnceDateStart = copyFrom._runOnceDateStart;
            _scheduleId = copyFrom._scheduleId;
            _templateId = copyFrom._templateId;
            _testReportQueryFilterFlags = copyFrom._testReportQueryFilterFlags;
            _timeZoneId = copyFrom._timeZoneId;
            _topErrors = copyFrom._topErrors;
            _trimTimingFieldIndex = copyFrom._trimTimingFieldIndex;
            _trimTimingMax = copyFrom._trimTimingMax;
            _trimTimingMin = copyFrom._trimTimingMin;
            //...Clone-able/struct member(s) ...
            if (!copyLight) {
                // A full copy clones the filters, so changes to the copy's filters do not affect
                // the source.
                ObjectUtility.Clone(copyFrom._listFilters, out _listFilters);
                // A null endpoint list in the source stays null in a full copy.
                if (null != copyFrom.ListPushApiEndpointIds) {
                    ListPushApiEndpointIds = new List<int>(copyFrom.ListPushApiEndpointIds);
                }
            }
            else {
                ListPushApiEndpointIds = copyFrom.ListPushApiEndpointIds;
                _listFilters = copyFrom._listFilters;
            }
        }
        #endregion
        #region Class-Wide Method(s)=============================================
        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and the key under
        /// which Randomize draws the version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// Break delimited list of test-ids into list of longs.
        /// </summary>
        /// <param name="testIds"></param>
        /// <returns></returns>
        public static List<long> ParseDenormalizedTestIds(string testIds) {
            // Example: " 12|7| abc |12||" gives [12, 7]. Each part is trimmed, empty and
            // non-numeric parts are skipped, and a repeated id keeps only its first position. A
            // null string yields an empty list.
            List<long> listTestIds = new List<long>();
            // Remembers the ids already added, so the duplicate check does not have to scan the
            // list.
            Dictionary<long, bool> dictionaryTestIds = new Dictionary<long, bool>();
            string[] idValues = (testIds??string.Empty).Split(DenormalizedDelimeter);

            // First ID is not null, because string.Split returns at least one element.
            foreach (string idString in idValues) {
                string idStringTrimmed = idString.Trim();
                if (!string.IsNullOrEmpty(idStringTrimmed)) {
                    long testId;
                    bool mapped;
                    if (long.TryParse(idStringTrimmed, out testId) && !dictionaryTestIds.TryGetValue(testId, out mapped)) {
                        dictionaryTestIds.Add(testId, true);
                        listTestIds.Add(testId);
                    }
                }
            }
            return listTestIds;
        }
        #endregion
        #region Instance Method(s)===============================================
        #region Time Zone Conversion Method(s) ..................................
        /// <summary>
        /// Converts a local time to UTC. When the local time does not exist because of a
        /// daylight-saving jump, it moves the local time forward one hour and tries again, which
        /// also changes the caller's local value.
        /// </summary>
        private static void ConvertLocalToUniversalSafe(FeederTimeZone timeZone, ref DateTime dateTimeLocal, ref DateTime dateTimeUtc) {
            try {
                dateTimeUtc = timeZone.ToUniversalTime(dateTimeLocal);
            }
            catch (ArgumentException) {
                // Gracefully handle Daylight Saving Time adjustment for nonexistent hours (i.e. advancing 1AM to 2AM).
                dateTimeLocal = dateTimeLocal.AddHours(1);
                // Each retry adds one more hour. Exceptions other than ArgumentException propagate
                // to the caller.
                ConvertLocalToUniversalSafe(timeZone, ref dateTimeLocal, ref dateTimeUtc);
            }
        }
        #endregion
        /// <summary>
        /// Create copy of this instance.
        /// </summary>
        /// <returns>copy of instance of type object.</returns>
        public virtual object Clone() {
            // Makes a full copy, with copyLight false, so the lists are duplicated and the filters
            // cloned. The method is virtual, but this body constructs the base type.
            return new ReportFeederLightCustomReportRequestBase(this);
        }
        #region JSON Method(s) ..................................................
        /// <summary>
        /// Writes the persistent settings under the short keys. PartitionId, the priority and the
        /// window fields are not written, and endpoints are written only as ids under the id-list
        /// key.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder
                .AddEntry(JsonKeyApdexThresholdOverride, _apdexThresholdOverride)
                .AddEntry(JsonKeyCacheHours, CacheHours)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyCheckpointDate, _checkpointDate)
                .AddEntry(JsonKeyDataViewDisplayTypeId, _dataViewDisplayTypeId)
                .AddEntry(JsonKeyDateAggregationType, (long)_dateAggregationType)
                .AddEntry(JsonKeyDelayMinutes, DelayMinutes)
                .AddEntry(JsonKeyDivisionId, _divisionId)
                .AddEntry(JsonKeyFilterDayOfWeekBitFlags, _filterDayOfWeekBitFlags)
                .AddEntry(JsonKeyFilterHourOfDayBitFlags, _filterHourOfDayBitFlags)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIntervalType, (long)_intervalType)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyJsonMacrosString, _jsonMacrosString)
                .AddEntry(JsonKeyListPushApiEndpointIds, ListPushApiEndpointIds)
                .AddEntry(JsonKeyListFilters, _listFilters)
                .AddEntry(JsonKeyListObjectIds, _listObjectIds)
                .AddEntry(JsonKeyLookbackIntervalMaxAmount, _lookbackIntervalMaxAmount)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyObjectType, (long)_objectType)
                .AddEntry(JsonKeyParentReportRequestId, _parentReportRequestId)
                .AddEntry(JsonKeyRequestBitFlags, (long)_requestBitFlags)
                .AddEntry(JsonKeyRetentionDaysOverride, RetentionDaysOverride)
                .AddEntry(JsonKeyRunOnceDateEnd, _runOnceDateEnd)
                .AddEntry(JsonKeyRunOnceDateStart, _runOnceDateStart)
                .AddEntry(JsonKeyScheduleId, _scheduleId)
                .AddEntry(JsonKeyTemplateId, _templateId)
                .AddEntry(JsonKeyTestReportQueryFilterFlags, (int)_testReportQueryFilterFlags)
                .AddEntry(JsonKeyTimeZoneId, _timeZoneId)
                .AddEntry(JsonKeyTopErrors, _topErrors)
                .AddEntry(JsonKeyTrimTimingFieldIndex, _trimTimingFieldIndex)
                .AddEntry(JsonKeyTrimTimingMax, _trimTimingMax)
                .AddEntry(JsonKeyTrimTimingMin, _trimTimingMin);
        }
        /// <summary>
        /// Reads each key back into its field, replacing whatever values and lists were there
        /// before. The name is assigned directly, so it is not trimmed or truncated the way the
        /// Name setter does.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _apdexThresholdOverride = deserializer.GetFloat(JsonKeyApdexThresholdOverride, 0);
            CacheHours = deserializer.GetInt(JsonKeyCacheHours, 0);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
            _checkpointDate = deserializer.GetDateTime(JsonKeyCheckpointDate);
            _dataViewDisplayTypeId = deserializer.GetByteNullable(JsonKeyDataViewDisplayTypeId);
            _dateAggregationType = (AvailableDateAggregationType)deserializer.GetByte(JsonKeyDateAggregationType);
            DelayMinutes = deserializer.GetShortNullable(JsonKeyDelayMinutes);
            _divisionId = deserializer.GetInt(JsonKeyDivisionId);
            _filterDayOfWeekBitFlags = deserializer.GetByte(JsonKeyFilterDayOfWeekBitFlags);
            _filterHourOfDayBitFlags = deserializer.GetInt(JsonKeyFilterHourOfDayBitFlags);
            _id = deserializer.GetLong(JsonKeyId);
            _intervalType = (AvailableLightCustomReportLookbackIntervalType)deserializer.GetByte(JsonKeyIntervalType);
            _isActive = deserializer.GetBool(JsonKeyIsActive);
            // Set through the property, so a macros object parsed from the earlier string is
            // dropped.
            JsonMacrosString = deserializer.GetString(JsonKeyJsonMacrosString);
            List<int> pushApiEndpointIds;
            deserializer.GetList<int>(JsonKeyListPushApiEndpointIds, out pushApiEndpointIds, null, true);
            ListPushApiEndpointIds = pushApiEndpointIds;
            // These two lists are replaced by whatever the deserializer returns, which may differ
            // from the constructor's empty lists.
            deserializer.GetListWithObjects(JsonKeyListFilters, out _listFilters);
            deserializer.GetList(JsonKeyListObjectIds, out _listObjectIds);
            _lookbackIntervalMaxAmount = deserializer.GetInt(JsonKeyLookbackIntervalMaxAmount);
            _name = deserializer.GetString(JsonKeyName);
            _objectType = (AvailableObjectType)deserializer.GetByte(JsonKeyObjectType);
            _parentReportRequestId = deserializer.GetLong(JsonKeyParentReportRequestId);
            _requestBitFlags = (AvailableLightCustomReportRequestFlagsBitWise)deserializer.GetInt(JsonKeyRequestBitFlags);
            RetentionDaysOverride = deserializer.GetShort(JsonKeyRetentionDaysOverride);
            _runOnceDateEnd = deserializer.GetDateTime(JsonKeyRunOnceDateEnd);
            _runOnceDateStart = deserializer.GetDateTime(JsonKeyRunOnceDateStart);
            _scheduleId = deserializer.GetInt(JsonKeyScheduleId);
            _templateId = deserializer.GetLong(JsonKeyTemplateId);
            _testReportQueryFilterFlags = (AvailableTestReportQueryFilterFlags)deserializer.GetInt(JsonKeyTestReportQueryFilterFlags);
            _timeZoneId = deserializer.GetByteNullable(JsonKeyTimeZoneId);
            _topErrors = deserializer.GetByte(JsonKeyTopErrors);
            _trimTimingFieldIndex = deserializer.GetShortNullable(JsonKeyTrimTimingFieldIndex);
            _trimTimingMax = deserializer.GetInt(JsonKeyTrimTimingMax);
            _trimTimingMin = deserializer.GetInt(JsonKeyTrimTimingMin);

            // Older JSON stored whole endpoint objects under a separate key. When no ids were
            // read, the ids are taken from those objects.
            if (0 == CountEndpoints) {
                List<FeederPushApiEndpoint> endpoints;
                deserializer.GetListWithObjects(JsonKeyListEndpoints, out endpoints, null, null, true);
                if (null != endpoints && 0 < endpoints.Count) {
                    ListPushApiEndpointIds = endpoints.Select(item => item.Id).ToList();
                }
            }
        }
        #endregion
        #region Binary Method(s) ................................................
        /// <summary>
        /// Versions above 5 are written as BSON through the JSON mapping. Versions 5 and below use
        /// a fixed field order that must match Read exactly, with each later version appending its
        /// fields.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            // Must come first, because Read calls base.Read before it looks at Version to choose
            // between the BSON and fixed layouts.
            base.Write(writer);
            byte version = Version;
            if (5 < version) {
                JsonObject.WriteBson(this, writer, true, 4);
                // The BSON path returns here without an end-of-record marker. Read returns early
                // in the same way, so both sides agree.
                return;
            }
            else {
                // Fixed layout for versions 5 and below. Fields added later are not part of it:
                // the parent request id, test filter flags, retention override, endpoints, macros,
                // cache hours, delay and data-view display type.
                writer.Write(_id);
                writer.Write(_divisionId);
                writer.Write(_templateId);
                BinaryFileUtility.WriteVarString1(writer, _name);
                writer.Write(_isActive);
                // The count is stored in one byte, so with more than 255 ids the cast wraps around
                // and only part of the list is written.
                byte count = CountObjectIds;
                writer.Write(count);
                for (byte pos = 0; pos < count; pos++) {
                    writer.Write(_listObjectIds[pos]);
                }
                // The interval and aggregation types are stored as single bytes and the request
                // flags as a four-byte int. Read casts them back from the same sizes.
                writer.Write((byte) _intervalType);
                writer.Write((byte) _dateAggregationType);
                writer.Write(_scheduleId);
                writer.Write((int) _requestBitFlags);
                BinaryFileUtility.WriteDateTime(writer, _runOnceDateStart);
                BinaryFileUtility.WriteDateTime(writer, _runOnceDateEnd);
                writer.Write(_lookbackIntervalMaxAmount);
                writer.Write(_trimTimingMax);
                writer.Write(_trimTimingMin);
                BinaryFileUtility.WriteNullable(writer, _trimTimingFieldIndex);
                writer.Write(_filterDayOfWeekBitFlags);
                writer.Write(_filterHourOfDayBitFlags);
                writer.Write(_apdexThresholdOverride);
                BinaryFileUtility.WriteDateTime(writer, _checkpointDate);
                BinaryFileUtility.WriteDateTime(writer, _changeDate);
                // Each newer version appends after the fields of the older ones: version 2 adds
                // the top-errors count, 3 the filters, 4 the object type and 5 the time zone id.
                if (1 < version) {
                    writer.Write(_topErrors);
                    if (2 < version) {
                        BinaryFileUtility.WriteCollection1(writer, _listFilters);
                    }
                    if (3 < version) {
                        writer.Write((byte)_objectType);
                    }
                    if (4 < version) {
                        BinaryFileUtility.WriteNullable(writer, _timeZoneId);
                    }
                }
            }
            // Reached only by the fixed layout, so only those records end with the marker.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            byte version = Version;
            // Must stay the mirror of Write: the version read by base.Read selects BSON or the
            // fixed layout.
            if (5 < version) {
                // BSON carries every JSON-mapped field, so the resets of the fixed layout below do
                // not run for these versions.
                JsonObject.ReadBson(this, reader, true);
                return;
            }
            else {
                _id = reader.ReadInt64();
                _divisionId = reader.ReadInt32();
                _templateId = reader.ReadInt64();
                BinaryFileUtility.ReadVarString1(reader, ref _name);
                _isActive = reader.ReadBoolean();
                // Empties the existing list in place, so a light copy that shares it sees the ids
                // change too.
                _listObjectIds.Clear();
                // This count prefix is a byte, as written by Write, so at most 255 ids are read.
                byte count = reader.ReadByte();
                for (byte pos = 0; pos < count; pos++) {
                    _listObjectIds.Add(reader.ReadInt64());
                }
                _intervalType = (AvailableLightCustomReportLookbackIntervalType)reader.ReadByte();
                _dateAggregationType = (AvailableDateAggregationType)reader.ReadByte();
                _scheduleId = reader.ReadInt32();
                _requestBitFlags = (AvailableLightCustomReportRequestFlagsBitWise) reader.ReadInt32();
                BinaryFileUtility.ReadDateTime(reader, ref _runOnceDateStart);
                BinaryFileUtility.ReadDateTime(reader, ref _runOnceDateEnd);
                _lookbackIntervalMaxAmount = reader.ReadInt32();
                _trimTimingMax = reader.ReadInt32();
                _trimTimingMin = reader.ReadInt32();
                BinaryFileUtility.ReadNullable(reader, out _trimTimingFieldIndex);
                _filterDayOfWeekBitFlags = reader.ReadByte();
                _filterHourOfDayBitFlags = reader.ReadInt32();
                _apdexThresholdOverride = reader.ReadSingle();
                BinaryFileUtility.ReadDateTime(reader, ref _checkpointDate);
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
                // Fields missing from older layouts are reset to defaults first, so values from an
                // earlier use of the instance do not survive the read.
                _topErrors = 0;
                ListPushApiEndpointIds = null;
                // Also empties in place, so a filter list shared with a light copy is emptied for
                // both instances.
                _listFilters.Clear();
                _objectType = AvailableObjectType.Test;
                _timeZoneId = null;
                _parentReportRequestId = 0;
                _testReportQueryFilterFlags = AvailableTestReportQueryFilterFlags.None;
                RetentionDaysOverride = 0;
                if (1 < version) {
                    _topErrors = reader.ReadByte();
                    if (2 < version) {
                        BinaryFileUtility.ReadList1(reader, ref _listFilters);
                    }
                    if (3 < version) {
                        _objectType = (AvailableObjectType) reader.ReadByte();
                    }
                    if (4 < version) {
                        BinaryFileUtility.ReadNullable(reader, out _timeZoneId);
                    }
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion
        /// <summary>
        /// Builds an HTML key-value table of the stored settings for the monitor page. Unset or
        /// zero values show as a non-breaking space. Division, template, zone, parent request and
        /// endpoint ids go through GetMonitorAnchor with the job that owns them.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord("ID", _id);
            writer.TableKeyValueRecord("Division-ID",
                MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _divisionId));
            writer.TableKeyValueRecord("Template-ID",
                MonitorQuerySingleton.GetMonitorAnchor(ReportFeederLightCustomReportTemplateJob.Instance, _templateId));
            writer.TableKeyValueRecord("Name", _name);
            writer.TableKeyValueRecord("Is-Active?", _isActive);
            writer.TableKeyValueRecord("Interval-Type", _intervalType);
            writer.TableKeyValueRecord("Data-View-Diplsay-Type-ID", _dataViewDisplayTypeId.HasValue? _dataViewDisplayTypeId.Value.ToString() : "&nbsp;");
            writer.TableKeyValueRecord("Date-Aggregation-Type", _dateAggregationType);
            writer.TableKeyValueRecord("Schedule-ID", (0 < _scheduleId) ? _scheduleId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            int count = CountObjectIds;
            // The id row is written by hand, one id per line, and labelled with the object type
            // and count, e.g. "Test-IDs (3)".
            writer.Tr().Td(string.Format(CultureInfo.InvariantCulture, "{0}-IDs ({1})", _objectType, count)).Td();
            for (int pos = 0; pos < count; pos++) {
                if (0 < pos) {
                    writer.Br();
                }
                writer.Append(_listObjectIds[pos].ToString(CultureInfo.InvariantCulture));
            }
            writer.TdEnd().TrEnd();
            writer.TableKeyValueRecord("Request-Bit-Flags",
                EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportRequestFlags>((long) _requestBitFlags));
            writer.TableKeyValueRecord("Run-Once-Date-Start (UTC)",
                _runOnceDateStart.Equals(DateTime.MinValue)
                    ? "&nbsp;"
                    : DateTimeUtility.GetString(_runOnceDateStart));
            writer.TableKeyValueRecord("Run-Once-Date-End (UTC)",
                _runOnceDateEnd.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_runOnceDateEnd));
            writer.TableKeyValueRecord("Lookback-Interval-Max-Amount",
                (0 < _lookbackIntervalMaxAmount)
                    ? _lookbackIntervalMaxAmount.ToString(CultureInfo.InvariantCulture)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Test-Report-Query-Filter-Flags",
                EnumerationUtility.GetBitFlagsString<AvailableTestReportQueryFilterFlags>((long)_testReportQueryFilterFlags, false, true));
            writer.TableKeyValueRecord("Trim-Timing-Max",
                (0 < _trimTimingMax)
                    ? _trimTimingMax.ToString(CultureInfo.InvariantCulture)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Trim-Timing-Min",
                (0 < _trimTimingMin)
                    ? _trimTimingMin.ToString(CultureInfo.InvariantCulture)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Trim-Timing-Field-Index", _trimTimingFieldIndex.HasValue ? _trimTimingFieldIndex.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            writer.TableKeyValueRecord("Filter-Day-of-Week-Bit-Flags",
                (0 < _filterDayOfWeekBitFlags)
                    ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _filterDayOfWeekBitFlags)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Filter-Hour-of-Day-Bit-Flags",
                (0 < _filterHourOfDayBitFlags)
                    ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _filterHourOfDayBitFlags)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Apdex-Threshold-Override",
                (0 < _apdexThresholdOverride)
                    ? string.Format(CultureInfo.InvariantCulture, "{0:f2}", _apdexThresholdOverride)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Top-Errors",
                (0 < _topErrors)? _topErrors.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            // The checkpoint and change dates are printed even when they are MinValue, unlike the
            // run-once dates above.
            writer.TableKeyValueRecord("Checkpoint-Date (UTC)",
                DateTimeUtility.GetString(_checkpointDate));
            writer.TableKeyValueRecord("Change-Date (UTC)",
                DateTimeUtility.GetString(_changeDate));
            writer.TableKeyValueRecord("Time-Zone-ID", 
                _timeZoneId.HasValue? MonitorQuerySingleton.GetMonitorAnchor(FeederTimeZoneJob.Instance, _timeZoneId.Value) : "&nbsp;");
            // From here on, rows appear only when their value is set.
            if (0 < _parentReportRequestId) {
                writer.TableKeyValueRecord("Parent-Request-Report-ID",
                    MonitorQuerySingleton.GetMonitorAnchor(ReportFeederLightCustomReportRequestJob.Instance, _parentReportRequestId));
            }
            if (0 < RetentionDaysOverride) {
                writer.TableKeyValueRecord("Retention-Days-Override", RetentionDaysOverride);
            }
            if (!string.IsNullOrEmpty(_jsonMacrosString)) {
                // Reading JsonMacros parses and caches the string. When the parse fails, the error
                // note is appended.
                writer.TableKeyValueRecord("Json-Macros", _jsonMacrosString + ((null == JsonMacros) ? "<br/>Error: Json cannot be parsed!" : string.Empty));
            }
            if (0 < CacheHours) {
                writer.TableKeyValueRecord("Cache-Hours", CacheHours);
            }
            // A null DelayMinutes makes the comparison false, so the row is shown only when a
            // delay is set.
            if (0 <= DelayMinutes) {
                writer.TableKeyValueRecord("Delay-Minutes", DelayMinutes);
            }
            count = CountFilters;
            if (0 < count) {
                writer.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Filters ({0})", count),
                    MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters));
            }
            // Each endpoint id goes through GetMonitorAnchor, and the results are joined with line
            // breaks.
            count = CountEndpoints;
            if (0 < count) {
                writer.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Endpoints ({0})", count),
                    string.Join(HtmlUtility.Br(),
                        ListPushApiEndpointIds.Select(id => MonitorQuerySingleton.GetMonitorAnchor(FeederPushApiEndpointJob.Instance, id))));
            }
            return writer.ToString();
        }
        #endregion
        #region Equatable<ReportFeederLightCustomReportRequestBase> Method(s) ...
        /// <summary>
        /// Comparison.
        /// </summary>
        /// <param name="other">object to compare against.</param>
        /// <returns>TRUE equal, FALSE not equal.</returns>
        public bool Equals(ReportFeederLightCustomReportRequestBase other) {
            // Lists are first compared by count. Their contents are compared in order only when
            // both counts match and are greater than zero, so two empty lists or a null and an
            // empty endpoint list count as equal.
            bool equal = base.Equals(other)
                && _id.Equals(other._id)
                && _divisionId.Equals(other._divisionId)
                && _templateId.Equals(other._templateId)
                && string.Equals(_name, other._name)
                && _isActive.Equals(other._isActive)
                && CountEndpoints.Equals(other.CountEndpoints)
                && CountFilters.Equals(other.CountFilters)
                && CountObjectIds.Equals(other.CountObjectIds)
                && _intervalType.Equals(other._intervalType)
                && ObjectUtility.Equals(_dataViewDisplayTypeId, other._dataViewDisplayTypeId)
                && _dateAggregationType.Equals(other._dateAggregationType)
                && _scheduleId.Equals(other._scheduleId)

                && _requestBitFlags.Equals(other._requestBitFlags)
                && _runOnceDateStart.Equals(other._runOnceDateStart)
                && _runOnceDateEnd.Equals(other._runOnceDateEnd)
                && _lookbackIntervalMaxAmount.Equals(other._lookbackIntervalMaxAmount)
                && _testReportQueryFilterFlags.Equals(other._testReportQueryFilterFlags)
                && _trimTimingMin.Equals(other._trimTimingMin)
                && _trimTimingMax.Equals(other._trimTimingMax)
                && ((!_trimTimingFieldIndex.HasValue && !other._trimTimingFieldIndex.HasValue) ||
                  (_trimTimingFieldIndex.HasValue && other._trimTimingFieldIndex.HasValue && _trimTimingFieldIndex.GetValueOrDefault().Equals(other._trimTimingFieldIndex.GetValueOrDefault())))

                && _filterDayOfWeekBitFlags.Equals(other._filterDayOfWeekBitFlags)
                && _filterHourOfDayBitFlags.Equals(other._filterHourOfDayBitFlags)
                && _apdexThresholdOverride.Equals(other._apdexThresholdOverride)
                && _topErrors.Equals(other._topErrors)
                && _checkpointDate.Equals(other._checkpointDate)
                && _changeDate.Equals(other._changeDate)
                && _objectType.Equals(other._objectType)
                && ((_timeZoneId.HasValue && other._timeZoneId.HasValue && _timeZoneId.Value.Equals(other._timeZoneId.Value)) || (!_timeZoneId.HasValue && !other._timeZoneId.HasValue))
                && _parentReportRequestId.Equals(other._parentReportRequestId)
                && RetentionDaysOverride.Equals(other.RetentionDaysOverride)
                && string.Equals(_jsonMacrosString, other._jsonMacrosString)
                && DelayMinutes.Equals(other.DelayMinutes);

            // PartitionId, the priority and the window fields set by Prepare play no part, so two
            // requests differ only if their stored settings do.
            int count = CountObjectIds;
            if (equal && 0 < count) {
                equal = _listObjectIds.SequenceEqual(other._listObjectIds);
            }

            count = CountFilters;
            if (equal && 0 < count) {
                equal = _listFilters.SequenceEqual(other._listFilters);
            }

            // The count comparison above ensures that a positive count here means both endpoint
            // lists are non-null, so SequenceEqual gets two real lists.
            count = CountEndpoints;
            if (equal && 0 < count) {
                equal = ListPushApiEndpointIds.SequenceEqual(other.ListPushApiEndpointIds);
            }
            return equal;
        }
        /// <summary>
        /// Getter/Setter  : Randomize object against parameters defined.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // The version drawn first decides which later fields are randomized. Fields added in a
            // later version are reset beforehand, so they stay at their defaults for older
            // versions.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Fields present since version 1 are drawn first, whatever version was drawn.
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _templateId = RandomizeUtility.RandomLong(parameters, RandomizeTemplateId);
            // Goes through the Name property, so a drawn name is trimmed and truncated.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            // Refilled in place, which also changes any light copy that shares the list.
            _listObjectIds.Clear();
            // The count and the position are both bytes. The drawn count sets how many random ids
            // are appended.
            for (byte countObjectIds = RandomizeUtility.RandomByte(parameters, RandomizeCountTestIds), pos = 0; pos < countObjectIds; pos++) {
                _listObjectIds.Add(RandomizeUtility.RandomLong(parameters, RandomizeObjectId));
            }
            _intervalType = (AvailableLightCustomReportLookbackIntervalType)RandomizeUtility.RandomByte(parameters, RandomizeIntervalType);
            _dateAggregationType = (AvailableDateAggregationType)RandomizeUtility.RandomByte(parameters, RandomizeDateAggregationType);
            _scheduleId = RandomizeUtility.RandomInt(parameters, RandomizeScheduleId);
            _requestBitFlags = (AvailableLightCustomReportRequestFlagsBitWise)RandomizeUtility.RandomInt(parameters, RandomizeRequestBitFlags);
            // Fields that depend on a choice below are reset first, so no value from an earlier
            // call survives.
            _testReportQueryFilterFlags = AvailableTestReportQueryFilterFlags.None;
            _runOnceDateEnd = DateTime.MinValue;
            _runOnceDateStart = DateTime.MinValue;
            _lookbackIntervalMaxAmount = 0;
            RetentionDaysOverride = 0;
            // The request either gets run-once dates or a lookback amount, never both, which keeps
            // IsRunOnce consistent with the lookback.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRunOnceDates)) {
                _runOnceDateStart = RandomizeUtility.RandomDateTime(parameters, RandomizeRunOnceDateStart);
                _runOnceDateEnd = RandomizeUtility.RandomDateTime(parameters, RandomizeRunOnceDateEnd);
            }
            else {
                _lookbackIntervalMaxAmount = RandomizeUtility.RandomInt(parameters, RandomizeLookbackIntervalMaxAmount);
            }
            // Reset so that a request drawn without timing values has zero bounds and no field
            // index.
            _trimTimingMin = 0;
            _trimTimingMax = 0;
            _trimTimingFieldIndex = null;
            // The field index is drawn only when timing values are.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTrimTimingValues)) {
                _trimTimingMin = RandomizeUtility.RandomInt(parameters, RandomizeTrimTimingMin);
                _trimTimingMax = RandomizeUtility.RandomInt(parameters, RandomizeTrimTimingMax);
                // Keeps min and max in a valid range after drawing them independently.
                MathUtility.VerifyRange(ref _trimTimingMin, ref _trimTimingMax);
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTrimTimingFieldIndex)) {
                    _trimTimingFieldIndex = RandomizeUtility.RandomShort(parameters, RandomizeTrimTimingFieldIndex);
                }
            }
            _filterDayOfWeekBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeFilterDayOfWeekBitFlags);
            _filterHourOfDayBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeFilterHourOfDayBitFlags);
            _apdexThresholdOverride = RandomizeUtility.RandomFloat(parameters, RandomizeApdexThresholdOverride);
            _checkpointDate = RandomizeUtility.RandomDateTime(parameters, RandomizeCheckpointDate);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

            // The version drawn at the start selects how far the nested checks below reach.
            byte version = Version;
            // Every field that was added after version 1 is reset before the version checks, so
            // fields newer than the drawn version keep their defaults.
            CacheHours = 0;
            _dataViewDisplayTypeId = null;
            _topErrors = 0;
            ListPushApiEndpointIds = null;
            _listFilters.Clear();
            _objectType = AvailableObjectType.Test;
            _timeZoneId = null;
            _parentReportRequestId = 0;
            JsonMacrosString = null;
            DelayMinutes = null;
            // Each deeper level needs a higher version, so a drawn version randomizes only the
            // fields added up to that version. Version 6 adds none.
            if (1 < version) {
                _topErrors = RandomizeUtility.RandomByte(parameters, RandomizeTopErrors);
                if (2 < version) {
                    // Math.Max raises the drawn count to at least 2. For example, a draw of 0 or 1
                    // still gives 2 filters, and a draw of 3 gives 3.
                    RandomizeUtility.RandomizeList(ref _listFilters,
                        Math.Max(2, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountFilters)));
                    if (3 < version) {
                        _objectType = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
                        if (4 < version) {
                            int timeZoneId = RandomizeUtility.RandomInt(parameters, RandomizeTimeZoneId);
                            // A drawn -1 stands for "no time zone", leaving the id null.
                            if (0 <= timeZoneId) {
                                _timeZoneId = (byte)timeZoneId;
                            }
                            if (6 < version) {
                                // Endpoints appear from version 7 on. A zero draw leaves the list
                                // null.
                                int countEndpoints = RandomizeUtility.RandomByte(parameters, RandomizeCountEndpoints);
                                if (countEndpoints > 0) {
                                    ListPushApiEndpointIds = Enumerable.Range(0, countEndpoints)
                                        .Select(_ => RandomizeUtility.RandomInt(parameters, RandomizePushApiEndpointId)).ToList();
                                }
                                if (7 < version) {
                                    _parentReportRequestId = RandomizeUtility.RandomLong(parameters, RandomizeParentReportRequestId);
                                    if (8 < version) {
                                        _testReportQueryFilterFlags =
                                            (AvailableTestReportQueryFilterFlags)
                                                RandomizeUtility.RandomInt(parameters, RandomizeTestReportQueryFilterFlag);
                                        if (9 < version) {
                                            RetentionDaysOverride = RandomizeUtility.RandomShort(parameters, RandomizeRetentionDaysOverride);
                                            if (10 < version) {
                                                int countMacros = RandomizeUtility.RandomInt(parameters, RandomizeJsonMacrosCount);
                                                if (0 < countMacros) {
                                                    Dictionary<string, JsonObject> macros = new Dictionary<string, JsonObject>(countMacros);
                                                    for (int pos = 0; pos < countMacros; pos++) {
                                                        // Keys are assigned by indexer, so a key drawn twice
                                                        // overwrites the earlier value and the macros can
                                                        // hold fewer entries than countMacros.
                                                        macros[RandomizeUtility.RandomString(parameters, RandomizeJsonMacrosKey)] =
                                                            new JsonObject(RandomizeUtility.RandomString(parameters, RandomizeJsonMacrosValue));
                                                    }
                                                    // Stored as JSON text through the property, which
                                                    // drops any cached parse.
                                                    JsonMacrosString = new JsonObject(macros).ToString();
                                                }
                                                if (11 < version) {
                                                    // The data-view display type id is drawn only from
                                                    // version 12 on, and only when its boolean draw
                                                    // succeeds.
                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDataViewDisplayTypeId)) {
                                                        _dataViewDisplayTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDataViewDisplayTypeId);
                                                    }
                                                    if (12 < version) {
                                                        // Cache hours are drawn only for versions above 12.
                                                        CacheHours = RandomizeUtility.RandomInt(parameters, RandomizeCacheHours);
                                                        // With the current version fixed at 12, the nested
                                                        // checks for versions above 12 and 13 are never
                                                        // reached through the version parameter.
                                                        if (13 < version && RandomizeUtility.RandomBoolean(parameters, RandomizeHasDelayMinutes)) {
                                                            DelayMinutes = RandomizeUtility.RandomShort(parameters, RandomizeDelayMinutes);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always indicates that failed occurred since it does not apply in this case (must call base class properly as needed)...
        /// </summary>
        protected virtual bool Validate() {
            return false;
        }

        /// <summary>
        /// Works out the next reporting window and fills the start/end times (local and UTC),
        /// report timestamp and priority; returns true when a window was acquired. The priority
        /// must be set first because the delay, the hourly branch and the report timestamp all
        /// depend on it. When doValidate is true, the result is whatever Validate returns, and the
        /// base Validate always returns false.
        /// </summary>
        public bool Prepare(DateTime utcNow, FeederTimeZone timeZone, int partitionId, string dirParent, bool isStartOfWeekMonday,
            bool doValidate = true) {
            _processingTimestampUtc = utcNow;
            // A null zone falls back to the default zone, so the rest of Prepare always has a
            // zone.
            _timeZone = timeZone ?? FeederTimeZone.DefaultTimeZone;
            if (!_timeZoneId.HasValue) {
                // A request without its own zone id takes the resolved zone's id, which later
                // writes then store. An id that is already set is kept.
                _timeZoneId = _timeZone.Id;
            }
            _partitionId = partitionId;
            _dirParent = dirParent;
            _isStartOfWeekMonday = isStartOfWeekMonday;

            // Must run before ApplyDelayToCurrentTimestamp, which falls back to a priority-based
            // delay when DelayMinutes is not set.
            UpdateReportFileTimeInterval(utcNow); // determine report priority

            // The result of the whole method. The run-once branch or the window loop decides it.
            bool aquired = false;
            // A MinValue checkpoint means there is no previous run, so every "new window since the
            // checkpoint" test below is skipped.
            bool isFirstRunInLongTime = _checkpointDate.Equals(DateTime.MinValue);
            // GetNextReportWindow sets this to true when the checkpoint is too far behind and the
            // window jumps to the delayed current time. Only the unvalidated path reads it.
            bool isFirstRunForCurrWindow = false;

            // determine checkpoint interval window...
            DateTime prevCheckpointDate;
            // The delayed "now" is still in UTC even though the variable name says local; it is
            // passed to GetNextReportWindow as the UTC upper bound.
            DateTime localNowDelayed = ApplyDelayToCurrentTimestamp(utcNow);
            // Local form of the delayed time. The Weekly branch and ValidateNewCheckpointByDay use
            // it to keep a window from passing the current local day.
            DateTime localNow = _timeZone.ToLocalTime(localNowDelayed);

            // Run-once requests ignore the checkpoint and use the current time as their window.
            DateTime utcProcessingWindow = IsRunOnce
                ? utcNow
                : GetNextReportWindow(localNowDelayed, _checkpointDate, _timeZone, ref isFirstRunForCurrWindow);

            // The calendar branches take their day, week, month and quarter from this local time.
            DateTime localProcessingWindow = _timeZone.ToLocalTime(utcProcessingWindow);

            // Tweak checkpoint and curr time based on processing timezone
            prevCheckpointDate = isFirstRunInLongTime ? DateTime.MinValue : _timeZone.ToLocalTime(_checkpointDate);

            DateTime tempDateTime;
            // Stays MinValue on a first run, so any UTC window end compares greater than it.
            DateTime prevCheckpointUtc = DateTime.MinValue;

            // Run-once requests skip the window loop entirely and are decided in one pass.
            if (IsRunOnce) {
                // A run-once request produces a report only once: when no checkpoint exists and
                // both of its dates have already passed the delayed current time.
                if (isFirstRunInLongTime && _runOnceDateStart < localNowDelayed && _runOnceDateEnd <= localNowDelayed) {
                    // Below High priority the timestamp is truncated to the local day; at High
                    // priority it keeps the hour.
                    if (_reportPriority != AvailableReportPriority.High) {
                        _reportTimestampLocal = localProcessingWindow.Date;
                    } else {
                        _reportTimestampLocal = localProcessingWindow.Date.AddHours(localProcessingWindow.Hour);
                    }
                    // The run-once dates are used as UTC bounds exactly as stored, without the
                    // one-second trim or the midnight rounding applied to looped windows.
                    _startTimeUtc = _runOnceDateStart;
                    _startTimeLocal = _timeZone.ToLocalTime(_startTimeUtc);
                    _endTimeUtc = _runOnceDateEnd;
                    _endTimeLocal = _timeZone.ToLocalTime(_endTimeUtc);
                    // Called whatever doValidate says, so a run-once request is acquired only when
                    // Validate returns true.
                    aquired = Validate();
                }
            } else {
                // The loop moves forward one window at a time from the checkpoint. It stops when a
                // window is acquired or when the window reaches the delayed current time, so
                // missed windows are caught up one call at a time.
                while (true) {
                    // Initialize function specific variables
                    _endTimeUtc = DateTime.MinValue;
                    // Reset on each pass, so the check after the switch can tell which branch
                    // produced a UTC end.
                    _startTimeLocal = DateTime.MinValue;
                    switch (_intervalType) {
                        case AvailableLightCustomReportLookbackIntervalType.Hourly: // Hourly file
                            // Priority comes from the lookback. Lookbacks of 24 hours or less are
                            // High and step through UTC hours; longer ones are Low or Medium and
                            // produce one window per local day.
                            switch(_reportPriority)
                            {
                                // UTC start/end sweeping operation method
                                case AvailableReportPriority.Low:
                                case AvailableReportPriority.Medium:
                                        // The report is dated by the local day of the window.
                                        _reportTimestampLocal = localProcessingWindow.Date;
                                        // Low and Medium hourly reports run at most once per local
                                        // day and end at local midnight. The start is that
                                        // midnight minus the number of lookback hours.
                                        if (isFirstRunInLongTime || ValidateNewCheckpointByDay(prevCheckpointDate, localNow, utcProcessingWindow)) 
                                        {
                                            // Example: with a lookback of 48 and a processing
                                            // window on March 10 at 09:00 local, the end is March
                                            // 10 at 00:00 and the start March 8 at 00:00.
                                            // AdjustLocalDates later trims the end to March 9 at
                                            // 23:59:59.
                                            aquired = true;
                                            _endTimeLocal = _reportTimestampLocal;
                                            _startTimeLocal = _endTimeLocal.AddHours(-_lookbackIntervalMaxAmount);
                                        }
                                        break;
                                // non-UTC-File-Based start/end sweeping method
                                case AvailableReportPriority.High:
                                    {
                                        // Compensate for time-zone that is partial hour offset off UTC, because reporting files are created on hour boundaries for UTC.
                                        int utcOffsetAdjustMinutes = 0;
                                        if (_timeZone.IsUtcHourOffsetPartialHour) {
                                            // Example: in a +5:30 zone, 10:47 UTC is 16:17 local,
                                            // so the adjustment is 30 minutes. Truncating 10:17
                                            // gives 10:00, plus 30 gives 10:30 UTC, which is
                                            // exactly 16:00 local.
                                            utcOffsetAdjustMinutes = utcProcessingWindow.Minute - localProcessingWindow.Minute;
                                            // The minute difference wraps below zero when the
                                            // local minute is larger than the UTC minute, so 60 is
                                            // added to bring it back into 0..59.
                                            if (0 > utcOffsetAdjustMinutes) {
                                                utcOffsetAdjustMinutes += 60;
                                            }
                                            if (!isFirstRunInLongTime) {
                                                tempDateTime = DateTimeUtility.TruncateToHour(_checkpointDate.AddMinutes(-utcOffsetAdjustMinutes));
                                                prevCheckpointUtc = tempDateTime.AddMinutes(utcOffsetAdjustMinutes);
                                            }
                                            tempDateTime = DateTimeUtility.TruncateToHour(utcProcessingWindow.AddMinutes(-utcOffsetAdjustMinutes));
                                            _endTimeUtc = tempDateTime.AddMinutes(utcOffsetAdjustMinutes);
                                        } else {
                                            if (!isFirstRunInLongTime) {
                                                // Whole-hour zones share hour boundaries with UTC,
                                                // so plain truncation gives the local hour start.
                                                prevCheckpointUtc = DateTimeUtility.TruncateToHour(_checkpointDate);
                                            }
                                            _endTimeUtc = DateTimeUtility.TruncateToHour(utcProcessingWindow);
                                        }
                                        // A new hourly window is acquired only when its truncated
                                        // end moves past the truncated checkpoint.
                                        aquired = isFirstRunInLongTime || (_endTimeUtc > prevCheckpointUtc);
                                        if (aquired) {
                                            // Example: a UTC end of 14:00 with a lookback of 6
                                            // starts at 08:00 UTC.
                                            _startTimeUtc = _endTimeUtc.AddHours(-_lookbackIntervalMaxAmount);
                                            _reportTimestampLocal = _timeZone.ToLocalTime(_endTimeUtc);
                                        } else {
                                            // cleanup our mess
                                            _endTimeUtc = DateTime.MinValue;
                                        }
                                        break;
                                    }
                            }
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.Interval5Minutes:
                        case AvailableLightCustomReportLookbackIntervalType.Interval10Minutes:
                        case AvailableLightCustomReportLookbackIntervalType.Interval30Minutes:
                                // 5, 10 or 30 minutes for these three types.
                                int minutesPerInterval = GetMinutesFromIntervalType();
                                long ticks = utcProcessingWindow.Ticks;
                                // Floors the UTC window to the interval boundary. Example: 10:47
                                // with a 10-minute interval gives 10:40.
                                _endTimeUtc = new DateTime(ticks - (ticks % (TimeSpan.TicksPerMinute * minutesPerInterval)), utcProcessingWindow.Kind);
                                ticks = _checkpointDate.Ticks;
                                // The checkpoint is floored the same way, so a window counts as
                                // new only after crossing a boundary.
                                prevCheckpointUtc = new DateTime(ticks - (ticks % (TimeSpan.TicksPerMinute * minutesPerInterval)), _checkpointDate.Kind);
                                // Example: with 10-minute intervals and a checkpoint at 10:40, a
                                // window at 10:47 floors to 10:40 and is not new. A window at
                                // 10:51 floors to 10:50 and is acquired.
                                aquired = isFirstRunInLongTime || (_endTimeUtc > prevCheckpointUtc);
                                if (aquired) {
                                    // The lookback amount counts intervals, not minutes. Example:
                                    // an amount of 3 with 5-minute intervals covers 15 minutes.
                                    _startTimeUtc = _endTimeUtc.AddMinutes(-_lookbackIntervalMaxAmount * minutesPerInterval);
                                    // Dated by the local form of the interval end.
                                    _reportTimestampLocal = _timeZone.ToLocalTime(_endTimeUtc);
                                }
                                else { // cleanup our mess
                                    _endTimeUtc = DateTime.MinValue;
                                }
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.Weekly:
                            // Takes the Sunday of the current week, plus one day when weeks start
                            // on Monday.
                            _reportTimestampLocal = localProcessingWindow.Date.AddDays(-(int)localProcessingWindow.DayOfWeek + (_isStartOfWeekMonday ? 1 : 0));
                            // On a Sunday with weeks starting on Monday, adding one day lands on
                            // tomorrow, so the timestamp is moved back one week.
                            if (_isStartOfWeekMonday && _reportTimestampLocal.Date > localNow.Date) {
                                _reportTimestampLocal = _reportTimestampLocal.AddDays(-7);
                            }
                            // Computes the checkpoint's week start the same way and compares it
                            // with the current week start.
                            if (!isFirstRunInLongTime) {
                                tempDateTime = prevCheckpointDate.Date.AddDays(-(int)prevCheckpointDate.DayOfWeek + (_isStartOfWeekMonday ? 1 : 0));
                                // The week was already reported, so nothing is acquired.
                                if (tempDateTime >= _reportTimestampLocal) {
                                    break;
                                }
                            }

                            aquired = true;
                            _endTimeLocal = _reportTimestampLocal;
                            // Example: a lookback of 2 weeks ending May 13 starts April 29.
                            _startTimeLocal = _endTimeLocal.AddDays(-(7 * _lookbackIntervalMaxAmount));
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.Weekday:
                            // Weekday, MonthlyWeekday, QuarterlyWeekday, Daily and Low or Medium
                            // Hourly share one daily rule. The window is dated by its local day
                            // and is taken on a first run or when ValidateNewCheckpointByDay
                            // accepts it.
                            _reportTimestampLocal = localProcessingWindow.Date;
                            // ValidateNewCheckpointByDay may move _reportTimestampLocal before the
                            // end is set from it.
                            if (isFirstRunInLongTime || ValidateNewCheckpointByDay(prevCheckpointDate, localNow, utcProcessingWindow)) {
                                aquired = true;
                                _endTimeLocal = _reportTimestampLocal;
                                // Weekday reports start at the beginning of the current week,
                                // which counts as one of the lookback weeks unless today is the
                                // first day of the week.
                                _startTimeLocal = _endTimeLocal.Date.AddDays(-(int)localProcessingWindow.DayOfWeek + (_isStartOfWeekMonday ? 1 : 0));
                                // Example: on a Wednesday with Sunday weeks and a lookback of 2,
                                // the start is first set to that Sunday. Because Wednesday is not
                                // the first day, only one more week is subtracted, which covers
                                // the partial week plus one full week.
                                if ((int)localProcessingWindow.DayOfWeek != (_isStartOfWeekMonday ? 1 : 0) && _startTimeLocal < _endTimeLocal) {
                                    _startTimeLocal = _startTimeLocal.AddDays(-(7 * (_lookbackIntervalMaxAmount - 1)));
                                } else {
                                    _startTimeLocal = _startTimeLocal.AddDays(-(7 * _lookbackIntervalMaxAmount));
                                }
                            }
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.Monthly:
                            // First day of the current local month.
                            _reportTimestampLocal = localProcessingWindow.Date.AddDays(-(localProcessingWindow.Day - 1));
                            // Compares the first day of the checkpoint's month with the current
                            // month start. A month already reported acquires nothing.
                            if (!isFirstRunInLongTime) {
                                tempDateTime = prevCheckpointDate.Date.AddDays(-(prevCheckpointDate.Day - 1));
                                if (tempDateTime >= _reportTimestampLocal) {
                                    break;
                                }
                            }
                            aquired = true;
                            _endTimeLocal = _reportTimestampLocal;
                            // Example: a report dated June 1 with a lookback of 3 starts March 1.
                            _startTimeLocal = _endTimeLocal.AddMonths(-_lookbackIntervalMaxAmount);
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.MonthlyWeekday:
                            _reportTimestampLocal = localProcessingWindow.Date;
                            if (isFirstRunInLongTime || ValidateNewCheckpointByDay(prevCheckpointDate, localNow, utcProcessingWindow)) {
                                aquired = true;
                                _endTimeLocal = _reportTimestampLocal;
                                // Example: on May 14 with a lookback of 3, the start goes to May 1
                                // and then back 2 months to March 1. On the first of a month, all
                                // 3 months are subtracted.
                                _startTimeLocal = _endTimeLocal.Date.AddDays(-(localProcessingWindow.Day - 1));
                                if (localProcessingWindow.Day > 1) {
                                    _startTimeLocal = _startTimeLocal.AddMonths(-(_lookbackIntervalMaxAmount - 1));
                                } else {
                                    _startTimeLocal = _startTimeLocal.AddMonths(-_lookbackIntervalMaxAmount);
                                }
                            }
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.Quarterly:
                            // First day of the current quarter. Example: for May 14, going back to
                            // May 1 and then (5-1)%3 = 1 month gives April 1.
                            _reportTimestampLocal = localProcessingWindow.Date.AddDays(-(localProcessingWindow.Day - 1)).AddMonths(-((localProcessingWindow.Month - 1) % 3));
                            if (!isFirstRunInLongTime) {
                                // The checkpoint's quarter start, computed the same way as the
                                // current one.
                                tempDateTime = prevCheckpointDate.Date.AddDays(-(prevCheckpointDate.Day - 1)).AddMonths(-((prevCheckpointDate.Month - 1) % 3));
                                if (tempDateTime >= _reportTimestampLocal) {
                                    break;
                                }
                            }
                            aquired = true;
                            _endTimeLocal = _reportTimestampLocal;
                            // Example: a report dated April 1 with a lookback of 2 starts October
                            // 1 of the previous year.
                            _startTimeLocal = _endTimeLocal.AddMonths(-(3 * _lookbackIntervalMaxAmount));
                            break;
                        case AvailableLightCustomReportLookbackIntervalType.QuarterlyWeekday:
                            _reportTimestampLocal = localProcessingWindow.Date;
                            if (isFirstRunInLongTime || ValidateNewCheckpointByDay(prevCheckpointDate, localNow, utcProcessingWindow)) {
                                aquired = true;
                                _endTimeLocal = _reportTimestampLocal;
                                // Example: on May 14 with a lookback of 2, the quarter start is
                                // April 1, and one more quarter back gives January 1.
                                _startTimeLocal = _endTimeLocal.Date.AddDays(-(localProcessingWindow.Day - 1)).AddMonths(-((localProcessingWindow.Month - 1) % 3));
                                // Away from the first day of a quarter, the partial current
                                // quarter counts as one of the lookback quarters.
                                if (localProcessingWindow.Day > 1 || (localProcessingWindow.Month - 1) % 3 != 0) {
                                    _startTimeLocal = _startTimeLocal.AddMonths(-(3 * (_lookbackIntervalMaxAmount - 1)));
                                } else {
                                    _startTimeLocal = _startTimeLocal.AddMonths(-(3 * _lookbackIntervalMaxAmount));
                                }
                            }
                            break;
                        // Any interval type not named above falls through to one-day windows along
                        // with Daily.
                        case AvailableLightCustomReportLookbackIntervalType.Daily:
                        default:
                            _reportTimestampLocal = localProcessingWindow.Date;
                            if (isFirstRunInLongTime || ValidateNewCheckpointByDay(prevCheckpointDate, localNow, utcProcessingWindow)) {
                                aquired = true;
                                _endTimeLocal = _reportTimestampLocal;
                                // Example: a report dated June 8 with a lookback of 7 starts June
                                // 1.
                                _startTimeLocal = _endTimeLocal.AddDays(-_lookbackIntervalMaxAmount);
                            }
                            break;
                    }
                    // When nothing is acquired, the loop stops immediately and leaves the window
                    // fields as the switch left them.
                    if (!aquired) {
                        break;
                    }
                    // Branches that build local dates leave _endTimeUtc at MinValue and are
                    // converted here. UTC-based branches already hold a UTC end and only have the
                    // final second removed.
                    if (_endTimeUtc == DateTime.MinValue) {
                        // Rounds the local start to midnight where that applies and takes the
                        // final second off the local end, before both are converted to UTC.
                        AdjustLocalDates();
                        // The end is converted first. Each conversion may move its local value
                        // forward past a nonexistent daylight-saving hour.
                        ConvertLocalToUniversalSafe(_timeZone, ref _endTimeLocal, ref _endTimeUtc);
                        ConvertLocalToUniversalSafe(_timeZone, ref _startTimeLocal, ref _startTimeUtc);
                    }
                    else {
                        // Makes the UTC end inclusive, one second before the window boundary.
                        // ReportTimestampUtc adds the second back.
                        _endTimeUtc = _endTimeUtc.AddSeconds(-1);
                    }
                    // The processing window has caught up with the (delayed) current time.
                    bool finalLocalWindow = (utcProcessingWindow >= localNowDelayed);
                    // Validate decides for every candidate window. The base class returns false,
                    // so a base instance walks on to the final window and ends with false.
                    if (doValidate) {
                        aquired = Validate();
                    }
                    else {
                        // (no validation)
                        aquired = isFirstRunInLongTime || isFirstRunForCurrWindow || !finalLocalWindow;
                    }
                    // Without validation, aquired is true whenever the window is not final, so the
                    // loop always ends after one pass. A window that has reached the delayed time
                    // is taken only on a first run.
                    if (aquired || finalLocalWindow) {
                        break;
                    }
                    else {
                        // Moves one window forward from the one just tried, not from the stored
                        // checkpoint.
                        utcProcessingWindow = GetNextReportWindow(localNowDelayed, utcProcessingWindow, _timeZone, ref isFirstRunForCurrWindow);
                        // The calendar branches on the next pass read their dates from this local
                        // form.
                        localProcessingWindow = _timeZone.ToLocalTime(utcProcessingWindow);
                    }
                }
            }
            return aquired;
        }

        /// <summary>
        /// Empties both lists in place, so lists shared through a light copy are emptied for every
        /// holder.
        /// </summary>
        public void Clear() {
            // The object-id list is left untouched.
            ListPushApiEndpointIds?.Clear();
            _listFilters.Clear();
        }

        public bool AddEndpoint(int pushApiEndpointId) {
            // The endpoint list is created on first add and holds at most four ids.
            bool success = MaxEndpoints > CountEndpoints;
            if (success) {
                if (null == ListPushApiEndpointIds) {
                    ListPushApiEndpointIds = new List<int>();
                }
                // Duplicates are not checked, so the same id can be added twice.
                ListPushApiEndpointIds.Add(pushApiEndpointId);
            }
            return success;
        }

        public bool AddFilter(LightCustomReportRequestFilter filter) {
            // Wraps the record in a new feeder filter before the capacity check runs.
            return AddFilter(new ReportFeederLightCustomReportRequestFilter(filter));
        }

        public bool AddFilter(ReportFeederLightCustomReportRequestFilter filter) {
            // Throws before checking capacity, so a null filter fails even on a full list.
            if (null == filter) {
                throw new ArgumentNullException("filter");
            }
            // At most sixteen filters. Returns false instead of throwing when the list is full.
            bool success = (MaxFilters > _listFilters.Count);
            if (success) {
                _listFilters.Add(filter);
            }
            return success;
        }

        /// <summary>
        /// Determine time-zone associated to this custom report request, either defined internally, by the division,
        /// or default to UTC if none found.
        /// </summary>
        /// <param name="division"></param>
        /// <returns></returns>
        public FeederTimeZone GetTimeZone(FeederDivision division) {
            // The request's own time zone takes precedence over the division's. The cached zone is
            // reloaded only when the id changes, and when no zone is found the default zone is
            // used.
            byte? value = _timeZoneId ?? division?.TimeZoneId;
            // When neither the request nor the division names a zone, whatever _timeZone already
            // holds is returned, such as a zone set by Prepare.
            if (value.HasValue) {
                if (null == _timeZone || value.GetValueOrDefault() != _timeZone.Id) {
                    // A missing zone job leaves _timeZone null, so the default zone is returned
                    // below.
                    _timeZone = FeederTimeZoneJob.Instance?[value.Value];
                }
            }
            return _timeZone ?? FeederTimeZone.DefaultTimeZone;
        }

        /// <summary>
        /// Determine series aggregation to apply for this custom report request.
        /// </summary>
        /// <returns></returns>
        public AvailableDateAggregationType GetDateAggregationTypeFromIntervalType() {
            // Interval types not listed keep this hourly default.
            AvailableDateAggregationType dateAggregationType = AvailableDateAggregationType.Hour;
            switch (_intervalType) {
                case AvailableLightCustomReportLookbackIntervalType.Daily:
                case AvailableLightCustomReportLookbackIntervalType.Weekly:
                case AvailableLightCustomReportLookbackIntervalType.Monthly:
                case AvailableLightCustomReportLookbackIntervalType.Quarterly:
                case AvailableLightCustomReportLookbackIntervalType.Weekday:
                case AvailableLightCustomReportLookbackIntervalType.MonthlyWeekday:
                case AvailableLightCustomReportLookbackIntervalType.QuarterlyWeekday:
                    dateAggregationType = AvailableDateAggregationType.Day;
                    break;
                case AvailableLightCustomReportLookbackIntervalType.Hourly:
                    dateAggregationType = AvailableDateAggregationType.Hour;
                    break;
                case AvailableLightCustomReportLookbackIntervalType.Interval10Minutes:
                    dateAggregationType = AvailableDateAggregationType.Minute10;
                    break;
                case AvailableLightCustomReportLookbackIntervalType.Interval30Minutes:
                    dateAggregationType = AvailableDateAggregationType.Minute30;
                    break;
                case AvailableLightCustomReportLookbackIntervalType.Interval5Minutes:
                    dateAggregationType = AvailableDateAggregationType.Minute5;
                    break;
            }
            return dateAggregationType;
        }

        /// <summary>
        /// Determine data interval for specified interval type, in minutes, relative to raw granularity of 1 minute; returns 0 when type not specified.
        /// Used to determine number of records per aggregate window!
        /// </summary>
        /// <returns></returns>
        public int GetMinutesFromIntervalType() {
            switch (_intervalType) {
                case AvailableLightCustomReportLookbackIntervalType.Daily:
                case AvailableLightCustomReportLookbackIntervalType.Weekday:
                case AvailableLightCustomReportLookbackIntervalType.MonthlyWeekday:
                case AvailableLightCustomReportLookbackIntervalType.QuarterlyWeekday:
                    // The day-based types, including the weekday variants, count a full day of
                    // 1440 minutes.
                    return 24 * 60;
                case AvailableLightCustomReportLookbackIntervalType.Hourly:
                    return 60;
                case AvailableLightCustomReportLookbackIntervalType.Interval10Minutes:
                    return 10;
                case AvailableLightCustomReportLookbackIntervalType.Interval30Minutes:
                    return 30;
                case AvailableLightCustomReportLookbackIntervalType.Interval5Minutes:
                    return 5;
                // Month and quarter lengths are approximated as 31 days per month.
                case AvailableLightCustomReportLookbackIntervalType.Monthly:
                    return 31 * (24 * 60);
                case AvailableLightCustomReportLookbackIntervalType.Quarterly:
                    return 3* 31 * (24 * 60);
                case AvailableLightCustomReportLookbackIntervalType.Weekly:
                    return 7 * 24 * 60;
                default:
                    return 0;
            }
        }

        public bool IsMinutelyInterval() {
            // AdjustLocalDates keeps the exact start time for these three types.
            return _intervalType == AvailableLightCustomReportLookbackIntervalType.Interval5Minutes ||
                   _intervalType == AvailableLightCustomReportLookbackIntervalType.Interval10Minutes ||
                   _intervalType == AvailableLightCustomReportLookbackIntervalType.Interval30Minutes;
        }

        public List<FeederPushApiEndpoint> GetEndpoints() {
            int count = CountEndpoints;
            FeederPushApiEndpointJob  job = FeederPushApiEndpointJob.Instance;
            // Returns null rather than an empty list when there are no endpoints or no endpoint
            // job. Ids that are not found are skipped.
            if (0 == count || null == job) {
                return null;
            }
            // Capacity is the id count. The result can be shorter when ids are not found.
            List<FeederPushApiEndpoint> endpoints = new List<FeederPushApiEndpoint>(count);
            foreach (int id in ListPushApiEndpointIds) {
                FeederPushApiEndpoint endpoint = job[id];
                if (null != endpoint) {
                    endpoints.Add(endpoint);
                }
            }
            return endpoints;
        }
        #endregion
        #region Class-Wide Method(s)=============================================
        /// <summary>
        /// This method adds a (flexible) delay on top of the current timestamp based on the priority of the report/interval being retrieved.
        /// With this delay, we can allow more time for proper file creation, depending on the index model, by the File feeder for a given window in the past.
        ///
        ///    delay = 5 minutes   for HIGH   priority/interval
        ///    delay = 2 hours     for MEDIUM priority/interval
        ///    delay = 2 days      for LOW    priority/interval
        /// </summary>
        /// <param name="utcNow"></param>
        /// <returns></returns>
        private DateTime ApplyDelayToCurrentTimestamp(DateTime utcNow) {
            // Example: at 12:00 UTC with DelayMinutes unset, High gives 11:55, Medium 10:00, and
            // Low 12:00 two days earlier. A DelayMinutes of 30 gives 11:30 at any priority.
            DateTime utcNowAdjusted = utcNow;
            // A non-negative DelayMinutes overrides the priority delay. A null value makes the
            // comparison false, so the priority default applies, and zero means no delay.
            if (0 <= DelayMinutes) {
                utcNowAdjusted = utcNowAdjusted.AddMinutes(-DelayMinutes.GetValueOrDefault());
            }
            else {
                // Reached for a null or negative DelayMinutes. A priority outside the three cases
                // leaves the time unchanged.
                switch (_reportPriority) {
                    case AvailableReportPriority.High:
                        utcNowAdjusted = utcNowAdjusted.AddMinutes(-5);
                        break;
                    case AvailableReportPriority.Medium:
                        utcNowAdjusted = utcNowAdjusted.AddHours(-2);
                        break;
                    case AvailableReportPriority.Low:
                        utcNowAdjusted = utcNowAdjusted.AddDays(-2);
                        break;
                }
            }
            return utcNowAdjusted;
        }

        /// <summary>
        /// Determines the next window start timestamp and its completion timestamp.
        /// </summary>
        private DateTime GetNextReportWindow(DateTime utcNowDelayed, DateTime checkpointDateUtc, FeederTimeZone timeZone, ref bool isFirstRunInLongTime) {
            // Run-once requests and requests without a checkpoint get the delayed current time
            // back unchanged.
            DateTime utcProcessingWindow = utcNowDelayed;
            if (!IsRunOnce && !checkpointDateUtc.Equals(DateTime.MinValue)) {
                DateTime checkpointDateLocal = timeZone.ToLocalTime(checkpointDateUtc);
                DateTime nextDateUtc = checkpointDateUtc;
                // Data views use the job's own limit. Longer intervals raise the limit below so
                // that at least one of their windows fits.
                int maxDaysToReprocess = TreatAsDataView? ReportFeederLightCustomReportRequestJob.MaxDaysToReprocessDataView : MaxDaysToReprocessDefault;
                switch (_intervalType) {
                    case AvailableLightCustomReportLookbackIntervalType.Hourly:
                        switch (_reportPriority) {
                            case AvailableReportPriority.Low:
                            case AvailableReportPriority.Medium:
                                // Low and Medium hourly requests step to the local midnight after
                                // the checkpoint, which matches their once-a-day windows in
                                // Prepare.
                                nextDateUtc = timeZone.ToUniversalTime(checkpointDateLocal.Date.AddDays(1));
                                break;
                            case AvailableReportPriority.High:
                                // High priority hourly steps one UTC hour and keeps the minute,
                                // which keeps partial-hour time zones aligned. Seconds are
                                // dropped.
                                DateTime tempDateTime = checkpointDateUtc.Date.AddHours(checkpointDateUtc.Hour + 1);  
                                // Example: a checkpoint at 10:47:30 UTC gives 11:47.
                                nextDateUtc = tempDateTime.AddMinutes(checkpointDateUtc.Minute);
                                break;
                        }
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Interval5Minutes:
                    case AvailableLightCustomReportLookbackIntervalType.Interval10Minutes:
                    case AvailableLightCustomReportLookbackIntervalType.Interval30Minutes:
                        DateTime nextDateLocalTemp;
                        nextDateLocalTemp = DateTimeUtility.TruncateToMinute(checkpointDateUtc); // secs off
                        // Example: a checkpoint at 10:47:30 with 10-minute intervals gives 10:57.
                        // Prepare then floors that window to 10:50.
                        nextDateUtc = nextDateLocalTemp.AddMinutes(GetMinutesFromIntervalType());
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Weekly:
                        DayOfWeek dayOfWeek = checkpointDateLocal.DayOfWeek;
                        // When the checkpoint falls on the first day of the week, the next window
                        // is exactly seven days later.
                        if ((0 == (int) dayOfWeek && !_isStartOfWeekMonday) || (DayOfWeek.Monday == dayOfWeek && _isStartOfWeekMonday)) {
                            nextDateUtc = timeZone.ToUniversalTime(checkpointDateLocal.Date.AddDays(7));
                        }
                        else {
                            DateTime checkpointWeekDateLocal = checkpointDateLocal;
                            // Example: with Sunday weeks, a checkpoint on a Wednesday at 10:00
                            // local goes back to that Sunday and then forward 7 days to the next
                            // Sunday, about three and a half days away. A Saturday 18:00
                            // checkpoint is only 6 hours from that Sunday, so the following Sunday
                            // is used.
                            checkpointWeekDateLocal = checkpointWeekDateLocal.Date.AddDays(-(int) dayOfWeek);
                            checkpointWeekDateLocal = checkpointWeekDateLocal.AddDays(7 + (_isStartOfWeekMonday ? 1 : 0));
                            TimeSpan weekTimeSpan = checkpointWeekDateLocal - checkpointDateLocal;
                            // When the next week start is less than a day away, that week is
                            // skipped and the one after it is used instead.
                            if (weekTimeSpan.TotalHours < 24) {
                                nextDateUtc = timeZone.ToUniversalTime(checkpointWeekDateLocal.AddDays(7));
                            }
                            else {
                                nextDateUtc = timeZone.ToUniversalTime(checkpointWeekDateLocal);
                            }
                        }
                        maxDaysToReprocess = Math.Max(maxDaysToReprocess, MaxDaysToReprocessWeek);
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Monthly:
                        // Example: a checkpoint on January 20 local gives February 1, converted to
                        // UTC.
                        nextDateUtc = timeZone.ToUniversalTime(checkpointDateLocal.Date.AddDays(-checkpointDateLocal.Day + 1).AddMonths(1));
                        maxDaysToReprocess = Math.Max(maxDaysToReprocess, MaxDaysToReprocessMonth);
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Quarterly:
                        // Example: May 14 goes to May 1 and then forward 3 - 1 = 2 months to July
                        // 1. March goes forward one month to April 1.
                        nextDateUtc = timeZone.ToUniversalTime(checkpointDateLocal.Date.
                            AddDays(-checkpointDateLocal.Day + 1).AddMonths(3 - (checkpointDateLocal.Month - 1) % 3));
                        maxDaysToReprocess = Math.Max(maxDaysToReprocess, MaxDaysToReprocessQuarter);
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Daily:
                    default:
                        // Daily and any unlisted type step to the local midnight after the
                        // checkpoint.
                        nextDateUtc = timeZone.ToUniversalTime(checkpointDateLocal.Date.AddDays(1));
                        break;
                }
                // A next window at or after the delayed time is not yet due, so the delayed time
                // itself is returned, and Prepare sees it as the final window.
                if (nextDateUtc < utcProcessingWindow) {
                    TimeSpan timeSpanDuration = utcProcessingWindow - nextDateUtc;
                    // Example: with a next window 12.6 days behind and the default limit of 10,
                    // rounding gives 13, which is greater than 10, so the window resets to now.
                    if (maxDaysToReprocess >= (int) Math.Round(timeSpanDuration.TotalDays)) {
                        utcProcessingWindow = nextDateUtc;
                    }
                    else {
                        // The window stays at the delayed current time, and the flag tells Prepare
                        // that this is the first run for that window.
                        isFirstRunInLongTime = true;
                    }
                }
            }
            return utcProcessingWindow;
        }

        /// <summary>
        /// Update internally to refrect local timezone time to reflect proper time window.
        /// </summary>
        private void AdjustLocalDates() {
            // Start times that land after midnight, typically after a daylight-saving shift, are
            // rounded to the nearest local midnight. Minute intervals, and hourly lookbacks other
            // than whole multiples of days beyond 24, keep their exact hour.
            int startingHour = _startTimeLocal.Hour;
            if ((0 < startingHour) 
                && !IsMinutelyInterval()
                && (AvailableLightCustomReportLookbackIntervalType.Hourly != _intervalType 
                    || (0 < _lookbackIntervalMaxAmount
                        && 24 != _lookbackIntervalMaxAmount
                        && 0 == _lookbackIntervalMaxAmount % 24))) {
                // Example: a start of 03:00 becomes that day's midnight and a start of 23:00
                // becomes the next midnight. An hourly lookback of 48 is rounded this way, while
                // 24 or 30 keeps its hour.
                if (startingHour < 12) {
                    _startTimeLocal = _startTimeLocal.Date;
                }
                else {
                    _startTimeLocal = _startTimeLocal.Date.AddDays(1);
                }
            }

            // Take one second off the end timestamp.
            _endTimeLocal = _endTimeLocal.AddSeconds(-1);
        }

        /// <summary>
        /// Sets the report priority from the interval type and lookback amount. For run-once
        /// requests it uses the hours since the run-once start instead. Priority selects both the
        /// default delay and the hourly windowing mode.
        /// </summary>
        public void UpdateReportFileTimeInterval(DateTime utcNow) {
            // Example: Hourly with 12 hours is High, 48 is Medium and 1000 is Low; Weekly with 5
            // weeks is Medium and 6 is Low.
            if (!IsRunOnce) {
                switch (_intervalType) {
                    case AvailableLightCustomReportLookbackIntervalType.Hourly:
                        if (_lookbackIntervalMaxAmount <= MaxHoursToUseFilesHighPriority) {
                            _reportPriority = AvailableReportPriority.High;
                        }
                        else if (_lookbackIntervalMaxAmount <= MaxHoursToUseFilesMediumPriority) {
                            _reportPriority = AvailableReportPriority.Medium;
                        }
                        else {
                            _reportPriority = AvailableReportPriority.Low;
                        }
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Weekday:
                    case AvailableLightCustomReportLookbackIntervalType.Weekly:
                        if (_lookbackIntervalMaxAmount <= MaxWeeksToUseFilesMediumPriority) {
                            _reportPriority = AvailableReportPriority.Medium;
                        }
                        else {
                            _reportPriority = AvailableReportPriority.Low;
                        }
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.MonthlyWeekday:
                    case AvailableLightCustomReportLookbackIntervalType.Monthly:
                        if (_lookbackIntervalMaxAmount <= MaxMonthsToUseFilesMediumPriority) {
                            _reportPriority = AvailableReportPriority.Medium;
                        }
                        else {
                            _reportPriority = AvailableReportPriority.Low;
                        }
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Quarterly:
                    case AvailableLightCustomReportLookbackIntervalType.QuarterlyWeekday:
                        // Quarterly types are Low whatever the lookback.
                        _reportPriority = AvailableReportPriority.Low;
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Interval5Minutes:
                    case AvailableLightCustomReportLookbackIntervalType.Interval10Minutes:
                    case AvailableLightCustomReportLookbackIntervalType.Interval30Minutes:
                        // Minute intervals are High whatever the lookback.
                        _reportPriority = AvailableReportPriority.High;
                        break;
                    case AvailableLightCustomReportLookbackIntervalType.Daily:
                    default:
                        if (_lookbackIntervalMaxAmount <= MaxDaysToUseFilesMediumPriority) {
                            _reportPriority = AvailableReportPriority.Medium;
                        }
                        else {
                            _reportPriority = AvailableReportPriority.Low;
                        }
                        break;
                }
            }
            else {
                TimeSpan timeSpan = utcNow - _runOnceDateStart;
                // Example: a run-once start 30 hours ago is above 24, so it is not High; 30 is at
                // most 24*40 = 960, so it is Medium.
                int hoursWindow = (int)Math.Round(timeSpan.TotalHours);
                // A run-once start still in the future gives negative hours and therefore High.
                if (hoursWindow <= MaxHoursToUseFilesHighPriority) {
                    _reportPriority = AvailableReportPriority.High;
                }
                else if (hoursWindow <= 24 * MaxDaysToUseFilesMediumPriority) {
                    _reportPriority = AvailableReportPriority.Medium;
                }
                else {
                    _reportPriority = AvailableReportPriority.Low;
                }
            }
        }

        /// <summary>
        /// Decides whether the daily window for _reportTimestampLocal is newer than the checkpoint
        /// day, and may move _reportTimestampLocal to the day after the checkpoint. It returns
        /// false once the checkpoint day has passed or the next day would be later than the delayed
        /// current time.
        /// </summary>
        private bool ValidateNewCheckpointByDay(DateTime checkpointDateLocal, DateTime localNowDelayed, DateTime utcProcessingWindow) {
            // Stays true when the window's day is later than the checkpoint day.
            bool aquired = true;
            DateTime todayLocal = checkpointDateLocal.Date;
            // Example: with a checkpoint on June 10, a window dated June 9 returns false, and a
            // window dated June 12 is newer and is accepted unchanged.
            if (todayLocal > _reportTimestampLocal) {
                // Time to stop, this checkpoint has been passed!
                aquired = false;
            }
            else if (todayLocal == _reportTimestampLocal) {
                // Be careful not to run beyond today, this checkpoint day today; so compare to yesterday to ensure that we don't go post our processing window.
                DateTime yesterdayLocal = _timeZone.ToLocalTime(utcProcessingWindow.AddDays(-1));
                // Example: with the checkpoint and the window both on June 10, yesterday is June
                // 9, before the checkpoint day, so nothing is acquired and the report timestamp is
                // left at June 9.
                _reportTimestampLocal = yesterdayLocal.Date;
                if (todayLocal > _reportTimestampLocal) {
                    // Current time frame processing window date has been reached.
                    aquired = false;
                }
                else {
                    // The report is dated the day after the checkpoint.
                    _reportTimestampLocal = todayLocal.AddDays(1);
                    // Compares a local date with a delayed value that Prepare passes in as a local
                    // time.
                    if (_reportTimestampLocal.Date > localNowDelayed) {
                        // Don't go past current time.
                        aquired = false;
                    }
                }
            }
            return aquired;
        }
        #endregion
    }
    #endregion
}
