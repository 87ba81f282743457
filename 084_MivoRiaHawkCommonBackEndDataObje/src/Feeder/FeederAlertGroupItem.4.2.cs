/*
 * Fills an alert group item with random values and offers helpers that read or bound its fields.
 * Randomize first draws Version from the parameter dictionary, then resets alert defaults, draws
 * the alert type and subtype, and lets the alert type and an ascending chain of Version thresholds
 * decide which other fields are drawn, cleared or constrained. GetTagTypeId, IsMonitorTypeTargeted
 * and IsAlertSubtypeMatch read the subtype, metric type and monitor flags that Randomize sets. The
 * Add methods append to lists that are created on first use and are capped in length. AutoAdjust
 * runs at most once per instance: it saves the priority and interval counts into the Original
 * fields, then lowers the priority and caps the counts.
 */
using MivoRia.Common.Core.Extension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData,
        ICloneable,
        IComparable<FeederAlertGroupItem>,
        IDataValidator,
        IEquatable<FeederAlertGroupItem>,
        IIsActive,
        IJsonReaderWriter,
        IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter,
        IKey,
        IMonitorHeaderContentFooterPivoted,
        IMonitorHeaderPivoted,
        IMonitorHeader,
        IMonitorContentPivoted,
        IMonitorContent,
        IMonitorFooter,
        IName,
        IRandomize
    {
        #region Public Methods

        /// <summary>
        /// Draws every field through RandomizeUtility using the Randomize* parameter keys. Version
        /// is drawn first because each later "Version &gt; n" test reads it. A Version of 10, for
        /// example, passes the tests for 2, 4, 5, 6, 7, 8 and 9 but skips every block that needs
        /// more than 11.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // This must come before any other assignment, since every version-gated block below
            // depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            #region Alert

            // These defaults apply to every alert type, and the type switch below overrides only
            // some of them. The trigger type stays TimeTransaction and the operator stays Equals
            // unless the type's case redraws them.
            _alertGroupId = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupId);
            _alertTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTypeId);
            _alertSubtypeId = 0;
            _alertTriggerLevelId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerLevelId);
            _alertTriggerTypeId = (byte)AvailableAlertTriggerType.TimeTransaction;
            _triggerOperatorTypeId = (byte)AvailableTriggerOperatorType.Equals;
            _listEndpointIds = null;
            ClearLight();
            _nodeThresholdTypeId = (byte)AvailableNodeThresholdType.None;
            // From version 3 the trigger range starts as null, and in older versions it starts at
            // 0. The trigger-range switch later stores only positive values, so an undrawn bound
            // keeps this starting value.
            if (Version > 2)
            {
                _triggerRangeStart = null;
                _triggerRangeEnd = null;
                // IsActive is drawn only above version 4, and the item bit flags only above
                // version 5, so older versions keep whatever those fields already held.
                if (Version > 4)
                {
                    _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
                    if (Version > 5) _alertGroupItemBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupItemBitFlags);
                }
            }
            else
            {
                _triggerRangeStart = 0;
                _triggerRangeEnd = 0;
            }

            // resolve the alert subtype and any dependant options
            _alertSubtypeId = (ushort)GetRandomizedAlertSubTypeByAlertType((AvailableAlertType)_alertTypeId, parameters);

            // Above version 12 the monitor flags come from a long draw, and older versions use an
            // int draw.
            if (Version > 12) _monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
            else _monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);

            // True when any real-user monitor bit is set. This value later decides whether the
            // filter list is built.
            var isMonitorTypeTargetingRealUser = 0 < (SyntheticUtility.MonitorTypeBitFlagsRealUser & _monitorTypeBitFlags);
            var availableAlertType = (AvailableAlertType)_alertTypeId;
            switch (availableAlertType)
            {
                case AvailableAlertType.AvailabilityDueToHttpResponseMessage:
                case AvailableAlertType.PartitionTestReportMetric:
                case AvailableAlertType.Insight:
                case AvailableAlertType.Status:
                    _alertTriggerTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerTypeId);
                    _triggerOperatorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeId);
                    _nodeThresholdTypeId = RandomizeUtility.RandomByte(parameters, RandomizeNodeThresholdTypeId);
                    // Above version 3, Status and Insight items get an associated object id. Older
                    // versions fall back to the None subtype instead.
                    if (availableAlertType == AvailableAlertType.Status || availableAlertType == AvailableAlertType.Insight)
                    {
                        if (Version > 3) _associatedObjectId = RandomizeUtility.RandomInt(parameters, RandomizeAssociatedObjectId);
                        else _alertSubtypeId = (ushort)AvailableAlertSubtype.None;
                    }
                    else if (availableAlertType == AvailableAlertType.PartitionTestReportMetric)
                    {
                        // Above version 17 a metric type is drawn. A positive metric type sets the
                        // subtype to None, so IsAlertSubtypeMatch must match through the metric
                        // type. Zero or a negative value is cleared to null.
                        if (Version > 17)
                        {
                            _metricTypeId = RandomizeUtility.RandomShort(parameters, RandomizeMetricTypeId);
                            if (0 < _metricTypeId.Value) _alertSubtypeId = (ushort)AvailableAlertSubtype.None;
                            else _metricTypeId = null;
                        }
                    }
                    break;
                case AvailableAlertType.Predictive:
                    // Predictive DNS options exist only above version 14. A drawn record type of 0
                    // means none and becomes null.
                    if (Version > 14)
                    {
                        _dnsRecordTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDnsRecordTypeId);
                        if (_dnsRecordTypeId == 0) _dnsRecordTypeId = null;
                        // Above version 25 a single record type id is turned into a bit mask, and
                        // the id is cleared. For example, id 3 becomes 1 << 3 = 8. The ASN mask is
                        // used only when no record type was drawn.
                        if (Version > 25)
                        {
                            if (_dnsRecordTypeId != null)
                            {
                                _dnsRecordTypeBitFlags = 1 << _dnsRecordTypeId.Value;
                                _dnsRecordTypeId = null;
                            }
                            else if (DoMatchByAsn)
                            {
                                _dnsRecordTypeBitFlags = MatchByAsnDnsRecordTypeBitFlags;
                            }
                        }
                        // A TTL of 0 is stored as null. The DNS name filter is drawn only above
                        // version 15.
                        _dnsTtl = RandomizeUtility.RandomLong(parameters, RandomizeDnsTtl);
                        if (0 == _dnsTtl) _dnsTtl = null;
                        if (Version > 15)
                        {
                            DnsNameFilter = RandomizeUtility.RandomString(parameters, RandomizeDnsNameFilter);
                        }
                    }
                    else
                    {
                        _alertSubtypeId = (ushort)AvailableAlertSubtype.None;
                    }
                    break;
                case AvailableAlertType.Glimpse:
                case AvailableAlertType.GlimpseTrend:
                    // Glimpse items redraw the operator only above version 16, and older versions
                    // keep the Equals default.
                    if (Version > 16) _triggerOperatorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeIdGlimpse);
                    break;
                case AvailableAlertType.TagFailure:
                    // TagFailure draws its trigger type from its own parameter key.
                    // SyntheticFailure uses the general key.
                    _alertTriggerTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerTypeIdTagFailure);
                    break;
                case AvailableAlertType.SyntheticFailure:
                    _alertTriggerTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerTypeId);
                    break;
            }

            #endregion Alert

            // the rest
            _changeDate = DateTime.UtcNow;
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            // Filters are built only for real-user monitor types above version 16. The HashSet
            // keeps the first filter for each FilterType and drops later ones. So a count of 4
            // where two filters share a type gives 3 entries, and the AddFilter cap of 5 is not
            // applied here.
            if (isMonitorTypeTargetingRealUser && Version > 16)
            {
                var countFilters = RandomizeUtility.RandomByte(parameters, RandomizeCountFilters);
                if (0 < countFilters)
                {
                    var set = new HashSet<AvailableLightCustomReportNonDateKey>();
                    _listFilters = new List<FeederAlertGroupItemFilter>(countFilters);
                    for (byte i = 0; i < countFilters; ++i)
                    {
                        var filter = RandomizeUtility.RandomizeObject<FeederAlertGroupItemFilter>(parameters);
                        if (set.Add(filter.FilterType)) _listFilters.Add(filter);
                    }
                }
            }

            // destinations
            var val = RandomizeUtility.RandomString(parameters, RandomizeNotificationGroupIds);
            // The notification group ids come from a comma-separated string, parsed with the
            // invariant culture. For example, "12,40" yields the list 12 and 40.
            if (null != val)
            {
                var tokens = val.Split(',');
                if (0 < tokens.Length)
                {
                    _listNotificationGroupIds = new List<int>(tokens.Length);
                    foreach (var token in tokens)
                    {
                        _listNotificationGroupIds.Add(int.Parse(token, CultureInfo.InvariantCulture));
                    }
                }
            }
            _notificationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeNotificationTypeId);
            _reminderFreqMinutesWarning = RandomizeUtility.RandomShort(parameters, RandomizeReminderFreqMinutesWarning);
            _reminderFreqMinutesCritical = RandomizeUtility.RandomShort(parameters, RandomizeReminderFreqMinutesCritical);
            // The critical and warning reminder frequencies are passed by reference, so this call
            // may change either of them.
            MathUtility.VerifyRange(ref _reminderFreqMinutesCritical, ref _reminderFreqMinutesWarning);
            // The priority is zeroed here, and AutoAdjust later saves it and replaces it with Low.
            _reportPriorityId = 0;

            _threshold = RandomizeUtility.RandomLong(parameters, RandomizeThreshold);
            ThresholdCritical = 0;
            ThresholdSeverity = 1;
            // Only Glance items above version 26 get a critical threshold. A nonzero critical
            // value is raised to at least one above the threshold, so a threshold of 100 with a
            // drawn 50 gives 101. A value of 0 stays as "no critical". Severity stays 1 unless the
            // version is above 27.
            if (_alertTypeId == (int)AvailableAlertType.Glance && Version > 26)
            {
                ThresholdCritical = RandomizeUtility.RandomLong(parameters, RandomizeThresholdCritical);
                if (ThresholdCritical != 0)
                    ThresholdCritical = Math.Max(_threshold + 1, ThresholdCritical);

                if (Version > 27)
                    ThresholdSeverity = RandomizeUtility.RandomByte(parameters, RandomizeThresholdSeverity);
            }

            // candidate
            _thresholdPercentage = RandomizeUtility.RandomFloat(parameters, RandomizeThresholdPercentage);
            _thresholdReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeThresholdReportTimeIntervalCount);
            _historicalReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeHistoricalReportTimeIntervalCount);
            MathUtility.VerifyRange(ref _thresholdReportTimeIntervalCount, ref _historicalReportTimeIntervalCount);
            // The OR operator can be set only when both the threshold and the percentage are
            // positive. Otherwise it is false and the random boolean is not drawn.
            _thresholdUsesOrOperator = 0 < _threshold && 0 < _thresholdPercentage && RandomizeUtility.RandomBoolean(parameters, RandomizeThresholdUsesOrOperator);

            // trigger range
            var isOperatorBetween = 0 == _alertTriggerLevelId;
            // Bounds are drawn as ints and kept as floats because the range fields hold float
            // values.
            float rangeStart = RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeStart);
            float rangeEnd = isOperatorBetween ? RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeEnd) : 0;
            switch (availableAlertType)
            {
                // Availability redraws the operator and both bounds from its own keys and orders
                // the bounds by reference. Only positive bounds replace the null or 0 set earlier.
                case AvailableAlertType.Availability:
                    _triggerOperatorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeIdAvailability);
                    rangeStart = RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeStartAvailability);
                    if (isOperatorBetween)
                    {
                        rangeEnd = RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeEndAvailability);
                        MathUtility.VerifyRange(ref rangeEnd, ref rangeStart);
                    }
                    if (0 < rangeStart) _triggerRangeStart = rangeStart;
                    if (0 < rangeEnd) _triggerRangeEnd = rangeEnd;
                    break;
                case AvailableAlertType.AvailabilityDueToHttpResponseMessage:
                case AvailableAlertType.PartitionTestReportMetric:
                    // For the RangeContainedBy and RangeContainsIncluding operators the arguments
                    // are passed as end then start, and for every other operator as start then
                    // end.
                    if (_triggerOperatorTypeId == (byte)AvailableTriggerOperatorType.RangeContainedBy || _triggerOperatorTypeId == (byte)AvailableTriggerOperatorType.RangeContainsIncluding)
                    {
                        MathUtility.VerifyRange(ref rangeEnd, ref rangeStart);
                    }
                    else
                    {
                        MathUtility.VerifyRange(ref rangeStart, ref rangeEnd);
                    }
                    if (0 < rangeStart) _triggerRangeStart = rangeStart;
                    if (0 < rangeEnd) _triggerRangeEnd = rangeEnd;
                    break;
                case AvailableAlertType.CountCheckLimit:
                case AvailableAlertType.ContentMatch:
                case AvailableAlertType.NetworkThresholds:
                case AvailableAlertType.Predictive:
                    // Only these four alert types draw a regex match string.
                    TriggerRegexMatch = RandomizeUtility.RandomString(parameters, RandomizeTriggerRegexMatch);
                    break;
            }
            // Each deeper block requires all the version thresholds around it, so the data type is
            // drawn above 6, the modifier above 7 and the derivative type above 8.
            if (Version > 6)
            {
                _dataTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDataTypeId);
                if (Version > 7)
                {
                    // The modifier is drawn only for the UserExperience data type.
                    if ((byte)AvailableAlertDataType.UserExperience == _dataTypeId)
                        _dataTypeModifier = RandomizeUtility.RandomByte(parameters, RandomizeDataTypeModifier);
                    if (Version > 8)
                    {
                        _derivativeTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDerivativeTypeId);

                        if (Version > 9)
                        {
                            // step
                            _filterType = (AvailableAlertGroupItemFilterType)RandomizeUtility.RandomByte(parameters, RandomizeStepType);
                            switch (_filterType)
                            {
                                case AvailableAlertGroupItemFilterType.Ip:
                                    // The value is built as a dotted four-part string, with each
                                    // part drawn between 1 and byte.MaxValue.
                                    FilterTypeValue = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                                        RandomizeUtility.RandomInt(1, byte.MaxValue, true),
                                        RandomizeUtility.RandomInt(1, byte.MaxValue, true),
                                        RandomizeUtility.RandomInt(1, byte.MaxValue, true),
                                        RandomizeUtility.RandomInt(1, byte.MaxValue, true));
                                    break;

                                case AvailableAlertGroupItemFilterType.IndividualNodeNumber:
                                    // Node numbers are drawn between 1 and 12 and stored as
                                    // invariant-culture text.
                                    FilterTypeValue = RandomizeUtility.RandomInt(1, 12, true).ToString(CultureInfo.InvariantCulture);
                                    break;

                                case AvailableAlertGroupItemFilterType.NodeName:
                                    FilterTypeValue = RandomizeUtility.RandomString(parameters, RandomizeFilterTypeValue);
                                    break;
                            }

                            if (Version > 11)
                            {
                                #region Predictive related

                                // Error bit flags are drawn only when the trigger type is
                                // SyntheticFailure. A value of 0 is stored as null.
                                if ((byte)AvailableAlertTriggerType.SyntheticFailure == _alertTriggerTypeId)
                                {
                                    _syntheticErrorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticErrorTypeBitFlags);
                                    if (0 == _syntheticErrorTypeBitFlags) _syntheticErrorTypeBitFlags = null;
                                }

                                // When consecutivity applies, the run count is forced to at least
                                // 1, so a drawn 0 or negative value becomes 1.
                                if (DoCheckForConsecutivity) _triggerConsecutiveRuns = Math.Max(1, RandomizeUtility.RandomInt(parameters, RandomizeTriggerConsecutiveRuns));

                                #endregion Predictive related

                                if (Version > 17)
                                {
                                    _scheduleId = RandomizeUtility.RandomInt(parameters, RandomizeScheduleId);
                                    // A schedule id that is not positive is stored as null.
                                    if (!(0 < _scheduleId)) _scheduleId = null;
                                    if (Version > 18)
                                    {
                                        _endpointNotificationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeEndpointNotificationTypeId);
                                        if (Version > 19)
                                        {
                                            // Instructions are drawn only when the
                                            // HasAlertInstructions coin comes up true.
                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAlertInstructions)) AlertInstructionsInfo = RandomizeUtility.RandomString(parameters, RandomizeAlertInstructions);
                                            if (Version > 21)
                                            {
                                                // The report type is reset to null first, so it is
                                                // set only when the HasReportType coin is true.
                                                _reportTypeId = null;
                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasReportType)) _reportTypeId = RandomizeUtility.RandomByte(parameters, RandomizeReportTypeId);
                                                if (Version > 22)
                                                {
                                                    // The endpoint list is passed by reference to
                                                    // replace the null assigned at the start. Its length
                                                    // comes from the CountEndpoints key.
                                                    RandomizeUtility.RandomizeNumericList(ref _listEndpointIds, parameters, RandomizeEndpointIds, RandomizeCountEndpoints, true);
                                                    if (Version > 23)
                                                    {
                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNameValue)) NameValue = RandomizeUtility.RandomString(parameters, RandomizeNameValue);

                                                        // The node-monitor test is computed once here. It
                                                        // allows the dimension and unique-user fields and,
                                                        // from version 25, blocks the display-test flags and
                                                        // correlation.
                                                        var hasMonitorTypeBitFlagsNode = SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, AvailableMonitorType.Node);
                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDimensionTypeId))
                                                        {
                                                            // The insight indicator key is set only for Insight
                                                            // alert types, and only when the HasDimensionTypeId
                                                            // coin is true.
                                                            if ((byte)AvailableAlertType.Insight == _alertTypeId) InsightIndicatorKey = RandomizeUtility.RandomString(parameters, RandomizeInsightIndicatorKey);
                                                            if (hasMonitorTypeBitFlagsNode)
                                                            {
                                                                // Above version 28 the dimension type is drawn as a
                                                                // ushort, and older versions draw a byte.
                                                                if (Version > 28) _dimensionTypeId = RandomizeUtility.RandomUShort(parameters, RandomizeDimensionTypeId);
                                                                else _dimensionTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDimensionTypeId);
                                                                // For the Tracepoint dimension a tracepoint id is
                                                                // drawn. If it is 0 it becomes null and a tracepoint
                                                                // key string is drawn instead.
                                                                if ((ushort)AvailableDimensionType.Tracepoint == _dimensionTypeId)
                                                                {
                                                                    _insightTracepointId = RandomizeUtility.RandomInt(parameters, RandomizeInsightTracepointId);
                                                                    if (0 == _insightTracepointId.Value)
                                                                    {
                                                                        _insightTracepointId = null;
                                                                        InsightTracepointKey = RandomizeUtility.RandomString(parameters, RandomizeInsightTracepointKey);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        #region Desktop client

                                                        // The unique-user threshold is drawn only for node
                                                        // monitor types whose HasThresholdUniqueUsers coin
                                                        // is true.
                                                        if (hasMonitorTypeBitFlagsNode && RandomizeUtility.RandomBoolean(parameters, RandomizeHasThresholdUniqueUsers))
                                                            _thresholdUniqueUsers = RandomizeUtility.RandomLong(parameters, RandomizeThresholdUniqueUsers);

                                                        #endregion Desktop client

                                                        if (Version > 24)
                                                        {
                                                            if (!hasMonitorTypeBitFlagsNode)
                                                            {
                                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDisplayTestTypeBitFlags)) DisplayTestTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeDisplayTestTypeBitFlags);

                                                                // Correlation is drawn only when the node threshold
                                                                // type compares a node against the node average.
                                                                if (IsNodeThresholdNodeAgainstNodeAverage) ThresholdNodeToNodeCorrelation = RandomizeUtility.RandomInt(parameters, RandomizeThresholdNodeToNodeCorrelation);
                                                            }

                                                            if (Version > 29)
                                                            {
                                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAnalyticsMetricTypeId)) AnalyticsMetricTypeId = RandomizeUtility.RandomShort(parameters, RandomizeAnalyticsMetricTypeId);

                                                                // Warning interval counts and the interval type
                                                                // exist only above version 30, and only for the
                                                                // PartitionTestReportMetric_ErrorCode subtype.
                                                                if (Version > 30
                                                                    && (short)AvailableAlertSubtype.PartitionTestReportMetric_ErrorCode == _alertSubtypeId)
                                                                {
                                                                    ThresholdWarningReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeThresholdWarningReportTimeIntervalCount);
                                                                    HistoricalWarningReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeHistoricalWarningReportTimeIntervalCount);
                                                                    IntervalTypeId = RandomizeUtility.RandomByte(parameters, RandomizeIntervalTypeId);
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
            }
        }

        /// <summary>
        /// Maps the five TagFailure subtypes to their tag types. Any other subtype, including 0,
        /// returns None.
        /// </summary>
        public byte GetTagTypeId()
        {
            var tagTypeId = (byte)AvailableTagType.None;
            switch ((AvailableAlertSubtype)_alertSubtypeId)
            {
                case AvailableAlertSubtype.TagFailureCountThresholdMax:
                    tagTypeId = (byte)AvailableTagType.ErrorCount;
                    break;

                case AvailableAlertSubtype.TagFailureDurationThresholdMax:
                    tagTypeId = (byte)AvailableTagType.Duration;
                    break;

                case AvailableAlertSubtype.TagFailureOccurenceCountThresholdMax:
                    tagTypeId = (byte)AvailableTagType.OccurenceCount;
                    break;

                case AvailableAlertSubtype.TagFailureOccurenceIntervalThresholdMax:
                    tagTypeId = (byte)AvailableTagType.OccurenceInterval;
                    break;

                case AvailableAlertSubtype.TagFailureScriptIds:
                    tagTypeId = (byte)AvailableTagType.IndividualScriptIds;
                    break;
            }

            return tagTypeId;
        }

        public bool IsMonitorTypeTargeted(byte monitorTypeId)
        {
            // Tests the given monitor type against the stored monitor bit flags through
            // SyntheticUtility.
            return SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, monitorTypeId);
        }

        /// <summary>
        /// Returns true at once when the subtype equals subType. Otherwise, if a metric type is
        /// stored, each given metric type is compared in turn until one matches. A null or empty
        /// array gives false. This is the path for items that Randomize gave a metric type and the
        /// None subtype.
        /// </summary>
        public  bool IsAlertSubtypeMatch(AvailableAlertSubtype subType, params AvailablePartitionTestReportMetricType[] metricTypes)
        {
            var isMatch = _alertSubtypeId == (int)subType;
            if (!isMatch && _metricTypeId != null)
            {
                var countMetricTypes = metricTypes != null ? metricTypes.Length : 0;
                var metricTypeId = (short)_metricTypeId.Value;
                for (var i = 0; i < countMetricTypes; ++i)
                {
                    isMatch = metricTypeId == (short)metricTypes[i];
                    if (isMatch) break;
                }
            }
            return isMatch;
        }

        /// <summary>
        /// Rejects 0, creates the list on first use and accepts at most 32 ids. It returns false
        /// once the list is full, and it does not check for duplicates.
        /// </summary>
        public bool AddNotificationGroupId(int id)
        {
            if (id == 0) return false;
            if (null == _listNotificationGroupIds) _listNotificationGroupIds = new List<int>();
            var bolRet = 32 > _listNotificationGroupIds.Count;
            if (bolRet) _listNotificationGroupIds.Add(id);
            return bolRet;
        }

        /// <summary>
        /// Works the same way for endpoint ids: 0 is rejected, the list is created lazily and the
        /// cap is 32 entries.
        /// </summary>
        public bool AddEndpointId(long id)
        {
            if (id == 0) return false;
            if (null == _listEndpointIds) _listEndpointIds = new List<long>();
            var bolRet = 32 > _listEndpointIds.Count;
            if (bolRet) _listEndpointIds.Add(id);
            return bolRet;
        }

        /// <summary>
        /// Rejects null and caps the list at 5 filters. Unlike Randomize, it does not drop a filter
        /// whose FilterType is already present.
        /// </summary>
        public bool AddFilter(FeederAlertGroupItemFilter filter)
        {
            if (filter == null) return false;
            if (null == _listFilters) _listFilters = new List<FeederAlertGroupItemFilter>();
            var bolRet = 5 > _listFilters.Count;
            if (bolRet) _listFilters.Add(filter);
            return bolRet;
        }

        public void AutoAdjust()
        {
            // The flag is set before anything changes, so a second call returns early and the
            // Original fields keep the first call's values.
            if (_hasAutoAdjusted) return;
            _hasAutoAdjusted = true;
            _reportPriorityIdOriginal = _reportPriorityId;
            _historicalReportTimeIntervalCountOriginal = _historicalReportTimeIntervalCount;
            _thresholdReportTimeIntervalCountOriginal = _thresholdReportTimeIntervalCount;
            _reportPriorityId = (byte)AvailableReportPriorityType.Low;

            // truncate historical within constraints
            if (IsTriggerTypeHistorical)
            {
                // The historical cap applies only to historical trigger types. It is 2016
                // intervals, or 10080 when one-minute intervals are used.
                var ceiling = (short)(2016 * (DoUseOneMinuteIntervals ? 5 : 1));
                if (_historicalReportTimeIntervalCount > ceiling) _historicalReportTimeIntervalCount = ceiling;
            }

            // truncate threshold within constraints
            var ceilingThreshold = (short)(288 * (DoUseOneMinuteIntervals ? 5 : 1));
            if (_thresholdReportTimeIntervalCount > ceilingThreshold) _thresholdReportTimeIntervalCount = ceilingThreshold;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns true when any bit of the given mask is set in the item bit flags, so a mask
        /// combining two flags is true if either flag is set.
        /// </summary>
        private bool GetFlags(AvailableAlertGroupItemFlags flags)
        {
            return 0 < (_alertGroupItemBitFlags & (int)flags);
        }

        #endregion Private Methods
    }
}
