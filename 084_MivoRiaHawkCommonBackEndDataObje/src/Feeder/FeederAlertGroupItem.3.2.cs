/*
 * Renders an alert group item as HTML for monitoring pages, in two layouts built from the same
 * private fields. GetMonitorContent writes a vertical table of key/value rows and skips many
 * fields when they are unset. GetMonitorContentPivoted writes the whole item as one table row with
 * a fixed sequence of cells, so several items can be listed as columns. Both turn related ids into
 * monitor anchors through MonitorQuerySingleton, HTML-encode free text, and read tracing data
 * while holding _lockTracingAlertRequest. CompareTo orders items by _id alone, while Equals also
 * compares base data, the alert group id and EqualsLight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IMonitorContent, IMonitorContentPivoted, IName, IRandomize
    {
        /// <summary>
        /// Appends key/value rows to one HtmlWriter in a fixed order and returns its text. Most
        /// rows are written only when the field is positive or has a value. Enum and bit-flag
        /// fields are always written. Where an always-written row has no value, "&amp;nbsp;" fills
        /// the cell so it is not empty. The format argument is used only when rendering the nested
        /// filters.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The Version and id rows are skipped when _id is zero or negative; the
            // notification-type rows further down use the same test.
            if (0 < _id)
            {
                writer.TableKeyValueRecord("Version", (object)Version);
                writer.TableKeyValueRecord(JsonKeyId, (object)_id);
            }

            // The alert group id is shown as an anchor to the alert group job's monitor page,
            // built with no extra query parameters.
            if (0 < _alertGroupId)
                writer.TableKeyValueRecord("Alert-Group-ID",
                    (object)MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _alertGroupId,
                        (IDictionary<string, string>)null));

            // Casting the stored numeric id to its enum lets the row show the member name. A value
            // with no matching member still prints as its number.
            writer.TableKeyValueRecord("Alert-Type", (object)(AvailableAlertType)_alertTypeId);
            if (0 < _alertSubtypeId)
                writer.TableKeyValueRecord("Alert-Sub-Type", (object)(AvailableAlertSubtype)_alertSubtypeId);

            // Free-text values are HTML-encoded before they go into the table, so characters such
            // as < or & in the stored text cannot break the page markup.
            if (!string.IsNullOrEmpty(_nameValue))
                writer.TableKeyValueRecord("Name-Value", (object)HttpUtility.HtmlEncode(_nameValue));

            if (0 < _dimensionTypeId)
                writer.TableKeyValueRecord("Dimension-Type", (object)(AvailableLightCustomReportNonDateKey)_dimensionTypeId);

            if (_metricTypeId.HasValue)
                writer.TableKeyValueRecord("Metric-Type", (object)(AvailablePartitionTestReportMetricType)_metricTypeId.Value);

            if (_scheduleId.HasValue)
                writer.TableKeyValueRecord("Schedule-ID",
                    (object)MonitorQuerySingleton.GetMonitorAnchor(FeederScheduleJob.Instance,
                        _scheduleId.Value, (IDictionary<string, string>)null));

            writer.TableKeyValueRecord("Alert-Trigger-Type", (object)(AvailableAlertTriggerType)_alertTriggerTypeId);
            writer.TableKeyValueRecord("Node-Threshold-Type", (object)(AvailableNodeThresholdType)_nodeThresholdTypeId);
            writer.TableKeyValueRecord("Alert-Trigger-Level", (object)(AvailableAlertTriggerLevel)_alertTriggerLevelId);
            // Monitor-type flags are always written, even when zero, and are turned into text by
            // SyntheticUtility rather than EnumerationUtility.
            writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", (object)SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));

            if (0L < DisplayTestTypeBitFlags)
                writer.TableKeyValueRecord("Display-Test-Type-Bit-Flags",
                    (object)EnumerationUtility.GetBitFlagsString<AvailableDisplayLevelTestTypes>(DisplayTestTypeBitFlags, true, true));
            // The associated object depends on both its sign and the alert type. A positive id
            // becomes an anchor to the custom test data element job when the alert type is 10, or
            // to the content zone job when it is 14; other types show "&nbsp;". A negative id
            // prints as a number only for alert type 14 with -2 or -3. Because && binds tighter
            // than ||, type 14 with -2 prints "-2", while type 10 with -2 prints "&nbsp;".
            if (0 != _associatedObjectId)
            {
                writer.TableKeyValueRecord("Associated-Object-ID",
                    0 < _associatedObjectId
                        ? _alertTypeId != 10
                            ? (_alertTypeId != 14
                                ? "&nbsp;"
                                : MonitorQuerySingleton.GetMonitorAnchor(FeederContentZoneJob.Instance,
                                    _associatedObjectId,
                                    (IDictionary<string, string>)null))
                            : MonitorQuerySingleton.GetMonitorAnchor(FeederCustomTestDataElementJob.Instance,
                                _associatedObjectId,
                                (IDictionary<string, string>)null)
                        : _alertTypeId != 14 || _associatedObjectId != -2 && _associatedObjectId != -3
                            ? "&nbsp;"
                            : _associatedObjectId.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            }

            if (0 < _id)
            {
                writer.TableKeyValueRecord("Notification-Type", (object)(AvailableNotificationType)_notificationTypeId);
                writer.TableKeyValueRecord("Endpoint-Notification-Type",
                    (object)(AvailableNotificationType)_endpointNotificationTypeId);
            }

            // Threshold uses invariant "n0" grouping, so 1234567 shows as "1,234,567". Zero or
            // negative values show "&nbsp;".
            writer.TableKeyValueRecord(nameof(Threshold),
                0L < _threshold ? (object)_threshold.ToString("n0", (IFormatProvider)CultureInfo.InvariantCulture) : "&nbsp;");
            if (0L < ThresholdCritical)
                writer.TableKeyValueRecord("Threshold-Critical", (object)string.Format("{0:n0}", (object)ThresholdCritical));
            if (0 < ThresholdSeverity)
                writer.TableKeyValueRecord("Threshold-Severity", (object)string.Format("{0:n0}", (object)ThresholdSeverity));
            // The percentage is printed with three decimals in the invariant culture, so 12.5
            // shows as "12.500". Zero or negative values show "&nbsp;".
            writer.TableKeyValueRecord("Threshold-Percentage",
                0f < _thresholdPercentage
                    ? (object)_thresholdPercentage.ToString("f3", (IFormatProvider)CultureInfo.InvariantCulture)
                    : "&nbsp;");
            writer.TableKeyValueRecord("Threshold-Uses-OR-Operator", _thresholdUsesOrOperator);
            if (0 < ThresholdNodeToNodeCorrelation)
                writer.TableKeyValueRecord("Threshold-Node-To-Node-Correlation",
                    (object)string.Format("{0:n0}", (object)ThresholdNodeToNodeCorrelation));
            // GetValueOrDefault turns a null _thresholdUniqueUsers into 0, so a missing value
            // skips the row instead of throwing.
            if (0L < this._thresholdUniqueUsers.GetValueOrDefault())
                writer.TableKeyValueRecord("Threshold-Unique-Users",
                    (object)string.Format("{0:n0}", (object)this._thresholdUniqueUsers));
            // The current count is followed by an "(original=N)" suffix only when _hasAutoAdjusted
            // is set and the count differs from the saved original. For example, count 6 with
            // original 12 shows "6 (original=12)". A zero count with the same original shows
            // "&nbsp; (original=12)".
            writer.TableKeyValueRecord("Threshold-Report-Time-Interval-Count",
                (object)((0 < _thresholdReportTimeIntervalCount
                             ? _thresholdReportTimeIntervalCount.ToString((IFormatProvider)CultureInfo.InvariantCulture)
                             : "&nbsp;") +
                         (!_hasAutoAdjusted || _thresholdReportTimeIntervalCount == _thresholdReportTimeIntervalCountOriginal
                             ? string.Empty
                             : $" (original={_thresholdReportTimeIntervalCountOriginal})")));
            writer.TableKeyValueRecord("Historical-Report-Time-Interval-Count",
                (object)((0 < _historicalReportTimeIntervalCount
                             ? _historicalReportTimeIntervalCount.ToString((IFormatProvider)CultureInfo.InvariantCulture)
                             : "&nbsp;") +
                         (!_hasAutoAdjusted || _historicalReportTimeIntervalCount == _historicalReportTimeIntervalCountOriginal
                             ? string.Empty
                             : $" (original={_historicalReportTimeIntervalCountOriginal})")));
            if (0 < ThresholdWarningReportTimeIntervalCount)
                writer.TableKeyValueRecord("Threshold-Warning-Report-Time-Interval-Count",
                    (object)ThresholdWarningReportTimeIntervalCount);
            if (0 < HistoricalWarningReportTimeIntervalCount)
                writer.TableKeyValueRecord("Historical-Warning-Report-Time-Interval-Count",
                    (object)HistoricalWarningReportTimeIntervalCount);
            // The interval type shows its enum member name followed by the raw number in brackets,
            // so the stored value stays visible even when the name is unclear.
            if (IntervalTypeId.HasValue)
                writer.TableKeyValueRecord("Interval-Type",
                    (object)
                        $"{(AvailableLightCustomReportLookbackIntervalType)IntervalTypeId.Value} [{IntervalTypeId.Value}]");
            writer.TableKeyValueRecord("Operator-Type", (object)(AvailableOperatorType)_triggerOperatorTypeId);
            if (_triggerRangeStart.HasValue)
                writer.TableKeyValueRecord("Trigger-Range-Start",
                    (object)$"{_triggerRangeStart.Value:f3}");
            if (_triggerRangeEnd.HasValue)
                writer.TableKeyValueRecord("Trigger-Range-End",
                    (object)$"{_triggerRangeEnd.Value:f3}");
            if (!string.IsNullOrEmpty(_triggerRegexMatch))
                writer.TableKeyValueRecord("Trigger-Regex-Match", (object)HttpUtility.HtmlEncode(_triggerRegexMatch));
            // The optimized regex row appears only when _regexMatch exists and its string form
            // differs from the configured pattern. When the two are equal, the row would only
            // repeat the line above.
            if (!string.IsNullOrEmpty(_triggerRegexMatch) && (object) this._regexMatch != null && !string.Equals(_triggerRegexMatch, ((object) this._regexMatch).ToString()))
                writer.TableKeyValueRecord("Trigger-Regex-Match (optimized)", (object)HttpUtility.HtmlEncode(((object) this._regexMatch).ToString()));
            if (_triggerConsecutiveRuns.HasValue)
                writer.TableKeyValueRecord("Trigger-Consecutive-Runs",
                    (object)_triggerConsecutiveRuns.Value);
            if (_syntheticErrorTypeBitFlags.HasValue)
                writer.TableKeyValueRecord("Synthetic-Error-Type-Bit-Flags",
                    (object)EnumerationUtility.GetBitFlagsString<AvailableSyntheticErrorTypeFlags>(_syntheticErrorTypeBitFlags.Value, false, true));
            writer.TableKeyValueRecord("Reminder-Freq-Minutes-Warning", (object)_reminderFreqMinutesWarning);
            writer.TableKeyValueRecord("Reminder-Freq-Minutes-Critical", (object)_reminderFreqMinutesCritical);
            // DateTime.MinValue is treated as "no change date", and the row is omitted.
            if (!_changeDate.Equals(DateTime.MinValue))
                writer.TableKeyValueRecord("Change-Date (UTC)",
                    (object)DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.RfcMinutes));
            // Notification group ids are written as a hand-built row: a label cell carrying the
            // count, such as "Notification-Group-Ids (3)", then an open value cell. The loop fills
            // that cell before TdEnd and TrEnd close it. The count is a byte, and the loop
            // compares index and count as ints.
            byte count1 = CountNotificationGroupIds;
            if (0 < count1)
            {
                HtmlWriter htmlWriter = writer.Tr();
                htmlWriter.Td((object)string.Format("Notification-Group-Ids ({0})", (object)count1)).Td();
                for (byte index = 0; (int)index < (int)count1; ++index)
                {
                    // A line break goes before every anchor except the first, so each id sits on
                    // its own line with no trailing break.
                    if (0 < index)
                        writer.Br();
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederNotificationGroupJob.Instance,
                        _listNotificationGroupIds[index], (IDictionary<string, string>)null));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            // Item flags are always written, even when no flag is set.
            writer.TableKeyValueRecord("Alert-Group-Item-Bit-Flags",
                (object)EnumerationUtility.GetBitFlagsString<AvailableAlertGroupItemFlags>(_alertGroupItemBitFlags, false, true));
            writer.TableKeyValueRecord("Data-Type", (object)(AvailablePartitionTestReportMetricDataType)_dataTypeId);
            // The modifier row exists only for data type 18. A zero or negative modifier shows
            // "&nbsp;".
            if (_dataTypeId == 18)
                writer.TableKeyValueRecord("Data-Type-Modifier",
                    (object)(0f < _dataTypeModifier
                        ? _dataTypeModifier.ToString("f3", (IFormatProvider)CultureInfo.InvariantCulture)
                        : "&nbsp;"));
            if (0 != _derivativeTypeId)
                writer.TableKeyValueRecord("Derivative-Type",
                    (object)(AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId);

            // count1 is reused to hold the filter count here. The count is used only later, after
            // the step-type and DNS rows, so those rows come before the filters in the table.
            count1 = CountFilters;
            if (0 != _filterType)
            {
                writer.TableKeyValueRecord("Step-Type", (object)_filterType);
                // HttpUtility.HtmlEncode returns null for a null string, and ?? then substitutes
                // "&nbsp;" for a missing filter value.
                writer.TableKeyValueRecord("Step-Type-Value", (object)(HttpUtility.HtmlEncode(_filterTypeValue) ?? "&nbsp;"));
            }

            // The DNS record types, TTL and name rows are written only when the alert type is 17.
            // Each of them is still skipped when it is unset.
            if (_alertTypeId == 17)
            {
                long recordTypeBitFlags = DnsRecordTypeBitFlags;
                if (0L < recordTypeBitFlags)
                    writer.TableKeyValueRecord("DNS-Record-Types",
                        (object)EnumerationUtility.GetBitFlagsString<AvailableDnsTraceTypeBitFlags>(recordTypeBitFlags, false, true));
                if (_dnsTtl.HasValue)
                    writer.TableKeyValueRecord("DNS-TTL", (object)_dnsTtl.Value);
                if (!string.IsNullOrEmpty(_dnsNameFilter))
                    writer.TableKeyValueRecord("DNS-Name", (object)HttpUtility.HtmlEncode(_dnsNameFilter));
            }

            // Filters are rendered as a nested pivoted table by the shared monitor helper, with
            // the caller's format passed through.
            if (0 < count1)
                writer.TableKeyValueRecord("Filters",
                    (object)MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters));
            if (!string.IsNullOrEmpty(_alertInstructions))
                writer.TableKeyValueRecord("Instructions", (object)HttpUtility.HtmlEncode(_alertInstructions));
            if (_reportTypeId.HasValue)
                writer.TableKeyValueRecord("Report-Type", (object)(AvailablePartitionTestReportType)_reportTypeId.Value);
            if (!string.IsNullOrEmpty(_insightIndicatorKey))
                writer.TableKeyValueRecord("Insight-Indicator-Key", (object)HttpUtility.HtmlEncode(_insightIndicatorKey));
            // A tracepoint id takes precedence over the key. The key is shown only when the id is
            // null.
            if (_insightTracepointId.HasValue)
                writer.TableKeyValueRecord("Insight-Tracepoint-ID", (object)_insightTracepointId.Value);
            else if (!string.IsNullOrEmpty(_insightTracepointKey))
                writer.TableKeyValueRecord("Insight-Tracepoint-Key", (object)HttpUtility.HtmlEncode(_insightTracepointKey));
            if (AnalyticsMetricTypeId.HasValue)
                writer.TableKeyValueRecord("Analytics-Metric-Type-Id", (object)AnalyticsMetricTypeId.Value);
            count1 = CountEndpointIds;
            if (0 < count1)
            {
                HtmlWriter htmlWriter = writer.Tr();
                htmlWriter.Td((object)string.Format("Endpoint-Ids ({0})", (object)count1)).Td();
                for (byte index = 0; (int)index < (int)count1; ++index)
                {
                    if (0 < index)
                        writer.Br();
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederPushApiEndpointJob.Instance,
                        _listEndpointIds[index], (IDictionary<string, string>)null));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            // Tracing details are read while holding _lockTracingAlertRequest. The request JSON is
            // shown encoded when it is non-empty. Otherwise the most recent error message is shown
            // under an "(ERROR)" label. When neither exists, no row is added.
            if (IsAlertTracing)
            {
                lock (_lockTracingAlertRequest)
                {
                    JsonObject jsonTracingAlertRequest = JsonTracingAlertRequest;
                    var jsonTracingAlertRequestJsonObject = ((object)_jsonTracingAlertRequest)?.ToString();

                    if (!string.IsNullOrEmpty(jsonTracingAlertRequestJsonObject))
                        writer.TableKeyValueRecord("Tracing-Alert-Request",
                            (object)HttpUtility.HtmlEncode(jsonTracingAlertRequestJsonObject));
                    else if (!string.IsNullOrEmpty(_mostRecentTracingAlertRequestErrorMsg))
                        writer.TableKeyValueRecord("Tracing-Alert-Request (ERROR)",
                            (object)HttpUtility.HtmlEncode(_mostRecentTracingAlertRequestErrorMsg));
                }
            }

            // Returns everything appended to the writer as a single HTML string.
            return ((object)writer).ToString();
        }

        /// <summary>
        /// Emits one table row for this item. Every cell is always written, with "&amp;nbsp;" for
        /// unset values, so each item produces the same number and order of cells and the columns
        /// line up across items. Any change to the order or number of Td calls shifts every column
        /// after it. Several vertical rows are collapsed into single cells through the *Details
        /// properties.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Opens the row and chains the fixed cells in order: ids, types, data, schedule,
            // trigger, associated object, notifications, thresholds, intervals, trigger, error
            // flags, reminders and change date. The associated-object cell follows the same sign
            // and alert-type rules as the vertical view. The final Td() opens the
            // notification-group cell and leaves it open for the loop below.
            writer.Tr().Td((object)(0 < _id
                ? MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupItemJob.Instance, _id,
                    (IDictionary<string, string>)null)
                : "&nbsp;")).Td((object)(0 < _alertGroupId
                    ? MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _alertGroupId,
                        (IDictionary<string, string>)null)
                    : "&nbsp;"))
                .Td((object)(AvailableAlertType)_alertTypeId).Td(0 < _alertSubtypeId
                ? (object)((AvailableAlertSubtype)_alertSubtypeId).ToString()
                : "&nbsp;").Td((object)HttpUtility.HtmlEncode(_nameValue)).Td(0 < _dimensionTypeId
                    ? (object)((AvailableLightCustomReportNonDateKey)_dimensionTypeId).ToString()
                    : "&nbsp;").Td(_metricTypeId.HasValue
                    ? (object)((AvailablePartitionTestReportMetricType)_metricTypeId.Value).ToString()
                    : "&nbsp;").Td((object)DataTypeDetails).Td(_derivativeTypeId != (byte)0
                        ? (object)((AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId).ToString()
                        : "&nbsp;").Td(_scheduleId.HasValue
                        ? (object)MonitorQuerySingleton.GetMonitorAnchor(FeederScheduleJob.Instance,
                            _scheduleId.Value, (IDictionary<string, string>)null)
                        : "&nbsp;").Td((object)(AvailableAlertTriggerType)_alertTriggerTypeId)
                .Td((object)(AvailableNodeThresholdType)_nodeThresholdTypeId)
                .Td((object)(AvailableAlertTriggerLevel)_alertTriggerLevelId)
                .Td((object)SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags)).Td(0 < _associatedObjectId
                    ? _alertTypeId == 10
                        ? (object)MonitorQuerySingleton.GetMonitorAnchor(FeederCustomTestDataElementJob.Instance,
                            _associatedObjectId, (IDictionary<string, string>)null)
                        : _alertTypeId == 14
                            ? (object)MonitorQuerySingleton.GetMonitorAnchor(FeederContentZoneJob.Instance,
                                _associatedObjectId, (IDictionary<string, string>)null)
                            : "&nbsp;"
                    : _alertTypeId != 14 || _associatedObjectId != -2 && _associatedObjectId != -3
                        ? "&nbsp;"
                        : (object)$"{_associatedObjectId}")
                .Td(0 < _id ? (object)((AvailableNotificationType)_notificationTypeId).ToString() : "&nbsp;")
                .Td(0 < _id ? (object)((AvailableNotificationType)_endpointNotificationTypeId).ToString() : "&nbsp;")
                .Td((object)ThresholdDetails).Td((object)((0 < _thresholdReportTimeIntervalCount
                        ? string.Format("{0}", (object)_thresholdReportTimeIntervalCount)
                        : "&nbsp;") +
                    (!_hasAutoAdjusted || (int)_thresholdReportTimeIntervalCount == (int)_thresholdReportTimeIntervalCountOriginal
                        ? string.Empty
                        : $" (original={_thresholdReportTimeIntervalCountOriginal})")))
                .Td((object)((0 < _historicalReportTimeIntervalCount
                        ? string.Format("{0}", (object)_historicalReportTimeIntervalCount)
                        : "&nbsp;") +
                    (!_hasAutoAdjusted || (int)_historicalReportTimeIntervalCount == (int)_historicalReportTimeIntervalCountOriginal
                        ? string.Empty
                        : $" (original={_historicalReportTimeIntervalCountOriginal})")))
                .Td(0 < ThresholdWarningReportTimeIntervalCount
                    ? (object)$"{ThresholdWarningReportTimeIntervalCount}"
                    : "&nbsp;").Td(0 < HistoricalWarningReportTimeIntervalCount
                    ? (object)$"{HistoricalWarningReportTimeIntervalCount}"
                    : "&nbsp;").Td(IntervalTypeId.HasValue
                    ? (object)$"{(AvailableLightCustomReportLookbackIntervalType)IntervalTypeId.Value} [{IntervalTypeId.Value}]"
                    : "&nbsp;").Td((object)TriggerDetails).Td(_syntheticErrorTypeBitFlags.HasValue
                        ? (object)EnumerationUtility.GetBitFlagsString<AvailableSyntheticErrorTypeFlags>(_syntheticErrorTypeBitFlags.Value, false, true)
                        : "&nbsp;").Td((object)ReminderFreqDetails).Td((object)(!_changeDate.Equals(DateTime.MinValue)
                    ? HtmlUtility.Nobr(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.RfcMinutes))
                    : "&nbsp;"))
                .Td();
            // This loop fills the notification-group cell left open by the chain above, putting
            // one anchor per line. When there are no ids, a space is written so the cell is not
            // empty.
            byte count1 = CountNotificationGroupIds;
            if (0 < count1)
            {
                for (byte index = 0; (int)index < (int)count1; ++index)
                {
                    if (0 < index)
                        writer.Br();
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederNotificationGroupJob.Instance,
                        _listNotificationGroupIds[index], (IDictionary<string, string>)null));
                }
            }
            else
            {
                writer.Space();
            }

            // Closes the notification-group cell. Without this call, the flag cell that follows
            // would be nested inside it.
            writer.TdEnd();
            writer.Td((object)EnumerationUtility.GetBitFlagsString<AvailableAlertGroupItemFlags>(
                _alertGroupItemBitFlags, false, true));
            writer.Td((object)FilterTypeDetails);
            writer.Td((object)DnsDetails);
            // Opens the filter cell. It holds either the nested filter table or a space, and the
            // TdEnd after the branch closes it.
            writer.Td();
            count1 = CountFilters;
            if (0 < count1)
                writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters));
            else
                writer.Space();
            writer.TdEnd();
            writer.Td((object)HttpUtility.HtmlEncode(_alertInstructions));
            // The trailing Td() opens the endpoint cell. That cell is filled by the loop below and
            // closed by the TdEnd that follows it.
            writer.Td((object)(_reportTypeId.HasValue
                ? ((AvailablePartitionTestReportType)_reportTypeId.Value).ToString()
                : "&nbsp;")).Td();
            // When there are no endpoint ids, a single space fills the open cell so it is not
            // empty.
            count1 = CountEndpointIds;
            if (0 < count1)
            {
                for (byte index = 0; (int)index < (int)count1; ++index)
                {
                    if (0 < index)
                        writer.Br();
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederPushApiEndpointJob.Instance,
                        _listEndpointIds[index], (IDictionary<string, string>)null));
                }
            }
            else
            {
                writer.Space();
            }

            writer.TdEnd();
            writer.Td((object)InsightDetails);
            // Opens the tracing cell. Unlike the vertical view, only the JSON length is shown,
            // such as "Length: 1,234", so the row stays compact. The error message is shown only
            // when there is no JSON.
            writer.Td();
            if (IsAlertTracing)
            {
                lock (_lockTracingAlertRequest)
                {
                    JsonObject jsonTracingAlertRequest = JsonTracingAlertRequest;
                    var jsonTracingAlertRequestString = ((object)_jsonTracingAlertRequest)?.ToString();

                    if (!string.IsNullOrEmpty(jsonTracingAlertRequestString))
                        writer.Append($"Length: {jsonTracingAlertRequestString.Length:n0}");
                    else if (!string.IsNullOrEmpty(_mostRecentTracingAlertRequestErrorMsg))
                        writer.Append("Error: " + HttpUtility.HtmlEncode(_mostRecentTracingAlertRequestErrorMsg));
                    else
                        writer.Space();
                }
            }
            else
            {
                writer.Space();
            }

            // The tracing cell is closed before the row, so the row's last cell is complete before
            // TrEnd.
            writer.TdEnd();
            writer.TrEnd();
            return ((object)writer).ToString();
        }

        /// <summary>
        /// Orders by _id alone, so items with the same id sort as equal even when Equals treats
        /// them as different. A null other throws NullReferenceException because other._id is read
        /// directly.
        /// </summary>
        public int CompareTo(FeederAlertGroupItem other)
        {
            return _id.CompareTo(other._id);
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits: EqualsLight runs only after the base versioned data
        /// and the alert group id both match.
        /// </summary>
        public bool Equals(FeederAlertGroupItem other)
        {
            bool flag = base.Equals((BaseVersionedData)other) && _alertGroupId.Equals(other._alertGroupId) &&
                        EqualsLight(other);
            return flag;
        }
    }
}
