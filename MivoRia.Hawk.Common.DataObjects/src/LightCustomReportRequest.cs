/*
 * Maps one row of the light_custom_report_request table for LINQ to SQL. It holds plain columns
 * plus three associations: a many-to-one template found by TemplateId, a one-to-many filter set,
 * and a one-to-one overview filter. The filter set and the overview filter are both joined on
 * their RequestId against this row's Id. The association properties read and write through private
 * EntityRef and EntitySet fields that LINQ to SQL finds by the Storage names in the attributes, so
 * the constructor creates those wrappers before any property is used. Id and CreateDate are
 * generated by the database and copied back after the insert, and most columns join optimistic
 * concurrency checks only when their value has changed.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// <table name="light_custom_report_request"></table>
    /// </summary>
    [Table(Name = "light_custom_report_request")]
    public class LightCustomReportRequest : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Backing store for Template, found by LINQ to SQL through the Storage string
        /// "_templateRef", so renaming this field without changing that string breaks the mapping.
        /// EntityRef is a struct, so the accessors below must work on this field directly; going
        /// through a local copy would lose any value set on it.
        /// </summary>
        private EntityRef<LightCustomReportTemplate> _templateRef;

        /// <summary>
        /// Backing store for Filter, named by that association's Storage string. The set holds the
        /// filter rows whose RequestId equals this request's Id.
        /// </summary>
        private EntitySet<LightCustomReportRequestFilter> _filterSet;

        /// <summary>
        /// Backing store for OverviewFilter. The mapping is one-to-one and runs the other way from
        /// Template: the overview filter row carries the foreign key (RequestId), and this row
        /// supplies its Id.
        /// </summary>
        private EntityRef<LightCustomOverviewReportRequestFilter> _overviewFilter;

        #region IDataObject Members

        /// <summary>
        /// Echoes Id for IDataObject, so on a new object it reads 0 until the insert is submitted
        /// and the generated key is synced back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// <column name="id" dbType="BIGINT" isPrimaryKey="true" isDbGenerated="true" autoSync="OnInsert"/>
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// <column name="division_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }

        /// <summary>
        /// <column name="template_id" dbType="BIGINT"/>
        /// </summary>
        [Column(Name = "template_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? TemplateId { get; set; }

        /// <summary>
        /// <association thisKey="TemplateId" storage="_templateRef"/>
        /// </summary>
        [Association(Storage = "_templateRef", ThisKey = "TemplateId")]
        public LightCustomReportTemplate Template
        {
            // Reads through the struct field, so when the object is attached to a DataContext with
            // deferred loading, this first read may query the template row by TemplateId.
            get
            {
                // Returns null when TemplateId is null or no template has been loaded or set.
                return this._templateRef.Entity;
            }

            // Setting the template does not write TemplateId in this class; the key column and the
            // navigation property are separate members.
            set
            {
                // Assigns through the field itself rather than a copy, so the stored reference
                // changes in place on this object.
                this._templateRef.Entity = value;
            }
        }

        /// <summary>
        /// <association otherKey="RequestId" thisKey="Id" storage="_filterSet"/>
        /// </summary>
        [Association(Storage = "_filterSet", ThisKey = "Id", OtherKey = "RequestId")]
        public EntitySet<LightCustomReportRequestFilter> Filter
        {
            // Hands out the same EntitySet instance that the constructor created, so adding to or
            // removing from the returned set changes this request's own filter collection.
            get
            {
                // The field is never null after construction, so callers can enumerate or add
                // without a null check.
                return this._filterSet;
            }

            // LINQ to SQL and callers can replace the whole filter collection through this setter.
            set
            {
                // Assign copies the given items into the existing set instead of swapping the
                // reference, so the one instance known to LINQ to SQL stays in place. Replacing
                // the field itself would detach the collection from this entity.
                this._filterSet.Assign(value);
            }
        }

        /// <summary>
        /// <column name="json_macros" dbType="NVARCHAR(MAX)"/>
        /// </summary>
        [Column(Name = "json_macros", DbType = "NVARCHAR(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string JsonMacros { get; set; }

        /// <summary>
        /// <association otherKey="RequestId" thisKey="Id" storage="_overviewFilter"/>
        /// </summary>
        [Association(Storage = "_overviewFilter", ThisKey = "Id", OtherKey = "RequestId")]
        public LightCustomOverviewReportRequestFilter OverviewFilter
        {
            // Works like Template, but the related row is found by its RequestId matching this Id;
            // it returns null when no overview filter exists or none has been loaded.
            get { return this._overviewFilter.Entity; }
            // Writes into the struct field in place; like the other setters, it sets no key column
            // on either object.
            set { this._overviewFilter.Entity = value; }
        }

        /// <summary>
        /// <column name="name" dbType="NVARCHAR(128) NOT NULL"/>
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// <column name="status_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// <column name="denormalized_test_ids" dbType="VARCHAR(255)"/>
        /// </summary>
        [Column(Name = "denormalized_test_ids", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedTestIds { get; set; }

        /// <summary>
        /// <column name="object_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// <column name="interval_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "interval_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? IntervalTypeId { get; set; }

        /// <summary>
        /// <column name="date_aggregation_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "date_aggregation_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DateAggregationTypeId { get; set; }

        /// <summary>
        /// <column name="schedule_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ScheduleId { get; set; }

        /// <summary>
        /// <column name="request_bit_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "request_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RequestBitFlags { get; set; }

        /// <summary>
        /// <column name="test_report_query_filter_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "test_report_query_filter_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestReportQueryFilterFlags { get; set; }

        /// <summary>
        /// <column name="timezone_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "timezone_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TimeZoneId { get; set; }

        /// <summary>
        /// <column name="run_once_date_start" dbType="DATETIME"/>
        /// </summary>
        [Column(Name = "run_once_date_start", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RunOnceDateStart { get; set; }

        /// <summary>
        /// <column name="run_once_date_end" dbType="DATETIME"/>
        /// </summary>
        [Column(Name = "run_once_date_end", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RunOnceDateEnd { get; set; }

        /// <summary>
        /// <column name="lookback_interval_max_amount" dbType="int"/>
        /// </summary>
        [Column(Name = "lookback_interval_max_amount", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? LookbackIntervalMaxAmount { get; set; }
        
        /// <summary>
        /// <column name="trim_timing_min" dbType="int"/>
        /// </summary>
        [Column(Name = "trim_timing_min", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TrimTimingMin { get; set; }

        /// <summary>
        /// <column name="trim_timing_max" dbType="int"/>
        /// </summary>
        [Column(Name = "trim_timing_max", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TrimTimingMax { get; set; }

        /// <summary>
        /// <column name="trim_timing_field_index" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "trim_timing_field_index", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? TrimTimingFieldIndex { get; set; }

        /// <summary>
        /// <column name="filter_day_of_week_bit_flags" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "filter_day_of_week_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? FilterDayOfWeekBitFlags { get; set; }

        /// <summary>
        /// <column name="filter_hour_of_day_bit_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "filter_hour_of_day_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FilterHourOfDayBitFlags { get; set; }

        /// <summary>
        /// <column name="apdex_threshold_override" dbType="REAL"/>
        /// </summary>
        [Column(Name = "apdex_threshold_override", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? ApdexThresholdOverride { get; set; }

        /// <summary>
        /// <column name="notification_group_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "notification_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NotificationGroupId { get; set; }

        /// <summary>
        /// <column name="checkpoint_date" dbType="DATETIME"/>
        /// </summary>
        [Column(Name = "checkpoint_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? CheckpointDate { get; set; }

        /// <summary>
        /// <column name="checkpoint_processing_timestamp" dbType="DATETIME"/>
        /// </summary>
        [Column(Name = "checkpoint_processing_timestamp", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? CheckpointProcessingTimestamp { get; set; }

        /// <summary>
        /// <column name="email_content" dbType="NVARCHAR(510)"/>
        /// </summary>
        [Column(Name = "email_content", DbType = "NVARCHAR(510)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string EmailContent { get; set; }

        /// <summary>
        /// <column name="last_email_date" dbType="DATETIME"/>
        /// </summary>
        [Column(Name = "last_email_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? LastEmailDate { get; set; }

        /// <summary>
        /// <column name="top_errors" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "top_errors", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TopErrors { get; set; }

        /// <summary>
        /// <column name="parent_report_request_id" dbType="BIGINT"/>
        /// </summary>
        [Column(Name = "parent_report_request_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ParentReportRequestId { get; set; }

        /// <summary>
        /// <column name="change_date" dbType="DATETIME" canBeNull="false" />
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// <column name="change_contact_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// <column name="create_date" dbType="DATETIME" canBeNull="false" isDbGenerated="true" autoSync="OnInsert"/>
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// <column name="create_contact_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// <column name="data_view_display_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "data_view_display_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DataViewDisplayTypeId { get; set; }

        /// <summary>
        /// <column name="retention_days_override" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "retention_days_override", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? RetentionDaysOverride { get; set; }

        /// <summary>
        /// <column name="cache_hours" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "cache_hours", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? CacheHours { get; set; }

        /// <summary>
        /// <column name="delay_minutes" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "delay_minutes", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? DelayMinutes { get; set; }

        #endregion

        /// <summary>
        /// Creates the association wrappers that the Storage mappings and property accessors rely
        /// on; every property above that touches a private field expects this to have run.
        /// </summary>
        public LightCustomReportRequest()
        {
            // For the struct EntityRef this matches the default value. It states plainly that the
            // template starts unloaded and empty.
            this._templateRef = new EntityRef<LightCustomReportTemplate>();
            // EntitySet is a class, so without this line the field would be null. Filter would
            // then return null, and its setter would throw when it calls Assign.
            this._filterSet = new EntitySet<LightCustomReportRequestFilter>();
            // Starts the overview filter reference empty, in the same way as the template
            // reference, until LINQ to SQL loads it or a caller sets it.
            this._overviewFilter = new EntityRef<LightCustomOverviewReportRequestFilter>();
        }
    }
}
