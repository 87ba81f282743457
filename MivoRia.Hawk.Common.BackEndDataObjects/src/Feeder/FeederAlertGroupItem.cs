/*
 * Holds one alert rule item of a feeder alert group as a versioned data contract; this part
 * declares its constants, its backing fields and its first properties. Each persisted member gets
 * a short JSON key and a numeric byte key, and the first CPMember argument on the properties
 * reuses the byte-key numbers (1 for AlertGroupId, 46 for AlertSubtypeId), so the attributes and
 * the key tables must be kept in step. Randomize keys name members for the IRandomize values, and
 * a separate block holds the key strings and time-frame bounds of tracing alert JSON. Most setters
 * store straight into their fields. AlertTriggerTypeId also clears the auto-adjust flag when its
 * value changes, and AlertInstructionsInfo passes through ConfigParameter.SetMember with a length
 * cap. AlertSubtypeIdOld only narrows the wider AlertSubtypeId for the old byte key.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [CPDataContract(3)]
    [DataContract]
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>,
        IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey,
        IMonitorHeaderContentFooterPivoted, IName, IRandomize
    {

    /// <summary>
    /// Version written by this BaseVersionedData class; JsonSizeV31 further down is the entry
    /// paired with it and the highest in that table, so raising this value goes together with a new
    /// JsonSize entry.
    /// </summary>
    public const byte CurrentVersionValue = 31;
    public const string ClassName = "FeederAlertGroupItem";

    #region Randomize Keys
    /// <summary>
    /// Each key is the class name, a dot and a member name, so RandomizeIdKey is
    /// "FeederAlertGroupItem.Id". Keys built with nameof take the bare member name at compile time,
    /// so renaming that property renames the key as well. Keys written as string literals keep
    /// their text after any rename.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + "." + nameof(Version);
    public const string RandomizeAlertGroupIdKey = ClassName + "." + nameof(AlertGroupId);
    public const string RandomizeAlertGroupItemBitFlagsKey = ClassName + "." + nameof(AlertGroupItemBitFlags);
    public const string RandomizeAlertInstructionsKey = ClassName + ".AlertInstructions";
    public const string RandomizeAlertSubtypeIdByteLengthKey = ClassName + ".AlertSubtypeIdByteLength";
    public const string RandomizeAlertSubtypeIdContentMatchKey = ClassName + ".AlertSubtypeIdContentMatch";
    public const string RandomizeAlertSubtypeIdContentZoneKey = ClassName + ".AlertSubtypeIdContentZone";
    public const string RandomizeAlertSubtypeIdDivisionWideKey = ClassName + ".AlertSubtypeIdDivisionWide";
    public const string RandomizeAlertSubtypeIdDnsKey = ClassName + ".AlertSubtypeIdDns";
    public const string RandomizeAlertSubtypeIdHostFailureKey = ClassName + ".AlertSubtypeIdHostFailure";
    public const string RandomizeAlertSubtypeIdHttpHeaderMatchKey = ClassName + ".AlertSubtypeIdHttpHeaderMatch";
    public const string RandomizeAlertSubtypeIdPingKey = ClassName + ".AlertSubtypeIdPing";
    public const string RandomizeAlertSubtypeIdRequestsKey = ClassName + ".AlertSubtypeIdRequests";
    public const string RandomizeAlertSubtypeIdResponseTimeKey = ClassName + ".AlertSubtypeIdResponseTime";
    public const string RandomizeAlertSubtypeIdSloKey = ClassName + ".AlertSubtypeIdSloTime";
    public const string RandomizeAlertSubtypeIdTagFailureKey = ClassName + ".AlertSubtypeIdTagFailure";
    public const string RandomizeAlertSubtypeIdTracingKey = ClassName + ".AlertSubtypeIdTracing";
    public const string RandomizeAlertSubtypeIdWifiKey = ClassName + ".AlertSubtypeIdWifi";
    public const string RandomizeAlertSubtypeIdCustomTestDataKey = ClassName + ".AlertSubtypeIdCustomTestData";
    public const string RandomizeAlertTypeIdKey = ClassName + "." + nameof(AlertTypeId);
    public const string RandomizeAlertTriggerLevelIdKey = ClassName + "." + nameof(AlertTriggerLevelId);
    public const string RandomizeAlertTriggerTypeIdKey = ClassName + "." + nameof(AlertTriggerTypeId);
    public const string RandomizeAlertTriggerTypeIdTagFailureKey = ClassName + ".AlertTriggerTypeIdTagFailure";
    public const string RandomizeAssociatedObjectIdKey = ClassName + "." + nameof(AssociatedObjectId);
    public const string RandomizeCountEndpointsKey = ClassName + "." + "CountEndpoints";
    public const string RandomizeCountFiltersKey = ClassName + "." + nameof(CountFilters);
    public const string RandomizeDataTypeIdKey = ClassName + "." + nameof(DataTypeId);
    public const string RandomizeDataTypeModifierKey = ClassName + "." + nameof(DataTypeModifier);
    public const string RandomizeDerivativeTypeIdKey = ClassName + "." + nameof(DerivativeTypeId);
    public const string RandomizeDimensionTypeIdKey = ClassName + "." + nameof(DimensionTypeId);
    public const string RandomizeDisplayTestTypeBitFlagsKey = ClassName + "." + nameof(DisplayTestTypeBitFlags);
    public const string RandomizeDnsRecordTypeIdKey = ClassName + "." + nameof(DnsRecordTypeId);
    public const string RandomizeDnsTtlKey = ClassName + "." + nameof(DnsTtl);
    public const string RandomizeDnsNameFilterKey = ClassName + "." + nameof(DnsNameFilter);
    public const string RandomizeEndpointIdsKey = ClassName + ".EndpointIds";
    public const string RandomizeEndpointNotificationTypeIdKey = ClassName + "." + nameof(EndpointNotificationTypeId);
    public const string RandomizeFilterTypeValueKey = ClassName + "." + nameof(FilterTypeValue);
    public const string RandomizeHasAlertInstructionsKey = ClassName + "." + "HasAlertInstructions";
    public const string RandomizeHasDimensionTypeIdKey = ClassName + "." + "HasDimensionTypeId";
    public const string RandomizeHasDisplayTestTypeBitFlagsKey = ClassName + "." + "HasDisplayTestTypeBitFlags";
    public const string RandomizeHasNameValueKey = ClassName + "." + "HasNameValue";
    public const string RandomizeHasReportTypeKey = ClassName + "." + "HasReportTypeId";
    public const string RandomizeHasThresholdUniqueUsersKey = ClassName + "." + "HasThresholdUniqueUsers";
    public const string RandomizeHistoricalReportTimeIntervalCountKey = ClassName + "." + nameof(HistoricalReportTimeIntervalCount);
    public const string RandomizeHistoricalWarningReportTimeIntervalCountKey = ClassName + "." + nameof(HistoricalWarningReportTimeIntervalCount);
    public const string RandomizeIdKey = ClassName + "." + nameof(Id);
    public const string RandomizeInsightIndicatorKeyKey = ClassName + "." + nameof(InsightIndicatorKey);
    public const string RandomizeInsightTracepointIdKey = ClassName + "." + nameof(InsightTracepointId);
    public const string RandomizeInsightTracepointKeyKey = ClassName + "." + nameof(InsightTracepointKey);
    public const string RandomizeIntervalTypeIdKey = ClassName + ",IntervalTypeId";
    public const string RandomizeIsActiveKey = ClassName + "." + nameof(IsActive);
    public const string RandomizeMetricTypeIdKey = ClassName + "." + nameof(MetricTypeId);
    public const string RandomizeMonitorTypeBitFlagsKey = ClassName + "." + nameof(MonitorTypeBitFlags);
    public const string RandomizeNameValueKey = ClassName + "." + nameof(NameValue);
    public const string RandomizeNodeThresholdTypeIdKey = ClassName + "." + nameof(NodeThresholdTypeId);
    public const string RandomizeNotificationGroupIdsKey = ClassName + ".NotificationGroupIds";
    public const string RandomizeNotificationTypeIdKey = ClassName + "." + nameof(NotificationTypeId);
    public const string RandomizeReminderFreqMinutesWarningKey = ClassName + "." + nameof(ReminderFreqMinutesWarning);
    public const string RandomizeReminderFreqMinutesCriticalKey = ClassName + "." + nameof(ReminderFreqMinutesCritical);
    public const string RandomizeReportTypeIdKey = ClassName + "." + nameof(ReportTypeId);
    public const string RandomizeScheduleIdKey = ClassName + "." + nameof(ScheduleId);
    public const string RandomizeStepTypeKey = ClassName + ".StepType";
    public const string RandomizeSyntheticErrorTypeBitFlagsKey = ClassName + "." + nameof(SyntheticErrorTypeBitFlags);
    public const string RandomizeThresholdCriticalKey = ClassName + "." + nameof(ThresholdCritical);
    public const string RandomizeThresholdSeverityKey = ClassName + "." + nameof(ThresholdSeverity);
    public const string RandomizeThresholdKey = ClassName + "." + nameof(Threshold);
    public const string RandomizeThresholdNodeToNodeCorrelationKey = ClassName + "." + nameof(ThresholdNodeToNodeCorrelation);
    public const string RandomizeThresholdPercentageKey = ClassName + "." + nameof(ThresholdPercentage);
    public const string RandomizeThresholdReportTimeIntervalCountKey = ClassName + "." + nameof(ThresholdReportTimeIntervalCount);
    public const string RandomizeThresholdWarningReportTimeIntervalCountKey = ClassName + "." + nameof(ThresholdWarningReportTimeIntervalCount);
    public const string RandomizeThresholdUniqueUsersKey = ClassName + "." + nameof(ThresholdUniqueUsers);
    public const string RandomizeThresholdUsesOrOperatorKey = ClassName + ".ThresholdUsersOrOperator";
    public const string RandomizeTriggerConsecutiveRunsKey = ClassName + "." + nameof(TriggerConsecutiveRuns);
    public const string RandomizeTriggerOperatorTypeIdGlimpseKey = ClassName + ".TriggerOperatorTypeIdGlimpse";
    public const string RandomizeTriggerOperatorTypeIdKey = ClassName + "." + nameof(TriggerOperatorTypeId);
    public const string RandomizeTriggerOperatorTypeIdAvailabilityKey = ClassName + ".TriggerOperatorTypeIdAvailability";
    public const string RandomizeTriggerRangeStartKey = ClassName + "." + nameof(TriggerRangeStart);
    public const string RandomizeTriggerRangeStartAvailabilityKey = ClassName + ".TriggerRangeStartAvailability";
    public const string RandomizeTriggerRangeEndKey = ClassName + "." + nameof(TriggerRangeEnd);
    public const string RandomizeTriggerRangeEndAvailabilityKey = ClassName + ".TriggerRangeEndAvailability";
    public const string RandomizeTriggerRegexMatchKey = ClassName + "." + nameof(TriggerRegexMatch);
    public const string RandomizeAnalyticsMetricTypeIdKey = ClassName + ".AnalyticsMetricTypeIdKey";
    public const string RandomizeHasAnalyticsMetricTypeIdKey = ClassName + ".HasAnalyticsMetricTypeIdKey";
    #endregion

    public const byte DefaultThresholdSeverity = 1;
    /// <summary>One day in minutes: the reminder frequency of informational alerts and of negative stored reminders.</summary>
    private const short MinutesPerDayAsShort = 24 * 60;
    /// <summary>
    /// Default trigger for the plain trend shift; DerivativeTrendShiftTriggerMin is cast from this
    /// value, so the allowed range begins at the default itself.
    /// </summary>
    public const double DerivativeTrendShiftTriggerDefault = 0.6;
    /// <summary>
    /// The median variant defaults to 0.4, which is below the 0.6 held by
    /// DerivativeTrendShiftTriggerMin.
    /// </summary>
    public const double DerivativeMedianTrendShiftTriggerDefault = 0.4;
    /// <summary>
    /// Median windows are 24 historical plus 6 recent, a total of 30; the plain trend shift below
    /// uses 12 plus 3, a total of 15. The totals are computed from their parts, so changing a part
    /// changes its total as well.
    /// </summary>
    public const int DerivativeMedianTrendShiftHistoricalWindowDefault = 24;
    public const int DerivativeMedianTrendShiftRecentWindowDefault = 6;
    public const int DerivativeMedianTrendShiftTotalWindowDefault = DerivativeMedianTrendShiftHistoricalWindowDefault + DerivativeMedianTrendShiftRecentWindowDefault;
    public const int DerivativeTrendShiftHistoricalWindowDefault = 12;
    public const int DerivativeTrendShiftRecentWindowDefault = 3;
    public const int DerivativeTrendShiftTotalWindowDefault = DerivativeTrendShiftHistoricalWindowDefault + DerivativeTrendShiftRecentWindowDefault;
    /// <summary>
    /// Typed short to match the short interval-count fields such as
    /// _historicalReportTimeIntervalCount; 2016 and 288 are both well under short.MaxValue, 32767.
    /// </summary>
    public const short MaxHistoricalIntervalsHighPriority = 24 * 12 * 7; // 2016, 7 days of 5 minute intervals
    public const short MaxThresholdIntervalsHighPriority = 24 * 12; // 288, 1 day of 5 minute intervals
    public const int DefaultCurrentWindowMinutes = 60;

    /// <summary>
    /// Cap of 2048 characters. Despite its name, it is also the limit passed when
    /// AlertInstructionsInfo is set.
    /// </summary>
    private const int TriggerRegexMatchMaxLength = 2048;

    /// <summary>
    /// Sizes paired with data versions. Only some versions have an entry, and the value never falls
    /// as the version rises: 21 at version 1, 55 at version 31. Versions 4 and 5 share 26, and
    /// versions 28 and 29 share 51.
    /// </summary>
    private const int JsonSizeV1 = 21;
    private const int JsonSizeV2 = 23;
    private const int JsonSizeV3 = 25;
    private const int JsonSizeV4 = 26;
    private const int JsonSizeV5 = 26;
    private const int JsonSizeV6 = 27;
    private const int JsonSizeV7 = 28;
    private const int JsonSizeV8 = 29;
    private const int JsonSizeV9 = 30;
    private const int JsonSizeV10 = 32;
    private const int JsonSizeV12 = 34;
    private const int JsonSizeV15 = 36;
    private const int JsonSizeV16 = 37;
    private const int JsonSizeV19 = 38;
    private const int JsonSizeV20 = 39;
    private const int JsonSizeV22 = 40;
    private const int JsonSizeV24 = 46;
    private const int JsonSizeV25 = 48;
    private const int JsonSizeV26 = 49;
    private const int JsonSizeV27 = 50;
    private const int JsonSizeV28 = 51;
    private const int JsonSizeV29 = 51;
    private const int JsonSizeV30 = 52;
    private const int JsonSizeV31 = 55;

    /// <summary>
    /// 1440 minutes, the same value as MinutesPerDayAsShort. Both reminder-frequency fields are
    /// initialized to it, so a new item starts with a day's worth of minutes for warning and for
    /// critical.
    /// </summary>
    private const short DefaultFrequencyMinutes = 24 * 60; // 24h
    /// <summary>
    /// Allowed trend-shift trigger range is 0.6 to 3. The minimum is cast from the double default,
    /// so it holds the nearest float to 0.6, not exactly 0.6.
    /// </summary>
    private const float DerivativeTrendShiftTriggerMax = 3f;
    private const float DerivativeTrendShiftTriggerMin = (float)DerivativeTrendShiftTriggerDefault;

    private const byte MaxFilters = 5;
    private const byte MaxNotificationGroupIds = 32;
    private const byte MaxEndpointIds = 32;

    #region JSON Keys
    /// <summary>
    /// Every string in this table is distinct. The id is the only member with two: "ID" under
    /// JsonKeyId and "I" under JsonKeyIdOld.
    /// </summary>
    private const string JsonKeyAlertGroupId = "AGI";
    private const string JsonKeyAlertInstructions = "AI";
    private const string JsonKeyAlertGroupItemBitFlags = "F";
    private const string JsonKeyAlertSubtypeId = "ASTI";
    private const string JsonKeyAlertTriggerLevelId = "ATLI";
    private const string JsonKeyAlertTriggerTypeId = "ATTI";
    private const string JsonKeyAlertTypeId = "ATI";
    private const string JsonKeyAssociatedObjectId = "AOI";
	private const string JsonKeyChangeDate = "C";
    private const string JsonKeyDataTypeId = "DT";
    private const string JsonKeyDataTypeModifier = "DTM";
    private const string JsonKeyDerivativeTypeId = "DTI";
    private const string JsonKeyDimensionTypeId = "DMI";
    private const string JsonKeyDisplayTestTypeBitFlags = "DTTF";
    private const string JsonKeyDnsNameFilter = "DF";
    private const string JsonKeyDnsRecordTypeId = "DRI";
    /// <summary>
    /// The DNS record type has two keys: "DRI" pairs with the single nullable id _dnsRecordTypeId,
    /// and "DRBF" pairs with the long _dnsRecordTypeBitFlags.
    /// </summary>
    private const string JsonKeyDnsRecordTypeBitFlags = "DRBF";
    private const string JsonKeyDnsTtl = "DTTL";
    private const string JsonKeyEndpointNotificationTypeId = "ENTI";
    private const string JsonKeyFilterType = "FT";
    private const string JsonKeyFilterTypeValue = "FTV";
    private const string JsonKeyHistoricalReportTimeIntervalCount = "HRTIC";
    private const string JsonKeyHistoricalWarningReportTimeIntervalCount = "HWRTIC";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIdOld = "I";
    private const string JsonKeyInsightIndicatorKey = "IIK";
    private const string JsonKeyInsightTracepointId = "ITI";
    private const string JsonKeyInsightTracepointKey = "ITK";
    private const string JsonKeyIntervalTypeId = "ITY";
    private const string JsonKeyIsActive = "A";
    private const string JsonKeyListEndpointIds = "LE";
    private const string JsonKeyListFilters = "LF";
    private const string JsonKeyListNotificationGroupIds = "NG";
    private const string JsonKeyMetricTypeId = "MTI";
    private const string JsonKeyMonitorTypeBitFlags = "MF";
    private const string JsonKeyNameValue = "N";
    private const string JsonKeyNodeThresholdTypeId = "NTTI";
    private const string JsonKeyNotificationTypeId = "NTI";
    private const string JsonKeyReminderFreqMinutesCritical = "RFC";
    private const string JsonKeyReminderFreqMinutesWarning = "RFW";
    private const string JsonKeyReportPriorityId = "RPI";
    private const string JsonKeyReportTypeId = "RTI";
    private const string JsonKeyScheduleId = "SI";
    private const string JsonKeySyntheticErrorTypeBitFlags = "SEF";
    private const string JsonKeyThreshold = "TH";
    private const string JsonKeyThresholdCritical = "THC";
    private const string JsonKeyThresholdSeverity = "TS";
    private const string JsonKeyThresholdNodeToNodeCorrelation = "TN2N";
    private const string JsonKeyThresholdPercentage = "THP";
    private const string JsonKeyThresholdReportTimeIntervalCount = "THRTIC";
    private const string JsonKeyThresholdWarningReportTimeIntervalCount = "THWRTIC";
    private const string JsonKeyThresholdUniqueUsers = "THUU";
    private const string JsonKeyThresholdUsesOrOperator = "THUO";
    private const string JsonKeyTriggerConsecutiveRuns = "TRCR";
    private const string JsonKeyTriggerOperatorTypeId = "TROT";
    private const string JsonKeyTriggerRangeEnd = "TRRE";
    private const string JsonKeyTriggerRangeStart = "TRRS";
    private const string JsonKeyTriggerRegexMatch = "TRRM";
    private const string JsonKeyAnalyticsMetricTypeId = "AMT";
    #endregion

    #region ByteKeys
    /// <summary>
    /// Numeric keys for the binary form. Counting the four deprecated keys at the end, each value
    /// from 1 to 50 is used exactly once, so a new key has to take a number above 50. The CPMember
    /// attributes on the properties use these same numbers.
    /// </summary>
    private const byte ByteKeyAlertGroupId = 1;
    private const byte ByteKeyAlertGroupItemBitFlags = 3;
    /// <summary>
    /// AlertSubtypeIdOld still carries number 4 in its CPMember attribute, while AlertSubtypeId
    /// carries 46.
    /// </summary>
    private const byte ByteKeyAlertSubtypeIdOld = 4;     // deprecated, renamed to ByteKeyAlertSubtypeId
    private const byte ByteKeyAlertTriggerLevelId = 5;
    private const byte ByteKeyAlertTriggerTypeId = 6;
    private const byte ByteKeyAlertTypeId = 7;
    private const byte ByteKeyAssociatedObjectId = 8;
    private const byte ByteKeyChangeDate = 9;
    private const byte ByteKeyDataTypeId = 10;
    private const byte ByteKeyDataTypeModifier = 11;
    private const byte ByteKeyDnsNameFilter = 13;
    private const byte ByteKeyDnsRecordTypeId = 14;
    private const byte ByteKeyDnsTtl = 15;
    private const byte ByteKeyEndpointNotificationTypeId = 16;
    private const byte ByteKeyFilterType = 17;
    private const byte ByteKeyFilterTypeValue = 18;
    private const byte ByteKeyHistoricalReportTimeIntervalCount = 19;
    private const byte ByteKeyId = 20;
    private const byte ByteKeyIsActive = 21;
    private const byte ByteKeyListNotificationGroupIds = 23;
    private const byte ByteKeyMetricTypeId = 24;
    private const byte ByteKeyMonitorTypeBitFlags = 25;
    private const byte ByteKeyNodeThresholdTypeId = 26;
    private const byte ByteKeyNotificationTypeId = 27;
    private const byte ByteKeyReminderFreqMinutesCritical = 28;
    private const byte ByteKeyReminderFreqMinutesWarning = 29;
    private const byte ByteKeyReportPriorityId = 30;
    private const byte ByteKeyReportTypeId = 31;
    private const byte ByteKeySyntheticErrorTypeBitFlags = 33;
    private const byte ByteKeyThreshold = 34;

    private const byte ByteKeyThresholdPercentage = 35;
    private const byte ByteKeyThresholdReportTimeIntervalCount = 36;
    private const byte ByteKeyThresholdUsesOrOperator = 37;
    private const byte ByteKeyTriggerConsecutiveRuns = 38;
    private const byte ByteKeyTriggerOperatorTypeId = 39;
    private const byte ByteKeyTriggerRangeEnd = 40;
    private const byte ByteKeyTriggerRangeStart = 41;
	private const byte ByteKeyTriggerRegexMatch = 42;
	private const byte ByteKeyDnsRecordTypeBitFlags = 43;

    private const byte ByteKeyThresholdCritical = 44;
	private const byte ByteKeyThresholdSeverity = 45;
	private const byte ByteKeyAlertSubtypeId = 46;
    private const byte ByteKeyAnalyticsMetricTypeId = 47;
    private const byte ByteKeyThresholdWarningReportTimeIntervalCount = 48;
    private const byte ByteKeyHistoricalWarningReportTimeIntervalCount = 49;

    private const byte ByteKeyIntervalTypeId = 50;

    /// <summary>
    /// Numbers 2, 12, 22 and 32 stay declared under deprecated names, so they keep their place in
    /// the 1 to 50 sequence and are not handed out again.
    /// </summary>
    private const byte ByteKeyAlertInstructionsDeprecated = 2;
    private const byte ByteKeyDerivativeTypeIdDeprecated = 12;
    private const byte ByteKeyListFiltersDeprecated = 22;
    private const byte ByteKeyScheduleIdDeprecated = 32;

    /// <summary>
    /// Not a byte key despite its region: it is the DefaultValue given in the CPMember attribute of
    /// AlertTriggerTypeId.
    /// </summary>
    private const byte DefaultAlertTriggerTypeId = 1;
    #endregion

    private const long MatchByAsnDnsRecordTypeBitFlags = 134217729L;

    /// <summary>
    /// Backing fields of the members. In the nullable ones, null stands for unset and is kept apart
    /// from zero; for example, _triggerRangeStart null differs from a range that starts at 0.
    /// </summary>
    private AvailableAlertGroupItemFilterType _filterType;
    private bool _isActive;
    private bool _thresholdUsesOrOperator;
    /// <summary>
    /// A fresh item reports AvailableAlertSubtype.Unknown until AlertSubtypeId is assigned. The
    /// field is a ushort, wider than the byte returned by AlertSubtypeIdOld.
    /// </summary>
    private ushort _alertSubtypeId = (ushort) AvailableAlertSubtype.Unknown;
    private byte _alertTriggerLevelId;
    private byte _alertTypeId;
    private byte _dataTypeId;
    private byte _derivativeTypeId;
    private ushort _dimensionTypeId;
    private byte _nodeThresholdTypeId;
    private byte _notificationTypeId;
    private byte _endpointNotificationTypeId;
    private byte _reportPriorityId;
    private DateTime _changeDate;
    private short _reminderFreqMinutesWarning = DefaultFrequencyMinutes;
    private short _reminderFreqMinutesCritical = DefaultFrequencyMinutes;
    private float _dataTypeModifier;
    private float _thresholdPercentage;
    private byte _triggerOperatorTypeId;
    private short _historicalReportTimeIntervalCount;
    private short _thresholdReportTimeIntervalCount;
    private short? _metricTypeId;
    private int _id;
    private int _alertGroupId;
    private int _alertGroupItemBitFlags;
    private long _monitorTypeBitFlags;
    private int _associatedObjectId;
    private int? _insightTracepointId;
    private int? _scheduleId;
    private int? _syntheticErrorTypeBitFlags;
    private int? _triggerConsecutiveRuns;
    private long _threshold;
    private long? _thresholdUniqueUsers;
    private float? _triggerRangeStart;
    private float? _triggerRangeEnd;
    private string _filterTypeValue;
    private string _insightIndicatorKey;
    private string _insightTracepointKey;
    private string _nameValue;
    private string _triggerRegexMatch;

    /// <summary>
    /// Lists, strings and regex fields have no initializer here, so each starts as null until
    /// assigned.
    /// </summary>
    private List<int> _listNotificationGroupIds;
    private List<long> _listEndpointIds;
    private int? _dnsRecordTypeId;
    private long _dnsRecordTypeBitFlags;
    private long? _dnsTtl;
    private string _dnsNameFilter;
    private List<FeederAlertGroupItemFilter> _listFilters;
    private string _alertInstructions;
    private byte? _reportTypeId;
    /// <summary>
    /// The AlertTriggerTypeId setter resets this to false whenever the trigger type actually
    /// changes.
    /// </summary>
    private bool _hasAutoAdjusted;
    private bool _isPermittedForRealTimeAlerts;
    private bool _isReadFromBinary;
    private byte _reportPriorityIdOriginal;
    private byte? _syntheticNodeTestVersion;
    private byte? _transactionStepIndex;
    private HashSet<string> _setMatchExactValues;
    private int? _alertInstructionsId;
    private List<RestrictedIPData> _listAddressMatch;
    private List<RestrictedIPData> _listAddressStepType;
    private Regex _regexMatch;
    private Regex _regexStepTypeName;
    private short _historicalReportTimeIntervalCountOriginal;
    private short _thresholdReportTimeIntervalCountOriginal;
    private Regex _dnsRegexMatch;

    #region Tracing Alerts Json

    /// <summary>
    /// Key strings for tracing alert JSON. "name" and "comparison" recur under several constants
    /// because the same key text is used inside dimensions, dimension filters, metrics and query
    /// filters.
    /// </summary>
    public const string TracingAlertsKeyCommonComparison = "comparison";
    public const string TracingAlertsKeyCommonName = "name";

    public const string TracingAlertsKeyComparisonOperator = "operator";
    public const string TracingAlertsKeyComparisonOperatorNotEquals = "NE";
    public const string TracingAlertsKeyComparisonOperatorEquals = "EQ";
    public const string TracingAlertsKeyComparisonOperatorGreaterThan = "GT";
    public const string TracingAlertsKeyComparisonOperatorGreaterThanOrEquals = "GTE";
    public const string TracingAlertsKeyComparisonOperatorLessThan = "LT";
    public const string TracingAlertsKeyComparisonOperatorLessThanOrEquals = "LTE";
    public const string TracingAlertsKeyComparisonOperatorNotBetween = "NBT";
    public const string TracingAlertsKeyComparisonOperatorBetween = "BT";
    public const string TracingAlertsKeyComparisonOperatorIn = "IN";
    public const string TracingAlertsKeyComparisonOperatorNotIn = "!IN";

    public const string TracingAlertsKeyComparisonBooleanValue = "booleanValue";
    public const string TracingAlertsKeyComparisonNumericValue = "numericValue";
    public const string TracingAlertsKeyComparisonNumericValue2 = "numericValue2";
    public const string TracingAlertsKeyComparisonNumericValues = "numericValues";
    public const string TracingAlertsKeyComparisonStringValue = "stringValue";
    public const string TracingAlertsKeyComparisonStringValues = "stringValues";

    public const string TracingAlertsKeyDimensions = "dimensions";
    public const string TracingAlertsKeyDimensionName = "name";
    public const string TracingAlertsKeyDimensionNameService = "SERVICE";
    public const string TracingAlertsKeyDimensionFilter = "filter";
    public const string TracingAlertsKeyDimensionFilterComparison = "comparison";
    public const string TracingAlertsKeyDimensionFilterName = "name";
    public const string TracingAlertsKeyDimensionFilterNameNumberOfServices = "NUMBER_OF_SERVICES";

    public const string TracingAlertsKeyMetrics = "metrics";
    public const string TracingAlertsKeyMetricName = "name";
    public const string TracingAlertsKeyMetricNameResponseTime = "RESPONSE_TIME";
    public const string TracingAlertsKeyMetricNameRequests = "REQUESTS";
    public const string TracingAlertsKeyMetricNameErrors = "ERRORS";
    public const string TracingAlertsKeyMetricNameScore = "SCORE";
    public const string TracingAlertsKeyMetricThresholdComparison = "thresholdComparison";
    public const string TracingAlertsKeyMetricThresholdComparisonCriticalValue = "criticalValue";
    public const string TracingAlertsKeyMetricThresholdComparisonWarningValue = "warningValue";
    public const string TracingAlertsKeyMetricType = "type";
    public const string TracingAlertsKeyMetricTypeAverage = "AVERAGE";
    public const string TracingAlertsKeyMetricTypeMedian = "MEDIAN";
    public const string TracingAlertsKeyMetricTypeCount = "COUNT";
    public const string TracingAlertsKeyMetricTypeMin = "MIN";
    public const string TracingAlertsKeyMetricTypeMax = "MAX";
    public const string TracingAlertsKeyMetricTypeSum = "SUM";
    public const string TracingAlertsKeyMetricTypePercentile25 = "P25";
    public const string TracingAlertsKeyMetricTypePercentile75 = "P75";
    public const string TracingAlertsKeyMetricTypePercentile85 = "P85";
    public const string TracingAlertsKeyMetricTypePercentile95 = "P95";
    public const string TracingAlertsKeyMetricTypePercentile99 = "P99";

    public const string TracingAlertsKeyQueryFilters = "queryFilters";
    public const string TracingAlertsKeyQueryFilterComparison = "comparison";
    public const string TracingAlertsKeyQueryFilterName = "name";
    public const string TracingAlertsKeyQueryFilterNameServiceName = "SERVICE";
    public const string TracingAlertsKeyQueryFilterNameSystemId = "SYSTEM_ID";
    public const string TracingAlertsKeyQueryFilterNameTraceType = "TRACE_TYPE";

    public const string TracingAlertsKeyTimeFrameMinutes = "timeFrameMinutes";
    /// <summary>
    /// Time frame bounds in minutes: from 5 up to 4320, which is 72 hours.
    /// </summary>
    public const int TimeFrameMinutesMin = 5;
    public const int TimeFrameMinutesMax = 4320;
    private JsonObject _jsonTracingAlertRequest;
    private string _mostRecentTracingAlertRequestErrorMsg;

    #endregion

    /// <summary>
    /// The first CPMember argument matches ByteKeyAlertGroupId, 1. The members below follow the
    /// same pattern with 3, 4, 5, 6, 7 and 8, so a number changed here has to change in the
    /// byte-key table too.
    /// </summary>
    [CPMember(1, Min = 1, IsRequired = true)]
    [DataMember]
    public int AlertGroupId { get { return _alertGroupId; } set { _alertGroupId = value; } }

    /// <summary>
    /// Stored as a plain int. TypeOverride names the AvailableAlertGroupItemFlags enum whose bits
    /// this value holds.
    /// </summary>
    [CPMember(3, TypeOverride = typeof(AvailableAlertGroupItemFlags))]
    [DataMember]
    public int AlertGroupItemBitFlags { get { return _alertGroupItemBitFlags; } set { _alertGroupItemBitFlags = value; } }

    /// <summary>
    /// Carries a DataMember attribute but no CPMember. The byte key that names alert instructions,
    /// 2, is one of the deprecated keys.
    /// </summary>
    [DataMember]
    public string AlertInstructionsInfo
    {
        get
        {
            return _alertInstructions;
        }
        set
        {
            // SetMember receives the backing field by ref, the 2048-character cap and the
            // randomize key for alert instructions.
            ConfigParameter.SetMember(ref _alertInstructions, value, TriggerRegexMatchMaxLength, RandomizeAlertInstructionsKey);
        }
    }

    [CPMember(4, TypeOverride = typeof(AvailableAlertSubtype))]
    public byte AlertSubtypeIdOld
    {
        // Narrows AlertSubtypeId to a byte for old key 4. Values up to 255 pass through unchanged
        // and larger ones read as 0; for example, 46 gives 46 and 300 gives 0.
        get
        {
            return (byte)((AlertSubtypeId <= byte.MaxValue) ? AlertSubtypeId : 0);
        }
        set
        {
            ;
        }
    }
    
    /// <summary>
    /// Byte key 46 carries the full ushort value, so subtypes above 255 are not lost as they are
    /// under key 4.
    /// </summary>
    [CPMember(ByteKeyAlertSubtypeId, TypeOverride = typeof(AvailableAlertSubtype))]
    [DataMember]
    public ushort AlertSubtypeId { get { return _alertSubtypeId; } set { _alertSubtypeId = value; } }
    /// <summary>
    /// A plain cast of the stored number. C# does not check enum casts, so a value with no matching
    /// member still yields an AvailableAlertSubtype without error.
    /// </summary>
    public AvailableAlertSubtype AvailableAlertSubtype => (AvailableAlertSubtype)_alertSubtypeId;

    [CPMember(5, TypeOverride = typeof(AvailableAlertTriggerLevel))]
    [DataMember]
    public byte AlertTriggerLevelId { get { return _alertTriggerLevelId; } set { _alertTriggerLevelId = value; } }

    /// <summary>
    /// DefaultValue points at DefaultAlertTriggerTypeId, which is 1.
    /// </summary>
    [CPMember(6, DefaultValue = DefaultAlertTriggerTypeId, TypeOverride = typeof(AvailableAlertTriggerType))]
    [DataMember]
    public byte AlertTriggerTypeId
    {
        get
        {
            return _alertTriggerTypeId;
        }
        set
        {
            // Only a real change clears _hasAutoAdjusted. Assigning the current value again leaves
            // the flag as it was: with the flag true and the value at 2, setting 2 keeps it true,
            // while setting 3 makes it false.
            if (value != _alertTriggerTypeId)
            {
                _hasAutoAdjusted = false;
                _alertTriggerTypeId = value;
            }
        }
    }

    [CPMember(7, TypeOverride = typeof(AvailableAlertType))]
    [DataMember]
    public byte AlertTypeId { get { return _alertTypeId; } set { _alertTypeId = value; } }

    [CPMember(8)]
    [DataMember]
    public int AssociatedObjectId { get { return _associatedObjectId; } set { _associatedObjectId = value; } }
}
}
