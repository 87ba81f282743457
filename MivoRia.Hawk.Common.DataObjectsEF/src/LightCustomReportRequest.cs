using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Report request applicable to Light Mode reports
    /// </summary>
    [Table("light_custom_report_request")]
    public class LightCustomReportRequest : IDataObject, IChangeAndCreateDate
    {
        #region mapping

        /// <summary>
        /// The key is a long, and ChangeLogId below returns it without any widening.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Nullable, so a request can exist without a division.
        /// </summary>
        [Column("division_id")]
        public int? DivisionId { get; set; }

        /// <summary>
        /// Required, so every request must point to a template.
        /// </summary>
        [Column("template_id")]
        public long TemplateId { get; set; }

        /// <summary>
        /// Holds macros as JSON text, which is stored without being parsed here.
        /// </summary>
        [Column("json_macros")]
        public string JsonMacros { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// <see cref="LightCustomReportRequest.RequestStatusType" />
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Denormalized list of primary key ids. Usage will vary based on <see cref="ObjectTypeId">ObjectTypeID</see>.
        /// If object type is <see cref="LightCustomReportRequest.ReportObjectType.CustomTestData"/>, then DataElement Ids are used
        /// </summary>
        [Column("denormalized_test_ids")]
        public string DenormalizedTestIds { get; set; }

        /// <summary>
        /// Determines behavior for Report Object calculations (eg, which Table partitions to look in, intervals, etc).
        /// Non-flagged. <see cref="LightCustomReportRequest.ReportObjectType" /> defines possible values.
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// <see cref="LightCustomReportRequest.ReportIntervalType">enum</see> defining the Report Interval of choice
        /// </summary>
        [Column("interval_type_id")]
        public byte? IntervalTypeId { get; set; }

        /// <summary>
        /// Dictates the Aggregation grouping of Report results. <see cref="LightCustomReportRequest.ReportDateAggregationType">Aggregation Type</see>
        /// determinse the grouping of Report RESULTS, not the Retention granularity (Intervals)
        /// to find behavior/expectations along.
        /// </summary>
        [Column("date_aggregation_type_id")]
        public byte DateAggregationTypeId { get; set; }

        /// <summary>
        /// Nullable. A request with no schedule relies on RunOnceDateStart and RunOnceDateEnd, or
        /// on other settings.
        /// </summary>
        [Column("schedule_id")]
        public int? ScheduleId { get; set; }

        /// <summary>
        /// Flag for user-defined options restricting Report contents. 
        /// This supercedes default-enabled report options that are requestable
        /// by trusted/authenticated callers
        /// </summary>
        [Column("request_bit_flags")]
        public int? RequestBitFlags { get; set; }

        /// <summary>
        /// A nullable bit mask, so null can be told apart from 0, which means no flags are set.
        /// </summary>
        [Column("test_report_query_filter_flags")]
        public int? TestReportQueryFilterFlags { get; set; }

        /// <summary>
        /// A byte id for the time zone, not an offset.
        /// </summary>
        [Column("timezone_id")]
        public byte? TimeZoneId { get; set; }

        /// <summary>
        /// This and RunOnceDateEnd bound a single run. The code does not enforce their order.
        /// </summary>
        [Column("run_once_date_start")]
        public DateTime? RunOnceDateStart { get; set; }

        [Column("run_once_date_end")]
        public DateTime? RunOnceDateEnd { get; set; }

        /// <summary>
        /// Upper bound on lookback range of intervals.
        /// </summary>
        [Column("lookback_interval_max_amount")]
        public int? LookbackIntervalMaxAmount { get; set; }

        /// <summary>
        /// TrimTimingMin and TrimTimingMax bound the timing trim applied to the column chosen by
        /// TrimTimingFieldIndex. Any of the three may be null.
        /// </summary>
        [Column("trim_timing_min")]
        public int? TrimTimingMin { get; set; }

        [Column("trim_timing_max")]
        public int? TrimTimingMax { get; set; }

        /// <summary>
        /// Column on which to apply Trim Timing rule
        /// </summary>
        [Column("trim_timing_field_index")]
        public short? TrimTimingFieldIndex { get; set; }

        /// <summary>
        /// Dynamically defined date range determinant, eg Always
        /// run for 7 AM Monday through 7 AM Tuesday.
        /// </summary>
        [Column("filter_day_of_week_bit_flags")]
        public byte? FilterDayOfWeekBitFlags { get; set; }

        /// <summary>
        /// See above XML comment. hour date range determinant, eg 9 AM through noon every day.
        /// </summary>
        [Column("filter_hour_of_day_bit_flags")]
        public int? FilterHourOfDayBitFlags { get; set; }

        /// <summary>
        /// Go against a non-default apdex metric. This results in alteration between two different
        /// types (Shared BDs or Monitor types)
        /// </summary>
        [Column("apdex_threshold_override")]
        public float? ApdexThresholdOverride { get; set; }

        /// <summary>
        /// User definition for NotificationGroup to run against once Scheduler places result on the EventBus.
        /// Being done via MongoDb.
        /// </summary>
        [Column("notification_group_id")]
        public int? NotificationGroupId { get; set; }

        /// <summary>
        /// Denotes the progress of the Report at the greatest level
        /// </summary>
        [Column("checkpoint_date")]
        public DateTime? CheckpointDate { get; set; }

        /// <summary>
        /// Kept separately from CheckpointDate, so the point of progress and the moment of
        /// processing are stored apart.
        /// </summary>
        [Column("checkpoint_processing_timestamp")]
        public DateTime? CheckpointProcessingTimestamp { get; set; }

        /// <summary>
        /// Holds email text for the report as a string.
        /// </summary>
        [Column("email_content")]
        public string EmailContent { get; set; }

        [Column("last_email_date")]
        public DateTime? LastEmailDate { get; set; }

        /// <summary>
        /// Max number of <see cref="LightCustomReportData"/> objects to retrieve
        /// in Specified Error sampling scenarios.
        /// </summary>
        [Column("top_errors")]
        public byte? TopErrors { get; set; }

        /// <summary>
        /// Nullable, so top-level requests have no parent; otherwise it refers to another request's
        /// Id.
        /// </summary>
        [Column("parent_report_request_id")]
        public long? ParentReportRequestId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Each of these overrides is nullable, and null means no override is set.
        /// </summary>
        [Column("data_view_display_type_id")]
        public byte? DataViewDisplayTypeId { get; set; }

        /// <summary>
        /// A short holds at most 32767 days.
        /// </summary>
        [Column("retention_days_override")]
        public short? RetentionDaysOverride { get; set; }

        /// <summary>
        /// Overrides the default cache which is based on report level
        /// </summary>
        [Column("cache_hours")]
        public short? CacheHours { get; set; }

        /// <summary>
        /// Overrides the default delay times which is based on report level and object type
        /// </summary>
        [Column("delay_minutes")]
        public short? DelayMinutes { get; set; }
        #endregion

        /// <summary>
        /// Use to record account info changes.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }
    }
}
