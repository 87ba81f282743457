/*
 * Decides whether a numeric reading trips an alert item's threshold, checks the item's own
 * consistency, copies it, and moves its settings to and from a JSON key/value dictionary.
 * IsValueTriggered is static and stateless: it rounds both range bounds to three decimals, then
 * picks a comparison by operator type, returning the warning-level result and reporting escalation
 * through the ref isCritical flag. Write pushes every field through a fluent builder, each with a
 * default, and adds the DNS entries only for alert type 17. Read pulls the same keys with the same
 * defaults, DNS keys included, and calls PostDeserialization at the end.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IJsonReader, IJsonWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
    {
        /// <summary>
        /// Returns whether the value triggers and may also set isCritical. Branches that never
        /// assign isCritical leave the caller's value as it was. Example with NumberGreaterThan,
        /// rangeStart 80, rangeEnd 95 and promotion allowed: 90 gives true with isCritical false,
        /// and 97 gives true with isCritical true.
        /// </summary>
        public static bool IsValueTriggered(AvailableOperatorType operatorType, bool isWarningPromotableToCritical, double value, ref bool isCritical, double? rangeStart, double? rangeEnd)
        {
            // Starts false, so operator types with no case below, or cases whose bounds are
            // missing or invalid, report not triggered.
            bool isTriggered = false;

            // I do not want later any rounding issues, therefore already round the potential values
            if (rangeStart.HasValue)
                rangeStart = Math.Round(rangeStart.Value, 3);
            if (rangeEnd.HasValue)
                rangeEnd = Math.Round(rangeEnd.Value, 3);
            // Equality cases compare truncated longs. Ordering cases compare the raw doubles
            // against the rounded bounds.
            switch (operatorType)
            {
                // The casts truncate toward zero, so a value of 5.9 against a rangeStart of 5.2
                // compares 5 with 5 and does not trigger. rangeEnd is ignored.
                case AvailableOperatorType.NumberNotEqual:
                {
                    if (rangeStart.HasValue)
                        isTriggered = (long)rangeStart.Value != (long)value;
                    break;
                }
                // rangeStart is the warning bound. rangeEnd is used as a critical bound only when
                // it lies strictly above rangeStart and promotion is allowed; otherwise isCritical
                // stays as passed in.
                case AvailableOperatorType.NumberGreaterThan:
                {
                    if (rangeStart.HasValue)
                    {
                        isTriggered = value > rangeStart.Value;
                        if (isTriggered && isWarningPromotableToCritical && rangeEnd.HasValue && rangeEnd.Value > rangeStart.Value)
                        {
                            isCritical = value > rangeEnd.Value;
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        // With only an upper bound present, any trigger is treated as critical.
                        isTriggered = value > rangeEnd.Value;
                        isCritical = isTriggered;
                    }
                    break;
                }
                // Same as the greater-than case with inclusive comparisons, so a value exactly on
                // rangeEnd counts as critical.
                case AvailableOperatorType.NumberGreaterThanOrEqual:
                {
                    if (rangeStart.HasValue)
                    {
                        isTriggered = value >= rangeStart.Value;
                        if (isTriggered && isWarningPromotableToCritical && rangeEnd.HasValue && rangeEnd.Value > rangeStart.Value)
                        {
                            isCritical = value >= rangeEnd.Value;
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        isTriggered = value >= rangeEnd.Value;
                        isCritical = isTriggered;
                    }
                    break;
                }
                // Here the critical bound must lie below the warning bound. Example: rangeStart
                // 20, rangeEnd 10, promotion allowed. A value of 15 triggers with isCritical
                // false, and a value of 5 triggers with isCritical true.
                case AvailableOperatorType.NumberLessThan:
                {
                    if (rangeStart.HasValue)
                    {
                        isTriggered = value < rangeStart.Value;
                        if (isTriggered && isWarningPromotableToCritical && rangeEnd.HasValue && rangeEnd.Value < rangeStart.Value)
                        {
                            isCritical = value < rangeEnd.Value;
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        // With only rangeEnd present, any trigger is critical, as in the
                        // greater-than cases.
                        isTriggered = value < rangeEnd.Value;
                        isCritical = isTriggered;
                    }

                    break;
                }
                // Inclusive form of the less-than case. A value equal to rangeEnd is critical when
                // promotion applies.
                case AvailableOperatorType.NumberLessThanOrEqual:
                {
                    if (rangeStart.HasValue)
                    {
                        isTriggered = value <= rangeStart.Value;
                        if (isTriggered && isWarningPromotableToCritical && rangeEnd.HasValue && rangeEnd.Value < rangeStart.Value)
                        {
                            isCritical = value <= rangeEnd.Value;
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        isTriggered = value <= rangeEnd.Value;
                        isCritical = isTriggered;
                    }

                    break;
                }
                // Needs both bounds with rangeStart strictly below rangeEnd; equal or reversed
                // bounds never trigger. The bounds themselves count as inside, so with 10 and 20 a
                // value of 20 does not trigger but 20.5 does. isCritical is never touched here.
                case AvailableOperatorType.NumberOutOfRange:
                {
                    if (rangeStart.HasValue && rangeEnd.HasValue && rangeStart.Value < rangeEnd.Value)
                        isTriggered = ((value < rangeStart.Value) || (rangeEnd.Value < value));
                    break;
                }
                // Inclusive on both ends under the same precondition as out-of-range, so with 10
                // and 20 a value of 10 triggers.
                case AvailableOperatorType.NumberInRange:
                {
                    if (rangeStart.HasValue && rangeEnd.HasValue && rangeStart.Value < rangeEnd.Value)
                        isTriggered = (rangeStart.Value <= value && value <= rangeEnd.Value);
                    break;
                }
                // Truncating comparison, so a value of 3.7 equals a rangeStart of 3 and triggers.
                // Negative values truncate toward zero as well.
                case AvailableOperatorType.NumberEqual:
                {
                    if (rangeStart.HasValue)
                        isTriggered = (long)rangeStart.Value == (long)value;
                    break;
                }
            }
            return isTriggered;
        }

        /// <summary>
        /// Requires a positive id. An active item also needs a positive alert group id, so an
        /// inactive item with group 0 still passes. An item read from binary also needs a change
        /// date other than DateTime.MinValue.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id
                   && (!_isActive || 0 < _alertGroupId)
                   && (!_isReadFromBinary || !_changeDate.Equals(DateTime.MinValue))
                ;
        }

        /// <summary>
        /// Delegates to the copy constructor; the result is whatever that constructor copies.
        /// </summary>
        public object Clone()
        {
            return new FeederAlertGroupItem(this);
        }

        /// <summary>
        /// Key names and the defaults passed here must stay aligned with Read. The literal short
        /// keys "F", "C", "A" and "N" appear in both methods, so changing one side alone leaves the
        /// other reading defaults.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // The builder wraps the caller's dictionary, and each AddEntry returns it so the calls
            // chain. Entries are written in the order listed.
            JsonSerializationBuilder jsb = new JsonSerializationBuilder(writer);
            jsb
                // private int
                .AddEntry(JsonKeyAlertGroupId, _alertGroupId, 0)
                .AddEntry("F", _alertGroupItemBitFlags, 0) // JsonKeyAlertGroupItemBitFlags "F"
                                                           // private string
                .AddEntry(JsonKeyAlertInstructions, _alertInstructions, null)
                // private ushort
                .AddEntry(JsonKeyAlertSubtypeId, _alertSubtypeId, 0)
                // private byte
                .AddEntry(JsonKeyAlertTriggerLevelId, _alertTriggerLevelId)
                .AddEntry(JsonKeyAlertTriggerTypeId, _alertTriggerTypeId, 1)
                .AddEntry(JsonKeyAlertTypeId, _alertTypeId)
                // private int
                .AddEntry(JsonKeyAssociatedObjectId, _associatedObjectId, 0)
                // private DateTime
                .AddEntry("C", _changeDate, DateTime.MinValue) // JsonKeyChangeDate "C"
                                                               // private byte
                .AddEntry(JsonKeyDataTypeId, _dataTypeId)
                // private float
                .AddEntry(JsonKeyDataTypeModifier, _dataTypeModifier, 0f)
                // private byte
                .AddEntry(JsonKeyDerivativeTypeId, _derivativeTypeId)
                // private unsigned short
                .AddEntry(JsonKeyDimensionTypeId, _dimensionTypeId, 0)
                // public long
                .AddEntry(JsonKeyDisplayTestTypeBitFlags, DisplayTestTypeBitFlags, 0L)
                // private byte
                .AddEntry(JsonKeyEndpointNotificationTypeId, _endpointNotificationTypeId)
                // private AvailableAlertGroupItemFilterType
                .AddEntry(JsonKeyFilterType, (long)_filterType, 0)
                // private string
                .AddEntry(JsonKeyFilterTypeValue, _filterTypeValue, null)
                // private short
                .AddEntry(JsonKeyHistoricalReportTimeIntervalCount, _historicalReportTimeIntervalCount, 0)
                // public short
                .AddEntry(JsonKeyHistoricalWarningReportTimeIntervalCount, HistoricalWarningReportTimeIntervalCount, 0)
                // private int
                .AddEntry(JsonKeyId, _id, 0) // JsonKeyId "ID"
                                             // public string
                .AddEntry(JsonKeyInsightIndicatorKey, InsightIndicatorKey, null)
                // private int?
                .AddEntry(JsonKeyInsightTracepointId, _insightTracepointId, null)
                // public string
                .AddEntry(JsonKeyInsightTracepointKey, InsightTracepointKey, null)
                // public byte?
                .AddEntry(JsonKeyIntervalTypeId, IntervalTypeId, null)
                // private bool
                .AddEntry("A", _isActive, true) // JsonKeyIsActive "A"
                                                // private List<long>
                .AddEntry(JsonKeyListEndpointIds, _listEndpointIds, null)
                // private List<FeederAlertGroupItemFilter>
                .AddEntry(JsonKeyListFilters, _listFilters, null)
                // private List<int>
                .AddEntry(JsonKeyListNotificationGroupIds, _listNotificationGroupIds, null)
                // private short?
                .AddEntry(JsonKeyMetricTypeId, _metricTypeId, null)
                // private long
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0)
                // private string
                .AddEntry("N", _nameValue, null) // JsonKeyNameValue "N"
                                                 // private byte
                .AddEntry(JsonKeyNodeThresholdTypeId, _nodeThresholdTypeId)
                .AddEntry(JsonKeyNotificationTypeId, _notificationTypeId)
                // private short
                .AddEntry(JsonKeyReminderFreqMinutesWarning, _reminderFreqMinutesWarning, 0)
                // private short
                .AddEntry(JsonKeyReminderFreqMinutesCritical, _reminderFreqMinutesCritical, 0)
                // private byte
                .AddEntry(JsonKeyReportPriorityId, _reportPriorityId)
                // private byte?
                .AddEntry(JsonKeyReportTypeId, _reportTypeId, null)
                // private int?
                .AddEntry(JsonKeyScheduleId, _scheduleId, null)
                // private int?
                .AddEntry(JsonKeySyntheticErrorTypeBitFlags, _syntheticErrorTypeBitFlags, null)
                // private long
                .AddEntry(JsonKeyThreshold, _threshold, 0)
                // public long
                .AddEntry(JsonKeyThresholdCritical, ThresholdCritical, 0)
                // public byte
                .AddEntry(JsonKeyThresholdSeverity, ThresholdSeverity)
                // public int
                .AddEntry(JsonKeyThresholdNodeToNodeCorrelation, ThresholdNodeToNodeCorrelation, 0)
                // private float
                .AddEntry(JsonKeyThresholdPercentage, _thresholdPercentage, 0f)
                // private short
                .AddEntry(JsonKeyThresholdReportTimeIntervalCount, _thresholdReportTimeIntervalCount, 0)
                // public short
                .AddEntry(JsonKeyThresholdWarningReportTimeIntervalCount, ThresholdWarningReportTimeIntervalCount, 0)
                // private long?
                .AddEntry(JsonKeyThresholdUniqueUsers, _thresholdUniqueUsers, null)
                // private bool
                .AddEntry(JsonKeyThresholdUsesOrOperator, _thresholdUsesOrOperator, false)
                // private int?
                .AddEntry(JsonKeyTriggerConsecutiveRuns, _triggerConsecutiveRuns, null)
                // private byte
                .AddEntry(JsonKeyTriggerOperatorTypeId, _triggerOperatorTypeId)
                // private float?
                .AddEntry(JsonKeyTriggerRangeStart, _triggerRangeStart, null)
                .AddEntry(JsonKeyTriggerRangeEnd, _triggerRangeEnd, null)
                // public string
                .AddEntry(JsonKeyTriggerRegexMatch, TriggerRegexMatch, null)
                .AddEntry(JsonKeyAnalyticsMetricTypeId, AnalyticsMetricTypeId, null);
            // The four DNS entries are added only for alert type 17. Read still asks for these
            // keys on every item, so for other types they come back as null or 0.
            if (17 == _alertTypeId) // AvailableAlertTypeId.Dns
                jsb.AddEntry(JsonKeyDnsNameFilter, _dnsNameFilter, null)
                    // private int?
                    .AddEntry(JsonKeyDnsRecordTypeId, _dnsRecordTypeId, null)
                    // private long
                    .AddEntry(JsonKeyDnsRecordTypeBitFlags, _dnsRecordTypeBitFlags, 0)
                    // private long?
                    .AddEntry(JsonKeyDnsTtl, _dnsTtl, null);
        }

        /// <summary>
        /// Fills the fields from the dictionary. Each missing key yields the default given here,
        /// which matches the default Write supplies for that key, so a round trip keeps a
        /// default-valued field at its default.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The deserializer wraps the incoming dictionary and is used only inside this call.
            JsonDeserializer jds = new JsonDeserializer(reader);
            _alertGroupId = jds.GetInt(JsonKeyAlertGroupId, 0);
            _alertGroupItemBitFlags = jds.GetInt("F", 0); // JsonKeyAlertGroupItemBitFlags "F"
            _alertInstructions = jds.GetString(JsonKeyAlertInstructions, null);
            _alertSubtypeId = jds.GetUShort(JsonKeyAlertSubtypeId, 0);
            _alertTriggerLevelId = jds.GetByte(JsonKeyAlertTriggerLevelId, 0);
            // Defaults to 1 rather than 0, matching the default used in Write.
            _alertTriggerTypeId = jds.GetByte(JsonKeyAlertTriggerTypeId, 1);
            _alertTypeId = jds.GetByte(JsonKeyAlertTypeId, 0);
            _associatedObjectId = jds.GetInt(JsonKeyAssociatedObjectId, 0);
            _changeDate = jds.GetDateTime("C", DateTime.MinValue); // JsonKeyChangeDate "C"
            _dataTypeId = jds.GetByte(JsonKeyDataTypeId, 0);
            _dataTypeModifier = jds.GetFloat(JsonKeyDataTypeModifier, 0f);
            _derivativeTypeId = jds.GetByte(JsonKeyDerivativeTypeId, 0);
            _dimensionTypeId = jds.GetUShort(JsonKeyDimensionTypeId, 0);
            DisplayTestTypeBitFlags = jds.GetLong(JsonKeyDisplayTestTypeBitFlags, 0L);
            // The DNS fields are read unconditionally, even though Write emits them only for alert
            // type 17.
            _dnsRecordTypeId = jds.GetIntNullable(JsonKeyDnsRecordTypeId, null);
            _dnsRecordTypeBitFlags = jds.GetLong(JsonKeyDnsRecordTypeBitFlags, 0L);
            _dnsTtl = jds.GetLongNullable(JsonKeyDnsTtl, null);
            _endpointNotificationTypeId = jds.GetByte(JsonKeyEndpointNotificationTypeId, 0);
            // The stored number is read as a byte and cast to the filter enum.
            _filterType = (AvailableAlertGroupItemFilterType)jds.GetByte(JsonKeyFilterType, 0);
            _historicalReportTimeIntervalCount = jds.GetShort(JsonKeyHistoricalReportTimeIntervalCount, 0);
            HistoricalWarningReportTimeIntervalCount = jds.GetShort(JsonKeyHistoricalWarningReportTimeIntervalCount, 0);
            // An absent id leaves 0, which IsDataValid rejects.
            _id = jds.GetInt(JsonKeyId, 0); // JsonKeyId "ID"
            InsightIndicatorKey = jds.GetString(JsonKeyInsightIndicatorKey, null);
            _insightTracepointId = jds.GetIntNullable(JsonKeyInsightTracepointId, null);
            InsightTracepointKey = jds.GetString(JsonKeyInsightTracepointKey, null);
            IntervalTypeId = jds.GetByteNullable(JsonKeyIntervalTypeId, null);
            // A missing "A" key means the item is active, the same default Write uses.
            _isActive = jds.GetBool("A", true); // JsonKeyIsActive "A"
            // The lists are assigned through out parameters, and a missing key leaves the field
            // null rather than an empty list.
            jds.GetList(JsonKeyListEndpointIds, out _listEndpointIds, null);
            // Filters are read as objects rather than plain values, unlike the two id lists around
            // it.
            jds.GetListWithObjects(JsonKeyListFilters, out _listFilters, null);
            jds.GetList(JsonKeyListNotificationGroupIds, out _listNotificationGroupIds, null);
            _metricTypeId = jds.GetShortNullable(JsonKeyMetricTypeId, null);
            _monitorTypeBitFlags = jds.GetLong(JsonKeyMonitorTypeBitFlags, 0);
            // Assigned through the NameValue property, whereas Write reads the _nameValue field
            // directly.
            NameValue = jds.GetString("N", null); // JsonKeyNameValue "N"
            _nodeThresholdTypeId = jds.GetByte(JsonKeyNodeThresholdTypeId, 0);
            _notificationTypeId = jds.GetByte(JsonKeyNotificationTypeId, 0);
            _reminderFreqMinutesWarning = jds.GetShort(JsonKeyReminderFreqMinutesWarning, 0);
            _reminderFreqMinutesCritical = jds.GetShort(JsonKeyReminderFreqMinutesCritical, 0);
            _reportPriorityId = jds.GetByte(JsonKeyReportPriorityId, 0);
            _reportTypeId = jds.GetByteNullable(JsonKeyReportTypeId, null);
            _scheduleId = jds.GetIntNullable(JsonKeyScheduleId, null);
            _syntheticErrorTypeBitFlags = jds.GetIntNullable(JsonKeySyntheticErrorTypeBitFlags, null);
            // The warning and critical thresholds are read separately and both default to 0.
            _threshold = jds.GetLong(JsonKeyThreshold, 0);
            ThresholdCritical = jds.GetLong(JsonKeyThresholdCritical, 0);
            ThresholdSeverity = jds.GetByte(JsonKeyThresholdSeverity, 0);
            ThresholdNodeToNodeCorrelation = jds.GetInt(JsonKeyThresholdNodeToNodeCorrelation, 0);
            _thresholdPercentage = jds.GetFloat(JsonKeyThresholdPercentage, 0f);
            _thresholdReportTimeIntervalCount = jds.GetShort(JsonKeyThresholdReportTimeIntervalCount, 0);
            ThresholdWarningReportTimeIntervalCount = jds.GetShort(JsonKeyThresholdWarningReportTimeIntervalCount, 0);
            _thresholdUniqueUsers = jds.GetLongNullable(JsonKeyThresholdUniqueUsers, null);
            _thresholdUsesOrOperator = jds.GetBool(JsonKeyThresholdUsesOrOperator, false);
            _triggerConsecutiveRuns = jds.GetIntNullable(JsonKeyTriggerConsecutiveRuns, null);
            _triggerOperatorTypeId = jds.GetByte(JsonKeyTriggerOperatorTypeId, 0);
            // The range bounds stay nullable, and a missing key leaves them null. In
            // IsValueTriggered, missing bounds mostly mean no trigger; in the greater- and
            // less-than cases a lone rangeEnd makes any trigger critical.
            _triggerRangeStart = jds.GetFloatNullable(JsonKeyTriggerRangeStart, null);
            _triggerRangeEnd = jds.GetFloatNullable(JsonKeyTriggerRangeEnd, null);

            // These four values are set through properties after all the field reads.
            AnalyticsMetricTypeId = jds.GetShortNullable(JsonKeyAnalyticsMetricTypeId, null);
            FilterTypeValue = jds.GetString(JsonKeyFilterTypeValue, null);
            TriggerRegexMatch = jds.GetString(JsonKeyTriggerRegexMatch, null);
            // Read for every alert type, like the other DNS keys.
            DnsNameFilter = jds.GetString(JsonKeyDnsNameFilter, null);
            // Runs last, after every field and property has been assigned.
            PostDeserialization();
        }
    }
}
