/*
 * Decides whether a measured value trips an alert threshold, checks that a FeederAlertGroupItem
 * record is complete enough to use, clones it, and maps its fields to and from a JSON dictionary.
 * IsValueTriggered is static and reads no instance state: the caller supplies the operator, the
 * warning and critical bounds and the value, and gets back whether the alert fires, with severity
 * reported through the ref isCritical flag. Write and Read mirror each other over the same keys.
 * Read finishes by calling PostDeserialization once every field has been assigned.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
    {
        #region Public Methods

        /// <summary>
        /// Returns whether value satisfies the operator against rangeStart/rangeEnd, and may set
        /// isCritical as a side effect. isCritical is assigned only on some paths, so callers must
        /// initialise it. When only rangeStart is used, or promotion does not apply, the caller's
        /// prior value survives unchanged. Only the bounds are rounded, never value.
        /// </summary>
        public static bool IsValueTriggered(AvailableOperatorType operatorType, bool isWarningPromotableToCritical, double value, ref bool isCritical, double? rangeStart, double? rangeEnd)
        {
            // Starts false, so an operator with no matching case, or a case whose required bound
            // is null, returns false and leaves isCritical untouched.
            bool retVal = false;

            if (rangeStart.HasValue)
            {
                // Rounds to three decimals with Math.Round's default midpoint-to-even rule. For
                // example 2.34567 becomes 2.346. Because value is not rounded, a value of 2.3459
                // under GreaterThan against a start of 2.34567 compares with 2.346 and returns
                // false.
                rangeStart = Math.Round(rangeStart.Value, 3);
            }
            if (rangeEnd.HasValue)
            {
                rangeEnd = Math.Round(rangeEnd.Value, 3);
            }

            switch ((AvailableOperatorType)operatorType)
            {
                case AvailableOperatorType.Range:
                    // Needs both bounds and a strictly increasing range, and both ends are
                    // inclusive. For (3, 10), the values 3 and 10 trigger and 10.5 does not. Equal
                    // bounds such as (5, 5) never trigger, even for a value of 5.
                    if ((rangeStart.HasValue) &&
                        (rangeEnd.HasValue) &&
                        (rangeStart.Value < rangeEnd.Value) &&
                        (rangeStart.Value <= value) &&
                        (value <= rangeEnd.Value))
                    {
                        retVal = true;
                    }
                    break;

                case AvailableOperatorType.Equals:
                    // Both sides are cast to long, which truncates toward zero, so fractional
                    // parts are ignored. A start of 5.9 and a value of 5.1 both become 5 and
                    // match. A start of -0.5 and a value of 0.4 both become 0 and also match.
                    if ((rangeStart.HasValue) &&
                        ((long)rangeStart.Value == (long)value))
                    {
                        retVal = true;
                    }
                    break;

                case AvailableOperatorType.GreaterThan:
                    if (rangeStart.HasValue)
                    {
                        retVal = (value > rangeStart.Value);

                        // If Warning is promotable to Critical that means the thresholds should be:
                        //    start (Warning), end (Critical) e.g. 3, 10 
                        // TO demote to Warning:
                        //    start (Critical), end (Warning) e.g. 10, 3 
                        // We should  only go into this loop when there was an establised warning - that's why we check that retVal is true.
                        // (Warning is promotable to Critical) means end (critical) > start (warning) - in this example: 10 > 3 is true
                        // retVal is true only when passed the warning value threshold.
                        // isCritical is true when the value is greater than the critical value threshold. e.g. value = 11, it would be 11 > 10 --> true.
                        if (retVal && isWarningPromotableToCritical && rangeEnd.HasValue && (rangeEnd.Value > rangeStart.Value))
                        {
                            // Can also assign false. With thresholds (3, 10) and a value of 5,
                            // retVal is true and isCritical becomes false even if the caller
                            // passed true. With reversed thresholds such as (10, 3), this block is
                            // skipped and isCritical keeps its incoming value.
                            isCritical = (value > rangeEnd.Value);
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        // In the end-only branch, isCritical is always overwritten. With a start
                        // of null and an end of 10, a value of 11 gives true/true, while a value
                        // of 9 gives false/false and clears any true the caller passed in.
                        retVal = (value > rangeEnd.Value);
                        isCritical = retVal; // start is null, so we only care about the critical alert
                    }
                    break;

                case AvailableOperatorType.GreaterThanOrEqualTo:
                    if (rangeStart.HasValue)
                    {
                        retVal = (value >= rangeStart.Value);

                        // If Warning is promotable to Critical that means the thresholds should be:
                        //    start (Warning), end (Critical) e.g. 3, 10 
                        // TO demote to Warning:
                        //    start (Critical), end (Warning) e.g. 10, 3 
                        // We should  only go into this loop when there was an establised warning - that's why we check that retVal is true.
                        // (Warning is promotable to Critical) means end (critical) > start (warning) - in this example: 10 > 3 is true
                        // retVal is true only when passed the warning value threshold.
                        // isCritical is true when the value is greater than or equals the critical value threshold. e.g. value = 11, it would be 11 >= 10 --> true.
                        if (retVal && isWarningPromotableToCritical && rangeEnd.HasValue && (rangeEnd.Value > rangeStart.Value))
                        {
                            // Unlike the GreaterThan case, a value exactly at the critical bound
                            // counts. With (3, 10), a value of 10 gives retVal true and isCritical
                            // true.
                            isCritical = (value >= rangeEnd.Value);
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        retVal = (value >= rangeEnd.Value);
                        isCritical = retVal; // start is null, so we only care about the critical alert
                    }
                    break;

                case AvailableOperatorType.LessThan:
                    if (rangeStart.HasValue)
                    {
                        // Mirror of GreaterThan, so promotion requires the critical end to lie
                        // below the warning start. With (10, 3): a value of 2 gives true and
                        // critical; 5 gives true and not critical; 12 gives false and leaves
                        // isCritical as passed.
                        retVal = (value < rangeStart.Value);

                        if (retVal && isWarningPromotableToCritical && rangeEnd.HasValue && (rangeEnd.Value < rangeStart.Value))
                        {
                            isCritical = (value < rangeEnd.Value);
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        retVal = (value < rangeEnd.Value);
                        isCritical = retVal; // start is null, so we only care about the critical alert
                    }
                    break;

                case AvailableOperatorType.LessThanOrEqualTo:
                    if (rangeStart.HasValue)
                    {
                        retVal = (value <= rangeStart.Value);

                        // Opposite direction - start is the Warning, end is the Critical.
                        //    start (Warning), end (Critical) e.g. 10, 3 
                        if (retVal && isWarningPromotableToCritical && rangeEnd.HasValue && (rangeEnd.Value < rangeStart.Value))
                        {
                            // With (10, 3), a value of exactly 3 is critical and 10 is a warning
                            // only. A value of 10.1 returns false.
                            isCritical = (value <= rangeEnd.Value);
                        }
                    }
                    else if (rangeEnd.HasValue)
                    {
                        // Same end-only rule as the other comparison cases: the end bound acts as
                        // the critical threshold and isCritical is assigned whatever the
                        // comparison yields.
                        retVal = (value <= rangeEnd.Value);
                        isCritical = retVal; // start is null, so we only care about the critical alert
                    }
                    break;

                case AvailableOperatorType.NotInRange:
                    // Needs a valid increasing range, otherwise the result is false. The bounds
                    // themselves count as inside: for (3, 10), the values 3 and 10 return false,
                    // while 2.9 and 10.1 return true.
                    if ((rangeStart.HasValue) &&
                        (rangeEnd.HasValue) &&
                        (rangeStart.Value < rangeEnd.Value))
                    {
                        retVal = ((value < rangeStart.Value) || (rangeEnd.Value < value));
                    }
                    break;

                case AvailableOperatorType.NotEquals:
                    // Uses the same long truncation as Equals, so a start of 5.9 and a value of
                    // 5.1 are not treated as different. A null start returns false rather than
                    // "not equal".
                    if ((rangeStart.HasValue) &&
                        ((long)rangeStart.Value != (long)value))
                    {
                        retVal = true;
                    }
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Requires a positive id. An active item must also have a positive alert group id, while
        /// an inactive one may have none. An item read from binary must carry a change date other
        /// than DateTime.MinValue. For example, id 7, inactive, group 0 and not from binary is
        /// valid.
        /// </summary>
        public bool IsDataValid()
        {
            bool retVal = false;

            if ((_id > 0) &&
                ((!_isActive) ||
                 (_alertGroupId > 0)) &&
                ((!_isReadFromBinary) ||
                 (!_changeDate.Equals(DateTime.MinValue))))
            {
                retVal = true;
            }

            return retVal;
        }

        #endregion Public Methods

        #region ICloneable Members

        public object Clone()
        {
            // Delegates to the copy constructor, so how deeply the lists and nested filters are
            // copied is decided by that constructor.
            return new FeederAlertGroupItem(this);
        }

        #endregion ICloneable Members

        #region Json

        /// <summary>
        /// Emits every field under its key, passing a third argument to AddEntry for many entries.
        /// Several of these match the fallback Read passes for the same key: Fixed for
        /// AlertTriggerTypeId, true for "A", and false for ThresholdUsesOrOperator. Changing one
        /// side of such a pair without the other changes how a round-tripped item reads back. Some
        /// values, such as DisplayTestTypeBitFlags and ThresholdCritical, go through properties
        /// rather than backing fields.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder jsonBuilder = new JsonSerializationBuilder(writer);
            jsonBuilder.AddEntry(JsonKeyAlertGroupId, _alertGroupId, 0)
                       .AddEntry("F", _alertGroupItemBitFlags, 0)
                       .AddEntry(JsonKeyAlertInstructions, _alertInstructions)
                       .AddEntry(JsonKeyAlertSubtypeId, _alertSubtypeId, default(UInt16))
                       .AddEntry(JsonKeyAlertTriggerLevelId, _alertTriggerLevelId, default(Byte))
                       .AddEntry(JsonKeyAlertTriggerTypeId, _alertTriggerTypeId, (byte)AvailableAlertGroupTriggerType.Fixed)
                       .AddEntry(JsonKeyAlertTypeId, _alertTypeId, default(Byte))
                       .AddEntry(JsonKeyAssociatedObjectId, _associatedObjectId, 0) // -1 means all, 0 means no association to any object, > 0 otherwise.
                       .AddEntry("C", _changeDate)
                       .AddEntry(JsonKeyDataTypeId, _dataTypeId, default(byte))
                       .AddEntry(JsonKeyDataTypeModifier, _dataTypeModifier, (float)0)
                       .AddEntry(JsonKeyDerivativeTypeId, _derivativeTypeId, default(byte))
                       .AddEntry(JsonKeyDimensionTypeId, _dimensionTypeId, default(UInt16))
                       .AddEntry(JsonKeyDisplayTestTypeBitFlags, DisplayTestTypeBitFlags, 0L)
                       .AddEntry(JsonKeyEndpointNotificationTypeId, _endpointNotificationTypeId, default(byte))
                       .AddEntry(JsonKeyFilterType, (Int64)_filterType, 0L)
                       .AddEntry(JsonKeyFilterTypeValue, _filterTypeValue)
                       .AddEntry(JsonKeyHistoricalReportTimeIntervalCount, _historicalReportTimeIntervalCount, default(Int16))
                       .AddEntry(JsonKeyHistoricalWarningReportTimeIntervalCount, HistoricalWarningReportTimeIntervalCount, default(Int16))
                       .AddEntry(JsonKeyId, _id, 0)
                       .AddEntry(JsonKeyInsightIndicatorKey, _insightIndicatorKey)
                       .AddEntry(JsonKeyInsightTracepointId, _insightTracepointId)
                       .AddEntry(JsonKeyInsightTracepointKey, _insightTracepointKey)
                       .AddEntry(JsonKeyIntervalTypeId, IntervalTypeId)
                       .AddEntry("A", _isActive, true)
                       .AddEntry(JsonKeyListEndpointIds, _listEndpointIds)
                       .AddEntry(JsonKeyListFilters, _listFilters)
                       .AddEntry(JsonKeyListNotificationGroupIds, _listNotificationGroupIds)
                       .AddEntry(JsonKeyMetricTypeId, _metricTypeId)
                       .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0L)
                       .AddEntry("N", _nameValue)
                       .AddEntry(JsonKeyNodeThresholdTypeId, _nodeThresholdTypeId, default(byte))
                       .AddEntry(JsonKeyNotificationTypeId, _notificationTypeId, default(byte))
                       .AddEntry(JsonKeyReminderFreqMinutesWarning, _reminderFreqMinutesWarning, default(Int16))
                       .AddEntry(JsonKeyReminderFreqMinutesCritical, _reminderFreqMinutesCritical, default(Int16))
                       .AddEntry(JsonKeyReportPriorityId, _reportPriorityId, default(byte))
                       .AddEntry(JsonKeyReportTypeId, _reportTypeId)
                       .AddEntry(JsonKeyScheduleId, _scheduleId)
                       .AddEntry(JsonKeySyntheticErrorTypeBitFlags, _syntheticErrorTypeBitFlags)
                       .AddEntry(JsonKeyThreshold, _threshold, 0L)
                       .AddEntry(JsonKeyThresholdCritical, ThresholdCritical, 0L)
                       .AddEntry(JsonKeyThresholdSeverity, ThresholdSeverity, default(Byte))
                       .AddEntry(JsonKeyThresholdNodeToNodeCorrelation, ThresholdNodeToNodeCorrelation, 0)
                       .AddEntry(JsonKeyThresholdPercentage, _thresholdPercentage, 0F)
                       .AddEntry(JsonKeyThresholdReportTimeIntervalCount, _thresholdReportTimeIntervalCount, default(Int16))
                       .AddEntry(JsonKeyThresholdWarningReportTimeIntervalCount, ThresholdWarningReportTimeIntervalCount, default(Int16))
                       .AddEntry(JsonKeyThresholdUniqueUsers, _thresholdUniqueUsers)
                       .AddEntry(JsonKeyThresholdUsesOrOperator, _thresholdUsesOrOperator, false)
                       .AddEntry(JsonKeyTriggerConsecutiveRuns, _triggerConsecutiveRuns)
                       .AddEntry(JsonKeyTriggerOperatorTypeId, _triggerOperatorTypeId, (byte)0)
                       .AddEntry(JsonKeyTriggerRangeStart, _triggerRangeStart)
                       .AddEntry(JsonKeyTriggerRangeEnd, _triggerRangeEnd)
                       .AddEntry(JsonKeyTriggerRegexMatch, _triggerRegexMatch)
                       .AddEntry(JsonKeyAnalyticsMetricTypeId, AnalyticsMetricTypeId);

            // DNS keys are written only for Dns alerts. Read fetches them unconditionally, so for
            // other alert types those fields come back with whatever the deserializer returns for
            // a missing key.
            if (_alertTypeId == (byte)AvailableAlertType.Dns)
            {
                jsonBuilder.AddEntry(JsonKeyDnsNameFilter, _dnsNameFilter) // optional
                           .AddEntry(JsonKeyDnsRecordTypeId, _dnsRecordTypeId)
                           .AddEntry(JsonKeyDnsRecordTypeBitFlags, _dnsRecordTypeBitFlags, 0L)
                           .AddEntry(JsonKeyDnsTtl, _dnsTtl); // optional
            }
        }

        /// <summary>
        /// Overwrites every field from the dictionary. Some values are assigned through properties,
        /// such as NameValue, InsightIndicatorKey, FilterTypeValue, TriggerRegexMatch and
        /// DnsNameFilter, so their setters run. Others are written straight to backing fields.
        /// Write sends _nameValue from the field but Read restores it through NameValue.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer jsonDeserializer = new JsonDeserializer(reader);
            _alertGroupId = jsonDeserializer.GetInt(JsonKeyAlertGroupId, 0);
            _alertGroupItemBitFlags = jsonDeserializer.GetInt("F", 0);
            _alertInstructions = jsonDeserializer.GetString(JsonKeyAlertInstructions);
            _alertSubtypeId = jsonDeserializer.GetUShort(JsonKeyAlertSubtypeId);
            _alertTriggerLevelId = jsonDeserializer.GetByte(JsonKeyAlertTriggerLevelId);
            // Fallback matches the default Write passes for this key, so an item with a Fixed
            // trigger type reads back as Fixed whether or not the key is present.
            _alertTriggerTypeId = jsonDeserializer.GetByte(JsonKeyAlertTriggerTypeId, (byte)AvailableAlertGroupTriggerType.Fixed);
            _alertTypeId = jsonDeserializer.GetByte(JsonKeyAlertTypeId);
            _associatedObjectId = jsonDeserializer.GetInt(JsonKeyAssociatedObjectId, 0);
            _changeDate = jsonDeserializer.GetDateTime("C");
            _dataTypeId = jsonDeserializer.GetByte(JsonKeyDataTypeId);
            _dataTypeModifier = jsonDeserializer.GetFloat(JsonKeyDataTypeModifier, 0F);
            _derivativeTypeId = jsonDeserializer.GetByte(JsonKeyDerivativeTypeId);
            _dimensionTypeId = jsonDeserializer.GetUShort(JsonKeyDimensionTypeId);
            DisplayTestTypeBitFlags = jsonDeserializer.GetLong(JsonKeyDisplayTestTypeBitFlags);
            _dnsRecordTypeId = jsonDeserializer.GetIntNullable(JsonKeyDnsRecordTypeId);
            _dnsRecordTypeBitFlags = jsonDeserializer.GetLong(JsonKeyDnsRecordTypeBitFlags);
            _dnsTtl = jsonDeserializer.GetLongNullable(JsonKeyDnsTtl);
            _endpointNotificationTypeId = jsonDeserializer.GetByte(JsonKeyEndpointNotificationTypeId);
            // Written as an Int64 but read back as a byte and then cast to the enum, so only
            // filter type values that fit in a byte survive a round trip unchanged.
            _filterType = (AvailableAlertGroupItemFilterType)jsonDeserializer.GetByte(JsonKeyFilterType);
            _historicalReportTimeIntervalCount = jsonDeserializer.GetShort(JsonKeyHistoricalReportTimeIntervalCount);
            HistoricalWarningReportTimeIntervalCount = jsonDeserializer.GetShort(JsonKeyHistoricalWarningReportTimeIntervalCount);
            _id = jsonDeserializer.GetInt(JsonKeyId, 0);
            InsightIndicatorKey = jsonDeserializer.GetString(JsonKeyInsightIndicatorKey);
            _insightTracepointId = jsonDeserializer.GetIntNullable(JsonKeyInsightTracepointId);
            InsightTracepointKey = jsonDeserializer.GetString(JsonKeyInsightTracepointKey);
            IntervalTypeId = jsonDeserializer.GetByteNullable(JsonKeyIntervalTypeId);
            // A missing "A" key yields an active item, matching the true default used in Write.
            // This affects IsDataValid, which then requires a positive alert group id.
            _isActive = jsonDeserializer.GetBool("A", true);
            // The out parameter replaces the list field outright instead of adding to an existing
            // list. The same applies to the filter and notification group lists below.
            jsonDeserializer.GetList<Int64>(JsonKeyListEndpointIds, out _listEndpointIds);
            jsonDeserializer.GetListWithObjects(JsonKeyListFilters, out _listFilters);
            jsonDeserializer.GetList<Int32>(JsonKeyListNotificationGroupIds, out _listNotificationGroupIds);
            _metricTypeId = jsonDeserializer.GetShortNullable(JsonKeyMetricTypeId);
            _monitorTypeBitFlags = jsonDeserializer.GetLong(JsonKeyMonitorTypeBitFlags);
            NameValue = jsonDeserializer.GetString("N");
            _nodeThresholdTypeId = jsonDeserializer.GetByte(JsonKeyNodeThresholdTypeId);
            _notificationTypeId = jsonDeserializer.GetByte(JsonKeyNotificationTypeId);
            _reminderFreqMinutesWarning = jsonDeserializer.GetShort(JsonKeyReminderFreqMinutesWarning);
            _reminderFreqMinutesCritical = jsonDeserializer.GetShort(JsonKeyReminderFreqMinutesCritical);
            _reportPriorityId = jsonDeserializer.GetByte(JsonKeyReportPriorityId);
            _reportTypeId = jsonDeserializer.GetByteNullable(JsonKeyReportTypeId);
            _scheduleId = jsonDeserializer.GetIntNullable(JsonKeyScheduleId);
            _syntheticErrorTypeBitFlags = jsonDeserializer.GetIntNullable(JsonKeySyntheticErrorTypeBitFlags);
            _threshold = jsonDeserializer.GetLong(JsonKeyThreshold);
            ThresholdCritical = jsonDeserializer.GetLong(JsonKeyThresholdCritical);
            ThresholdSeverity = jsonDeserializer.GetByte(JsonKeyThresholdSeverity);
            ThresholdNodeToNodeCorrelation = jsonDeserializer.GetInt(JsonKeyThresholdNodeToNodeCorrelation);
            _thresholdPercentage = jsonDeserializer.GetFloat(JsonKeyThresholdPercentage, 0F);
            _thresholdReportTimeIntervalCount = jsonDeserializer.GetShort(JsonKeyThresholdReportTimeIntervalCount);
            ThresholdWarningReportTimeIntervalCount = jsonDeserializer.GetShort(JsonKeyThresholdWarningReportTimeIntervalCount);
            _thresholdUniqueUsers = jsonDeserializer.GetLongNullable(JsonKeyThresholdUniqueUsers);
            _thresholdUsesOrOperator = jsonDeserializer.GetBool(JsonKeyThresholdUsesOrOperator, false);
            _triggerConsecutiveRuns = jsonDeserializer.GetIntNullable(JsonKeyTriggerConsecutiveRuns);
            _triggerOperatorTypeId = jsonDeserializer.GetByte(JsonKeyTriggerOperatorTypeId, (byte)0);
            // Stored as nullable floats. IsValueTriggered takes double? bounds and rounds them to
            // three decimals before comparing.
            _triggerRangeStart = jsonDeserializer.GetFloatNullable(JsonKeyTriggerRangeStart);
            _triggerRangeEnd = jsonDeserializer.GetFloatNullable(JsonKeyTriggerRangeEnd);
            AnalyticsMetricTypeId = jsonDeserializer.GetShortNullable(JsonKeyAnalyticsMetricTypeId);
            FilterTypeValue = jsonDeserializer.GetString(JsonKeyFilterTypeValue);
            TriggerRegexMatch = jsonDeserializer.GetString(JsonKeyTriggerRegexMatch);
            DnsNameFilter = jsonDeserializer.GetString(JsonKeyDnsNameFilter);

            // Must stay last so it sees the fully populated object. Any field read after this call
            // would be invisible to PostDeserialization.
            PostDeserialization();
        }

        #endregion Json
    }
}
