/*
 * Maps light_custom_report_request, the main row of a custom report request: what to report on,
 * schedule and time-window settings, trimming and filtering options, notification and caching
 * settings, and audit stamps. Three LINQ to SQL associations hang off it. Template follows
 * TemplateId to a template's primary key. Filter collects LightCustomReportRequestFilter rows
 * whose RequestId equals this Id, and OverviewFilter resolves the single overview filter row the
 * same way. Id and CreateDate are generated by the database and read back after insert, so a
 * request's Id is known only once its insert has been submitted.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;

    /// <summary>
    /// MivoRia.Hawk.Common.DataObjects.LightCustomReportRequest Auto Generated LightCustomReportRequest.Generated.cs
    /// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name = @"light_custom_report_request")]
    public class LightCustomReportRequest : IDataObject, IChangeAndCreateDate
	{
        /// <summary>
        /// Gets change log identifier from <see cref="Id"/>
		/// </summary>
		public long ChangeLogId => this.Id;

		[ColumnAttribute(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
		
		
		[ColumnAttribute(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }
		
		
		/// <summary>
		/// The mapping allows null, so a request without a template loads with a null TemplateId.
		/// </summary>
		[ColumnAttribute(Name = "template_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? TemplateId { get; set; }

		/// <summary>
		/// Backing store named in the association below; LINQ to SQL fills it and defers loading
		/// the template until Entity is first read.
		/// </summary>
		private EntityRef<LightCustomReportTemplate> _templateRef;

		[AssociationAttribute(Storage="_templateRef", ThisKey="TemplateId")]
		public LightCustomReportTemplate Template
		{
			// Returns null when TemplateId is null or no template row matches it.
			get { return this._templateRef.Entity; }
			// Only replaces the referenced object; this setter does not copy the new template's
			// key into TemplateId.
			set { this._templateRef.Entity = value; }
		}
		
		/// <summary>
		/// Initialized at declaration, so Filter is never null, even on an object built with new
		/// and never loaded.
		/// </summary>
		private EntitySet<LightCustomReportRequestFilter> _filterSet = new EntitySet<LightCustomReportRequestFilter>();

		[AssociationAttribute(Storage = "_filterSet", ThisKey = "Id", OtherKey = "RequestId")]
		public EntitySet<LightCustomReportRequestFilter> Filter
		{
			get { return this._filterSet; }
			// Assign replaces the contents of the existing set instead of swapping the reference,
			// so _filterSet stays the instance LINQ to SQL tracks.
			set { this._filterSet.Assign(value); }
		}

		/// <summary>
		/// NVARCHAR(MAX) sets no fixed character limit on this column, unlike the other string
		/// columns here.
		/// </summary>
		[ColumnAttribute(Name = "json_macros", DbType = "NVARCHAR(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string JsonMacros { get; set; }
		
		
		private EntityRef<LightCustomOverviewReportRequestFilter> _overviewFilter;

		/// <summary>
		/// Uses the same key pair as Filter, Id to RequestId, but as a single reference, so it
		/// yields this request's overview filter row or null when none exists.
		/// </summary>
		[AssociationAttribute(Storage = "_overviewFilter", ThisKey = "Id", OtherKey = "RequestId") ]
		public LightCustomOverviewReportRequestFilter OverviewFilter
		{
			get { return this._overviewFilter.Entity; }
			set { this._overviewFilter.Entity = value; }
		}

		[ColumnAttribute(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
		
		
		[ColumnAttribute(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
		
		
		/// <summary>
		/// Holds at most 255 characters here, far fewer than the 4000-character test id list on the
		/// overview filter.
		/// </summary>
		[ColumnAttribute(Name = "denormalized_test_ids", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedTestIds { get; set; }
		
		
		[ColumnAttribute(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }
		
		
		/// <summary>
		/// No CanBeNull is given; the default allows null, which matches byte?.
		/// </summary>
		[ColumnAttribute(Name = "interval_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? IntervalTypeId { get; set; }
		
		
		[ColumnAttribute(Name = "date_aggregation_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DateAggregationTypeId { get; set; }
		
		
		[ColumnAttribute(Name = "schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ScheduleId { get; set; }
		
		
		[ColumnAttribute(Name = "request_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RequestBitFlags { get; set; }
		
		
		[ColumnAttribute(Name = "test_report_query_filter_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestReportQueryFilterFlags { get; set; }
		
		
		[ColumnAttribute(Name = "timezone_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TimeZoneId { get; set; }
		
		
		[ColumnAttribute(Name = "run_once_date_start", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RunOnceDateStart { get; set; }
		
		
		[ColumnAttribute(Name = "run_once_date_end", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RunOnceDateEnd { get; set; }
		
		
		[ColumnAttribute(Name = "lookback_interval_max_amount", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? LookbackIntervalMaxAmount { get; set; }
		
		
		[ColumnAttribute(Name = "trim_timing_min", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TrimTimingMin { get; set; }
		
		
		[ColumnAttribute(Name = "trim_timing_max", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TrimTimingMax { get; set; }
		
		
		[ColumnAttribute(Name = "trim_timing_field_index", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? TrimTimingFieldIndex { get; set; }
		
		
		[ColumnAttribute(Name = "filter_day_of_week_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? FilterDayOfWeekBitFlags { get; set; }
		
		
		[ColumnAttribute(Name = "filter_hour_of_day_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FilterHourOfDayBitFlags { get; set; }
		
		
		/// <summary>
		/// REAL is a single-precision column, so it maps to float rather than double.
		/// </summary>
		[ColumnAttribute(Name = "apdex_threshold_override", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? ApdexThresholdOverride { get; set; }
		
		
		[ColumnAttribute(Name = "notification_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NotificationGroupId { get; set; }
		
		
		[ColumnAttribute(Name = "checkpoint_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? CheckpointDate { get; set; }
		
		
		[ColumnAttribute(Name = "checkpoint_processing_timestamp", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? CheckpointProcessingTimestamp { get; set; }
		
		
		[ColumnAttribute(Name = "email_content", DbType = "NVARCHAR(510)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string EmailContent { get; set; }
		
		
		[ColumnAttribute(Name = "last_email_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? LastEmailDate { get; set; }
		
		
		[ColumnAttribute(Name = "top_errors", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TopErrors { get; set; }
		
		
		/// <summary>
		/// Refers to another request by id; only the column is mapped, so the parent is not exposed
		/// as an object.
		/// </summary>
		[ColumnAttribute(Name = "parent_report_request_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ParentReportRequestId { get; set; }
		
		
		/// <summary>
		/// Here ChangeDate joins the concurrency check when modified and ChangeContactId never
		/// does, the reverse of the overview filter and template field tables.
		/// </summary>
		[ColumnAttribute(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }
		
		
		[ColumnAttribute(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
		
		
		/// <summary>
		/// Left out of the INSERT because IsDbGenerated is set; the database value is read back
		/// into this property after submit.
		/// </summary>
		[ColumnAttribute(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
		
		
		[ColumnAttribute(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

		[ColumnAttribute(Name = "data_view_display_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? DataViewDisplayTypeId { get; set; }

		/// <summary>
		/// SMALLINT matches short, so the retention, cache and delay values must lie between -32768
		/// and 32767.
		/// </summary>
		[ColumnAttribute(Name = "retention_days_override", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? RetentionDaysOverride { get; set; }
		
		
		[ColumnAttribute(Name = "cache_hours", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public short? CacheHours { get; set; }
		
		
		[ColumnAttribute(Name = "delay_minutes", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public short? DelayMinutes { get; set; }		
    }
}
