/*
 * Renders one alert group item's settings as HTML for a monitoring page, in two shapes from the
 * same private fields. GetMonitorContent writes a key/value table with one row per field, and
 * skips most rows when the field is zero, null or empty. GetMonitorContentPivoted writes a single
 * table row with a fixed cell for every field, so many items can line up as columns. Both turn
 * stored byte ids into enum names and turn related ids into MonitorQuerySingleton anchors to the
 * alert group, schedule, notification group, endpoint, content zone or custom test data element
 * jobs. Tracing details are read while holding _lockTracingAlertRequest. Sorting uses only _id,
 * while equality combines the base comparison, the alert group id and EqualsLight.
 */
#region Using Directives

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Serialization;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData,
        IComparable<FeederAlertGroupItem>,
        IEquatable<FeederAlertGroupItem>,
        IRandomize
    {
        #region Core Methods

        /// <summary>
        /// Each TableKeyValueRecord call appends one row to the HtmlWriter, and the finished HTML
        /// is returned at the end. The format argument is only passed on to the nested filter
        /// table. Rows guarded by a positive, HasValue or non-empty check disappear when the
        /// setting is unset. Unguarded rows, such as alert type, trigger type, threshold and the
        /// reminder frequencies, are written for every item.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var editor = new HtmlWriter();

            // Version and id are shown only for a saved item with a positive _id, so an unsaved
            // item with _id 0 shows neither row.
            if (0 < _id)
            {
                editor.TableKeyValueRecord(nameof(Version), Version);
                editor.TableKeyValueRecord(JsonKeyId, _id);
            }

            if (0 < _alertGroupId)
            {
                // The alert group id becomes a link to that group's monitor page instead of a bare
                // number.
                editor.TableKeyValueRecord("Alert-Group-ID",
                    MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _alertGroupId, null));
            }

            // This row has no guard, so the alert type is shown even when _alertTypeId is 0.
            editor.TableKeyValueRecord("Alert-Type", (AvailableAlertType)_alertTypeId);

            if (0 < _alertSubtypeId)
            {
                editor.TableKeyValueRecord("Alert-Sub-Type", (AvailableAlertSubtype)_alertSubtypeId);
            }

            if (!string.IsNullOrEmpty(_nameValue))
            {
                editor.TableKeyValueRecord("Name-Value", _nameValue);
            }

            if (0 < _dimensionTypeId)
            {
                editor.TableKeyValueRecord("Dimension-Type", (AvailableLightCustomReportNonDateKey)_dimensionTypeId);
            }

            if (_metricTypeId.HasValue)
            {
                editor.TableKeyValueRecord("Metric-Type", (AvailablePartitionTestReportMetricType)_metricTypeId.Value);
            }

            if (_scheduleId.HasValue)
            {
                editor.TableKeyValueRecord("Schedule-ID",
                    MonitorQuerySingleton.GetMonitorAnchor(FeederScheduleJob.Instance, _scheduleId.Value, null));
            }

            // These three trigger rows and the monitor type flags row below have no guard, so
            // every item shows them.
            editor.TableKeyValueRecord("Alert-Trigger-Type", (AvailableAlertTriggerType)_alertTriggerTypeId);
            editor.TableKeyValueRecord("Node-Threshold-Type", (AvailableNodeThresholdType)_nodeThresholdTypeId);
            editor.TableKeyValueRecord("Alert-Trigger-Level", (AvailableAlertTriggerLevel)_alertTriggerLevelId);
            editor.TableKeyValueRecord("Monitor-Type-Bit-Flags", _monitorTypeBitFlags.GetMonitorTypeBitFlagsString());

            if (0 < DisplayTestTypeBitFlags)
            {
                // The display test type flags are shown as the names of the set
                // AvailableDisplayLevelTestTypes bits rather than as the raw number.
                editor.TableKeyValueRecord("Display-Test-Type-Bit-Flags", DisplayTestTypeBitFlags.GetBitFlagsString<AvailableDisplayLevelTestTypes>(true, true));
            }

            // Traced choice: a positive id links to a custom test data element for
            // CustomTestAnalyticsEvent and to a content zone for ContentAnalytics, and any other
            // alert type gets a blank cell. A negative id is printed as a number only when it is
            // -2 or -3 and the type is ContentAnalytics. For example, -3 with ContentAnalytics
            // prints "-3", while -3 with Dns prints a non-breaking space. An id of 0 skips the row
            // entirely.
            if (0 != _associatedObjectId)
            {
                editor.TableKeyValueRecord("Associated-Object-ID", 0 < _associatedObjectId ? _alertTypeId == (byte)AvailableAlertType.CustomTestAnalyticsEvent ? MonitorQuerySingleton.GetMonitorAnchor(FeederCustomTestDataElementJob.Instance, _associatedObjectId, null) : _alertTypeId == (byte)AvailableAlertType.ContentAnalytics ? MonitorQuerySingleton.GetMonitorAnchor(FeederContentZoneJob.Instance, _associatedObjectId, null) : "&nbsp;" : (_alertTypeId == (byte)AvailableAlertType.ContentAnalytics) && ((_associatedObjectId == -2) || (_associatedObjectId == -3)) ? _associatedObjectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            }

            // Both notification type rows appear only for a saved item, the same condition as the
            // id rows above.
            if (0 < _id)
            {
                editor.TableKeyValueRecord("Notification-Type", (AvailableNotificationType)_notificationTypeId);

                editor.TableKeyValueRecord("Endpoint-Notification-Type", (AvailableNotificationType)_endpointNotificationTypeId);
            }

            // The threshold row is always present. A value of 0 or less shows a non-breaking space
            // so the cell is not empty. "n0" with the invariant culture adds group separators, so
            // 12500 becomes "12,500".
            editor.TableKeyValueRecord("Threshold",  
                0 < _threshold ? _threshold.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");

            if (0 < ThresholdCritical)
            {
                // string.Format without a culture uses the current thread culture for the
                // separators, unlike the Threshold row above, which passes the invariant culture.
                editor.TableKeyValueRecord("Threshold-Critical", string.Format("{0:n0}", ThresholdCritical));
            }

            if (0 < ThresholdSeverity)
            {
                editor.TableKeyValueRecord("Threshold-Severity", string.Format("{0:n0}", ThresholdSeverity));
            }

            // "f3" always gives three decimals, so 0.5 shows as "0.500". A value of 0 or less
            // shows a non-breaking space.
            editor.TableKeyValueRecord("Threshold-Percentage",
                0 < _thresholdPercentage ? _thresholdPercentage.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;");

            editor.TableKeyValueRecord("Threshold-Uses-OR-Operator", _thresholdUsesOrOperator);

            if (0 < ThresholdNodeToNodeCorrelation)
            {
                editor.TableKeyValueRecord("Threshold-Node-To-Node-Correlation", string.Format("{0:n0}", ThresholdNodeToNodeCorrelation));
            }
            
            // GetValueOrDefault turns a null unique-user threshold into 0, so both null and 0 skip
            // the row.
            if (0 < _thresholdUniqueUsers.GetValueOrDefault())
            {
                editor.TableKeyValueRecord("Threshold-Unique-Users", string.Format("{0:n0}", _thresholdUniqueUsers));
            }

            // When the item has auto-adjusted and the count differs from the stored original, the
            // original is appended. For example, a count of 6 with an original of 12 shows "6
            // (original=12)". Without _hasAutoAdjusted no suffix is added, even if the two values
            // differ.
            editor.TableKeyValueRecord("Threshold-Report-Time-Interval-Count",
                (0 < _thresholdReportTimeIntervalCount ? _thresholdReportTimeIntervalCount.ToString(CultureInfo.InvariantCulture) : "&nbsp;") +
                    (_hasAutoAdjusted && (_thresholdReportTimeIntervalCount != _thresholdReportTimeIntervalCountOriginal) ? string.Format(" (original={0})", _thresholdReportTimeIntervalCountOriginal) : string.Empty));

            // This row follows the same auto-adjust suffix rule as the threshold interval count,
            // using the historical fields.
            editor.TableKeyValueRecord("Historical-Report-Time-Interval-Count",
                (0 < _historicalReportTimeIntervalCount ? _historicalReportTimeIntervalCount.ToString(CultureInfo.InvariantCulture) : "&nbsp;") +
                    (_hasAutoAdjusted && (_historicalReportTimeIntervalCount != _historicalReportTimeIntervalCountOriginal) ? string.Format(" (original={0})", _historicalReportTimeIntervalCountOriginal) : string.Empty));


            if (0 < ThresholdWarningReportTimeIntervalCount)
            {
                editor.TableKeyValueRecord("Threshold-Warning-Report-Time-Interval-Count", ThresholdWarningReportTimeIntervalCount);
            }
            
            if (0 < HistoricalWarningReportTimeIntervalCount)
            {
                editor.TableKeyValueRecord("Historical-Warning-Report-Time-Interval-Count", HistoricalWarningReportTimeIntervalCount);
            }

            if (IntervalTypeId.HasValue)
            {
                // The lookback interval type is shown as its enum name followed by the raw number
                // in brackets, so both forms are visible.
                editor.TableKeyValueRecord("Interval-Type", string.Format("{0} [{1}]", (AvailableLightCustomReportLookbackIntervalType)IntervalTypeId.Value, IntervalTypeId.Value));
            }

            editor.TableKeyValueRecord("Operator-Type", (AvailableOperatorType)_triggerOperatorTypeId);

            // Each range bound is shown on its own with three decimals, so an open-ended range
            // shows only the bound that is set.
            if (_triggerRangeStart.HasValue)
            {
                editor.TableKeyValueRecord("Trigger-Range-Start", string.Format("{0:f3}", _triggerRangeStart.Value));
            }
            if (_triggerRangeEnd.HasValue)
            {
                editor.TableKeyValueRecord("Trigger-Range-End", string.Format("{0:f3}", _triggerRangeEnd.Value));
            }

            if (!string.IsNullOrEmpty(_triggerRegexMatch))
            {
                // The pattern is HTML-encoded because characters such as <, > and & are common in
                // regular expressions and would otherwise be read as markup.
                editor.TableKeyValueRecord("Trigger-Regex-Match", HttpUtility.HtmlEncode(_triggerRegexMatch));
            }

            // The compiled _regexMatch pattern is shown as a separate row only when its text
            // differs from the configured _triggerRegexMatch. Regex.ToString returns the pattern
            // the Regex was built from.
            if (!string.IsNullOrEmpty(_triggerRegexMatch) && (_regexMatch != null) && (!string.Equals(_triggerRegexMatch, _regexMatch.ToString())))
            {
                editor.TableKeyValueRecord("Trigger-Regex-Match (optimized)", HttpUtility.HtmlEncode(_regexMatch.ToString()));
            }

            if (_triggerConsecutiveRuns.HasValue)
            {
                editor.TableKeyValueRecord("Trigger-Consecutive-Runs", _triggerConsecutiveRuns.Value);
            }

            if (_syntheticErrorTypeBitFlags.HasValue)
            {
                // The nullable flags value is widened to long before GetBitFlagsString, which is
                // called on long values throughout this file.
                editor.TableKeyValueRecord("Synthetic-Error-Type-Bit-Flags", ((long)_syntheticErrorTypeBitFlags.Value).GetBitFlagsString<AvailableSyntheticErrorTypeFlags>());
            }

            editor.TableKeyValueRecord("Reminder-Freq-Minutes-Warning", _reminderFreqMinutesWarning);
            editor.TableKeyValueRecord("Reminder-Freq-Minutes-Critical", _reminderFreqMinutesCritical);

            // DateTime.MinValue marks a change date that was never set, so no row is written for
            // it.
            if (!_changeDate.Equals(DateTime.MinValue))
            {
                editor.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.TableKeyValue));
            }

            // This row is built by hand instead of with TableKeyValueRecord because one cell holds
            // several links. The label cell shows the count, and the value cell holds one anchor
            // per id with a line break between them.
            byte countNotificationGroupIds = CountNotificationGroupIds;

            if (0 < countNotificationGroupIds)
            {
                editor.Tr();
                editor.Td(string.Format("Notification-Group-Ids ({0})", countNotificationGroupIds));
                editor.Td();

                // A byte counter means the loop reads the first CountNotificationGroupIds entries
                // of _listNotificationGroupIds.
                for (byte i = 0; i < countNotificationGroupIds; i++)
                {
                    if (0 < i)
                    {
                        editor.Br();
                    }

                    editor.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederNotificationGroupJob.Instance, _listNotificationGroupIds[i], null));
                }

                editor.TdEnd();
                editor.TrEnd();
            }

            // The item flags row is always written and lists the set AvailableAlertGroupItemFlags
            // names.
            editor.TableKeyValueRecord("Alert-Group-Item-Bit-Flags",  ((long)_alertGroupItemBitFlags).GetBitFlagsString<AvailableAlertGroupItemFlags>());

            editor.TableKeyValueRecord("Data-Type", (AvailablePartitionTestReportMetricDataType)_dataTypeId);

            // A modifier only applies to the ValueModifier data type, so for other data types the
            // row is left out.
            if (_dataTypeId == (byte)AvailablePartitionTestReportMetricDataType.ValueModifier)
            {
                editor.TableKeyValueRecord("Data-Type-Modifier",
                    0 < _dataTypeModifier ? _dataTypeModifier.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;");
            }

            if (_derivativeTypeId != (byte)AvailablePartitionTestReportMetricDerivativeType.None)
            {
                editor.TableKeyValueRecord("Derivative-Type", (AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId);
            }

            // The filter type is labelled "Step-Type". When its value is null, the cell shows a
            // non-breaking space.
            if (_filterType != AvailableAlertGroupItemFilterType.None)
            {
                editor.TableKeyValueRecord("Step-Type", _filterType);
                editor.TableKeyValueRecord("Step-Type-Value", _filterTypeValue ?? "&nbsp;");
            }

            // The DNS rows apply only to Dns alerts. Within them, a flags value of 0, a null TTL
            // or an empty name filter each skip their own row.
            if (_alertTypeId == (byte)AvailableAlertType.Dns)
            {
                var flags = DnsRecordTypeBitFlags;
                if (0 < flags)
                {
                    editor.TableKeyValueRecord("DNS-Record-Types", ((long) flags).GetBitFlagsString<AvailableDnsTraceTypeBitFlags>());
                }

                if (_dnsTtl.HasValue)
                {
                    editor.TableKeyValueRecord("DNS-TTL", _dnsTtl.Value);
                }

                if (!string.IsNullOrEmpty(_dnsNameFilter))
                {
                    editor.TableKeyValueRecord("DNS-Name", _dnsNameFilter);
                }
            }

            if (0 < CountFilters)
            {
                // The filter list is rendered as a nested pivoted table that uses the same format
                // as this view.
                editor.TableKeyValueRecord("Filters", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters));
            }

            if (!string.IsNullOrEmpty(_alertInstructions))
            {
                editor.TableKeyValueRecord("Instructions", _alertInstructions);
            }

            if (_reportTypeId.HasValue)
            {
                editor.TableKeyValueRecord("Report-Type", (AvailablePartitionTestReportType)_reportTypeId.Value);
            }

            if (!string.IsNullOrEmpty(_insightIndicatorKey))
            {
                editor.TableKeyValueRecord("Insight-Indicator-Key", _insightIndicatorKey);
            }

            // A tracepoint id takes precedence over a tracepoint key. The key is shown only when
            // the id is null.
            if (_insightTracepointId.HasValue)
            {
                editor.TableKeyValueRecord("Insight-Tracepoint-ID", _insightTracepointId.Value);
            }
            else if (!string.IsNullOrEmpty(_insightTracepointKey))
            {
                editor.TableKeyValueRecord("Insight-Tracepoint-Key", _insightTracepointKey);
            }

            if (AnalyticsMetricTypeId.HasValue)
            {
                editor.TableKeyValueRecord("Analytics-Metric-Type-Id", AnalyticsMetricTypeId.Value);
            }

            // The counter variable is reused for endpoint ids, and the row follows the same
            // hand-built layout as the notification group row, linking to push API endpoint jobs.
            countNotificationGroupIds = CountEndpointIds;

            if (0 < countNotificationGroupIds)
            {
                editor.Tr();
                editor.Td(string.Format("Endpoint-Ids ({0})", countNotificationGroupIds));
                editor.Td();

                for (byte i = 0; i < countNotificationGroupIds; i++)
                {
                    if (0 < i)
                    {
                        editor.Br();
                    }

                    editor.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederPushApiEndpointJob.Instance, _listEndpointIds[i], null));
                }

                editor.TdEnd();
                editor.TrEnd();
            }

            if (IsAlertTracing)
            {
                // The lock keeps the tracing JSON and the error message from changing while they
                // are read. The serialized request is shown when it is non-empty. Otherwise the
                // most recent error message is shown, and if both are empty no row is written.
                lock (_lockTracingAlertRequest)
                {
                    var argJson = JsonTracingAlertRequest;
                    var jsonStr = _jsonTracingAlertRequest?.ToString();
                    if (!string.IsNullOrEmpty(jsonStr))
                    {
                        editor.TableKeyValueRecord("Tracing-Alert-Request", jsonStr);
                    }
                    else if (!string.IsNullOrEmpty(_mostRecentTracingAlertRequestErrorMsg))
                    {
                        editor.TableKeyValueRecord("Tracing-Alert-Request (ERROR)", _mostRecentTracingAlertRequestErrorMsg);
                    }
                }
            }

            return editor.ToString();
        }

        /// <summary>
        /// The row's column positions follow the order of these Td calls. Unlike the key/value
        /// view, every cell is always written, with a non-breaking space or Space() when the value
        /// is unset, so adding, removing or reordering a call shifts every later column.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var editor = new HtmlWriter();
            editor.Tr();

            // The id cell links to this item's own monitor page, and an unsaved item shows a blank
            // cell.
            editor.Td(0 < _id ? MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupItemJob.Instance, _id, null) : "&nbsp;");

            editor.Td(0 < _alertGroupId ? MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _alertGroupId, null) : "&nbsp;");
            editor.Td((AvailableAlertType)_alertTypeId);

            editor.Td(0 < _alertSubtypeId ? string.Format("{0}", (AvailableAlertSubtype)_alertSubtypeId) : "&nbsp;");

            editor.Td(_nameValue);

            editor.Td(0 < _dimensionTypeId ? string.Format("{0}", (AvailableLightCustomReportNonDateKey)_dimensionTypeId) : "&nbsp;");

            editor.Td(_metricTypeId.HasValue ? string.Format("{0}", (AvailablePartitionTestReportMetricType)_metricTypeId.Value) : "&nbsp;");

            editor.Td(DataTypeDetails);

            editor.Td(_derivativeTypeId != 0 ? string.Format("{0}", (AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId) : "&nbsp;");

            editor.Td(_scheduleId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederScheduleJob.Instance, _scheduleId.Value, null) : "&nbsp;");

            editor.Td((AvailableAlertTriggerType)_alertTriggerTypeId);
            editor.Td((AvailableNodeThresholdType)_nodeThresholdTypeId);
            editor.Td((AvailableAlertTriggerLevel)_alertTriggerLevelId);

            editor.Td(_monitorTypeBitFlags.GetMonitorTypeBitFlagsString());

            // This cell uses the same choice as the key/value row. Because there is no separate
            // zero check here, an associated id of 0 goes to the negative branch and yields a
            // non-breaking space.
            editor.Td(
                0 < _associatedObjectId ? _alertTypeId == (byte)AvailableAlertType.CustomTestAnalyticsEvent ? MonitorQuerySingleton.GetMonitorAnchor(FeederCustomTestDataElementJob.Instance, _associatedObjectId, null) : _alertTypeId == (byte)AvailableAlertType.ContentAnalytics ? MonitorQuerySingleton.GetMonitorAnchor(FeederContentZoneJob.Instance, _associatedObjectId, null) : "&nbsp;" : _alertTypeId == (byte)AvailableAlertType.ContentAnalytics && (_associatedObjectId == -2 || _associatedObjectId == -3) ? string.Format("{0}", _associatedObjectId) : "&nbsp;");

            // The notification type cells are filled only for saved items, matching the key/value
            // view.
            editor.Td(0 < _id ? string.Format("{0}", (AvailableNotificationType)_notificationTypeId) : "&nbsp;");

            editor.Td(0 < _id ? string.Format("{0}", (AvailableNotificationType)_endpointNotificationTypeId) : "&nbsp;");

            editor.Td(ThresholdDetails);

            // This cell uses the same "(original=N)" suffix rule as the key/value row.
            editor.Td((0 < _thresholdReportTimeIntervalCount ? string.Format("{0}", _thresholdReportTimeIntervalCount) : "&nbsp;") +
                                (_hasAutoAdjusted && (_thresholdReportTimeIntervalCount != _thresholdReportTimeIntervalCountOriginal) ? string.Format(" (original={0})", _thresholdReportTimeIntervalCountOriginal) : string.Empty));

            editor.Td((0 < _historicalReportTimeIntervalCount ? string.Format("{0}", _historicalReportTimeIntervalCount) : "&nbsp;") +
                                (_hasAutoAdjusted && (_historicalReportTimeIntervalCount != _historicalReportTimeIntervalCountOriginal) ? string.Format(" (original={0})", _historicalReportTimeIntervalCountOriginal) : string.Empty));
            editor.Td(0 < ThresholdWarningReportTimeIntervalCount ? string.Format("{0}", ThresholdWarningReportTimeIntervalCount) : "&nbsp;");
            editor.Td(0 < HistoricalWarningReportTimeIntervalCount ? string.Format("{0}", HistoricalWarningReportTimeIntervalCount) : "&nbsp;");
            
            editor.Td(IntervalTypeId.HasValue ? string.Format("{0} [{1}]",
                (AvailableLightCustomReportLookbackIntervalType)IntervalTypeId.Value, IntervalTypeId.Value) : "&nbsp;");

            editor.Td(TriggerDetails);

            editor.Td(_syntheticErrorTypeBitFlags.HasValue ? ((long) _syntheticErrorTypeBitFlags.Value).GetBitFlagsString<AvailableSyntheticErrorTypeFlags>() : "&nbsp;");

            editor.Td(ReminderFreqDetails);

            editor.Td(!_changeDate.Equals(DateTime.MinValue) ? _changeDate.GetString(DateTimeUtility.Format.TableKeyValue).Nobr() : "&nbsp;");

            // A Td() with no argument opens a cell that TdEnd closes below. The anchors are
            // appended in between, and Space() fills the cell when there are no ids.
            editor.Td();

            byte countNotificationGroupIds = CountNotificationGroupIds;

            if (0 < countNotificationGroupIds)
            {
                for (byte i = 0; i < countNotificationGroupIds; i++)
                {
                    if (0 < i)
                    {
                        editor.Br();
                    }

                    editor.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederNotificationGroupJob.Instance, _listNotificationGroupIds[i], null));
                }
            }
            else
            {
                editor.Space();
            }

            editor.TdEnd();

            editor.Td(((long)_alertGroupItemBitFlags).GetBitFlagsString<AvailableAlertGroupItemFlags>());

            editor.Td(FilterTypeDetails);
            editor.Td(DnsDetails);

            // The filters cell nests a whole pivoted table inside this single cell.
            editor.Td();
            if (0 < CountFilters)
            {
                editor.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters));
            }
            else
            {
                editor.Space();
            }

            editor.TdEnd();

            editor.Td(_alertInstructions);

            editor.Td(_reportTypeId.HasValue ? ((AvailablePartitionTestReportType)_reportTypeId.Value).ToString() : "&nbsp;");

            // The endpoint cell repeats the notification group layout for push API endpoint ids.
            editor.Td();
            countNotificationGroupIds = CountEndpointIds;

            if (0 < countNotificationGroupIds)
            {
                for (byte i = 0; i < countNotificationGroupIds; i++)
                {
                    if (0 < i)
                    {
                        editor.Br();
                    }

                    editor.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederPushApiEndpointJob.Instance, _listEndpointIds[i], null));
                }
            }
            else
            {
                editor.Space();
            }

            editor.TdEnd();
            editor.Td(InsightDetails);

            // This cell shows only the JSON length, for example "Length: 1,234" for a
            // 1234-character request, instead of the full text shown in the key/value view. It is
            // read under the same lock, with the error message and then a space as fallbacks.
            editor.Td();
            if (IsAlertTracing)
            {
                lock (_lockTracingAlertRequest)
                {
                    var argJson = JsonTracingAlertRequest;
                    var jsonStr = _jsonTracingAlertRequest?.ToString();
                    if (!string.IsNullOrEmpty(jsonStr))
                    {
                        editor.Append("Length: " + string.Format("{0:n0}", jsonStr.Length));
                    }
                    else if (!string.IsNullOrEmpty(_mostRecentTracingAlertRequestErrorMsg))
                    {
                        editor.Append("Error: " + _mostRecentTracingAlertRequestErrorMsg);
                    }
                    else
                    {
                        editor.Space();
                    }
                }
            }
            else
            {
                editor.Space();
            }
            editor.TdEnd();

            editor.TrEnd();

            return editor.ToString();
        }

        #endregion

        #region IComparable<T>

        /// <summary>
        /// Items are ordered by _id alone, so items with equal ids compare as equal whatever their
        /// other settings. A null other throws, because other._id is read directly.
        /// </summary>
        public int CompareTo(FeederAlertGroupItem other)
        {
            return _id.CompareTo(other._id);
        }

        /// <summary>
        /// Items are equal only when the base comparison, the alert group id and EqualsLight all
        /// agree. The &amp;&amp; chain stops at the first mismatch, in that order.
        /// </summary>
        public bool Equals(FeederAlertGroupItem other)
        {
            var isEqual = base.Equals(other) &&
                         _alertGroupId.Equals(other._alertGroupId) &&
                         EqualsLight(other);

            return isEqual;
        }

        #endregion
    }
}
