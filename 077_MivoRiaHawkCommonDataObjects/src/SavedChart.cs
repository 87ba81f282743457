/*
 * Maps one row of the saved_chart table through LINQ to SQL attributes, with scalar columns for
 * the chart's settings, audit columns and two child collections. The filter and field sets join
 * this chart's Id to SavedChartId on the saved_chart_filter and saved_chart_field tables. The
 * constructor creates both sets so neither is null on a new object. Id and CreateDate come from
 * the database and are read back after insert, while nothing here sets ChangeDate. Columns marked
 * WhenChanged join the optimistic concurrency check only when modified, and the audit columns
 * never do.
 */
using System;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "saved_chart")]
    public class SavedChart : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Backing store named by the SavedChartFilters association; LINQ to SQL fills this field
        /// directly rather than going through the property setter.
        /// </summary>
        private EntitySet<SavedChartFilter> _filterSet;
        private EntitySet<SavedChartField> _fieldSet;
        /// <summary>
        /// Has no Column attribute, so LINQ to SQL ignores it; it exposes the primary key as the
        /// change-log key.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// Database-generated identity: it stays 0 on a new object, and AutoSync.OnInsert copies
        /// the new value back after SubmitChanges.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Nullable, while ObjectTypeId beside it is required, so a row can carry a type with no
        /// object id.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// The column holds at most 64 characters and does not allow null; nothing in this class
        /// checks the length.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        /// <summary>
        /// TINYINT maps to byte, so ids range from 0 to 255.
        /// </summary>
        [Column(Name = "saved_chart_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte SavedChartTypeId { get; set; }

        /// <summary>
        /// Nullable, unlike DataTypeBitFlags, so null and 0 are distinct values in this column.
        /// </summary>
        [Column(Name = "saved_chart_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? SavedChartBitFlags { get; set; }

        [Column(Name = "test_type_display_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DisplayTestTypeId { get; set; }

        [Column(Name = "test_content_filter_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TestContentFilter { get; set; }

        [Column(Name = "glimpse_site_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? GlimpseSiteId { get; set; }

        [Column(Name = "glimpse_report_type", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? GlimpseReportType { get; set; }

        /// <summary>
        /// Plain string in a non-Unicode VARCHAR(255) column; nothing here parses or checks its
        /// content.
        /// </summary>
        [Column(Name = "denormalized_indicator_ids", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedIndicatorIds { get; set; }

        /// <summary>
        /// Three non-null BIGINT columns give 192 flag bits in all, and a new object stores 0 in
        /// each until set. Setting bit 63 makes the C# long negative; for example 1L &lt;&lt; 63 is
        /// -9223372036854775808.
        /// </summary>
        [Column(Name = "synthetic_metric_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SyntheticMetricTypeBitFlags { get; set; }

        [Column(Name = "synthetic_metric_type_bit_flags_2", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SyntheticMetricTypeBitFlags2 { get; set; }

        [Column(Name = "synthetic_metric_type_bit_flags_3", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SyntheticMetricTypeBitFlags3 { get; set; }

        /// <summary>
        /// Two non-null BIGINT columns give 128 bits, with the same sign behaviour on bit 63 as the
        /// synthetic flags.
        /// </summary>
        [Column(Name = "real_metric_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long RealMetricTypeBitFlags { get; set; }

        [Column(Name = "real_metric_type_bit_flags_2", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long RealMetricTypeBitFlags2 { get; set; }

        [Column(Name = "timeframe_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TimeFrameId { get; set; }

        /// <summary>
        /// Start and end are independent nullable columns; nothing here requires the start to come
        /// before the end.
        /// </summary>
        [Column(Name = "timeframe_start_time", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? TimeFrameStartTime { get; set; }

        [Column(Name = "timeframe_end_time", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? TimeFrameEndTime { get; set; }

        [Column(Name = "timezone_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TimeZoneId { get; set; }

        [Column(Name = "timeframe_aggregation_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TimeFrameAggregationTypeId { get; set; }

        [Column(Name = "dimension_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DimensionId { get; set; }

        [Column(Name = "first_breakdown_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FirstBreakdownId { get; set; }

        [Column(Name = "second_breakdown_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? SecondBreakdownId { get; set; }

        [Column(Name = "glimpse_dimension_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? GlimpseDimensionId { get; set; }

        [Column(Name = "glimpse_first_breakdown_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? GlimpseFirstBreakdownId { get; set; }

        [Column(Name = "glimpse_second_breakdown_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? GlimpseSecondBreakdownId { get; set; }

        [Column(Name = "visualization_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? VisualizationId { get; set; }

        [Column(Name = "data_type_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DataTypeBitFlags { get; set; }

        /// <summary>
        /// REAL is single precision, matching float, so values keep only about seven significant
        /// digits.
        /// </summary>
        [Column(Name = "data_type_modifier", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? DataTypeModifier { get; set; }

        /// <summary>
        /// Nothing here requires TrimTimingMin to be at most TrimTimingMax; both are stored as
        /// given.
        /// </summary>
        [Column(Name = "trim_timing_min", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TrimTimingMin { get; set; }

        [Column(Name = "trim_timing_max", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TrimTimingMax { get; set; }

        /// <summary>
        /// TINYINT maps to byte, giving 8 unsigned bits with values from 0 to 255.
        /// </summary>
        [Column(Name = "filter_day_of_week_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? FilterDayOfWeekBitFlags { get; set; }

        /// <summary>
        /// INT maps to signed int, so 32 bits; with bit 31 set the value reads as negative, for
        /// example 1 &lt;&lt; 31 is -2147483648.
        /// </summary>
        [Column(Name = "filter_hour_of_day_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FilterHourOfDayBitFlags { get; set; }

        /// <summary>
        /// Joins Id on this row to SavedChartId on each filter row. SavedChartFilter holds only the
        /// key column and no back-reference, so navigation runs from the chart side only.
        /// </summary>
        [Association(Storage = "_filterSet", ThisKey = "Id", OtherKey = "SavedChartId")]
        public EntitySet<SavedChartFilter> SavedChartFilters
        {
            get => _filterSet;
            // Assign replaces the set's contents with the items of the given collection rather
            // than swapping the instance, so the EntitySet LINQ to SQL tracks stays the same
            // object.
            set => _filterSet.Assign(value);
        }

        /// <summary>
        /// Same one-way join as the filters, from Id to SavedChartField.SavedChartId.
        /// </summary>
        [Association(Storage = "_fieldSet", ThisKey = "Id", OtherKey = "SavedChartId")]
        public EntitySet<SavedChartField> SavedChartFields
        {
            get => _fieldSet;
            set => _fieldSet.Assign(value);
        }

        [Column(Name = "bucket_count", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? BucketCount { get; set; }

        [Column(Name = "interval_size", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? IntervalSize { get; set; }

        /// <summary>
        /// Both sort settings are nullable and stored as given; no rule here links the key to the
        /// order.
        /// </summary>
        [Column(Name = "sort_key", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string SortKey { get; set; }

        [Column(Name = "sort_order", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? SortOrder { get; set; }

        /// <summary>
        /// Not database-generated and non-null, and nothing in this class sets it, so a caller has
        /// to give it a value before the row is written. UpdateCheck.Never keeps it out of the
        /// concurrency check.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database fills this on insert and AutoSync reads it back; UpdateCheck.Never keeps it
        /// out of the concurrency check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Both sets are created here because the setters call Assign on the backing fields and the
        /// getters hand them out directly; without this a new chart would throw on assignment and
        /// return null sets.
        /// </summary>
        public SavedChart()
        {
            _filterSet = new EntitySet<SavedChartFilter>();
            _fieldSet = new EntitySet<SavedChartField>();
        }
    }
}
