/*
 * Defines part of the versioned alert-rule data object for one item in an alert group: the
 * identifiers and magic values it is stored and tested under, the fields that hold its state, and
 * the first of its public properties. Each property is tagged twice: CPMember gives it a one-byte
 * key and validation metadata, and DataMember puts it in the data contract. The name strings,
 * short JSON keys and byte keys are constants, so stored data and test setups stay matched to the
 * same member names across versions. Most properties read and write their backing field directly,
 * except AlertTriggerTypeId, which clears the _hasAutoAdjusted state when its value changes, and
 * AlertSubtypeIdOld, which derives its value from AlertSubtypeId.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [CPDataContract(3)]
    [DataContract]
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        /// <summary>
        /// Format version of this type, paired with JsonSizeV31 below; raising it means adding a
        /// matching JsonSizeVnn constant alongside the existing ones.
        /// </summary>
        public const byte CurrentVersionValue = 31;

        /// <summary>
        /// Literal class name used as the prefix of every Randomize key below, so renaming the
        /// class does not change those keys unless this string changes too.
        /// </summary>
        public const string ClassName = "FeederAlertGroupItem";
        #region Randomize Keys
        /// <summary>
        /// Each Randomize key is ClassName plus a separator and a member name, e.g.
        /// "FeederAlertGroupItem" + ".Version" gives "FeederAlertGroupItem.Version"; the resulting
        /// strings must stay distinct from each other, because each one identifies a single member.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAlertGroupIdKey = ClassName + ".AlertGroupId";
        public const string RandomizeAlertGroupItemBitFlagsKey = ClassName + ".AlertGroupItemBitFlags";
        /// <summary>
        /// Also passed by the AlertInstructionsInfo setter, so that member's input is tied to this
        /// key.
        /// </summary>
        public const string RandomizeAlertInstructionsKey = ClassName + ".AlertInstructions";
        /// <summary>
        /// The AlertSubtypeId keys come one per subtype family, so each family can be set on its
        /// own rather than through one shared key.
        /// </summary>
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
        public const string RandomizeAlertTypeIdKey = ClassName + ".AlertTypeId";
        public const string RandomizeAlertTriggerLevelIdKey = ClassName + ".AlertTriggerLevelId";
        public const string RandomizeAlertTriggerTypeIdKey = ClassName + ".AlertTriggerTypeId";
        public const string RandomizeAlertTriggerTypeIdTagFailureKey = ClassName + ".AlertTriggerTypeIdTagFailure";
        public const string RandomizeAssociatedObjectIdKey = ClassName + ".AssociatedObjectId";
        public const string RandomizeCountEndpointsKey = ClassName + ".CountEndpoints";
        public const string RandomizeCountFiltersKey = ClassName + ".CountFilters";
        public const string RandomizeDataTypeIdKey = ClassName + ".DataTypeId";
        public const string RandomizeDataTypeModifierKey = ClassName + ".DataTypeModifier";
        public const string RandomizeDerivativeTypeIdKey = ClassName + ".DerivativeTypeId";
        public const string RandomizeDimensionTypeIdKey = ClassName + ".DimensionTypeId";
        public const string RandomizeDisplayTestTypeBitFlagsKey = ClassName + ".DisplayTestTypeBitFlags";
        public const string RandomizeDnsRecordTypeIdKey = ClassName + ".DnsRecordTypeId";
        public const string RandomizeDnsTtlKey = ClassName + ".DnsTtl";
        public const string RandomizeDnsNameFilterKey = ClassName + ".DnsNameFilter";
        public const string RandomizeEndpointIdsKey = ClassName + ".EndpointIds";
        public const string RandomizeEndpointNotificationTypeIdKey = ClassName + ".EndpointNotificationTypeId";
        public const string RandomizeFilterTypeValueKey = ClassName + ".FilterTypeValue";
        /// <summary>
        /// The Has... keys stand alongside the value keys for members that are optional, so that
        /// whether a member is present and what value it holds are set separately.
        /// </summary>
        public const string RandomizeHasAlertInstructionsKey = ClassName + ".HasAlertInstructions";
        public const string RandomizeHasDimensionTypeIdKey = ClassName + ".HasDimensionTypeId";
        public const string RandomizeHasDisplayTestTypeBitFlagsKey = ClassName + ".HasDisplayTestTypeBitFlags";
        public const string RandomizeHasNameValueKey = ClassName + ".HasNameValue";
        public const string RandomizeHasReportTypeKey = ClassName + ".HasReportTypeId";
        public const string RandomizeHasThresholdUniqueUsersKey = ClassName + ".HasThresholdUniqueUsers";
        public const string RandomizeHistoricalReportTimeIntervalCountKey = ClassName + ".HistoricalReportTimeIntervalCount";
        public const string RandomizeHistoricalWarningReportTimeIntervalCountKey = ClassName + ".HistoricalWarningReportTimeIntervalCount";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeInsightIndicatorKeyKey = ClassName + ".InsightIndicatorKey";
        public const string RandomizeInsightTracepointIdKey = ClassName + ".InsightTracepointId";
        public const string RandomizeInsightTracepointKeyKey = ClassName + ".InsightTracepointKey";
        public const string RandomizeIntervalTypeIdKey = ClassName + ",IntervalTypeId";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeMetricTypeIdKey = ClassName + ".MetricTypeId";
        public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
        public const string RandomizeNameValueKey = ClassName + ".NameValue";
        public const string RandomizeNodeThresholdTypeIdKey = ClassName + ".NodeThresholdTypeId";
        public const string RandomizeNotificationGroupIdsKey = ClassName + ".NotificationGroupIds";
        public const string RandomizeNotificationTypeIdKey = ClassName + ".NotificationTypeId";
        public const string RandomizeReminderFreqMinutesWarningKey = ClassName + ".ReminderFreqMinutesWarning";
        public const string RandomizeReminderFreqMinutesCriticalKey = ClassName + ".ReminderFreqMinutesCritical";
        public const string RandomizeReportTypeIdKey = ClassName + ".ReportTypeId";
        public const string RandomizeScheduleIdKey = ClassName + ".ScheduleId";
        public const string RandomizeStepTypeKey = ClassName + ".StepType";
        public const string RandomizeSyntheticErrorTypeBitFlagsKey = ClassName + ".SyntheticErrorTypeBitFlags";
        public const string RandomizeThresholdCriticalKey = ClassName + ".ThresholdCritical";
        public const string RandomizeThresholdSeverityKey = ClassName + ".ThresholdSeverity";
        public const string RandomizeThresholdKey = ClassName + ".Threshold";
        public const string RandomizeThresholdNodeToNodeCorrelationKey = ClassName + ".ThresholdNodeToNodeCorrelation";
        public const string RandomizeThresholdPercentageKey = ClassName + ".ThresholdPercentage";
        public const string RandomizeThresholdReportTimeIntervalCountKey = ClassName + ".ThresholdReportTimeIntervalCount";
        public const string RandomizeThresholdWarningReportTimeIntervalCountKey = ClassName + ".ThresholdWarningReportTimeIntervalCount";
        public const string RandomizeThresholdUniqueUsersKey = ClassName + ".ThresholdUniqueUsers";
        public const string RandomizeThresholdUsesOrOperatorKey = ClassName + ".ThresholdUsersOrOperator";
        public const string RandomizeTriggerConsecutiveRunsKey = ClassName + ".TriggerConsecutiveRuns";
        public const string RandomizeTriggerOperatorTypeIdGlimpseKey = ClassName + ".TriggerOperatorTypeIdGlimpse";
        public const string RandomizeTriggerOperatorTypeIdKey = ClassName + ".TriggerOperatorTypeId";
        public const string RandomizeTriggerOperatorTypeIdAvailabilityKey = ClassName + ".TriggerOperatorTypeIdAvailability";
        public const string RandomizeTriggerRangeStartKey = ClassName + ".TriggerRangeStart";
        public const string RandomizeTriggerRangeStartAvailabilityKey = ClassName + ".TriggerRangeStartAvailability";
        public const string RandomizeTriggerRangeEndKey = ClassName + ".TriggerRangeEnd";
        public const string RandomizeTriggerRangeEndAvailabilityKey = ClassName + ".TriggerRangeEndAvailability";
        public const string RandomizeTriggerRegexMatchKey = ClassName + ".TriggerRegexMatch";
        public const string RandomizeAnalyticsMetricTypeIdKey = ClassName + ".AnalyticsMetricTypeIdKey";
        public const string RandomizeHasAnalyticsMetricTypeIdKey = ClassName + ".HasAnalyticsMetricTypeIdKey";
        #endregion

        /// <summary>
        /// Severity assumed when none is supplied; it is a byte, so any replacement must fit 0 to
        /// 255.
        /// </summary>
        public const byte DefaultThresholdSeverity = 1;

        /// <summary>
        /// Default trigger ratios for the two derivative trend-shift variants; the plain variant's
        /// default of .6 equals DerivativeTrendShiftTriggerMin below.
        /// </summary>
        public const double DerivativeTrendShiftTriggerDefault = .6;
        public const double DerivativeMedianTrendShiftTriggerDefault = .4;
        /// <summary>
        /// For each derivative variant the total window is historical plus recent: 24 + 6 = 30 for
        /// the median variant and 12 + 3 = 15 for the plain one, so changing one of these defaults
        /// means changing its total as well.
        /// </summary>
        public const int DerivativeMedianTrendShiftHistoricalWindowDefault = 24;
        public const int DerivativeMedianTrendShiftRecentWindowDefault = 6;
        public const int DerivativeMedianTrendShiftTotalWindowDefault = 30;
        public const int DerivativeTrendShiftHistoricalWindowDefault = 12;
        public const int DerivativeTrendShiftRecentWindowDefault = 3;
        public const int DerivativeTrendShiftTotalWindowDefault = 15;


        /// <summary>
        /// Upper bounds on interval counts for high-priority items; both are short, so any new
        /// limit must stay at or below 32767.
        /// </summary>
        public const short MaxHistoricalIntervalsHighPriority = 2016;
        public const short MaxThresholdIntervalsHighPriority = 288;
        /// <summary>
        /// Default length of the current window, in minutes.
        /// </summary>
        public const int DefaultCurrentWindowMinutes = 60;
        /// <summary>
        /// Length cap of 2048 characters, passed for AlertInstructionsInfo as well as for the
        /// trigger regex, so changing it affects both.
        /// </summary>
        private const int TriggerRegexMatchMaxLength = 2048;

        /// <summary>
        /// One size figure per format version. Versions 4 and 5 share 26 and versions 28 and 29
        /// share 51, so equal values across versions are expected. The figure for the current
        /// version 31 is JsonSizeV31 = 55.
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
        /// Default frequency of 1440 minutes, which is one day.
        /// </summary>
        private const short DefaultFrequencyMinutes = 1440;

        /// <summary>
        /// Bounds for the derivative trend-shift trigger, from .6 to 3 inclusive of the declared
        /// ends.
        /// </summary>
        private const float DerivativeTrendShiftTriggerMax = 3;
        private const float DerivativeTrendShiftTriggerMin = .6f;
        /// <summary>
        /// Caps on list sizes: at most 5 filters, 32 notification group ids and 32 endpoint ids.
        /// </summary>
        private const byte MaxFilters = 5;
        private const byte MaxNotificationGroupIds = 32;
        private const byte MaxEndpointIds = 32;

        /// <summary>
        /// Short JSON property names. Stored JSON is keyed by these strings, so changing one would
        /// stop data already written under the old name from matching, and no two members may share
        /// a value.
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
        /// Name for the DNS record-type bit flags, kept distinct from JsonKeyDnsRecordTypeId "DRI"
        /// because the id and the flag set are separate fields.
        /// </summary>
        private const string JsonKeyDnsRecordTypeBitFlags = "DRBF";
        private const string JsonKeyDnsTtl = "DTTL";
        private const string JsonKeyEndpointNotificationTypeId = "ENTI";
        private const string JsonKeyFilterType = "FT";
        private const string JsonKeyFilterTypeValue = "FTV";
        private const string JsonKeyHistoricalReportTimeIntervalCount = "HRTIC";
        private const string JsonKeyHistoricalWarningReportTimeIntervalCount = "HWRTIC";
        /// <summary>
        /// JsonKeyId "ID" is the current name for the Id, while JsonKeyIdOld "I" keeps the earlier
        /// name available for data written with it.
        /// </summary>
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

        /// <summary>
        /// One-byte member keys used by the CPMember attributes. Values run from 1 to 50, and 2,
        /// 12, 22 and 32 are held by the ...Deprecated constants further down, so a new key must
        /// avoid every value already listed there as well as here.
        /// </summary>
        private const byte ByteKeyAlertGroupId = 1;
        private const byte ByteKeyAlertGroupItemBitFlags = 3;
        /// <summary>
        /// Key 4 belongs to the byte-sized AlertSubtypeIdOld, while key 46 (ByteKeyAlertSubtypeId)
        /// carries the full ushort subtype, so both members can be keyed at once.
        /// </summary>
        private const byte ByteKeyAlertSubtypeIdOld = 4;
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
        /// <summary>
        /// Keys from 43 upward were placed after the original numbering rather than filling gaps,
        /// which keeps every earlier key's meaning unchanged.
        /// </summary>
        private const byte ByteKeyDnsRecordTypeBitFlags = 43;
        private const byte ByteKeyThresholdCritical = 44;
        private const byte ByteKeyThresholdSeverity = 45;
        private const byte ByteKeyAlertSubtypeId = 46;
        private const byte ByteKeyAnalyticsMetricTypeId = 47;
        private const byte ByteKeyThresholdWarningReportTimeIntervalCount = 48;
        private const byte ByteKeyHistoricalWarningReportTimeIntervalCount = 49;
        private const byte ByteKeyIntervalTypeId = 50;

        /// <summary>
        /// Backing fields for the public properties. Nullable types (int?, long?, float?, byte?,
        /// short?) let a member be unset, which is distinct from holding zero.
        /// </summary>
        private AvailableAlertGroupItemFilterType _filterType;
        private bool _isActive;
        private bool _thresholdUsesOrOperator;
        /// <summary>
        /// The subtype is stored as ushort, so values above 255 are possible; AlertSubtypeIdOld
        /// reports 0 for those.
        /// </summary>
        private ushort _alertSubtypeId;
        private byte _alertTriggerLevelId;
        private byte _alertTypeId;
        private byte _dataTypeId;
        private float _dataTypeModifier;
        private byte _derivativeTypeId;
        private ushort _dimensionTypeId;
        private byte _nodeThresholdTypeId;
        private byte _notificationTypeId;
        private byte _endpointNotificationTypeId;
        private DateTime _changeDate;
        private float _thresholdPercentage;
        private byte _triggerOperatorTypeId;
        private short _historicalReportTimeIntervalCount;
        private short _thresholdReportTimeIntervalCount;
        private short? _metricTypeId;

        private int _id;
        private int _alertGroupId;
        /// <summary>
        /// Flag set interpreted through AvailableAlertGroupItemFlags, per the TypeOverride on
        /// AlertGroupItemBitFlags.
        /// </summary>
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
        private short _reminderFreqMinutesWarning;
        private short _reminderFreqMinutesCritical;

        /// <summary>
        /// Lists for notification group ids, endpoint ids and filters, capped by
        /// MaxNotificationGroupIds, MaxEndpointIds and MaxFilters; none of them is initialized
        /// here, so each starts as null.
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
        /// Cleared by the AlertTriggerTypeId setter whenever the trigger type changes, so that it
        /// never outlives a change of trigger type.
        /// </summary>
        private bool _hasAutoAdjusted;
        private bool _isPermittedForRealTimeAlerts;
        /// <summary>
        /// The fields from here down carry no DataMember or CPMember attribute, so they hold
        /// per-instance working state rather than serialized members.
        /// </summary>
        private bool _isReadFromBinary;
        private byte _reportPriorityIdOriginal;
        private byte? _syntheticNodeTestVersion;

        private byte? _transactionStepIndex;

        /// <summary>
        /// Cached matching objects (a set of exact values, IP ranges and compiled Regex instances);
        /// none of them is exposed through the properties shown here.
        /// </summary>
        private HashSet<string> _setMatchExactValues;
        private int? _alertInstructionsId;
        private List<MivoRia.Common.Server.Restricted.RestrictedIPData> _listAddressMatch;
        private List<MivoRia.Common.Server.Restricted.RestrictedIPData> _listAddressStepType;
        private Regex _regexMatch;
        private Regex _regexStepTypeName;
        /// <summary>
        /// Byte keys 32, 12, 2 and 22 stay reserved under these names so the numbers are not handed
        /// to new members.
        /// </summary>
        private const byte ByteKeyScheduleIdDeprecated = 32;
        private const byte ByteKeyDerivativeTypeIdDeprecated = 12;
        private const byte ByteKeyAlertInstructionsDeprecated = 2;
        private const byte ByteKeyListFiltersDeprecated = 22;
        /// <summary>
        /// Default trigger type of 1, also passed to CPMember as the DefaultValue of
        /// AlertTriggerTypeId.
        /// </summary>
        private const byte DefaultAlertTriggerTypeId = 1;
        private const long MatchByAsnDnsRecordTypeBitFlags = 134217729L;
        /// <summary>
        /// Short counterparts of _historicalReportTimeIntervalCount and
        /// _thresholdReportTimeIntervalCount, held under a separate name so the two can differ.
        /// </summary>
        private short _historicalReportTimeIntervalCountOriginal;
        private short _thresholdReportTimeIntervalCountOriginal;
        private Regex _dnsRegexMatch;

        #region JSON key-values for Tracing alerts
        // Keys
        public const string TracingAlertsKeyCommonComparison = "comparison";
        /// <summary>
        /// Several of these key constants share one literal, such as "name" for the common,
        /// dimension, dimension-filter, metric and query-filter names and "comparison" for three
        /// comparison keys, so comparing strings cannot tell them apart; what a given constant
        /// refers to depends on where it is used.
        /// </summary>
        public const string TracingAlertsKeyCommonName = "name";
        public const string TracingAlertsKeyComparisonOperator = "operator";
        public const string TracingAlertsKeyDimensions = "dimensions";
        public const string TracingAlertsKeyDimensionName = "name";
        public const string TracingAlertsKeyDimensionFilter = "filter";
        public const string TracingAlertsKeyDimensionFilterComparison = "comparison";
        public const string TracingAlertsKeyDimensionFilterName = "name";
        public const string TracingAlertsKeyComparisonBooleanValue = "booleanValue";
        public const string TracingAlertsKeyComparisonNumericValue = "numericValue";
        public const string TracingAlertsKeyComparisonNumericValue2 = "numericValue2";
        public const string TracingAlertsKeyComparisonNumericValues = "numericValues";
        public const string TracingAlertsKeyComparisonStringValue = "stringValue";
        public const string TracingAlertsKeyComparisonStringValues = "stringValues";
        public const string TracingAlertsKeyMetrics = "metrics";
        public const string TracingAlertsKeyMetricName = "name";
        public const string TracingAlertsKeyMetricThresholdComparison = "thresholdComparison";
        public const string TracingAlertsKeyMetricThresholdComparisonCriticalValue = "criticalValue";
        public const string TracingAlertsKeyMetricThresholdComparisonWarningValue = "warningValue";
        public const string TracingAlertsKeyMetricType = "type";
        public const string TracingAlertsKeyQueryFilters = "queryFilters";
        public const string TracingAlertsKeyQueryFilterComparison = "comparison";
        public const string TracingAlertsKeyQueryFilterName = "name";
        public const string TracingAlertsKeyTimeFrameMinutes = "timeFrameMinutes";
        // Values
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
        /// <summary>
        /// SERVICE appears as both a dimension name and a query-filter name, under two separate
        /// constants with the same value.
        /// </summary>
        public const string TracingAlertsKeyDimensionNameService = "SERVICE";
        public const string TracingAlertsKeyDimensionFilterNameNumberOfServices = "NUMBER_OF_SERVICES";
        public const string TracingAlertsKeyMetricNameResponseTime = "RESPONSE_TIME";
        public const string TracingAlertsKeyMetricNameRequests = "REQUESTS";
        public const string TracingAlertsKeyMetricNameErrors = "ERRORS";
        public const string TracingAlertsKeyMetricNameScore = "SCORE";
        public const string TracingAlertsKeyMetricTypeAverage = "AVERAGE";
        public const string TracingAlertsKeyMetricTypeMedian = "MEDIAN";
        public const string TracingAlertsKeyMetricTypeCount = "COUNT";
        public const string TracingAlertsKeyMetricTypeMin = "MIN";
        public const string TracingAlertsKeyMetricTypeMax = "MAX";
        public const string TracingAlertsKeyMetricTypeSum = "SUM";
        /// <summary>
        /// Percentile metric types are P plus the percentile, e.g. P95 for the 95th percentile.
        /// </summary>
        public const string TracingAlertsKeyMetricTypePercentile25 = "P25";
        public const string TracingAlertsKeyMetricTypePercentile75 = "P75";
        public const string TracingAlertsKeyMetricTypePercentile85 = "P85";
        public const string TracingAlertsKeyMetricTypePercentile95 = "P95";
        public const string TracingAlertsKeyMetricTypePercentile99 = "P99";
        public const string TracingAlertsKeyQueryFilterNameServiceName = "SERVICE";
        public const string TracingAlertsKeyQueryFilterNameSystemId = "SYSTEM_ID";
        public const string TracingAlertsKeyQueryFilterNameTraceType = "TRACE_TYPE";
        /// <summary>
        /// Tracing time frames are bounded to 5 through 4320 minutes.
        /// </summary>
        public const int TimeFrameMinutesMin = 5;
        public const int TimeFrameMinutesMax = 4320; // 3 days
        #endregion

        /// <summary>
        /// Working state for tracing alerts: a JSON request object and the text of the most recent
        /// request error; neither carries a serialization attribute.
        /// </summary>
        private JsonObject _jsonTracingAlertRequest;
        private string _mostRecentTracingAlertRequestErrorMsg;
        /// <summary>
        /// Backing field for AlertTriggerTypeId; it is declared here after the tracing constants,
        /// so it is easy to miss when scanning the other fields.
        /// </summary>
        private byte _alertTriggerTypeId;
        
        /// <summary>
        /// AlertGroupId is marked required with a minimum of 1, so the int default of 0 does not
        /// meet its declared rule and the value must be set.
        /// </summary>
        [CPMember((byte)ByteKeyAlertGroupId, Min = 1, IsRequired = true)]
        [DataMember]
        public int AlertGroupId {  get { return _alertGroupId; } set { _alertGroupId = value; } }

        /// <summary>
        /// Stored as a plain int, while the TypeOverride declares that it is read as
        /// AvailableAlertGroupItemFlags.
        /// </summary>
        [CPMember((byte)ByteKeyAlertGroupItemBitFlags, TypeOverride = typeof(AvailableAlertGroupItemFlags))]
        [DataMember]
        public int AlertGroupItemBitFlags { get { return _alertGroupItemBitFlags; } set { _alertGroupItemBitFlags = value; } }

        /// <summary>
        /// Has DataMember but no CPMember, so it gets no byte key; the byte key 2 that was once
        /// associated with alert instructions survives only as ByteKeyAlertInstructionsDeprecated.
        /// </summary>
        [DataMember]
        public string AlertInstructionsInfo { get { return _alertInstructions; } set { ConfigParameter.SetMember<string>(ref this._alertInstructions, value, TriggerRegexMatchMaxLength, RandomizeAlertInstructionsKey); } }

        /// <summary>
        /// A byte view of AlertSubtypeId for key 4: a subtype of 200 reads as 200, while 300 cannot
        /// fit a byte and reads as 0. The setter discards its value, so writing this member never
        /// changes AlertSubtypeId. It has no DataMember attribute.
        /// </summary>
        [CPMember((byte)ByteKeyAlertSubtypeIdOld, TypeOverride = typeof(AvailableAlertSubtype))]
        public byte AlertSubtypeIdOld { get { return AlertSubtypeId <= byte.MaxValue ? (byte)AlertSubtypeId : (byte)0; } set { } }

        /// <summary>
        /// Full-width subtype under byte key 46; AlertSubtypeIdOld is computed from this value on
        /// every read.
        /// </summary>
        [CPMember((byte)ByteKeyAlertSubtypeId, TypeOverride = typeof(AvailableAlertSubtype))]
        [DataMember]
        public ushort AlertSubtypeId { get { return _alertSubtypeId; } set { _alertSubtypeId = value; } }

        /// <summary>
        /// Trigger level id, interpreted through AvailableAlertTriggerLevel.
        /// </summary>
        [CPMember((byte)ByteKeyAlertTriggerLevelId, TypeOverride = typeof(AvailableAlertTriggerLevel))]
        [DataMember]
        public byte AlertTriggerLevelId { get { return _alertTriggerLevelId; } set { _alertTriggerLevelId = value; } }

        /// <summary>
        /// Declares a default of 1 through DefaultAlertTriggerTypeId; the field itself starts at 0
        /// until something assigns it.
        /// </summary>
        [CPMember((byte)ByteKeyAlertTriggerTypeId, DefaultValue = DefaultAlertTriggerTypeId, TypeOverride = typeof(AvailableAlertTriggerType))]
        [DataMember]
        public byte AlertTriggerTypeId
        {
            get => _alertTriggerTypeId;
            set
            {
                // _hasAutoAdjusted is cleared only on an actual change: going from 1 to 2 clears
                // it, while assigning 2 when the value is already 2 leaves it as it was.
                if (value != _alertTriggerTypeId)
                {
                    _hasAutoAdjusted = false;
                }
                // The assignment happens after the comparison, so the check compares against the
                // previous value; reversing these two steps would make the check never see a
                // change.
                _alertTriggerTypeId = value;
            }
        }

        /// <summary>
        /// Alert type id, interpreted through AvailableAlertType.
        /// </summary>
        [CPMember((byte)ByteKeyAlertTypeId, TypeOverride = typeof(AvailableAlertType))]
        [DataMember]
        public byte AlertTypeId { get { return _alertTypeId; } set { _alertTypeId = value; } }

        /// <summary>
        /// Id of the object this item is linked to, keyed by byte 8; unlike AlertGroupId it
        /// declares no minimum and is not marked required.
        /// </summary>
        [CPMember((byte)ByteKeyAssociatedObjectId)]
        [DataMember]
        public int AssociatedObjectId { get { return _associatedObjectId; } set { _associatedObjectId = value; } }
    }
}
