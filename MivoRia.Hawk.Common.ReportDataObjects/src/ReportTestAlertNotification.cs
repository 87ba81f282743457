/*
 * Maps one row of the report_test_alert_notification table to a LINQ to SQL entity, with one
 * property per column and the column's SQL type given in its attribute. The database fills Id and
 * CreateDate and they are copied back after insert, so they only hold real values once the row has
 * been submitted. Three string columns keep private backing fields named in Storage, and their
 * setters pass each value and the column width to ConfigParameter.SetMember. Every other property
 * is a plain auto-property. Most columns are marked UpdateCheck.Never, so their values take no
 * part in optimistic concurrency checks on update.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_alert_notification")]
    public class ReportTestAlertNotification
    {
        /// <summary>
        /// Backing field named by Storage on the TestUrl column. LINQ to SQL writes this field
        /// directly when it loads a row, so values read from the database skip the SetMember call
        /// in the setter.
        /// </summary>
        private string _testUrl;
        private string _triggerRegexMatch;
        private string _alertGroupItemStepTypeValue;

        /// <summary>
        /// IsDbGenerated with AutoSync.OnInsert means the database assigns the key and LINQ to SQL
        /// reads it back into this property after insert. Any value set before insert is left out
        /// of the INSERT.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of the WHERE clause that LINQ to SQL builds for
        /// updates and deletes. A concurrent change to it therefore raises no conflict, and the
        /// same holds for every column below marked Never.
        /// </summary>
        [Column(Name = "report_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportDate { get; set; }

        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// In SQL Server, TINYINT is unsigned 0 to 255, which matches byte, so a version above 255
        /// cannot be stored.
        /// </summary>
        [Column(Name = "test_version", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte TestVersion { get; set; }

        [Column(Name = "test_url", Storage = "_testUrl", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.Never)]
        public string TestUrl
        {
            get => _testUrl;
            // The 512 passed here matches NVARCHAR(512) on the column. If either width changes,
            // change the other to match.
            set => ConfigParameter.SetMember(ref _testUrl, value, 512, "ReportTestAlertNotification.TestUrl", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "alert_group_item_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int AlertGroupItemId { get; set; }

        [Column(Name = "alert_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte AlertTypeId { get; set; }

        /// <summary>
        /// Because this is a nullable byte with CanBeNull = true, null is stored as SQL NULL rather
        /// than 0. The other byte? and int? columns follow the same rule.
        /// </summary>
        [Column(Name = "alert_sub_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? AlertSubTypeId { get; set; }

        [Column(Name = "alert_trigger_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? AlertTriggerTypeId { get; set; }

        [Column(Name = "node_threshold_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? NodeThresholdTypeId { get; set; }

        [Column(Name = "alert_processing_timestamp", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime AlertProcessingTimestamp { get; set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        [Column(Name = "associated_object_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? AssociatedObjectId { get; set; }

        [Column(Name = "transaction_step_index", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? TransactionStepIndex { get; set; }

        [Column(Name = "notification_level_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte NotificationLevelId { get; set; }

        [Column(Name = "alert_trigger_total", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long AlertTriggerTotal { get; set; }

        /// <summary>
        /// REAL is single precision, matching float, so only about seven significant digits
        /// survive: one third is stored as roughly 0.3333333.
        /// </summary>
        [Column(Name = "alert_trigger_percentage", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? AlertTriggerPercentage { get; set; }

        [Column(Name = "alert_detected_test_runs", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? AlertDetectedTestRuns { get; set; }

        [Column(Name = "alert_expected_test_runs", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? AlertExpectedTestRuns { get; set; }

        [Column(Name = "threshold", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? Threshold { get; set; }

        [Column(Name = "threshold_percentage", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? ThresholdPercentage { get; set; }

        [Column(Name = "threshold_uses_or_operator", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
        public bool? ThresholdUsesOrOperator { get; set; }

        [Column(Name = "report_time_interval_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte ReportTimeIntervalId { get; set; }

        [Column(Name = "threshold_report_time_interval_count", DbType = "SMALLINT", UpdateCheck = UpdateCheck.Never)]
        public short? ThresholdReportTimeIntervalCount { get; set; }

        [Column(Name = "historical_report_time_interval_count", DbType = "SMALLINT", UpdateCheck = UpdateCheck.Never)]
        public short? HistoricalReportTimeIntervalCount { get; set; }

        /// <summary>
        /// Unlike the nullable columns around it, this is a plain byte, so a new object inserts 0
        /// unless the caller sets it.
        /// </summary>
        [Column(Name = "trigger_operator_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
        public byte TriggerOperatorTypeId { get; set; }

        [Column(Name = "trigger_range_start", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? TriggerRangeStart { get; set; }

        [Column(Name = "trigger_range_end", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? TriggerRangeEnd { get; set; }

        [Column(Name = "trigger_regex_match", Storage = "_triggerRegexMatch", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string TriggerRegexMatch
        {
            get => _triggerRegexMatch;
            // The width 255 matches NVARCHAR(255). As with TestUrl, rows loaded from the database
            // set the backing field directly.
            set => ConfigParameter.SetMember(ref _triggerRegexMatch, value, 255, "ReportTestAlertNotification.TriggerRegexMatch", ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// VARCHAR(MAX) has no fixed length and is not Unicode, so characters outside the database
        /// code page may not round-trip.
        /// </summary>
        [Column(Name = "synthetic_json_details", DbType = "VARCHAR(MAX)", UpdateCheck = UpdateCheck.Never)]
        public string SyntheticJsonDetails { get; set; }

        [Column(Name = "data_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? DataTypeId { get; set; }

        [Column(Name = "data_type_modifier", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? DataTypeModifier { get; set; }

        [Column(Name = "derivative_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? DerivativeTypeId { get; set; }

        [Column(Name = "alert_group_item_step_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? AlertGroupItemStepTypeId { get; set; }

        [Column(Name = "alert_group_item_step_type_value", Storage = "_alertGroupItemStepTypeValue", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string AlertGroupItemStepTypeValue
        {
            get => _alertGroupItemStepTypeValue;
            set => ConfigParameter.SetMember(ref _alertGroupItemStepTypeValue, value, 255, "ReportTestAlertNotification.AlertGroupItemStepTypeValue", ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// The database supplies this value on insert and it is synced back afterwards. Until
        /// SubmitChanges returns, it holds the DateTime default.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "initial_alert_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public DateTime? InitialAlertDate { get; set; }

        [Column(Name = "initial_notification_level_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? InitialNotificationLevelId { get; set; }

        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public short? MetricTypeId { get; set; }

        [Column(Name = "dimension_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? DimensionTypeId { get; set; }

        /// <summary>
        /// UpdateCheck.WhenChanged puts this column into the update's WHERE clause only when its
        /// value has changed since load. A concurrent edit of the same column then makes the update
        /// fail with a change conflict. The next three columns use the same setting.
        /// </summary>
        [Column(Name = "insight_tracepoint_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? InsightTracepointId { get; set; }

        [Column(Name = "insight_tracepoint_key", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InsightTracepointKey { get; set; }

        [Column(Name = "insight_indicator_key", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InsightIndicatorKey { get; set; }

        [Column(Name = "threshold_unique_users", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ThresholdUniqueUsers { get; set; }

        /// <summary>
        /// This column returns to UpdateCheck.Never, so unlike ThresholdUniqueUsers it never takes
        /// part in conflict detection.
        /// </summary>
        [Column(Name = "alert_trigger_unique_users", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public long? AlertTriggerUniqueUsers { get; set; }
    }
}
