/*
 * Maps one row of report_test_alert_notification as a LINQ to SQL entity, one property per column.
 * The database generates Id and CreateDate, and LINQ to SQL reads both back into the object after
 * an insert. Three string columns are backed by private fields named in each attribute's Storage.
 * LINQ to SQL fills those fields directly when it reads rows, and only assignments made in code
 * pass through the setters' ConfigParameter.SetMember call. Most columns use UpdateCheck.Never,
 * which keeps them out of the optimistic-concurrency check on update and delete. The insight and
 * unique-user columns use UpdateCheck.WhenChanged instead.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_alert_notification")]
    public class ReportTestAlertNotification
    {
        /// <summary>
        /// Backing fields for the three columns whose attributes name a Storage member. When rows
        /// are loaded, LINQ to SQL writes these fields directly and does not call the property
        /// setters.
        /// </summary>
        private string _testUrl;
        private string _triggerRegexMatch;
        private string _alertGroupItemStepTypeValue;

        /// <summary>
        /// IsDbGenerated keeps Id out of the INSERT statement. AutoSync.OnInsert then copies the
        /// value the database generated into this property after SubmitChanges, so a new object
        /// reads 0 until it is submitted.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
       
        /// <summary>
        /// UpdateCheck.Never means the original value of this column is not compared in the WHERE
        /// clause when the row is updated or deleted. The same holds for every column in this class
        /// except the three insight columns and the two unique-user columns.
        /// </summary>
        [Column(Name = "report_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportDate { get; set; }

        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        [Column(Name = "test_version", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte TestVersion { get; set; }

        /// <summary>
        /// This column's NVARCHAR(512) size is the same 512 that the setter hands to SetMember.
        /// </summary>
        [Column(Name = "test_url", Storage = "_testUrl", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.Never)]
        public string TestUrl
        {
            get { return this._testUrl; }
            set
            {
                // The call passes the field by reference, the incoming value, the column length, a
                // property label for SetMember to use, and no options. What gets stored is
                // whatever SetMember places in the field.
                MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref this._testUrl, value, 512, "ReportTestAlertNotification.TestUrl", MivoRia.Common.Core.Configuration.ConfigParameter.SetMemberOptions.None);
            }
        }

        [Column(Name = "alert_group_item_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int AlertGroupItemId { get; set; }

        [Column(Name = "alert_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte AlertTypeId { get; set; }

        /// <summary>
        /// Nullable byte with CanBeNull = true, so a NULL in the column reads back as null instead
        /// of failing to convert.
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
        /// No CanBeNull is given, so the LINQ to SQL default of nullable applies, which agrees with
        /// the float? type. The same goes for the other nullable threshold and trigger columns
        /// below.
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

        [Column(Name = "trigger_operator_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
        public byte TriggerOperatorTypeId { get; set; }

        [Column(Name = "trigger_range_start", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? TriggerRangeStart { get; set; }

        [Column(Name = "trigger_range_end", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? TriggerRangeEnd { get; set; }

        /// <summary>
        /// Size NVARCHAR(255), and the setter passes the same 255 to SetMember.
        /// </summary>
        [Column(Name = "trigger_regex_match", Storage = "_triggerRegexMatch", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string TriggerRegexMatch
        {
            get { return this._triggerRegexMatch; }
            set
            {
                MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref this._triggerRegexMatch, value, 255, "ReportTestAlertNotification.TriggerRegexMatch", MivoRia.Common.Core.Configuration.ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>
        /// A plain auto-property with no SetMember call and no length in its DbType, so any string
        /// assigned here is sent to the database as it stands.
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

        /// <summary>
        /// The third SetMember-backed column, also NVARCHAR(255). The Storage name must match the
        /// private field above, or LINQ to SQL cannot load it.
        /// </summary>
        [Column(Name = "alert_group_item_step_type_value", Storage = "_alertGroupItemStepTypeValue", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string AlertGroupItemStepTypeValue
        {
            get { return this._alertGroupItemStepTypeValue; }
            set
            {
                MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref this._alertGroupItemStepTypeValue, value, 255, "ReportTestAlertNotification.AlertGroupItemStepTypeValue", MivoRia.Common.Core.Configuration.ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>
        /// The database supplies this value on insert, so any value set here before the insert is
        /// not written. After SubmitChanges the property holds what the database produced.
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
        /// With UpdateCheck.WhenChanged, this column joins the concurrency WHERE clause only when
        /// its value has changed since the row was loaded. This holds for the three insight columns
        /// and for ThresholdUniqueUsers.
        /// </summary>
        [Column(Name = "insight_tracepoint_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? InsightTracepointId { get; set; }

        /// <summary>
        /// The string is assigned directly; unlike the Storage-backed columns, no SetMember call
        /// takes the 255 length.
        /// </summary>
        [Column(Name = "insight_tracepoint_key", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InsightTracepointKey { get; set; }

        [Column(Name = "insight_indicator_key", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InsightIndicatorKey { get; set; }

        /// <summary>
        /// Threshold to trigger defined in unique count of users. Null if this alert did not use unique user count.
        /// </summary>
        [Column(Name = "threshold_unique_users", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ThresholdUniqueUsers { get; set; }

        /// <summary>
        /// Unique user count that triggered alert. NULL if ThresholdUniqueUsers is not defined.
        /// </summary>
        [Column(Name = "alert_trigger_unique_users", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public long? AlertTriggerUniqueUsers { get; set; }
    }
}
