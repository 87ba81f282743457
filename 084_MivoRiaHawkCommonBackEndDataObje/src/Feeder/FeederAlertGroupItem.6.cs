/*
 * Renders one alert group item as HTML for monitor pages, and defines how items are ordered and
 * compared for equality. GetMonitorContent builds a vertical key/value table in which most
 * optional rows are left out, while GetMonitorContentPivoted emits a single table row whose cells
 * keep a fixed order. In both, IDs of related records become links through
 * MonitorQuerySingleton.GetMonitorAnchor, paired with the job instance that owns that kind of
 * record. Both methods read the tracing request state while holding _lockTracingAlertRequest.
 * CompareTo orders items by _id alone, while Equals compares far more than the ID.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {

    public partial class FeederAlertGroupItem : MivoRia.Common.Core.IO.BaseVersionedData, System.ICloneable, System.IComparable<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem>, MivoRia.Common.Interfaces.Core.IDataValidator, System.IEquatable<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem>, MivoRia.Common.Interfaces.Core.IIsActive, MivoRia.Common.Core.IO.IJsonReaderWriter, MivoRia.Common.Core.IO.IJsonReader, MivoRia.Common.Core.IO.IJsonWriter, MivoRia.Hawk.Common.BackEndDataObjects.Feeder.IFeederSyntheticNodeTestDictionaryReaderWriter, MivoRia.Hawk.Common.BackEndDataObjects.Feeder.IFeederSyntheticNodeTestByteDictionaryReaderWriter, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Interfaces.Core.IMonitorHeaderContentFooterPivoted, MivoRia.Common.Interfaces.Core.IMonitorHeaderPivoted, MivoRia.Common.Interfaces.Core.IMonitorHeader, MivoRia.Common.Interfaces.Core.IMonitorContentPivoted, MivoRia.Common.Interfaces.Core.IMonitorContent, MivoRia.Common.Interfaces.Core.IMonitorFooter, MivoRia.Common.Interfaces.Core.IName, MivoRia.Common.Core.Randomize.IRandomize {
        #region IMonitorHeaderContentFooterPivoted Members

        /// <summary>
        /// Builds the vertical view one HtmlWriter row at a time, so the number of rows changes
        /// from item to item: a row is written only when its value is set (positive, non-null or
        /// non-empty), apart from the few rows that are always written. Each TableKeyValueRecord
        /// call returns the writer, and that return value is discarded.
        /// </summary>
        public override System.String GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format) {
            var html = new MivoRia.Common.Core.Web.HtmlWriter();

            // Version and ID appear only when the ID is positive; an item with ID 0 shows neither
            // row.
            if (0 < _id) {
                _ = html.TableKeyValueRecord("Version", Version);
                _ = html.TableKeyValueRecord(JsonKeyId, _id);
            }

            // A positive group ID is shown as a link to the alert group record, not as a bare
            // number.
            if (0 < _alertGroupId) { _ = html.TableKeyValueRecord("Alert-Group-ID", MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederAlertGroupJob.Instance, _alertGroupId)); }
            // Alert type is always written, cast to its enum so the row shows a name instead of
            // the stored integer; the sub-type below is written only when it is positive.
            _ = html.TableKeyValueRecord("Alert-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertType)_alertTypeId);
            if (0 < _alertSubtypeId) { _ = html.TableKeyValueRecord("Alert-Sub-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertSubtype)_alertSubtypeId); }

            if (!System.String.IsNullOrEmpty(_nameValue)) { _ = html.TableKeyValueRecord("Name-Value", _nameValue); }
            if (0 < _dimensionTypeId) { _ = html.TableKeyValueRecord("Dimension-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportNonDateKey)_dimensionTypeId); }
            // Metric type is nullable, so here the test is for a value rather than for a positive
            // number, and zero is still shown.
            if (_metricTypeId.HasValue) { _ = html.TableKeyValueRecord("Metric-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType)_metricTypeId.Value); }

            if (_scheduleId.HasValue) { _ = html.TableKeyValueRecord("Schedule-ID", MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederScheduleJob.Instance, _scheduleId.Value)); }

            _ = html.TableKeyValueRecord("Alert-Trigger-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertTriggerType)_alertTriggerTypeId);
            _ = html.TableKeyValueRecord("Node-Threshold-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableNodeThresholdType)_nodeThresholdTypeId);
            _ = html.TableKeyValueRecord("Alert-Trigger-Level", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertTriggerLevel)_alertTriggerLevelId);

            // Monitor-type flags are always written, turned into readable text by
            // SyntheticUtility; display test flags below are written only when some bit is set.
            _ = html.TableKeyValueRecord("Monitor-Type-Bit-Flags", MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
            if (0L < DisplayTestTypeBitFlags) { _ = html.TableKeyValueRecord("Display-Test-Type-Bit-Flags", MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableDisplayLevelTestTypes>(DisplayTestTypeBitFlags, true, true)); }

            // The associated object ID is read according to the alert type. A positive ID with
            // type 10 links to a custom test data element, and with type 14 to a content zone;
            // with any other type it shows &nbsp;. A negative ID is printed as a number only for
            // type 14 and only when it is -2 or -3, so type 14 with -2 shows "-2", while type 10
            // with -3 shows &nbsp;.
            if (0 != _associatedObjectId) {
                _ = html.TableKeyValueRecord("Associated-Object-ID", 0 < _associatedObjectId ? _alertTypeId == 10 ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederCustomTestDataElementJob.Instance, _associatedObjectId) : _alertTypeId == 14 ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederContentZoneJob.Instance, _associatedObjectId) : "&nbsp;" : (_alertTypeId == 14 && (_associatedObjectId == -2 || _associatedObjectId == -3)) ? _associatedObjectId.ToString(System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;");
            }

            // Both notification types are shown only for items with a positive ID, matching the
            // Version/ID rows above.
            if (0 < _id) {
                _ = html.TableKeyValueRecord("Notification-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableNotificationType)_notificationTypeId);
                _ = html.TableKeyValueRecord("Endpoint-Notification-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableNotificationType)_endpointNotificationTypeId);
            }

            // The threshold uses "n0" with the invariant culture, so 12500 shows as "12,500"; zero
            // or a negative value gives &nbsp;, so the row is always present.
            _ = html.TableKeyValueRecord("Threshold", 0L < _threshold ? _threshold.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;");
            if (0L < ThresholdCritical) { _ = html.TableKeyValueRecord("Threshold-Critical", $"{ThresholdCritical:n0}"); }
            if (0 < ThresholdSeverity) { _ = html.TableKeyValueRecord("Threshold-Severity", $"{ThresholdSeverity:n0}"); }
            // The percentage uses "f3", so 0.5 shows as "0.500"; values that are not positive show
            // &nbsp;.
            _ = html.TableKeyValueRecord("Threshold-Percentage", 0f < _thresholdPercentage ? _thresholdPercentage.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;");
            _ = html.TableKeyValueRecord("Threshold-Uses-OR-Operator", _thresholdUsesOrOperator);
            if (0 < ThresholdNodeToNodeCorrelation) { _ = html.TableKeyValueRecord("Threshold-Node-To-Node-Correlation", $"{ThresholdNodeToNodeCorrelation:n0}"); }
            // A null unique-user threshold counts as 0, so the row is skipped.
            if (0L < (_thresholdUniqueUsers ?? 0L)) { _ = html.TableKeyValueRecord("Threshold-Unique-Users", $"{_thresholdUniqueUsers:n0}"); }

            // The interval count gets a suffix only when auto-adjustment has happened and the
            // value really moved. Count 6 with original 12 gives "6 (original=12)". If the count
            // itself is 0, the suffix still follows &nbsp;. The historical count on the next line
            // uses the same rule.
            _ = html.TableKeyValueRecord("Threshold-Report-Time-Interval-Count", $"{(0 < _thresholdReportTimeIntervalCount ? _thresholdReportTimeIntervalCount.ToString(System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;")}{(_hasAutoAdjusted && _thresholdReportTimeIntervalCount != _thresholdReportTimeIntervalCountOriginal ? $" (original={_thresholdReportTimeIntervalCountOriginal})" : string.Empty)}");
            _ = html.TableKeyValueRecord("Historical-Report-Time-Interval-Count", $"{(0 < _historicalReportTimeIntervalCount ? _historicalReportTimeIntervalCount.ToString(System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;")}{(_hasAutoAdjusted && _historicalReportTimeIntervalCount != _historicalReportTimeIntervalCountOriginal ? $" (original={_historicalReportTimeIntervalCountOriginal})" : string.Empty)}");

            if (0 < ThresholdWarningReportTimeIntervalCount) { _ = html.TableKeyValueRecord("Threshold-Warning-Report-Time-Interval-Count", ThresholdWarningReportTimeIntervalCount); }
            if (0 < HistoricalWarningReportTimeIntervalCount) { _ = html.TableKeyValueRecord("Historical-Warning-Report-Time-Interval-Count", HistoricalWarningReportTimeIntervalCount); }
            // The interval type prints both the enum name and the raw number in brackets, so a
            // value that fails to map to a name can still be recognised.
            if (IntervalTypeId.HasValue) { _ = html.TableKeyValueRecord("Interval-Type", $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportLookbackIntervalType)IntervalTypeId.Value} [{IntervalTypeId.Value}]"); }

            _ = html.TableKeyValueRecord("Operator-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableOperatorType)_triggerOperatorTypeId);

            if (_triggerRangeStart.HasValue) { _ = html.TableKeyValueRecord("Trigger-Range-Start", $"{_triggerRangeStart.Value:f3}"); }
            if (_triggerRangeEnd.HasValue) { _ = html.TableKeyValueRecord("Trigger-Range-End", $"{_triggerRangeEnd.Value:f3}"); }
            // The regex text is HTML-encoded because patterns often contain <, > or &, which would
            // otherwise break the table markup.
            if (!System.String.IsNullOrEmpty(_triggerRegexMatch)) { _ = html.TableKeyValueRecord("Trigger-Regex-Match", System.Web.HttpUtility.HtmlEncode(_triggerRegexMatch)); }
            // A second "optimized" row appears only when the compiled _regexMatch prints
            // differently from the configured pattern string; it is encoded the same way.
            if (!System.String.IsNullOrEmpty(_triggerRegexMatch) && _regexMatch is not null && !System.String.Equals(_triggerRegexMatch, _regexMatch.ToString())) { _ = html.TableKeyValueRecord("Trigger-Regex-Match (optimized)", System.Web.HttpUtility.HtmlEncode(_regexMatch.ToString())); }
            if (_triggerConsecutiveRuns.HasValue) { _ = html.TableKeyValueRecord("Trigger-Consecutive-Runs", _triggerConsecutiveRuns.Value); }
            // Synthetic error flags are widened to Int64 before going to the shared bit-flag
            // formatter, which the alert group item flags further down also use.
            if (_syntheticErrorTypeBitFlags.HasValue) { _ = html.TableKeyValueRecord("Synthetic-Error-Type-Bit-Flags", MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableSyntheticErrorTypeFlags>((System.Int64)_syntheticErrorTypeBitFlags.Value, false, true)); }

            _ = html.TableKeyValueRecord("Reminder-Freq-Minutes-Warning", _reminderFreqMinutesWarning);
            _ = html.TableKeyValueRecord("Reminder-Freq-Minutes-Critical", _reminderFreqMinutesCritical);

            // DateTime.MinValue stands for "never changed", so no date row is written in that
            // case.
            if (!_changeDate.Equals(System.DateTime.MinValue)) { _ = html.TableKeyValueRecord("Change-Date (UTC)", MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_changeDate, MivoRia.Common.Core.Utility.DateTimeUtility.Format.Sortable)); }

            // Notification groups need several links inside one value cell, so this row is built
            // by hand: open the row, write the label with the count, open the value cell, put a
            // <br> between links, then close the cell and the row.
            var len = CountNotificationGroupIds;
            if (0 < len) {
                _ = html.Tr().Td($"Notification-Group-Ids ({len})").Td();
                for (System.Byte i = 0; i < len; ++i) {
                    if (0 < i) html.Br();
                    _ = html.Append(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederNotificationGroupJob.Instance, _listNotificationGroupIds[i]));
                }

                _ = html.TdEnd().TrEnd();
            }

            _ = html.TableKeyValueRecord("Alert-Group-Item-Bit-Flags", MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertGroupItemFlags>((System.Int64)_alertGroupItemBitFlags, false, true));

            _ = html.TableKeyValueRecord("Data-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType)_dataTypeId);
            // The data-type modifier applies only to data type 18; for that type, a modifier that
            // is not positive shows &nbsp;.
            if (18 == _dataTypeId) { _ = html.TableKeyValueRecord("Data-Type-Modifier", 0f < _dataTypeModifier ? _dataTypeModifier.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;"); }
            if (0 != _derivativeTypeId) { _ = html.TableKeyValueRecord("Derivative-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId); }
            // A non-zero filter type shows under the label "Step-Type", and a null filter value
            // shows as &nbsp;.
            if (0 != _filterType) {
                _ = html.TableKeyValueRecord("Step-Type", _filterType);
                _ = html.TableKeyValueRecord("Step-Type-Value", _filterTypeValue ?? "&nbsp;");
            }

            // DNS settings are shown only for alert type 17. The record-type flags property is
            // read once into a local, and that local is both tested and formatted.
            if (17 == _alertTypeId) {
                var dnsRecordTypeBitFlags = DnsRecordTypeBitFlags;
                if (0L < dnsRecordTypeBitFlags) { _ = html.TableKeyValueRecord("DNS-Record-Types", MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableDnsTraceTypeBitFlags>(dnsRecordTypeBitFlags, false, true)); }
                if (_dnsTtl.HasValue) { _ = html.TableKeyValueRecord("DNS-TTL", _dnsTtl.Value); }
                if (!System.String.IsNullOrEmpty(_dnsNameFilter)) { _ = html.TableKeyValueRecord("DNS-Name", _dnsNameFilter); }
            }

            // Filters are drawn as a nested pivoted table inside this one value cell, using the
            // same format that was passed in.
            if (0 < CountFilters) { _ = html.TableKeyValueRecord("Filters", MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters)); }
            if (!System.String.IsNullOrEmpty(_alertInstructions)) { _ = html.TableKeyValueRecord("Instructions", _alertInstructions); }

            if (_reportTypeId.HasValue) { _ = html.TableKeyValueRecord("Report-Type", (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportType)_reportTypeId.Value); }

            if (!System.String.IsNullOrEmpty(_insightIndicatorKey)) { _ = html.TableKeyValueRecord("Insight-Indicator-Key", _insightIndicatorKey); }
            // Tracepoint ID and key are alternatives: when an ID is present the key is never
            // shown, even if it is set.
            if (_insightTracepointId.HasValue) {
                _ = html.TableKeyValueRecord("Insight-Tracepoint-ID", _insightTracepointId.Value);
            } else if (!System.String.IsNullOrEmpty(_insightTracepointKey)) {
                _ = html.TableKeyValueRecord("Insight-Tracepoint-Key", _insightTracepointKey);
            }

            if (AnalyticsMetricTypeId.HasValue) { _ = html.TableKeyValueRecord("Analytics-Metric-Type-Id", AnalyticsMetricTypeId.Value); }

            len = CountEndpointIds;
            if (0 < len) {
                _ = html.Tr().Td($"Endpoint-Ids ({len})").Td();
                for (System.Byte i = 0; i < len; ++i) {
                    if (0 < i) html.Br();
                    _ = html.Append(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederPushApiEndpointJob.Instance, _listEndpointIds[i]));
                }

                _ = html.TdEnd().TrEnd();
            }

            // When tracing is on, the request and the last error are read under
            // _lockTracingAlertRequest, so any code that updates them under the same lock cannot
            // change them between the two reads. The full request text is shown; the error message
            // is shown only when there is no request text.
            if (IsAlertTracing) {
                lock (_lockTracingAlertRequest) {
                    var jsonTracingAlertRequest = JsonTracingAlertRequest;
                    var tracingAlertRequest = jsonTracingAlertRequest?.ToString();
                    if (!System.String.IsNullOrEmpty(tracingAlertRequest)) { _ = html.TableKeyValueRecord("Tracing-Alert-Request", tracingAlertRequest); } else if (!System.String.IsNullOrEmpty(_mostRecentTracingAlertRequestErrorMsg)) { _ = html.TableKeyValueRecord("Tracing-Alert-Request (ERROR)", _mostRecentTracingAlertRequestErrorMsg); }
                }
            }

            return html.ToString();
        }

        /// <summary>
        /// Builds one &lt;tr&gt; whose cells always come in the same order, so rows for many items
        /// line up under one set of columns. Empty values become &amp;nbsp; or a space instead of
        /// being skipped, which keeps the cell count fixed. Threshold, trigger, reminder,
        /// data-type, filter-type, DNS and insight values are each put into one cell through the
        /// *Details properties, where the vertical view gives them separate rows.
        /// </summary>
        public System.String GetMonitorContentPivoted(MivoRia.Common.Interfaces.Core.MonitorFormat format) {
            var html = new MivoRia.Common.Core.Web.HtmlWriter();

            // The chain ends with an argument-less Td(), which opens a cell that the
            // notification-group loop below fills; TdEnd closes it.
            _ = html.Tr()
                .Td(0 < _id ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederAlertGroupItemJob.Instance, _id) : "&nbsp;")
                .Td(0 < _alertGroupId ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederAlertGroupJob.Instance, _alertGroupId) : "&nbsp;")
                .Td((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertType)_alertTypeId)
                .Td(0 < _alertSubtypeId ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertSubtype)_alertSubtypeId}" : "&nbsp;")
                .Td(_nameValue)
                .Td(0 < _dimensionTypeId ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportNonDateKey)_dimensionTypeId}" : "&nbsp;")
                .Td(_metricTypeId.HasValue ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType)_metricTypeId.Value}" : "&nbsp;")
                .Td(DataTypeDetails)
                .Td(0 != _derivativeTypeId ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId}" : "&nbsp;")
                .Td(_scheduleId.HasValue ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederScheduleJob.Instance, _scheduleId.Value) : "&nbsp;")
                .Td((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertTriggerType)_alertTriggerTypeId)
                .Td((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableNodeThresholdType)_nodeThresholdTypeId)
                .Td((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertTriggerLevel)_alertTriggerLevelId)
                .Td(MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags))
                .Td(0 < _associatedObjectId ? _alertTypeId == 10 ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederCustomTestDataElementJob.Instance, _associatedObjectId) : _alertTypeId == 14 ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederContentZoneJob.Instance, _associatedObjectId) : "&nbsp;" : (_alertTypeId == 14 && (_associatedObjectId == -2 || _associatedObjectId == -3)) ? $"{_associatedObjectId}" : "&nbsp;")
                .Td(0 < _id ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableNotificationType)_notificationTypeId}" : "&nbsp;")
                .Td(0 < _id ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableNotificationType)_endpointNotificationTypeId}" : "&nbsp;")
                .Td(ThresholdDetails)
                .Td($"{(0 < _thresholdReportTimeIntervalCount ? $"{_thresholdReportTimeIntervalCount}" : "&nbsp;")}{(_hasAutoAdjusted && _thresholdReportTimeIntervalCount != _thresholdReportTimeIntervalCountOriginal ? $" (original={_thresholdReportTimeIntervalCountOriginal})" : string.Empty)}")
                .Td($"{(0 < _historicalReportTimeIntervalCount ? $"{_historicalReportTimeIntervalCount}" : "&nbsp;")}{(_hasAutoAdjusted && _historicalReportTimeIntervalCount != _historicalReportTimeIntervalCountOriginal ? $" (original={_historicalReportTimeIntervalCountOriginal})" : string.Empty)}")
                .Td(0 < ThresholdWarningReportTimeIntervalCount ? $"{ThresholdWarningReportTimeIntervalCount}" : "&nbsp;")
                .Td(0 < HistoricalWarningReportTimeIntervalCount ? $"{HistoricalWarningReportTimeIntervalCount}" : "&nbsp;")
                .Td(!IntervalTypeId.HasValue ? "&nbsp;" : $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportLookbackIntervalType)IntervalTypeId.Value} [{IntervalTypeId.Value}]")
                .Td(TriggerDetails)
                .Td(_syntheticErrorTypeBitFlags.HasValue ? MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableSyntheticErrorTypeFlags>((System.Int64)_syntheticErrorTypeBitFlags.Value, false, true) : "&nbsp;")
                .Td(ReminderFreqDetails)
                .Td(!_changeDate.Equals(System.DateTime.MinValue) ? MivoRia.Common.Core.Web.HtmlUtility.Nobr(MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_changeDate, MivoRia.Common.Core.Utility.DateTimeUtility.Format.Sortable)) : "&nbsp;")
                .Td();

            // Multiple group links share the opened cell, separated by <br>; an empty list writes
            // a single space so the cell is not blank.
            var len = CountNotificationGroupIds;
            if (0 < len) {
                for (System.Byte i = 0; i < len; ++i) {
                    if (0 < i) html.Br();
                    _ = html.Append(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederNotificationGroupJob.Instance, _listNotificationGroupIds[i]));
                }
            } else {
                _ = html.Space();
            }

            _ = html.TdEnd();

            // Item flags are always written, even when no bit is set, using the same formatter
            // arguments as the vertical view.
            _ = html.Td(MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertGroupItemFlags>((System.Int64)_alertGroupItemBitFlags, false, true));

            _ = html.Td(FilterTypeDetails);

            _ = html.Td(DnsDetails);

            // An open Td, filled with the nested filter table or a space, then closed; this keeps
            // the filter column present for items with no filters.
            _ = html.Td();
            if (0 < CountFilters) { _ = html.Append(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listFilters)); } else { _ = html.Space(); }
            _ = html.TdEnd();

            // Instructions go in unconditionally, so a null or empty value still takes up its
            // column.
            _ = html.Td(_alertInstructions);

            // After the report-type cell, Td() opens the endpoint cell that the next loop fills.
            _ = html.Td(_reportTypeId.HasValue ? $"{(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportType)_reportTypeId.Value}" : "&nbsp;")
                .Td();

            // Endpoint links are listed the same way as notification groups: <br> between links,
            // or a single space when there are none.
            len = CountEndpointIds;
            if (0 < len) {
                for (System.Byte i = 0; i < len; ++i) {
                    if (0 < i) html.Br();
                    _ = html.Append(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederPushApiEndpointJob.Instance, _listEndpointIds[i]));
                }
            } else {
                _ = html.Space();
            }

            _ = html.TdEnd();

            // The insight summary cell is followed by an open cell for the tracing column, which
            // every branch below fills and TdEnd closes.
            _ = html.Td(InsightDetails)
                .Td();

            // The row shows only the size of the tracing request, not its text. For example, 1234
            // characters gives "Length: 1,234" under a culture that groups digits with commas.
            // When there is no request, an error message or a space is shown instead.
            if (IsAlertTracing) {
                lock (_lockTracingAlertRequest) {
                    var jsonTracingAlertRequest = JsonTracingAlertRequest;
                    var tracingAlertRequest = jsonTracingAlertRequest?.ToString();
                    if (!System.String.IsNullOrEmpty(tracingAlertRequest)) { _ = html.Append($"Length: {tracingAlertRequest.Length:n0}"); } else if (!System.String.IsNullOrEmpty(_mostRecentTracingAlertRequestErrorMsg)) { _ = html.Append($"Error: {_mostRecentTracingAlertRequestErrorMsg}"); } else {
                        _ = html.Space();
                    }
                }
            } else {
                _ = html.Space();
            }

            _ = html.TdEnd();

            _ = html.TrEnd();

            return html.ToString();
        }

        #endregion

        #region IComparable<FeederAlertGroupItem> Members

        /// <summary>
        /// Ordering uses _id only, so two items with the same ID compare as 0 even when every other
        /// field differs. Passing null throws, because other._id is read directly.
        /// </summary>
        public System.Int32 CompareTo(MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem other) {
            return _id.CompareTo(other._id);
        }

        #endregion

        #region IEquatable<FeederAlertGroupItem> Members

        /// <summary>
        /// Equality needs all three checks to pass, and &amp;&amp; stops at the first failure: the
        /// base versioned-data check, then the alert group ID, then EqualsLight. Because CompareTo
        /// looks only at the ID, a CompareTo result of 0 does not mean Equals returns true.
        /// </summary>
        public System.Boolean Equals(MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem other) {
            return base.Equals(other) && _alertGroupId.Equals(other._alertGroupId) && EqualsLight(other);
        }

        #endregion
    }
}
