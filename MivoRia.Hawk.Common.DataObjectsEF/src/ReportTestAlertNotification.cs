/*
 * Describes one persisted alert notification row in report_test_alert_notification with a
 * database-generated identity key, so unlike the keyless report entities it can be inserted and
 * tracked. It records the alert's test, trigger and threshold settings, the values that tripped
 * it, and its notification level. Two unsigned identifiers are exposed as ushort? but stored
 * through short? twins. Three string columns pass through ConfigParameter.SetMember with length
 * limits of 512 or 255.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// [Serializable] lets runtime serializers copy all fields, including the private string
    /// backing fields.
    /// </summary>
    [Serializable]
    [Table("report_test_alert_notification")]
    public class ReportTestAlertNotification
    {
        /// <summary>
        /// The database assigns Id on insert and EF Core reads it back after SaveChanges, so leave
        /// it at 0 on new rows.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("report_date")]
        public DateTime ReportDate { get; set; }

        [Column("test_id")]
        public long TestId { get; set; }

        [Column("test_version")]
        public byte TestVersion { get; set; }

        private string _testUrl;
        [Column("test_url")]
        public string TestUrl {
            get => _testUrl;
            // Passes the backing field by ref to SetMember, together with a 512-character limit
            // and the label ReportTestAlertNotification.TestUrl.
            set => ConfigParameter.SetMember(ref _testUrl, value, 512, nameof(ReportTestAlertNotification) + "." + nameof(TestUrl), ConfigParameter.SetMemberOptions.None);
        }

        [Column("alert_group_item_id")]
        public int AlertGroupItemId { get; set; }

        [Column("alert_type_id")]
        public byte AlertTypeId { get; set; }

        /// <summary>
        /// Maps the unsigned AlertSubTypeId onto a signed column. The casts are unchecked by
        /// default and reinterpret the bits, so 40000 is stored as -25536 and read back as 40000;
        /// null stays null.
        /// </summary>
        [Column("alert_sub_type_id")]
        public short? AlertSubTypeIdSigned { get => (short?)AlertSubTypeId; set => AlertSubTypeId = (ushort?)value; }

        /// <summary>
        /// Code should use this unsigned value; EF Core ignores it and persists it only through
        /// AlertSubTypeIdSigned.
        /// </summary>
        [NotMapped]
        public ushort? AlertSubTypeId { get; set; }

        [Column("alert_trigger_type_id")]
        public byte? AlertTriggerTypeId { get; set; }

        [Column("node_threshold_type_id")]
        public byte? NodeThresholdTypeId { get; set; }

        /// <summary>
        /// Non-nullable, so an unassigned value is written as DateTime.MinValue.
        /// </summary>
        [Column("alert_processing_timestamp")]
        public DateTime AlertProcessingTimestamp { get; set; }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        [Column("associated_object_id")]
        public int? AssociatedObjectId { get; set; }

        [Column("transaction_step_index")]
        public byte? TransactionStepIndex { get; set; }

        [Column("notification_level_id")]
        public byte NotificationLevelId { get; set; }

        [Column("alert_trigger_total")]
        public long AlertTriggerTotal { get; set; }

        [Column("alert_trigger_percentage")]
        public float? AlertTriggerPercentage { get; set; }

        [Column("alert_detected_test_runs")]
        public int? AlertDetectedTestRuns { get; set; }

        [Column("alert_expected_test_runs")]
        public int? AlertExpectedTestRuns { get; set; }

        [Column("threshold")]
        public long? Threshold { get; set; }

        [Column("threshold_percentage")]
        public float? ThresholdPercentage { get; set; }

        [Column("threshold_uses_or_operator")]
        public bool? ThresholdUsesOrOperator { get; set; }

        [Column("report_time_interval_id")]
        public byte ReportTimeIntervalId { get; set; }

        [Column("threshold_report_time_interval_count")]
        public short? ThresholdReportTimeIntervalCount { get; set; }

        [Column("historical_report_time_interval_count")]
        public short? HistoricalReportTimeIntervalCount { get; set; }

        [Column("trigger_operator_type_id")]
        public byte TriggerOperatorTypeId { get; set; }

        [Column("trigger_range_start")]
        public float? TriggerRangeStart { get; set; }

        [Column("trigger_range_end")]
        public float? TriggerRangeEnd { get; set; }

        private string _triggerRegexMatch;
        [Column("trigger_regex_match")]
        public string TriggerRegexMatch {
            get => _triggerRegexMatch;
            // Assignment goes through SetMember with a 255-character limit. Under EF Core's
            // default field access, values loaded from the database go into _triggerRegexMatch
            // directly and skip that call.
            set => ConfigParameter.SetMember(ref _triggerRegexMatch, value, 255, nameof(ReportTestAlertNotification) + "." + nameof(TriggerRegexMatch), ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// This and the two insight key strings are not passed through SetMember, so no length
        /// limit is applied to them in code.
        /// </summary>
        [Column("synthetic_json_details")]
        public string SyntheticJsonDetails { get; set; }

        [Column("data_type_id")]
        public byte? DataTypeId { get; set; }

        [Column("data_type_modifier")]
        public float? DataTypeModifier { get; set; }

        [Column("derivative_type_id")]
        public byte? DerivativeTypeId { get; set; }

        [Column("alert_group_item_step_type_id")]
        public byte? AlertGroupItemStepTypeId { get; set; }

        private string _alertGroupItemStepTypeValue;
        [Column("alert_group_item_step_type_value")]
        public string AlertGroupItemStepTypeValue {
            get => _alertGroupItemStepTypeValue;
            // Follows the same 255-character SetMember path as TriggerRegexMatch, labelled with
            // this member's name.
            set => ConfigParameter.SetMember(ref _alertGroupItemStepTypeValue, value, 255, nameof(ReportTestAlertNotification) + "." + nameof(AlertGroupItemStepTypeValue), ConfigParameter.SetMemberOptions.None);
        }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Nullable, unlike CreateDate, so a row can lack an initial alert date while its create
        /// date column is required.
        /// </summary>
        [Column("initial_alert_date")]
        public DateTime? InitialAlertDate { get; set; }

        [Column("initial_notification_level_id")]
        public byte? InitialNotificationLevelId { get; set; }

        [Column("metric_type_id")]
        public short? MetricTypeId { get; set; }

        /// <summary>
        /// Follows the same signed twin pattern as AlertSubTypeIdSigned: DimensionTypeId values
        /// above 32767 are stored as negative shorts and restored on read.
        /// </summary>
        [Column("dimension_type_id")]
        public short? DimensionTypeIdSigned { get => (short?)DimensionTypeId; set => DimensionTypeId = (ushort?)value; }

        [NotMapped]
        public ushort? DimensionTypeId { get; set; }

        [Column("insight_tracepoint_id")]
        public int? InsightTracepointId { get; set; }

        [Column("insight_tracepoint_key")]
        public string InsightTracepointKey { get; set; }

        [Column("insight_indicator_key")]
        public string InsightIndicatorKey { get; set; }

        [Column("threshold_unique_users")]
        public long? ThresholdUniqueUsers { get; set; }

        [Column("alert_trigger_unique_users")]
        public long? AlertTriggerUniqueUsers { get; set; }

        [Column("trigger_consecutive_runs")]
        public int? TriggerConsecutiveRuns { get; set; }

        [Column("alert_group_item_bit_flags")]
        public int? AlertGroupItemBitFlags { get; set; }

        [Column("threshold_node_to_node_correlation")]
        public int? ThresholdNodeToNodeCorrelation { get; set; }

        [Column("analytics_metric_type_id")]
        public short? AnalyticsMetricTypeId { get; set; }

    }
}
